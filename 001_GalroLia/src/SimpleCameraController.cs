/*
 * Rotates the view while mouse button 0 is held. If Start finds a RotationFuser on the same
 * object, pitch and yaw values are passed to it; otherwise this transform is turned directly.
 * Enabling also adds a ZoomableV2 component when zooming is allowed.
 */
using UnityEngine;
using UnityEngine.Events;
using UcInput;

/// <summary>
/// Used for rotation only
/// </summary>
public class SimpleCameraController : MonoBehaviour
{
	public event UnityAction< float, float > OnRotation;

	public bool allowRotation = true;
	public float horizontalSpeed = 2.0f;
	public float verticalSpeed = 2.0f;
	public bool allowZooming = true;
	public bool allowMoving = true;

	bool useRotFuser;

	bool rotating;
	Vector2 origin;


	void OnEnable()
	{
		if( allowZooming && GetComponent< ZoomableV2 >() == null )
			gameObject.AddComponent< ZoomableV2 >();
	}


	void Start()
	{
		RotationFuser fuser = GetComponent< RotationFuser >();

		resetOrigin();

		if( fuser != null )
		{
			useRotFuser = true;
			OnRotation += fuser.OnTouchRotationUpdate;
		}
		else
		{
			Debug.LogWarning( "Found NO rotation fusion component, will pass rotation values directly to the cameras tranform" );
		}
	}


	void Update()
	{
		if( allowRotation )
		{
			if( Input.GetMouseButtonDown( 0 ) )
			{
				origin = Input.mousePosition;
				rotating = true;
			}

			if( Input.GetMouseButtonUp( 0 ) )
			{
				rotating = false;
			}

			if( rotating )
			{
				// The offset is taken from the press point, not from the previous frame, so
				// holding the mouse still away from where it was pressed keeps rotating at a
				// steady rate.
				rotate( Input.mousePosition, origin );
			}
		}
	}


	void rotate( Vector2 curPos, Vector2 origin )
	{
		if( origin.x < 0 )
			return;
		// The screen offset is converted as if it were a point, so with a full-screen main camera
		// a 100 px move on a 1000 px wide screen gives 0.1, which with speed 2 becomes 0.2 per
		// frame.
		Vector3 pos = Camera.main.ScreenToViewportPoint( curPos - origin );

		if( useRotFuser && OnRotation != null )
		{
			// The fuser receives pitch first and yaw second, with signs opposite to the direct
			// path below.
			OnRotation.Invoke( pos.y * verticalSpeed, -pos.x * horizontalSpeed );
		}
		else
		{
			// Pitch turns about the object's own right axis and yaw about world up.
			transform.RotateAround( transform.position, transform.right, -pos.y * verticalSpeed );
			transform.RotateAround( transform.position, Vector3.up, pos.x * horizontalSpeed );
		}
	}


	void resetOrigin()
	{
		origin = new Vector2( -10000, -10000 ); //outside of screen region
	}
}
