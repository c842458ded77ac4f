/*
 * A damage-absorbing shield: Block spends CurDP, Step counts Duration down and reports whether the
 * shield should stay, and Init fills CurDP from DP.
 */
using UnityEngine;
using System;

namespace NorviLor
{
    public class ShieldBase : IShield
    {
        public string ID { get; set; }

        public float Duration { get; set; }

        public int CurDP { get; set; }

        public int DP { get; set; }

        public bool Permanent { get; set; }

        /// <summary>
        /// With CurDP 30, a hit of 20 leaves 10 and returns 0; a hit of 50 empties the shield and
        /// returns 20.
        /// </summary>
        public int Block(int damage)
        {
            if (CurDP >= damage) {
                CurDP -= damage;
                return 0;
            }

            int result = damage - CurDP;
            CurDP = 0;
            return result;
        }

        public bool Step(float deltaTime)
        {
            if (Permanent) {
                return CurDP > 0;
            }

            Duration -= deltaTime;
            return Duration > 0 && CurDP > 0;
        }

        public void Init()
        {
            CurDP = DP;

            if (Permanent) {
                Duration = Int32.MaxValue;
            }
        }
    }
}
