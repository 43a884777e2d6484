/*
 * Lets the user drag this object with the mouse at a constant depth from the main camera,
 * optionally locking any of the x, y and z axes. Pressing records the screen depth and the offset
 * between object and pointer and disables the camera's MoveCamByDrag so the view does not pan
 * along; dragging projects the pointer back into the world at that depth; releasing re-enables the
 * camera drag. manualOnMouseDown repeats the press setup for callers that start a drag themselves.
 */
using UnityEngine;


using System;



[ObsoleteAttribute("Not necessary anymore", true)]
public class MoveGameObjectByDrag : MonoBehaviour
{
    public const float longPressMinTimeInS = 0.1f;
    public const float longPressMaxDragDelta = 0.02f;

    private float timeStart;

    public bool allowXdrag = true;
    public bool allowYdrag = true;
    public bool allowZdrag = true;

    private Vector3 startPos;
    private Vector3 screenPos;
    private Vector3 dist;
    private Vector3 fixedCoordinates;
    private MoveCamByDrag camMove;
    /// <summary>
    /// Set by OnEnable and OnDisable so the mouse callbacks ignore input while the component is
    /// disabled.
    /// </summary>
    private bool isEnabled;

	
	
	void Start()
    {
        camMove = Camera.main.GetComponent<MoveCamByDrag>();
    }

    void OnEnable()
    {
        isEnabled = true;
    }

    void OnDisable()
    {
        isEnabled = false;
    }

    /// <summary>
    /// Unlike OnMouseDown it does not check isEnabled.
    /// </summary>
    public void manualOnMouseDown()
    {
        timeStart = Time.realtimeSinceStartup;
        startPos = gameObject.transform.position;
        if (camMove != null)
        {
            camMove.enabled = false;
        }
        screenPos = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        // The offset keeps the grabbed point under the pointer instead of snapping the object's
        // pivot to it.
        dist = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
        if (allowXdrag == false || allowYdrag == false || allowZdrag == false)
        {
            // Locked axes keep their value from the press and free axes hold 0; e.g. with only y
            // locked at 2, fixedCoordinates is (0, 2, 0).
            fixedCoordinates = new Vector3(allowXdrag ? 0 : gameObject.transform.position.x, allowYdrag ? 0 : gameObject.transform.position.y, allowZdrag ? 0 : gameObject.transform.position.z);
        }

    }

	

    void OnMouseDown()
    {
        if (isEnabled)
        {
            timeStart = Time.realtimeSinceStartup;
            startPos = gameObject.transform.position;
            if (camMove != null)
            {
                camMove.enabled = false;
            }
            screenPos = Camera.main.WorldToScreenPoint(gameObject.transform.position);
            dist = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
            if (allowXdrag == false || allowYdrag == false || allowZdrag == false)
            {
                fixedCoordinates = new Vector3(allowXdrag ? 0 : gameObject.transform.position.x, allowYdrag ? 0 : gameObject.transform.position.y, allowZdrag ? 0 : gameObject.transform.position.z);
            }
        }
    }

    void OnMouseDrag()
    {
        if (isEnabled)
        {
            Vector3 pos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);
            Vector3 moveTo = Camera.main.ScreenToWorldPoint(pos) + dist;
            if (allowXdrag == false || allowYdrag == false || allowZdrag == false)
            {
                // Continuing the example, a target of (5, 7, 3) becomes (5, 2, 3).
                moveTo = new Vector3(allowXdrag ? moveTo.x : fixedCoordinates.x, allowYdrag ? moveTo.y : fixedCoordinates.y, allowZdrag ? moveTo.z : fixedCoordinates.z);
            }
            transform.position = moveTo;
        }
    }

    void OnMouseUp()
    {
        if (isEnabled && camMove != null)
        {
            camMove.enabled = true;
        }
    }

}
