using UnityEngine;

namespace UcCamera
{
    /// <summary>
    /// The viewer rig: the head gets the tracker/gyro rotation and carries the main camera, which carries the
    /// camera background plane (created on first use) at distOfCamToBg in front of it.
    /// </summary>
    public static class UserHead
    {
        public static float distOfCamToBg = 100f;

        private static GameObject head;
        private static Camera cam;
        private static GameObject bg;
        private static float defaultFov;

        public static GameObject gameObject
        {
            get
            {
                if (head == null)
                {
                    cam = Camera.main;
                    if (cam == null)
                    {
                        GameObject camGo = new GameObject("Main Camera");
                        camGo.tag = "MainCamera";
                        cam = camGo.AddComponent<Camera>();
                    }
                    defaultFov = cam.fieldOfView;
                    if (cam.transform.parent != null)
                    {
                        head = cam.transform.parent.gameObject;
                    }
                    else
                    {
                        head = new GameObject("UserHead");
                        head.transform.position = cam.transform.position;
                        cam.transform.SetParent(head.transform, true);
                    }
                }
                return head;
            }
        }

        public static Transform transform { get { return gameObject.transform; } }

        public static GameObject mainCamera
        {
            get
            {
                if (cam == null)
                {
                    head = null; // camera gone: find or build the rig again
                }
                return gameObject != null ? cam.gameObject : null;
            }
        }

        public static GameObject arBackground
        {
            get
            {
                if (bg == null)
                {
                    bg = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    bg.name = "ARBackground";
                    Object.Destroy(bg.GetComponent<Collider>()); // must not catch clicks meant for the scene
                    bg.transform.SetParent(mainCamera.transform, false);
                    bg.transform.localPosition = new Vector3(0, 0, distOfCamToBg);
                    bg.transform.localRotation = Quaternion.identity;
                }
                return bg;
            }
        }

        public static bool hasArBackgroundCreated()
        {
            return bg != null;
        }

        /// <summary>
        /// Sets the field of view of the cameras of the head (also a stereo camera) back to the default one
        /// </summary>
        public static void resetVirtualCamFovs()
        {
            GameObject h = gameObject;
            foreach (Camera c in h.GetComponentsInChildren<Camera>())
            {
                c.fieldOfView = defaultFov;
            }
        }
    }
}
