/*
 * Grows a randomly shaped mesh from a start outline toward a target outline each time the object
 * is enabled. OnEnable generates the vertex sets and starts an ease over Duration, and each easing
 * step blends them, rebuilds the mesh and copies this object's collider path to the listed
 * colliders.
 */
using System.Collections.Generic;
using UnityEngine;
using SCB;

public class OilBarrelBezierCurve : LORVIRABezierCurve
{
    public float RadiusStart;
    public float CRadiusStart;
    public float RandomFactorStart;
    public List<PolygonCollider2D> ListPolygonCollider2D = new List<PolygonCollider2D>();

    private List<Vector3> _v = new List<Vector3>();
    private List<Vector3> _v1;
    private List<Vector3> _v2;
    private List<Vector3> _v3;
    private float _radius, _cRadius, _randomFactor;

    private SCBEase _ease = new SCBEase();
    public float Duration = 2;

    void Awake()
    {
        // Saves the inspector shape values because OnEnable overwrites them with the start values
        // and must restore them on each later enable.
        _radius = Radius;
        _cRadius = CRadius;
        _randomFactor = RandomFactor;
        _ease.OnEasing += e =>
        {
            // Only mid-ease does the target drift toward a second random set, so the shape keeps
            // moving.
            if (e > 0.1f && e < 0.9f)
            {
                for (var i = 0; i < _v1.Count; i++)
                {
                    _v2[i] = Vector3.Lerp(_v2[i], _v3[i], Time.deltaTime);
                }
            }
            for (var i = 0; i < _v1.Count; i++)
            {
                // The 0.3 exponent front-loads the motion: at e = 0.5 the blend is already about
                // 0.81.
                _v[i] = Vector3.Lerp(_v1[i], _v2[i], Mathf.Pow(e, 0.3f));
            }
            GenerateMesh(_v);

            var p = GetComponent<PolygonCollider2D>();
            foreach (var pc2d in ListPolygonCollider2D)
            {
                pc2d.SetPath(0, p.GetPath(0));
            }
        };
        _ease.OnFinish += () =>
        {
        };
    }

    private void OnEnable()
    {
        _m = new Mesh();
        Radius = _radius;
        CRadius = _cRadius;
        RandomFactor = _randomFactor;
        _v2 = GenerateRandomVertices();
        _v3 = GenerateRandomVertices();
        Radius = RadiusStart;
        CRadius = CRadiusStart;
        RandomFactor = RandomFactorStart;
        _v1 = GenerateRandomVertices();
        _v.Clear();
        _v.AddRange(_v1);
        _ease.StartEasing(Duration, SCBEase.EaseType.linear, null);
    }
}
