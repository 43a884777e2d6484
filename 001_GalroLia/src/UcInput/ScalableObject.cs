/*
 * Scales this object's transform uniformly from two inputs. The mouse scroll wheel is polled each
 * frame. A two-finger pinch gesture is also used: its OnPinchSpread event is subscribed to
 * touchScale when the component is enabled and unsubscribed when it is disabled.
 */
using UnityEngine;

namespace UcInput
{
	/// <summary>
	/// Scales the transform according to input mouse wheel and/or two finger pinch gesture
	/// </summary>
	public class ScalableObject : MonoBehaviour
	{
		const string SCROLL_WHEEL = "Mouse ScrollWheel";

		/// <summary>
		/// Scaling of a scroll mouse event
		/// </summary>
		public float sensitivityScaleMouse = 1f;

		/// <summary>
		/// Used for two finger pinch spread. Updated when control is enabled by singleton
		/// </summary>
		TwoFingerPinchSpreadGesture pinchSpreadGesture;

		/// <summary>
		/// Scaling of a two touch gesture
		/// </summary>
		public float sensitivityScaleTouch = .1f;


		void OnEnable()
		{
			//we need to always know the pinch spread gesture instance because it is null after losing focus
			setTwoFingerPinchSpreadRef( TwoFingerPinchSpreadGesture.instance( true ) );
		}


		void OnDisable()
		{
			// Unsubscribes while the gesture instance exists, enabled or not.
			if( pinchSpreadGesture != null )
				pinchSpreadGesture.OnPinchSpread.RemoveListener( touchScale );

			EventBus.RemoveAllEventListeners( this );
		}


		void Update()
		{
			if( Input.GetAxis( SCROLL_WHEEL ) != 0f )
			{
				// Positive wheel values grow the object and negative ones shrink it; with
				// sensitivityScaleMouse at 1, a wheel value of 0.1 adds 0.1 to each axis.
				scale( Input.GetAxis( SCROLL_WHEEL ) * sensitivityScaleMouse );
			}
		}


		/// <summary>
		/// Sets the ref from singleton behavior
		/// </summary>
		/// <param name="scriptRef">Script reference.</param>
		void setTwoFingerPinchSpreadRef( TwoFingerPinchSpreadGesture scriptRef )
		{
			// Kept so OnDisable can unsubscribe from the same instance.
			pinchSpreadGesture = scriptRef;

			//not nice but one time: register to the other handler
			pinchSpreadGesture.OnPinchSpread.AddListener( touchScale );
		}


		void touchScale( float deltaMagnitudeDiff )
		{
			scale( deltaMagnitudeDiff * sensitivityScaleTouch );
		}


		void scale( float val )
		{
			// The amount is added, not multiplied, so a scale of (2,1,1) plus 0.1 becomes
			// (2.1,1.1,1.1) and the proportions change.
			Vector3 newScale = transform.localScale + new Vector3( val, val, val );
			if( val < 0f && ( newScale.x <= 0f || newScale.y <= 0f || newScale.z <= 0f ) )
				return;
			transform.localScale = newScale;
		}
	}
}
