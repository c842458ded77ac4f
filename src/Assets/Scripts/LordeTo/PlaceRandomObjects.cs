/*
 * Moves objects onto randomly chosen positions when the scene starts, pairing Objects[i] with the
 * i-th chosen position.
 */
using MoonSharp.Interpreter;
using System;
using System.Linq;
using UnityEngine;

namespace LordeTo
{
    public class PlaceRandomObjects : MonoBehaviour
    {
        [SerializeField] Transform[] Objects;
        [SerializeField] Transform[] Positions;
        private void Start()
        {
            // Only min(Objects, Positions) pairs are placed; with 5 objects and 3 positions,
            // Objects[3] and Objects[4] stay where they are.
            var count = Mathf.Min(Objects.Length, Positions.Length);
            // Reseeds Unity's shared random generator from the clock, which affects every later
            // Random call as well.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            var items = Positions.TakeRandom(count);
            for (int i = 0; i < count; i++)
            {
                var target = items.ElementAt(i);
                var item = Objects[i];
                if (target && item)
                    item.position = target.position;
            }
        }
    }
}
