/*
 * Stand-in for Unity's Transform, RectTransform and RectTransformUtility, written from the
 * plug-in's callers; no rotation. A transform's position is its parent's TransformPoint of its
 * localPosition (parent position + localPosition scaled by the parent's lossyScale). A
 * RectTransform keeps Unity's anchor model: its rect size is the parent rect's size times
 * (anchorMax - anchorMin) plus sizeDelta (just sizeDelta without a RectTransform parent), rect =
 * Rect(-pivot * size, size), and localPosition = the anchor reference point in the parent rect +
 * anchoredPosition (so anchoredPosition mirrors localPosition when the anchors and the parent's
 * pivot are centred, or without a RectTransform parent). A root Canvas in ScreenSpaceOverlay mode
 * spans the screen (Screen.width x Screen.height, its pivot at the matching screen point, scale 1).
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        Vector3 local;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localPosition
        {
            get => getLocal();
            set => setLocal(value);
        }

        internal virtual Vector3 getLocal() => local;
        internal virtual void setLocal(Vector3 value) => local = value;

        public Vector3 position
        {
            get => worldPosition();
            set
            {
                if (overlayRoot()) return;
                localPosition = (object)parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
            }
        }

        internal virtual Vector3 worldPosition() => (object)parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);

        internal virtual bool overlayRoot() => false;

        public Vector3 lossyScale
        {
            get
            {
                if (overlayRoot()) return Vector3.one;
                if ((object)parentTransform == null) return localScale;
                return scale(parentTransform.lossyScale, localScale);
            }
        }

        public Vector3 right => new Vector3(1f, 0f, 0f);

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        // The place among the parent's children (0 at the scene root).
        public int GetSiblingIndex() => (object)parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if ((object)parentTransform == null) return;
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent != null && parent.IsChildOf(this)) return;
            Vector3 world = position;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                Vector3 above = (object)parent == null ? Vector3.one : parent.lossyScale;
                localScale = divide(worldScale, above);
                position = world;
            }
            Engine.sync(gameObject);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; (object)t != null; t = t.parentTransform)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public Vector3 TransformPoint(Vector3 position) => worldPosition() + scale(lossyScale, position);

        public Vector3 InverseTransformPoint(Vector3 position) => divide(position - worldPosition(), lossyScale);

        internal static Vector3 scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        static float over(float a, float b) => b == 0f ? 0f : a / b;
        internal static Vector3 divide(Vector3 a, Vector3 b) => new Vector3(over(a.x, b.x), over(a.y, b.y), over(a.z, b.z));
    }

    [RequiresRect]
    public sealed class RectTransform : Transform
    {
        Vector2 anchored;
        float z;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get => anchored;
            set => anchored = value;
        }

        public Vector2 offsetMin
        {
            get => anchored - mul(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchored += mul(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchored + mul(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchored += mul(change, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = this.size();
                return new Rect(mul(pivot, size) * -1f, size);
            }
        }

        // Bottom left, top left, top right, bottom right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        Vector2 size()
        {
            if (overlayRoot()) return new Vector2(Screen.width, Screen.height);
            if (parentTransform is RectTransform parent) return mul(parent.size(), anchorMax - anchorMin) + sizeDelta;
            return sizeDelta;
        }

        // The point in the parent's rect that anchoredPosition is measured from.
        Vector2 anchorReference()
        {
            if (!(parentTransform is RectTransform parent)) return Vector2.zero;
            Rect area = parent.rect;
            Vector2 anchor = anchorMin + mul(anchorMax - anchorMin, pivot);
            return area.min + mul(area.size, anchor);
        }

        internal override Vector3 getLocal()
        {
            Vector2 at = anchorReference() + anchored;
            return new Vector3(at.x, at.y, z);
        }

        internal override void setLocal(Vector3 value)
        {
            anchored = new Vector2(value.x, value.y) - anchorReference();
            z = value.z;
        }

        internal override Vector3 worldPosition()
        {
            if (!overlayRoot()) return base.worldPosition();
            Vector2 at = mul(new Vector2(Screen.width, Screen.height), pivot);
            return new Vector3(at.x, at.y, 0f);
        }

        internal override bool overlayRoot()
        {
            Canvas canvas = gameObject != null ? gameObject.GetComponent<Canvas>() : null;
            return canvas != null && canvas.enabled && canvas.renderMode == RenderMode.ScreenSpaceOverlay && canvas.isRoot;
        }

        static Vector2 mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }

    // The camera is ignored: the stand-in's cameras map world points to the screen unchanged.
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            // Always true here, whereas Unity returns false when the ray from the screen point
            // misses the rectangle's plane.
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local);
            return rect.rect.Contains(local);
        }
    }
}
