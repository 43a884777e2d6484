/*
 * Stand-in for the multitouch component that MultiTouchExample2_Zoom is written against: tracks the fingers
 * (pointers) pressed on this object and reports, for a pair of them, the change of their distance (relative to the
 * screen height), the angle of the line between them and the move of their centre (in pixels).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MultitouchHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public event Action<int, MultitouchHandler> OnFingerAdded;

    private readonly List<Finger> fingers = new List<Finger>();
    private readonly Dictionary<int, FingerCombination> combinations = new Dictionary<int, FingerCombination>();

    void OnEnable()
    {
        this.setupForInputSystemIfNeeded();
    }

    public FingerCombination GetFingerCombination(int a, int b)
    {
        FingerCombination c;
        if (!combinations.TryGetValue(a * 100 + b, out c))
        {
            c = combinations[a * 100 + b] = new FingerCombination(this, a, b);
        }
        return c;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        fingers.Add(new Finger() { Data = eventData });
        if (OnFingerAdded != null)
        {
            OnFingerAdded(fingers.Count, this);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        fingers.RemoveAll(f => f.Data.pointerId == eventData.pointerId);
        // the finger indices changed, so the old combinations are void
        combinations.Clear();
    }

    public void OnDrag(PointerEventData eventData)
    {
        var finger = fingers.Find(f => f.Data.pointerId == eventData.pointerId);
        if (finger != null)
        {
            finger.Data = eventData;
        }
        foreach (var c in new List<FingerCombination>(combinations.Values))
        {
            c.update();
        }
    }

    public class Finger
    {
        public PointerEventData Data;
    }

    public class Gesture
    {
        public float SizeDelta;
        public float Angle;
        public Vector2 CenterDelta;
    }

    public class FingerCombination
    {
        public event Action<Gesture, FingerCombination> OnChange;

        private readonly MultitouchHandler handler;
        private readonly int a, b;
        private float lastSize;
        private Vector2 lastCenter;
        private bool hasLast;

        public FingerCombination(MultitouchHandler handler, int a, int b)
        {
            this.handler = handler;
            this.a = a;
            this.b = b;
        }

        public IEnumerable<Finger> Fingers
        {
            get { return new[] { handler.fingers[a], handler.fingers[b] }; }
        }

        internal void update()
        {
            if (Math.Max(a, b) >= handler.fingers.Count)
            {
                return;
            }
            Vector2 p0 = handler.fingers[a].Data.position, p1 = handler.fingers[b].Data.position;
            float size = Vector2.Distance(p0, p1);
            var center = (p0 + p1) / 2;
            if (hasLast && OnChange != null)
            {
                OnChange(new Gesture() {
                    SizeDelta = (size - lastSize) / Screen.height,
                    Angle = Mathf.Atan2(Mathf.Abs(p1.y - p0.y), Mathf.Abs(p1.x - p0.x)) * Mathf.Rad2Deg,
                    CenterDelta = center - lastCenter
                }, this);
            }
            lastSize = size;
            lastCenter = center;
            hasLast = true;
        }
    }
}
