// Stand-in for UnityEngine.RectTransform and RectTransformUtility: anchors, pivot and size give a real rect
// (no layout pass); anchoredPosition is the local position measured from the anchor reference point.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        RectTransform() { }

        Vector2 ParentSize { get { return m_Parent is RectTransform p ? p.rect.size : Vector2.zero; } }
        // The point in the parent's local space from which anchoredPosition is measured.
        Vector2 AnchorReference
        {
            get
            {
                if (!(m_Parent is RectTransform p)) return Vector2.zero;
                var r = p.rect;
                var a = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
            }
        }

        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                var size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ps);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { var ap = anchoredPosition; m_AnchorMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { var ap = anchoredPosition; m_AnchorMax = value; anchoredPosition = ap; } }
        public Vector2 pivot { get { return m_Pivot; } set { var ap = anchoredPosition; m_Pivot = value; anchoredPosition = ap; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference; }
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, value.z); }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                var d = value - offsetMin;
                m_SizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                var d = value - offsetMax;
                m_SizeDelta += d;
                anchoredPosition += Vector2.Scale(d, m_Pivot);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Unity logs an error and returns when the array is null or has fewer than four
            // elements. This stub indexes the array without checking, so such an array throws.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public static class RectTransformUtility
    {
        // A screen point is a ray through the camera, or a straight line along z without one (overlay canvas).
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : new Vector2(worldPoint.x, worldPoint.y);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Vector3 o = new Vector3(screenPoint.x, screenPoint.y, 0f), d = Vector3.forward;
            if (cam != null)
            {
                o = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
                d = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 1f)) - o;
            }
            var n = rect.rotation * Vector3.forward;
            float den = Vector3.Dot(n, d);
            // Unity's version also returns false when the rect's plane lies behind the ray's
            // start. This stub rejects only a ray nearly parallel to the plane, and returns a
            // point even at a negative distance.
            if (Mathf.Abs(den) < 1e-6f) return false;
            worldPoint = o + d * (Vector3.Dot(n, rect.position - o) / den);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
