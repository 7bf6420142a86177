// Stand-in for the Unity Transform and RectTransform: a parent/child hierarchy with sibling order,
// local/world position (world = sum of the local positions), scale, rotation, and a simple rect model
// (size = parent size * (anchorMax - anchorMin) + sizeDelta, pivot at the centre, no layout engine).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [System.NonSerialized] internal Transform parentTransform;
        [System.NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// This is a plain field that is not combined with the parent's rotation, and position
        /// ignores both it and scale, whereas Unity's rotation is the world rotation.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            var g = gameObject;
            bool was = g.activeInHierarchy;
            var world = position;
            Attach(p);
            if (worldPositionStays) position = world;
            GameObject.ActiveChanged(g, was);
        }

        internal void Attach(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        /// <summary>
        /// A root transform always reports index 0 here, and SetSiblingIndex leaves it where it is,
        /// whereas Unity orders root objects among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }

        Vector2 Size => parentTransform is RectTransform p
            ? new Vector2(p.Size.x * (anchorMax.x - anchorMin.x), p.Size.y * (anchorMax.y - anchorMin.y)) + sizeDelta
            : sizeDelta;

        public Rect rect { get { var s = Size; return new Rect(-s.x / 2, -s.y / 2, s.x, s.y); } }

        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta / 2;
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += d / 2; }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = parentTransform is RectTransform p ? p.Size : Vector2.zero;
            if (axis == Axis.Horizontal) sizeDelta.x = size - ps.x * (anchorMax.x - anchorMin.x);
            else sizeDelta.y = size - ps.y * (anchorMax.y - anchorMin.y);
        }
    }
}
