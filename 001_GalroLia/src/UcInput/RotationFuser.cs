/*
 * Combines a gyroscope orientation with accumulated touch angles and writes the result to a camera
 * transform every frame. Touch deltas arrive through OnTouchRotationUpdate and are added to
 * running pitch and yaw sums; gyro quaternions arrive through OnGyroRotationUpdate. Update
 * converts the gyro rotation to Euler angles, adds the sums and sets localRotation. Enabling picks
 * the target transform, and disabling or destroying this component also switches off or removes
 * the gyro and touch input components.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi.Util;


namespace UcInput
{

#pragma warning disable 1591

	public class RotationFuser : MonoBehaviour
	{
		public Quaternion gyroRotation;
		public float touchPitchUpDown;
		public float touchRollLeftRight;
		public Action< float, float > onRotatedCallback;
		public bool blockPitchUpDown;

		bool atLeastOneEvent;

		Transform targetTransform;


		public static RotationFuser instance( bool createIfNull )
		{
			if( !createIfNull )
			{
				return UcCamera.UserHead.gameObject.GetComponent< RotationFuser >();
			}
			
			return UcCamera.UserHead.gameObject.aEx_GetOrAddComponent< RotationFuser >();
		}


		public void OnEnable()
		{
			// With an external main camera the component turns itself off outside the editor; in
			// the editor it only logs and keeps running.
			if( VRHelper.IsExternalMainCam )
			{
				if( !SystemHelper.isRunningInUnityEditor() )
				{
					Debug.LogWarning( "externalVrInputEnabled, no need to use RotationFuser, will disable it", gameObject );
					enabled = false;
					return;
				}
				else
				{
					Debug.LogError( "In production would now disable " + this, gameObject );
				}
			}

			// Deferred by one frame because the gyro and touch components may be re-enabled later
			// in this same frame; the check looks on this object first, then on the user head.
			this.execOnNextFrame( () =>
			{
				if( GetComponent< GyroControllerV3 >() == null && GetComponent< RotationByTouchV2 >() == null )
				{
					//both not in use
					bool bothNotFound = GyroControllerV3.instance( false ) == null && RotationByTouchV2.instance( false ) == null;
					if( bothNotFound )
					{
						Debug.LogError( "RotationFuser active but both GyroController and RotationByTouchV2 not found!" );
					}
				}
			}); //the other components may be reactivate on this frame first also

			// Uses this object's own transform when it carries a camera, and otherwise falls back
			// to the user head.
			if( targetTransform == null && GetComponent< Camera >() != null )
			{
				targetTransform = transform; //the fuser gameo is the camera itself
			}

			if( targetTransform == null )
			{
				targetTransform = UcCamera.UserHead.transform;
			}
		}


		public void OnDisable()
		{
			GyroControllerV3.instance( false ).aEx_setEnabled( false );
			RotationByTouchV2.instance( false ).aEx_setEnabled( false );
		}


		internal void OnGyroRotationUpdate( Quaternion rotation )
		{
			atLeastOneEvent = true;
			this.gyroRotation = rotation;
		}


		public void OnDestroy()
		{
			gameObject.aEx_RemoveComponent< GyroControllerV3 >( true );
			gameObject.aEx_RemoveComponent< RotationByTouchV2 >( true );
		}


		public void resetTouchRotation()
		{
			touchPitchUpDown = 0;
			touchRollLeftRight = 0;
			OnTouchRotationUpdate( 0, 0 );
			// OnTouchRotationUpdate sets the flag, so clearing it must come after that call.
			atLeastOneEvent = false; //> onrotation event is broadcasted but we want to reset to not registered yet
		}


		internal void OnTouchRotationUpdate( float touchPitchUpDown, float touchRollLeftRight )
		{
			// The callback receives the raw per-event deltas, before they are added to the sums.
			onRotatedCallback.InvokeIfNotNull( touchPitchUpDown, touchRollLeftRight );

			atLeastOneEvent = true;

			this.touchPitchUpDown += touchPitchUpDown;
			this.touchRollLeftRight += touchRollLeftRight;
			WrapAngle( ref this.touchPitchUpDown );
			WrapAngle( ref this.touchRollLeftRight );

			// A default Quaternion has all four components at zero, which is not a valid rotation;
			// replacing it with identity lets Update run before any gyro data arrives.
			if( gyroRotation.w == 0 )
			{
				gyroRotation = Quaternion.identity;
			}
		}


		/// <summary>
		/// Shifts by a single turn only: 365 becomes 5 and -370 becomes -10. It runs after every
		/// small delta, which keeps the sums near -360 to 360.
		/// </summary>
		static void WrapAngle( ref float angle )
		{
			if( angle < -360F )
				angle += 360F;
			if( angle > 360F )
				angle -= 360F;
		}


		void Update()
		{
			Vector3 rotationEuler = gyroRotation.eulerAngles;
			if( !blockPitchUpDown )
				rotationEuler.x += touchPitchUpDown;
			// The second sum is added to the y axis, so it turns the view left and right around
			// the vertical axis.
			rotationEuler.y += touchRollLeftRight;
			targetTransform.localRotation = Quaternion.Euler( rotationEuler );
		}
	}
}
