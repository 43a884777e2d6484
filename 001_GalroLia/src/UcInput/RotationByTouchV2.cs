/*
 * Turns a left-button or first-finger drag into pitch and yaw deltas and raises them through
 * OnRotation each frame. Start hooks a RotationFuser on the same object to that event when one
 * exists. A drag starts on mouse press and ends on release or when a second finger lands. Each
 * frame's delta is taken against the previous position, and a far-off sentinel marks that there is
 * no previous position yet. Pitch steps that would carry the camera past straight up or down are
 * zeroed. Broadcasting pauses while bus events report a drag or scroll elsewhere.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using RenraVo.SimpleUi.Util;

namespace UcInput
{
	[Obsolete( "Use RotationByTouchV3 instead" )]
	public class RotationByTouchV2 : MonoBehaviour
	{
		/// <summary>
		/// pitchUpDown, yawLeftRight
		/// </summary>
		public event UnityAction<float,float> OnRotation;

		public float rotateSensitivityMobile = 0.15f;
		public float rotateSensitivityDesktop = 0.15f;
		/// <summary>
		/// Chosen once in OnEnable from the two public fields, so later changes to them take effect
		/// only after re-enabling.
		/// </summary>
		float sensity;
		
		public Camera targetCam;
		bool rotating;
		Vector2 origin;
		/// <summary>
		/// Position from the previous frame of the current drag; resetLastPos moves it to the
		/// sentinel so the first frame of a drag only records a position.
		/// </summary>
		Vector2 last;

		/// <summary>
		/// ViewPort coordinates scaled relative at this camera. (0,0) => left,lower corner
		/// This restricts the tracked pixel area for pitch and yaw
		/// We use only absolute screen pixels, not target texture size if used or VR eye size
		/// </summary>
		public Rect targetRect;

		bool broadcastEvents;


		public static RotationByTouchV2 instance( bool createIfNull )
		{
			if( !createIfNull )
			{
				return UcCamera.UserHead.gameObject.GetComponent< RotationByTouchV2 >();
			}

			return UcCamera.UserHead.gameObject.aEx_GetOrAddComponent< RotationByTouchV2 >();
		}


		void OnEnable()
		{
			//get camera to transform
			if( targetCam == null )
				targetCam = GetComponent< Camera >();
			if( targetCam == null )
				targetCam = Camera.main;

			// Copied from the camera's viewport rect on every enable, overwriting any value set in
			// the inspector.
			targetRect = targetCam.rect;

			rotating = false;
			broadcastEvents = true;
			resetLastPos();

			sensity = SystemHelper.isDesktop() ? rotateSensitivityDesktop : rotateSensitivityMobile;

			EventBus.AddEventListener( this, "drag event started", () => { broadcastEvents = false; } );
			EventBus.AddEventListener( this, "drag event ended", () => { broadcastEvents = true; } );
			EventBus.AddEventListener( this, "ScrollRectV2 scroll start", () => { broadcastEvents = false; } );
			EventBus.AddEventListener( this, "ScrollRectV2 scroll end", () => { broadcastEvents = true; } );
		}


		void OnDisable()
		{
			EventBus.RemoveAllEventListeners( this );
		}


		void Start()
		{
			RotationFuser fuser = GetComponent< RotationFuser >();
			if( fuser != null )
			{
				OnRotation += fuser.OnTouchRotationUpdate;
			}
		}


		void Update()
		{
			if( !broadcastEvents && Input.GetMouseButtonUp( 0 ) )
			{
				rotating = false;
				resetLastPos();
			}

			if( broadcastEvents )
			{
				int fingers = Input.touchCount;

				if( Input.GetMouseButtonDown( 0 ) )
				{
					origin = Input.mousePosition;
					rotating = true;
				}

				// A second finger ends the drag so that a pinch does not also turn the camera.
				if( Input.GetMouseButtonUp( 0 ) || fingers >= 2 )
				{
					rotating = false;
					resetLastPos();
				}

				if( rotating )
				{
					// Any touch takes priority over the mouse position, but a drag is still
					// started only by mouse button 0.
					Vector2 pC = (fingers > 0) ? Input.GetTouch( 0 ).position : (Vector2)Input.mousePosition;
					if( isPointInRT( pC, targetRect ) ) //do not rotate if tap was in menu cam (on the left)
					{
						rotate( pC, last );
					}

					// Updated even when the point is outside targetRect, so the first step back
					// inside is measured from the last outside point.
					last = pC;
				}
			}
		}


		bool isPointInRT( Vector2 point, Rect rt )
		{
			// Converts the normalized viewport rect to pixels: with x 0.25 and width 0.75 on a
			// 1000 px wide screen, the tracked area spans 250 to 1000.
			float x = rt.x * Screen.width;
			float y = rt.y * Screen.height;
			float w = rt.width * Screen.width;
			float h = rt.height * Screen.height;

			Rect rr = new Rect( x, y, w, h );

			return rr.Contains( point );
		}


		void rotate( Vector2 curPos, Vector2 old )
		{
			// The sentinel has x at -10000, so the first frame after a reset produces no rotation.
			if( old.x < 0 )
				return;

			Vector3 rot = curPos - old;

			// Vertical movement becomes the first event argument (pitch), and horizontal movement,
			// negated, the second: a 20 px upward move with sensity 0.15 gives a pitch of 3.
			float yawLeftRight = rot.y * sensity; //pitch up down

			if( OnRotation != null )
				OnRotation.Invoke( validate( yawLeftRight ), -rot.x * sensity );
		}


		/// <summary>
		/// Keeps the overall pitch angle out of the range between 90 and 270
		/// Overflow is possible in upper or lower extrem values because this function is called frequently
		/// </summary>
		/// <returns>The pitch change, 0 if it would end inside the blocked range.</returns>
		/// <param name="touchPitchUpDown">pitch up down.</param>

		float validate( float touchPitchUpDown )
		{
			Vector3 euler = targetCam.transform.localRotation.eulerAngles;
			float value = euler.x + touchPitchUpDown;
			// eulerAngles lie in 0 to 360, so 85 plus 10 gives 95 and is blocked, while 355 plus 3
			// gives 358 and passes.
			if( value >= 90.0f && value <= 270.0f )
			{
				return 0f;
			}
			return touchPitchUpDown;
		}


		void resetLastPos()
		{
			last = new Vector2( -10000, -10000 ); //outside of screen region
		}
	}
}
