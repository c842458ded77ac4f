// Stand-in for A* Pathfinding's local avoidance (RVO): agents head straight for their targets at the
// speed asked (capped by their maximum); no avoidance between agents is simulated.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding.RVO
{
    public interface IAgent
    {
        Vector2 Position { get; set; }
        float Radius { get; set; }
        Vector2 CalculatedTargetPoint { get; }
        float CalculatedSpeed { get; }
        void SetTarget(Vector2 targetPoint, float desiredSpeed, float maxSpeed);
    }

    public class Simulator
    {
        sealed class Agent : IAgent
        {
            public Vector2 Position { get; set; }
            public float Radius { get; set; }
            public Vector2 CalculatedTargetPoint { get; private set; }
            public float CalculatedSpeed { get; private set; }
            public void SetTarget(Vector2 targetPoint, float desiredSpeed, float maxSpeed)
            {
                CalculatedTargetPoint = targetPoint;
                CalculatedSpeed = Mathf.Min(desiredSpeed, maxSpeed);
            }
        }

        readonly List<IAgent> m_Agents = new List<IAgent>();

        /// <summary>
        /// elevationCoordinate is ignored here, while in A* Pathfinding it is the agent's height,
        /// used to tell which agents can meet.
        /// </summary>
        public IAgent AddAgent(Vector2 position, float elevationCoordinate)
        {
            var a = new Agent { Position = position };
            a.SetTarget(position, 0f, 0f);
            m_Agents.Add(a);
            return a;
        }

        public void RemoveAgent(IAgent agent) { m_Agents.Remove(agent); }
    }

    public class RVOSimulator : MonoBehaviour
    {
        public static RVOSimulator active;
        readonly Simulator m_Simulator = new Simulator();

        void Awake() { active = this; }
        void OnDestroy() { if (active == this) active = null; }
        public Simulator GetSimulator() { return m_Simulator; }
    }
}
