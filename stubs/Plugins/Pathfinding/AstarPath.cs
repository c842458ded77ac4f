// Stand-in for A* Pathfinding's AstarPath component: holds the graphs, scans them, answers nearest-node
// queries, and works through path requests and graph updates at the start of the next frame (while
// the component is active), as A* does between frames.
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Path requests and graph updates wait until the next frame start. Process then applies each
/// pending bounds to each graph, and calculates all queued paths before returning any. While the
/// active component is disabled, Process returns early and nothing leaves the queues.
/// </summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    static readonly List<Path> s_Queue = new List<Path>();
    static bool s_Hooked;

    static AstarPath() { Engine.ResetHooks += () => { s_Queue.Clear(); s_Hooked = false; active = null; }; }

    public AstarData data = new AstarData();
    readonly List<Bounds> m_Updates = new List<Bounds>();

    public NavGraph[] graphs { get { return data.graphs; } }
    public bool isScanning { get; private set; }

    void Awake() { active = this; Hook(); }
    void OnDestroy() { if (active == this) active = null; }

    public void Scan(NavGraph graphToScan = null)
    {
        isScanning = true;
        foreach (var g in graphToScan != null ? new[] { graphToScan } : graphs) g.ScanInternal();
        isScanning = false;
    }

    public NNInfo GetNearest(Vector3 position) { return GetNearest(position, NNConstraint.None); }
    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        var best = new NNInfo(null, position);
        float bestDist = float.PositiveInfinity;
        foreach (var g in graphs)
        {
            var info = g.GetNearest(position, constraint);
            if (info.node == null) continue;
            float d = (info.position - position).sqrMagnitude;
            if (d < bestDist) { bestDist = d; best = info; }
        }
        return best;
    }

    public void UpdateGraphs(Bounds bounds) { m_Updates.Add(bounds); Hook(); }

    public static void StartPath(Path path, bool pushToFront = false)
    {
        if (pushToFront) s_Queue.Insert(0, path); else s_Queue.Add(path);
        Hook();
    }

    static void Hook()
    {
        if (s_Hooked) return;
        s_Hooked = true;
        Engine.FrameStarted += Process;
    }

    static void Process()
    {
        var astar = active;
        if (astar != null && !astar.isActiveAndEnabled) return;
        if (astar != null && astar.m_Updates.Count > 0)
        {
            var updates = astar.m_Updates.ToList();
            astar.m_Updates.Clear();
            foreach (var g in astar.graphs) foreach (var b in updates) g.UpdateArea(b);
        }
        var paths = s_Queue.ToList();
        s_Queue.Clear();
        foreach (var p in paths) p.Calculate(astar);
        foreach (var p in paths) p.Return();
    }
}
