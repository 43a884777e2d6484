/*
 * Reports the world point where a click hits this object's collider, but only for quick clicks
 * that are not over UI. It is marked obsolete with the error flag set, so any code that references
 * it no longer compiles.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UC;

[System.Obsolete("Use OnClickCommand (with PointerEventData.pointerCurrentRaycast.worldPosition in callback) instead", true)]
public class DetectClick : MonoBehaviour, IPointerDownHandler, IPointerClickHandler {
	Collider coll;
	float mouseDown;
	public float maxClickDuration = 0.2f;
	public event UnityAction<Vector3> clickCallback;

	void Start() {
		coll = GetComponent<Collider>();
	}

	public void OnPointerDown(PointerEventData eventData) {
		onDown();
	}

	public void OnPointerClick(PointerEventData eventData) {
		onClick(eventData.position);
	}

	void onDown() {
		mouseDown = Time.realtimeSinceStartup;
	}

	void onClick(Vector3 clickPos) { 
		Debug.LogWarning("onClick with clickPos=" + clickPos);
		// With the default of 0.2, a press held for 0.3 seconds before release is ignored as not
		// being a click.
		if (Time.realtimeSinceStartup - mouseDown <= maxClickDuration && !EventSystem.current.IsPointerOverGameObject()) {
			var ray = Camera.main.ScreenPointToRay(clickPos);
			RaycastHit hit;
			if (coll.Raycast(ray, out hit, 500f)) {
				if (clickCallback != null) {
					clickCallback(hit.point);
				}
			}

		}
	}
}
