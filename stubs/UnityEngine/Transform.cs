// Stand-in for the Unity engine: the Transform tree (every object's transform is a RectTransform, as on a UI canvas).
// Positions, rotations and scales are plain values. A child that a script reaches with GetChild(i) or Find(name) and
// that the scene list does not hold is made on the spot, as a scene or prefab would hold it: a template (inactive)
// under a list or panel, an active part under such a made child (see Engine.MakeChild).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 pos, scale = Vector3.one;
        Quaternion rot = Quaternion.identity;

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount { get { return children.Count; } }
        /// <summary>
        /// position and localPosition share one field here; in Unity, position is in world space
        /// and includes the parents.
        /// </summary>
        public Vector3 position { get { return pos; } set { pos = value; } }
        public Vector3 localPosition { get { return pos; } set { pos = value; } }
        public Quaternion rotation { get { return rot; } set { rot = value; } }
        public Quaternion localRotation { get { return rot; } set { rot = value; } }
        public Vector3 eulerAngles { get { return rot.eulerAngles; } set { rot = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return rot.eulerAngles; } set { rot = Quaternion.Euler(value); } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }
        /// <summary>
        /// These are fixed axes in this stub, whatever the rotation; Unity turns them by it.
        /// </summary>
        public Vector3 right { get { return Vector3.right; } }
        public Vector3 up { get { return Vector3.up; } }
        public Vector3 forward { get { return Vector3.forward; } }

        public void SetParent(Transform p) { SetParent(p, true); }
        /// <summary>
        /// worldPositionStays is ignored here; in Unity, true changes the local values to keep the
        /// world position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            bool before = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (before != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !before);
        }

        /// <summary>
        /// An index past the last child makes new children here; Unity throws.
        /// </summary>
        public Transform GetChild(int index)
        {
            while (children.Count <= index) Engine.MakeChild(this, children.Count.ToString());
            return children[index];
        }
        /// <summary>
        /// A missing name makes a child here; Unity returns null.
        /// </summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                t = t.children.FirstOrDefault(c => c.gameObject.name == part && !c.destroyed) ?? Engine.MakeChild(t, part);
            return t;
        }
        public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(System.Math.Max(0, System.Math.Min(index, parentT.children.Count)), this);
        }

        public void Rotate(Vector3 eulers) { eulerAngles = eulerAngles + eulers; }
        public void Rotate(Vector3 axis, float angle) { eulerAngles = eulerAngles + axis * angle; }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 eulers, Space relativeTo) { Rotate(eulers); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z)); }
        public void RotateAround(Vector3 point, Vector3 axis, float angle) { Rotate(axis, angle); }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in children.ToList()) foreach (var d in c.SelfAndDescendants()) yield return d;
        }
        internal string Path() { return parentT == null ? gameObject.name : parentT.Path() + "/" + gameObject.name; }
    }

    public enum Space { World, Self }

    public sealed partial class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition, anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f), offsetMin, offsetMax;
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
    }
}
