/*
 * Holds a straight track for a pushable object and plays move and stop sounds. The serialized
 * nodes are local points converted to world space once, on first use. Waypoints and Project read
 * that cached array, so moving the object afterwards does not shift the track. Pushable.Move calls
 * Project to keep the body on the segment between the first two nodes.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LordeTo
{
    public class PushablePath : MonoBehaviour
    {
        public Tuple<Vector2,Vector2> Waypoints => getWaypoints();

        
        [SerializeField]
        private Vector2[] nodes;
        
        [SerializeField]
        private AK.Wwise.Event moveSound;

        [SerializeField]
        private AK.Wwise.Event stopSound;
        
        private Vector2[] worldPos;
        private Rigidbody2D body;

        void RecordWorldPos()
        {
            worldPos = nodes.Select(m => (Vector2) transform.TransformPoint(m))
                         .ToArray();
        }

        /// <summary>
        /// Editor-only view: draws the node chain in the scene while not playing, and only when
        /// there are at least two nodes.
        /// </summary>
        void OnDrawGizmos()
        {
            if (Application.isPlaying || nodes == null || nodes.Length<2)
                return;

            int i = 0;
            for (i = 0; i < nodes.Length - 1; i++)
            {
                Gizmos.DrawWireSphere(transform.TransformPoint(nodes[i]), 0.01f);
                Gizmos.DrawLine(transform.TransformPoint(nodes[i]), transform.TransformPoint(nodes[i+1]));
            }
            Gizmos.DrawWireSphere(transform.TransformPoint(nodes[i]), 0.01f);
        }

        Tuple<Vector2,Vector2> getWaypoints()
        {
            if(worldPos == null)
                RecordWorldPos();
            
            return new Tuple<Vector2, Vector2>(worldPos[0], worldPos[1]);
        }


        /// <summary>
        /// u is the cross product of the segment and p−a over the squared segment length. Moving p
        /// by u along the perpendicular lands it on the line, and each coordinate is then clamped
        /// to the segment's bounds. Example: a=(0,0), b=(2,0), p=(1,1) gives u=-0.5 and (1,0);
        /// p=(3,1) gives (2,0). Fewer than two nodes or coincident nodes return p unchanged.
        /// </summary>
        public Vector2 Project(Vector2 p)
        {
            if(worldPos == null)
                RecordWorldPos();

            if (worldPos.Length < 2)
                return p;

            var a = worldPos[0];
            var b = worldPos[1];
            
            if (a == b)
                return p;
            
            var bsa = b - a;
            var pla = p - a;
            

            var u = (bsa.y * pla.x - bsa.x * pla.y) / (bsa.y * bsa.y + bsa.x * bsa.x);

            var x = Mathf.Clamp(p.x - u * bsa.y,
                Mathf.Min(a.x, b.x), Mathf.Max(a.x, b.x));
            var y = Mathf.Clamp(p.y + u * bsa.x,
                Mathf.Min(a.y, b.y), Mathf.Max(a.y, b.y));

            return new Vector2(x, y);
        }

        bool lastMoving;
        /// <summary>
        /// Posts moveSound when squared speed rises above 0.5 and stopSound when it falls back,
        /// once per transition, by comparing with lastMoving from the previous frame.
        /// </summary>
        void LateUpdate()
        {
            if (!body)
                body = GetComponent<Rigidbody2D>();

            if (!body)
                return;

            var moving = body.velocity.sqrMagnitude > 0.5f;
            
            if (moving != lastMoving)
            {
                if (moving)
                    moveSound.Post(this.gameObject);
                else
                    stopSound.Post(this.gameObject);

            }

            lastMoving = moving;
        }
    }
}
