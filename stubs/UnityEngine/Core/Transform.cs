// Stand-in for UnityEngine.Transform, RectTransform and Space: parent/children, sibling order, TRS maths, plain rect maths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        internal Transform() { }

        internal static RectTransform replaceWithRect(GameObject go) {
            var old = go.transform;
            var rt = new RectTransform { parentT = old.parentT, children = old.children, localPos = old.localPos, localRot = old.localRot, localScl = old.localScl };
            rt.go = go;
            go.components[0] = rt;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            foreach (var c in rt.children) c.parentT = rt;
            old.destroyed = true;
            if (old.parentT != null) rt.localPosition = old.localPos;
            else rt.anchoredPosition = old.localPos; // no parent rect yet (a prefab's object): the position is the anchored one
            return rt;
        }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays) {
            if (p == parentT) return;
            for (var t = p; t != null; t = t.parentT) if (t == this) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = gameObject.activeInHierarchy;
            var oldParent = parentT;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays) {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(div(ws.x, ps.x), div(ws.y, ps.y), div(ws.z, ps.z));
            }
            Lifecycle.activeChanged(gameObject, was);
            Lifecycle.hierarchyChanged(this, oldParent);
        }

        static float div(float a, float b) { return b == 0 ? a : a / b; }

        public Transform GetChild(int index) { return children[index]; }
        public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }
        public void SetSiblingIndex(int index) {
            if (parentT == null) return;
            var list = parentT.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        // "a/b/c" relative to this transform; ".." goes up.
        public Transform Find(string n) {
            Transform t = this;
            foreach (var part in n.Split('/')) {
                if (part.Length == 0) continue;
                t = part == ".." ? t.parentT : t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public virtual Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        public Vector3 position {
            get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation {
            get { return parentT == null ? localRot : parentT.rotation * localRot; }
            set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p) {
            for (var t = this; t != null; t = t.parentT) p = t.localRot * Vector3.Scale(t.localScl, p) + t.localPosition;
            return p;
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p) {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            p = Quaternion.Inverse(localRot) * (p - localPosition);
            return new Vector3(div(p.x, localScl.x), div(p.y, localScl.y), div(p.z, localScl.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        // Both rotate in local space (Space.Self), as Unity's defaults.
        public void Rotate(float x, float y, float z) { localRot = localRot * Quaternion.Euler(x, y, z); }
        public void Rotate(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle, axis); }
        public void Rotate(float x, float y, float z, Space relativeTo) {
            if (relativeTo == Space.Self) Rotate(x, y, z); else rotation = Quaternion.Euler(x, y, z) * rotation;
        }

        public bool IsChildOf(Transform parent) {
            for (var t = this; t != null; t = t.parentT) if (t == parent) return true;
            return false;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;

        internal RectTransform() { }

        Vector2 parentSize() {
            var p = parentT as RectTransform;
            return p != null ? p.rect.size : new Vector2(Screen.width, Screen.height);
        }

        Vector2 parentMin() {
            var p = parentT as RectTransform;
            return p != null ? p.rect.min : Vector2.zero;
        }

        public Rect rect {
            get {
                var ps = parentSize();
                var size = Vector2.Scale(ps, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 anchorReference() {
            var ps = parentSize();
            var a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return parentMin() + Vector2.Scale(ps, a);
        }

        public override Vector3 localPosition {
            get { var r = anchorReference() + anchoredPosition; return new Vector3(r.x, r.y, localPos.z); }
            set { anchoredPosition = (Vector2)value - anchorReference(); localPos = value; }
        }

        public Vector3 anchoredPosition3D {
            get { return new Vector3(anchoredPosition.x, anchoredPosition.y, localPos.z); }
            set { anchoredPosition = value; localPos.z = value.z; }
        }

        public Vector2 offsetMin {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set {
                var o = value - offsetMin;
                sizeDelta -= o;
                anchoredPosition += Vector2.Scale(o, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set {
                var o = value - offsetMax;
                sizeDelta += o;
                anchoredPosition += Vector2.Scale(o, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            int i = (int)axis;
            var s = sizeDelta;
            s[i] = size - parentSize()[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = s;
        }

        public void GetWorldCorners(Vector3[] corners) {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }
    }
}
