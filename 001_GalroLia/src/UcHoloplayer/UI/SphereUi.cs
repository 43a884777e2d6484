using System.Collections.Generic;
using UnityEngine;

namespace UcHoloplayer.UI
{
    /// <summary>
    /// 3D menu for VR: places its items on a sphere around the viewer, in rings (the first at eye level, the next
    /// above and below it), every item facing the center
    /// </summary>
    public class SphereUi : MonoBehaviour
    {
        public float radius = 5f;
        public float degreesBetweenItems = 25f;

        public void createSphereUi(Queue<GameObject> items)
        {
            int itemsPerRing = Mathf.Max(1, (int)(360f / degreesBetweenItems));
            int i = 0;
            while (items.Count > 0)
            {
                GameObject item = items.Dequeue();
                if (item == null)
                {
                    continue;
                }
                int ring = i / itemsPerRing;
                int posInRing = i % itemsPerRing;
                // alternate right/left of the front and above/below eye level
                float yaw = (posInRing + 1) / 2 * degreesBetweenItems * (posInRing % 2 == 1 ? 1 : -1);
                float pitch = (ring + 1) / 2 * degreesBetweenItems * (ring % 2 == 1 ? -1 : 1);
                Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
                item.transform.SetParent(transform, false);
                item.transform.localPosition = rotation * (Vector3.forward * radius);
                item.transform.localRotation = rotation;
                i++;
            }
        }
    }
}
