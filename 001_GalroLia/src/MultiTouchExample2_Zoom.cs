/*
 * Scales this object while two fingers pinch. When MultitouchHandler reports the second finger,
 * OnGesture subscribes to the combination of fingers 0 and 1, and each change adds the gesture's
 * SizeDelta times scaleFactor to localScale through addTo. Each change also updates a rectangle
 * and finger positions that OnDrawGizmos draws in the editor.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[RequireComponent(typeof(MultitouchHandler))]
public class MultiTouchExample2_Zoom : MonoBehaviour {
	public float scaleFactor = 1f;

	void OnEnable () {
		GetComponent<MultitouchHandler>().OnFingerAdded += OnGestureStart;
	}
	void OnDisable () {
		GetComponent<MultitouchHandler>().OnFingerAdded -= OnGestureStart;
	}

	void OnGestureStart (int touchCount, MultitouchHandler sender) {
		// Only the arrival of the second finger starts a gesture; later fingers are ignored here.
		if(touchCount != 2) return;
		sender.GetFingerCombination(0, 1).OnChange += OnGesture;
	}
	void OnGesture ( MultitouchHandler.Gesture gesture, MultitouchHandler.FingerCombination sender) {
		transform.localScale = transform.localScale.addTo( gesture.SizeDelta * scaleFactor );
		calcDebugUiValues(gesture, sender);
	}

	Vector2 rectSize = Vector2.one * 2;
	Vector2 skewedRectSize = Vector2.one;
	Vector2 rectPos = Vector2.zero;
	List<Vector3> FingerPositions = new List<Vector3>();
	void calcDebugUiValues(MultitouchHandler.Gesture gesture, MultitouchHandler.FingerCombination sender)
	{
		// rectSize accumulates across changes and holds the product of every SizeDelta received so
		// far.
		rectSize *= gesture.SizeDelta;
		FingerPositions = sender.Fingers.Select(x => Camera.main.ScreenToWorldPoint(x.Data.position)).ToList();
		// The rectangle is skewed by the tangent of the gesture angle: at 45 degrees the factor is
		// 1 and the size is unchanged, and at about 63.4 degrees it is 2, halving x and doubling
		// y.
		float scewFactor = Mathf.Tan(gesture.Angle * Mathf.Deg2Rad);
		skewedRectSize = new Vector2(rectSize.x / scewFactor, rectSize.y * scewFactor);
		// Center movement is divided by 50 before it moves the drawn rectangle.
		rectPos += gesture.CenterDelta / 50;
	}

	#region Methods

	//The following part is purely for debugging. So we can see the information we are calculating in the editor
	public void OnDrawGizmos () {
		// Draw angle and rectangle height
		Gizmos.color = Color.red;
		Gizmos.DrawCube(rectPos, skewedRectSize);

		// Draw finger locations
		Gizmos.color = Color.blue;
		foreach (var pos in FingerPositions) {
			// Each sphere is drawn one unit along world forward from its finger's world point.
			Gizmos.DrawSphere(pos + Vector3.forward, 0.5f);
		}
	}

	#endregion
}
