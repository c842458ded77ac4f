/*
 * Action that, on start, picks one PrefabList entry at random and writes its GameObject into
 * StoreResult; an empty list leaves StoreResult untouched.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
namespace BehaviorDesigner
{
    public class BDRandomObjectFromList : Action
    {
        public List<SharedGameObject> PrefabList;
        [SerializeField] [SharedRequired] private SharedVariable StoreResult;

        public override void OnStart()
        {
            if (PrefabList.Count == 0)
                return;

            // The int overload of Range excludes its max, so the index spans 0 to Count-1.
            var index = UnityEngine.Random.Range(0, PrefabList.Count);
            StoreResult.SetValue(PrefabList[index].Value);
        }
    }
}
