using UnityEngine;

/// <summary>
/// 物理模拟中的物体
/// </summary>
public interface ISimulation
{
    /// <summary>
    /// Velocity is read-only here; only the simulation itself changes it.
    /// </summary>
    Vector2 Velocity { get; }
}
