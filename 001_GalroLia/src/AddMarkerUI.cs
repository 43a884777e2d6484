/*
 * Connects the Capture and Switch marker buttons to UnityEvents assigned in the Inspector. The
 * button OnClick handlers call these methods, and the actions that actually run are configured per
 * scene.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Allows assigning events to the Capture and Switch marker buttons
/// </summary>
public class AddMarkerUI : MonoBehaviour {
    public UnityEvent CaptureEvent; //Event assigned to the Capture Marker button
    public UnityEvent SwitchEvent; //Event assigned to the Switch Marker button

    /// <summary>
    /// Capture Marker button method
    /// </summary>
    public void CaptureMarkerUI() {
        // Skips the call when the event field was never serialized or was set to null from code.
        if (CaptureEvent != null) {
            CaptureEvent.Invoke(); //Invoke Capture Marker button events
        }
    }

    /// <summary>
    /// Switch Marker button method
    /// </summary>
    public void SwitchMarkerUI() {
        if (SwitchEvent != null) {
            SwitchEvent.Invoke(); //Invoke Switch Marker button events 
        }
    }
}
