using UcInput;
using UnityEngine;

namespace UcCamera
{
	[System.Obsolete("Use CameraAdjustment script instead", true)]
	public class BackgroundAdjustment : MonoBehaviour
	{
		public float zoomSensitivity = 50f;
		public float moveSensitivity = .5f;
		public KeyCode zoomInKey = KeyCode.Q;
		public KeyCode zoomOutKey = KeyCode.E;

		public KeyCode moveUpKey = KeyCode.W;
		public KeyCode moveDownKey = KeyCode.S;
		public KeyCode moveLeftKey = KeyCode.A;
		public KeyCode moveRightKey = KeyCode.D;

		private GameObject bgPlane;
		private float maxZoomIn;
		private float maxZoomOut;

		private float zoomTouchSensitivity = .02f;
		private float moveTouchSensitivity = .05f;

		private SingleFingerTouchGestures touchgestures;
		private TwoFingerPinchSpreadGesture pinchSpreadGesture;

		public static BackgroundAdjustment instance(bool createIfNull)
		{
			if (!createIfNull)
				return UserHead.mainCamera.GetComponent <BackgroundAdjustment>();

			return UserHead.mainCamera.aEx_GetOrAddComponent<BackgroundAdjustment>();
		}

		void OnEnable()
		{
			EventBus.AddEventListener<TwoFingerPinchSpreadGesture>(this, "two finger pinch spread gesture started", setTwoFingerPinchSpreadRef);
			EventBus.AddEventListener<SingleFingerTouchGestures>(this, "single finger touch gestures started", setSingleFingerTouchGestureRef);
		}

		void OnDisable()
		{
			if (pinchSpreadGesture != null)
				pinchSpreadGesture.OnPinchSpread.RemoveListener(zoom);
			if (touchgestures != null)
			{ 
				touchgestures.OnWipeFromBottom.RemoveListener(moveUp);
				touchgestures.OnWipeFromTop.RemoveListener(moveDown);
				touchgestures.OnWipeFromRight.RemoveListener(moveLeft);
				touchgestures.OnWipeFromLeft.RemoveListener(moveRight);
			}

			EventBus.RemoveAllEventListeners(this);
		}

		void setTwoFingerPinchSpreadRef(TwoFingerPinchSpreadGesture scriptRef)
		{
			pinchSpreadGesture = scriptRef;
			pinchSpreadGesture.OnPinchSpread.AddListener(zoom); 
		}

		void setSingleFingerTouchGestureRef(SingleFingerTouchGestures scriptRef)
		{
			touchgestures = scriptRef;
			touchgestures.OnWipeFromBottom.AddListener(moveUp);
			touchgestures.OnWipeFromTop.AddListener(moveDown);
			touchgestures.OnWipeFromRight.AddListener(moveLeft);
			touchgestures.OnWipeFromLeft.AddListener(moveRight);
		}

		void Start()
		{
			bgPlane = ARBackground.instance(true).gameObject;

			maxZoomIn = Camera.main.nearClipPlane + 10;
			maxZoomOut = Camera.main.farClipPlane - 10;
		}

		void Update() 
		{
			// zoom in
			if (Input.GetKeyDown(zoomInKey))
			{
				if (bgPlane.transform.localPosition.z - zoomSensitivity > maxZoomIn)
					moveBackgroundCamera(new Vector3(0, 0, -zoomSensitivity));
			}
			// zoom out
			else if (Input.GetKeyDown(zoomOutKey))
			{
				if (bgPlane.transform.localPosition.z + zoomSensitivity < maxZoomOut)
					moveBackgroundCamera(new Vector3(0, 0, zoomSensitivity));
			}
			// move up
			else if (Input.GetKeyDown(moveUpKey))
			{
					moveBackgroundCamera(new Vector3(0, moveSensitivity, 0));
			}
			// move down
			else if (Input.GetKeyDown(moveDownKey))
			{
				moveBackgroundCamera(new Vector3(0, -moveSensitivity, 0));
			} 
			// move left
			else if (Input.GetKeyDown(moveLeftKey))
			{
				moveBackgroundCamera(new Vector3(-moveSensitivity, 0, 0));
			} 
			// move right
			else if (Input.GetKeyDown(moveRightKey))
			{
				moveBackgroundCamera(new Vector3(moveSensitivity, 0, 0));
			} 
		}

		void zoom(float delta)
		{
			if(bgPlane.transform.localPosition.z + delta * zoomSensitivity * zoomTouchSensitivity > maxZoomIn &&
				bgPlane.transform.localPosition.z + delta * zoomSensitivity * zoomTouchSensitivity < maxZoomOut)
				moveBackgroundCamera(new Vector3(0, 0, delta * zoomSensitivity * zoomTouchSensitivity));
		}

		void moveUp(Vector2 from, Vector2 to)
		{
			moveBackgroundCamera(new Vector3(0, Vector2.Distance(from, to) * moveSensitivity * moveTouchSensitivity, 0));
		}

		void moveDown(Vector2 from, Vector2 to)
		{
			moveBackgroundCamera(new Vector3(0, -Vector2.Distance(from, to) * moveSensitivity * moveTouchSensitivity, 0));
		}

		void moveLeft(Vector2 from, Vector2 to)
		{
			moveBackgroundCamera(new Vector3(-Vector2.Distance(from, to) * moveSensitivity * moveTouchSensitivity, 0, 0));
		}

		void moveRight(Vector2 from, Vector2 to)
		{
			moveBackgroundCamera(new Vector3(Vector2.Distance(from, to) * moveSensitivity * moveTouchSensitivity, 0, 0));
		}

		void moveBackgroundCamera(Vector3 positionDelta)
		{
			bgPlane.transform.localPosition = new Vector3(
				bgPlane.transform.localPosition.x + positionDelta.x,
				bgPlane.transform.localPosition.y + positionDelta.y,
				bgPlane.transform.localPosition.z + positionDelta.z);
		}
	}
}
