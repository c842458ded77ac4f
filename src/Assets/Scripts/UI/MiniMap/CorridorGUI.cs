/*
 * Draws a minimap corridor between two doors, as either a LineRenderer or a Dreamteck spline.
 * MiniMap.SplinePath picks which one at construction and is checked again on each update and
 * render, so the flag has to stay the same in between. UpdatePositions projects both doors into a
 * grid of cells through the camera viewport and moves each start cell along its door direction
 * with FindPassable. It then searches the cell map with DummyAStar, maps the path back to world
 * space, snaps and simplifies it, and rebuilds the line or spline. UpdatePositionsAsync does the
 * same with the search on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SCBUI;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering;

public class CorridorGUI
{
    private LineRenderer line;
    private Dreamteck.Splines.SplineComputer spline;

    /// <summary>
    /// Pairs each door transform with the direction FindPassable walks from it; index 0 is the
    /// start of the path and index 1 the end.
    /// </summary>
    private readonly Tuple<Transform, Vector2>[] doorTuples;

    private const float LineSimplifyTolerance = 1f;
    /// <summary>
    /// World-space grid step that every corridor point, the two door endpoints included, is snapped
    /// to.
    /// </summary>
    private const float SnapSize = 1.28f;
    private const Dreamteck.Splines.Spline.Type SplineType = Dreamteck.Splines.Spline.Type.BSpline;

    public CorridorGUI(
        Transform parent,
        Material material,
        Transform d0,
        Vector2 dir0,
        Transform d1,
        Vector2 dir1)
    {
        doorTuples = new[]
        {
            Tuple.Create(d0, dir0), Tuple.Create(d1, dir1),
        };

        if (MiniMap.SplinePath)
        {
            spline = CreateSpline(parent, material);
        }
        else
        {
            line = CreateLine(parent, material);
        }
    }

    public void Render(CommandBuffer buf, Material mat, Camera camera)
    {
        Renderer renderer;
        if (MiniMap.SplinePath)
        {
            // The spline renderer builds its mesh for the given camera before its Renderer is
            // drawn into the buffer.
            var renderSpline = spline.GetComponent<Dreamteck.Splines.SplineRenderer>();
            renderSpline.RenderWithCamera(camera);
            renderer = renderSpline.GetComponent<Renderer>();
        }
        else
        {
            renderer = line;
        }
        
        buf.DrawRenderer(renderer, mat);
    }

    private static List<Vector2> FindPath(
        Dictionary<Vector2Int, int> map,
        float width,
        float height,
        Vector2Int from,
        Vector2Int to)
    {
        // Width and height are truncated to whole cells, and the heuristic is the squared distance
        // to the target cell.
        var aStar = new DummyAStar(map, (int)width, (int)height);
        var path = aStar.Find(
            from,
            to,
            m => (m - to).sqrMagnitude);
        return path.Select(m => (Vector2)m).ToList();
    }

    public void UpdatePositions(Dictionary<Vector2Int, int> map, Camera camera, float height)
    {
        // The cell grid spans the viewport, height cells tall and aspect × height wide. With
        // aspect 1.5 and height 100, a door at viewport (0.5, 0.2) falls in cell (75, 20).
        var width = camera.aspect * height;

        var indices = new List<int> {0};
        
        var points = doorTuples.Select(m =>
        {
            var door = camera.WorldToViewportPoint(m.Item1.position);
            int x = Mathf.FloorToInt(door.x * width);
            int y = Mathf.FloorToInt(door.y * height);
            return FindPassable(map, new Vector2Int(x, y), m.Item2);
        });
        var from = points.ElementAt(0);
        var to = points.ElementAt(1);

        // 寻路
        var path = FindPath(map, width, height, from, to);
        var regulated = new List<Vector2>(path.Count + doorTuples.Length);

        // The ends are the doors' own world positions, snapped, not the passable cells the search
        // started from, so the corridor reaches each door.
        regulated.Add(
            SnapToGrid.Snap(doorTuples[0].Item1.position, SnapSize));
        regulated.AddRange(path
            .Select(m =>
            {
                // Each cell index is divided back into viewport coordinates and turned into a
                // world point before snapping.
                var pos = new Vector2(m.x / width, m.y / height);
                pos = camera.ViewportToWorldPoint(pos);
                pos = SnapToGrid.Snap(pos, SnapSize);
                
                return pos;
            }));
        regulated.Add(
            SnapToGrid.Snap(doorTuples[1].Item1.position, SnapSize));

        // 简化
        var simplified = new List<Vector2>(regulated.Count);
        // Points lying within LineSimplifyTolerance of the simplified polyline are dropped, which
        // removes most of the cell-by-cell points.
        LineUtility.Simplify(regulated, LineSimplifyTolerance, simplified);
        var points3 = simplified.Select(m => new Vector3(m.x, m.y));

        // 生成
        if (MiniMap.SplinePath)
        {
            UpdateSpline(points3);
        }
        else
        {
            UpdateLine(points3);
        }
    }

    public async Task UpdatePositionsAsync(Dictionary<Vector2Int, int> map, Camera camera, float height, CancellationToken cancelToken)
    {
        var width = camera.aspect * height;

        var indices = new List<int> {0};
        
        var points = doorTuples.Select(m =>
        {
            var door = camera.WorldToViewportPoint(m.Item1.position);
            int x = Mathf.FloorToInt(door.x * width);
            int y = Mathf.FloorToInt(door.y * height);
            return FindPassable(map, new Vector2Int(x, y), m.Item2);
        });
        var from = points.ElementAt(0);
        var to = points.ElementAt(1);

        // 寻路
        var path = await Task.Run(() => FindPath(map, width, height, from, to), cancelToken).ConfigureAwait(true);
        // The search runs on a thread pool thread, and ConfigureAwait(true) resumes on the calling
        // context for the camera and renderer calls below. A cancellation seen after the search
        // leaves the corridor unchanged.
        if (cancelToken.IsCancellationRequested)
        {
            return;
        }
        var regulated = new List<Vector2>(path.Count + doorTuples.Length);

        regulated.Add(
            SnapToGrid.Snap(doorTuples[0].Item1.position, SnapSize));
        regulated.AddRange(path
            .Select(m =>
            {
                var pos = new Vector2(m.x / width, m.y / height);
                pos = camera.ViewportToWorldPoint(pos);
                pos = SnapToGrid.Snap(pos, SnapSize);

                return pos;
            }));
        regulated.Add(
            SnapToGrid.Snap(doorTuples[1].Item1.position, SnapSize));

        // 简化
        var simplified = new List<Vector2>(regulated.Count);
        LineUtility.Simplify(regulated, LineSimplifyTolerance, simplified);
        var points3 = simplified.Select(m => new Vector3(m.x, m.y));

        // 生成
        if (MiniMap.SplinePath)
        {
            UpdateSpline(points3);
        }
        else
        {
            UpdateLine(points3);
        }
    }

    private void UpdateSpline(IEnumerable<Vector3> list)
    {
          // 创建Spline点
          var splinepoints = list.Select(
              m => new Dreamteck.Splines.SplinePoint(m));

          // Points are set in world space and the spline is rebuilt at once, so the next Render
          // draws the new shape.
          spline.ResampleTransform();
          spline.SetPoints(splinepoints.ToArray(), Dreamteck.Splines.SplineComputer.Space.World);
          spline.RebuildImmediate();
      }

    private void UpdateLine(IEnumerable<Vector3> list)
    {
        line.positionCount = list.Count();

        line.SetPositions(list.ToArray());

        // The LineRenderer is simplified a second time, with the smaller tolerance 0.64.
        line.Simplify(LineSimplifyTolerance * 0.64f);
    }

    private Vector2Int FindPassable(IDictionary<Vector2Int, int> map, Vector2Int point, Vector2 direction)
    {
        // Walks from the door's cell in the door direction rounded to whole cells, for example
        // (0.8, -0.3) becomes (1, 0). It stops at the first cell that is missing from the map or
        // holds 0 and returns that cell.
        var candidate = point;
        var dir = Vector2Int.RoundToInt(direction);
        while (true)
        {
            if (!map.TryGetValue(candidate, out var pass))
            {
                break;
            }

            if (pass == 0)
            {
                // 路径被堵死，不必继续
                break;
            }

            candidate += dir;
        }

        return candidate;
    }

    public void Destroy()
    {
        if (line)
        {
            UnityEngine.Object.Destroy(line.gameObject);
        }
        if (spline)
        {
            UnityEngine.Object.Destroy(spline.gameObject);
        }
    }

    public static LineRenderer CreateLine(Transform parent)
    {
        var lineObj = new GameObject("corridor");
        lineObj.transform.SetParent(parent);

        var line = lineObj.AddComponent<LineRenderer>();
        line.enabled = false;

        var width = 0.256f;
        line.startWidth = width;
        line.endWidth = width;
        return line;
    }

    private Dreamteck.Splines.SplineComputer CreateSpline(Transform parent, Material material)
    {
        var lineObj = new GameObject("corridor");
        lineObj.transform.SetParent(parent);

        // 新建Spline
        var spline_comp = lineObj.AddComponent<Dreamteck.Splines.SplineComputer>();
        // A B-spline in world space, matching the world-space points UpdateSpline sets.
        spline_comp.type = SplineType;
        spline_comp.space = Dreamteck.Splines.SplineComputer.Space.World;

        var spline_render = lineObj.AddComponent<Dreamteck.Splines.SplineRenderer>();
        spline_render.size = 0.5f; 

        var rendSp = lineObj.GetComponent<Renderer>();
        rendSp.sharedMaterial = material;

        // The corridor object is kept inactive and appears through Render's command buffer.
        lineObj.SetActive(false);
        spline_comp.Invoke("Awake", 0);
        spline_render.Invoke("Awake", 0);

        return spline_comp;
    }

    private LineRenderer CreateLine(Transform parent, Material material)
    {
        var lineObj = new GameObject("corridor");
        lineObj.transform.SetParent(parent);

        var line = lineObj.AddComponent<LineRenderer>();
        line.positionCount = 0;
        line.useWorldSpace = true;
        line.sharedMaterial = material;

        lineObj.SetActive(false);

        return line;
    }

    public JobHandle CreateUpdateJobs(Dictionary<Vector2Int, int> map, Camera camera, float height)
    {
        var job = new PathJob
        {
            Map = map,
            Camera = camera,
            Height = height,
            Corridor = this
        };
        // Execute runs here on the calling thread, so the corridor is already updated when the
        // default handle is returned.
        job.Execute();
        return default(JobHandle);
    }

    private struct PathJob : IJob
    {
        [ReadOnly]
        public Camera Camera;
        [ReadOnly]
        public Dictionary<Vector2Int, int> Map;
        [ReadOnly]
        public float Height;
        [ReadOnly]
        public CorridorGUI Corridor;

        public void Execute()
        {
            Corridor.UpdatePositions(Map, Camera, Height);
        }
    }
}
