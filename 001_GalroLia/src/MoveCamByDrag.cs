/*
 * Pans the attached camera across the horizontal plane while the chosen mouse button is held, then
 * clamps its x and z into a rectangle centred on its starting position. Start records that
 * position, setBounds derives the rectangle from it, and LateUpdate moves and clamps each frame;
 * dragging is skipped while two or more touches are down.
 */
using UnityEngine;




public class MoveCamByDrag : MonoBehaviour
{
    private const float SENSITIVITY_DESKTOP = 0.04f;
    private const float SENSITIVITY_ANDROID = 0.02f;

    [Range(1, 3)]
    public int dragMouseButton = 0;

    public float dragSensitivity = SENSITIVITY_DESKTOP;

    private Camera cam;
    private Vector3 initalPos;
    private Vector3 lowerBounds;
    private Vector3 upperBounds;
    private Vector3 origin ;

	void OnEnable()
	{
        cam = GetComponent<Camera>();
    }

    void Start()
    {
        initalPos = transform.position;
    }

    /// <summary>
    /// Takes the full width along x and depth along z; e.g. 10 and 6 allow ±5 and ±3 around the
    /// start. Until it is called both bounds are zero vectors, so clamping pins x and z to 0.
    /// </summary>
    public void setBounds(float x, float y)
    {
        lowerBounds = initalPos - new Vector3(x / 2, 0, y / 2);
        upperBounds = initalPos + new Vector3(x / 2, 0, y / 2);
    }

    void LateUpdate()
    {
        if (Input.touchCount < 2)
        {
            if (Input.GetMouseButton(dragMouseButton))
            {
                move();
                checkBounds();
            }
        }
    }

    private void move()
    {
        // Wider fields of view pan faster: the step per frame is deltaTime × dragSensitivity ×
        // fieldOfView.
        float dynamicSensitivty = cam.fieldOfView;

        Vector3 direction = new Vector3(0, 0, 0);

        // Subtracting makes the scene follow the pointer: dragging right moves the camera left.
        direction.x -= Input.GetAxis("Mouse X") * dragSensitivity;
        direction.z -= Input.GetAxis("Mouse Y") * dragSensitivity;

        Vector3 pos = transform.position;
        Vector3 dest = pos;
        dest.x += direction.x;
        dest.z += direction.z;
        if (pos != dest)
        {
            // MoveTowards caps the step so the camera never passes dest.
            transform.position = Vector3.MoveTowards(pos, dest, Time.deltaTime * dragSensitivity * dynamicSensitivty);
        }
    }

    private void checkBounds()
    {
        Vector3 v3 = transform.position;
        v3.x = Mathf.Clamp(v3.x, lowerBounds.x, upperBounds.x);
        v3.z = Mathf.Clamp(v3.z, lowerBounds.z, upperBounds.z);
        transform.position = v3;
    }
}
