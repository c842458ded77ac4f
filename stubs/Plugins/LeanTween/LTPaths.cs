// Stand-in for LeanTween's LTBezierPath and LTSpline: points along a path by ratio (0..1), spread
// evenly over the path's curves.
using UnityEngine;

// Cubic Bezier curves given four points each: start, control, control, end.
public class LTBezierPath
{
    readonly Vector3[] m_Points;

    public LTBezierPath(Vector3[] pts) { m_Points = pts; }

    public Vector3 point(float ratio)
    {
        int curves = m_Points.Length / 4;
        if (curves == 0) return m_Points.Length > 0 ? m_Points[0] : Vector3.zero;
        float r = Mathf.Clamp01(ratio) * curves;
        int i = Mathf.Min((int)r, curves - 1);
        float t = r - i, u = 1f - t;
        int k = i * 4;
        return u * u * u * m_Points[k] + 3f * u * u * t * m_Points[k + 1] + 3f * u * t * t * m_Points[k + 2] + t * t * t * m_Points[k + 3];
    }
}

// Catmull-Rom spline through pts[1..n-2]; the first and last points only shape its ends.
class LTSpline
{
    readonly Vector3[] m_Points;

    public LTSpline(Vector3[] pts) { m_Points = pts; }

    public Vector3 point(float ratio)
    {
        var p = m_Points;
        if (p.Length < 4) return p.Length == 0 ? Vector3.zero : Vector3.Lerp(p[0], p[p.Length - 1], ratio);
        int segments = p.Length - 3;
        float r = Mathf.Clamp01(ratio) * segments;
        int i = Mathf.Min((int)r, segments - 1);
        float t = r - i, t2 = t * t, t3 = t2 * t;
        Vector3 p0 = p[i], p1 = p[i + 1], p2 = p[i + 2], p3 = p[i + 3];
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }
}
