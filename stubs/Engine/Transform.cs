/*
 * Stands in for the Unity engine: the hierarchy (parent, children in sibling order, Find by path)
 * and positions kept as plain values. Every game object carries a RectTransform, as UI objects do.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> Children = new List<Transform>();

        /// <summary>
        /// position and localPosition are unlinked here; in Unity, position is derived from
        /// localPosition through the parents, and setting either changes the other.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public int childCount
        {
            get { return Children.Count; }
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>
        /// worldPositionStays is ignored and no position changes on reparenting; Unity, when it is
        /// true, adjusts the local values to keep the world position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parentTransform == newParent)
                return;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null)
                parentTransform.Children.Remove(this);
            else
                PlayerLoop.RemoveRoot(gameObject);
            parentTransform = newParent;
            if (newParent != null)
                newParent.Children.Add(this);
            else if (!destroyed)
                PlayerLoop.AddRoot(gameObject);
            if (wasActive != gameObject.activeInHierarchy)
            {
                foreach (Transform t in Subtree().ToList())
                    t.gameObject.OnHierarchyActiveChanged(!wasActive);
            }
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.Children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        public void SetAsLastSibling()
        {
            if (parentTransform == null)
                return;
            parentTransform.Children.Remove(this);
            parentTransform.Children.Add(this);
        }

        internal IEnumerable<Transform> Subtree()
        {
            yield return this;
            foreach (Transform child in Children.ToList())
            {
                foreach (Transform t in child.Subtree())
                    yield return t;
            }
        }

        internal virtual void CopyValuesFrom(Transform source)
        {
            position = source.position;
            rotation = source.rotation;
            localPosition = source.localPosition;
            localScale = source.localScale;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                sizeDelta.x = size;
            else
                sizeDelta.y = size;
        }

        public Rect rect
        {
            // x and y are always zero and the size is sizeDelta; Unity offsets the rect by the
            // pivot and sizes it by the anchors as well.
            get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); }
        }

        internal override void CopyValuesFrom(Transform source)
        {
            base.CopyValuesFrom(source);
            RectTransform rectSource = (RectTransform)source;
            anchoredPosition = rectSource.anchoredPosition;
            sizeDelta = rectSource.sizeDelta;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The child's rect in the space of root: its rect moved by the local positions of the
        /// child and its parents up to root.
        /// </summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            float x = 0f, y = 0f;
            for (Transform t = child; t != null && t != root; t = t.parent)
            {
                x += t.localPosition.x;
                y += t.localPosition.y;
            }
            Rect rect = child is RectTransform rectTransform ? rectTransform.rect : new Rect();
            return new Bounds { min = new Vector3(x + rect.x, y + rect.y, 0f), max = new Vector3(x + rect.xMax, y + rect.y + rect.height, 0f) };
        }
    }
}
