/*
 * Action that fills Objects with every active scene object whose name contains Name, ignoring
 * case, and stores how many were found in Count.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using System.Linq;

namespace SeldaVan
{
    public class BDGetGameObjectsWithName : Action
    {
        public SharedString Name ;
        public SharedGameObjectList Objects;
        public SharedInt Count;

        public override void OnStart()
        {
            // With an empty Name, both outputs keep their previous contents.
            if (string.IsNullOrEmpty(Name.Value))
                return;
            var trans = GameObject.FindObjectsOfType<Transform>().Where(m => m.name.ToLower().Contains(Name.Value.ToLower()));
            var gos = trans.Select(m => m.gameObject);
            Objects.Value.Clear();
            Objects.Value.AddRange(gos);
            Count.Value = Objects.Value.Count;
        }
    }
}
