/*
 * Builds a random closed blob outline in the XY plane from CurveCount cubic Bézier segments placed
 * around the local origin. It then turns that outline into a triangle-fan mesh with two UV sets
 * and a trigger polygon collider. OnEnable puts a fresh Mesh in _m and passes the output of
 * GenerateRandomVertices to GenerateMesh. Subclasses call those two protected methods in the same
 * order, because GenerateMesh writes into _m. Each segment covers one 2π/CurveCount sector and
 * ends where the next begins, so the outline closes on itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class LORVIRABezierCurve : MonoBehaviour
{
    public MeshFilter DetailMeshFilter;

    /// <summary>
    /// Per-curve random values, four each: the angle fraction of P2 within its sector, the radius
    /// of P2, the radius of the end point P3, and the factor that places the next segment's P1
    /// along the line from P2 to P3.
    /// </summary>
    private List<List<float>> _randomList = new List<List<float>>();
    protected Mesh _m;

    public int CurveCount = 4;
    public float Radius = 1f;
    public float CRadius = 1.5f;

    public float RandomFactor = 1f;
    public int PointCountPerCurve = 100;

    private void Start()
    {
    }

    /// <summary>
    /// Cubic Bézier in Bernstein form, so percent 0 gives p0 and 1 gives p3; at percent 0.5 the
    /// result is 0.125·p0 + 0.375·p1 + 0.375·p2 + 0.125·p3.
    /// </summary>
    public static Vector3 BezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float percent)
    {
        return Vector3.zero + Mathf.Pow(1 - percent, 3) * p0 + 3 * Mathf.Pow(1 - percent, 2) * percent * p1 +
               3 * (1 - percent) * Mathf.Pow(percent, 2) * p2 + Mathf.Pow(percent, 3) * p3;
    }

    private void OnEnable()
    {
        _m = new Mesh();
        GenerateMesh(GenerateRandomVertices());
    }

    protected List<Vector3> GenerateRandomVertices()
    {
        _randomList.Clear();
        for (var i = 0; i < CurveCount; i++)
        {
            _randomList.Add(new List<float>());
            // With RandomFactor 1 the fraction falls between 0.6 and 0.9 of the sector; with 0 it
            // is exactly 0.75.
            _randomList[i].Add(Random.Range(0.75f - 0.15f * RandomFactor, 0.75f + 0.15f * RandomFactor));
            // With the defaults and RandomFactor 1 the range is Radius to CRadius, i.e. 1 to 1.5;
            // with RandomFactor 0 both ends equal CRadius.
            _randomList[i].Add(Random.Range(CRadius + (Radius - CRadius) * RandomFactor, CRadius));
            _randomList[i].Add(Random.Range(Radius - RandomFactor * 0.5f * Radius, Radius));
            // For RandomFactor 1 the factor is 1.1 to 2. A value above 1 puts the next segment's
            // P1 beyond P3 on the line from P2 through P3, so the tangent carries on smoothly
            // across each joint.
            _randomList[i].Add(Random.Range(2f - 0.9f * RandomFactor, 2f));
        }

        var n = CurveCount;
        var theta = 2f * Mathf.PI / n;
        var P0 = new Vector3[n];
        var P1 = new Vector3[n];
        var P2 = new Vector3[n];
        var P3 = new Vector3[n];
        for (var i = 0; i < n; i++)
        {
            var f = _randomList[i][0];
            P2[i] = new Vector3(Mathf.Cos(i * theta + f * theta), Mathf.Sin(i * theta + f * theta), 0) * _randomList[i][1];
            P3[i] = new Vector3(Mathf.Cos(i * theta + theta), Mathf.Sin(i * theta + theta), 0) * _randomList[i][2];
            // The modulo makes the last segment feed segment 0, so P0[0] and P1[0] are only filled
            // in the final iteration; that is why the curves are evaluated in a second loop.
            P0[(i + 1) % n] = P3[i];
            P1[(i + 1) % n] = (P3[i] - P2[i]) * _randomList[i][3] + P2[i];
        }

        var randomList = new List<Vector3>();

        for (var i = 0; i < n; i++)
        {
            BezierCurvePoints(i, P0[i], P1[i], P2[i], P3[i], randomList);
        }

        // Repeating the first point closes the outline. The list then holds
        // CurveCount·PointCountPerCurve + 1 points, which GenerateMesh needs because it reads
        // index i + 1.
        randomList.Add(randomList[0]);
        return randomList;
    }

    /// <summary>
    /// Maps pos into 0..1 inside the box from lb to rt; for example lb (-1,-1), rt (1,1) and pos
    /// (0,0) give (0.5, 0.5). If the box has zero width on an axis, that axis divides by zero.
    /// </summary>
    private Vector2 DetailTextureUV(Vector2 lb, Vector2 rt, Vector2 pos)
    {
        var n = new Vector2();
        n.x = (pos.x - lb.x) / (rt.x - lb.x);
        n.y = (pos.y - lb.y) / (rt.y - lb.y);
        return n;
    }

    protected void GenerateMesh(List<Vector3> pathPointsList)
    {
        var m = _m;
        var verticesList = new List<Vector3>();
        var detailUVList = new List<Vector2>();
        var powerUVList = new List<Vector2>();
        var trianglesList = new List<int>();
        // The box starts at the origin, so it always contains the fan centre even when the outline
        // does not.
        var lbPos = Vector2.zero;
        var rtPos = Vector2.zero;
        foreach (var e in pathPointsList)
        {
            lbPos.x = Mathf.Min(lbPos.x, e.x);
            lbPos.y = Mathf.Min(lbPos.y, e.y);
            rtPos.x = Mathf.Max(rtPos.x, e.x);
            rtPos.y = Mathf.Max(rtPos.y, e.y);
        }
        // One triangle per outline step, made of the centre, the next point and the current point.
        // Vertices are not shared, so the mesh has 3·PointCountPerCurve·CurveCount vertices.
        for (var i = 0; i < PointCountPerCurve * CurveCount; i++)
        {
            trianglesList.Add(i * 3);
            trianglesList.Add(i * 3 + 1);
            trianglesList.Add(i * 3 + 2);
            verticesList.Add(Vector3.zero);
            verticesList.Add(pathPointsList[i + 1]);
            verticesList.Add(pathPointsList[i]);
            detailUVList.Add(DetailTextureUV(lbPos, rtPos, Vector2.zero));
            detailUVList.Add(DetailTextureUV(lbPos, rtPos, pathPointsList[i + 1]));
            detailUVList.Add(DetailTextureUV(lbPos, rtPos, pathPointsList[i]));
            // uv2.y is 0 at the centre and 1 on the rim, and uv2.x steps along the outline as i/N;
            // for example N = 400 and i = 100 gives 0.25.
            powerUVList.Add(new Vector2(i * 1f / (PointCountPerCurve * CurveCount), 0));
            powerUVList.Add(new Vector2(i * 1f / (PointCountPerCurve * CurveCount), 1));
            powerUVList.Add(new Vector2((i + 1) * 1f / (PointCountPerCurve * CurveCount), 1));
        }

        m.SetVertices(verticesList);
        m.triangles = trianglesList.ToArray();
        m.uv = detailUVList.ToArray();
        m.uv2 = powerUVList.ToArray();
        GetComponent<MeshFilter>().mesh = m;

        // A second Mesh is built from the same lists, so DetailMeshFilter gets its own instance
        // instead of sharing the first.
        m = new Mesh();
        m.SetVertices(verticesList);
        m.triangles = trianglesList.ToArray();
        m.uv = detailUVList.ToArray();
        m.uv2 = powerUVList.ToArray();
        DetailMeshFilter.mesh = m;
        // One sorting order lower, so the detail mesh draws behind this object's mesh.
        DetailMeshFilter.GetComponent<MeshRenderer>().sortingOrder = GetComponent<MeshRenderer>().sortingOrder - 1;
        //updata collider
        var c = GetComponent<PolygonCollider2D>();
        if (c == null) c = gameObject.AddComponent<PolygonCollider2D>();
        c.isTrigger = true;
        var path = new List<Vector2>();
        // Thins the collider path to about 30 points. For example, 401 points give an interval of
        // 13 and indices 0, 13, …, 390, which is 31 points.
        var interval = pathPointsList.Count <= 30 ? 1 : pathPointsList.Count / 30;
        for (var i = 0; i < pathPointsList.Count; i += interval)
        {
            path.Add(pathPointsList[i]);
        }
        c.SetPath(0, path.ToArray());
    }

    private void BezierCurvePoints(int index, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, List<Vector3> path)
    {
        // Samples t = 0, 1/N, …, (N−1)/N and leaves out t = 1, because that point is the next
        // segment's start; with N = 100 the last t is 0.99.
        var deltaPoint = 1f / PointCountPerCurve;
        for (var i = 0; i < PointCountPerCurve; i++)
        {
            var vec = BezierCurve(p0, p1, p2, p3, i * deltaPoint);
            path.Add(vec);
        }
    }
}
