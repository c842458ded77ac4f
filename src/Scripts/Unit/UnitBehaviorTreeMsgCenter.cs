/*
给每个unit一个behavior tree, 此脚本放在同一个object下边
角色的攻击，行走跳跃什么的的动作，都可以通过behavior tree做
*/
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Mivador;

namespace SeldaVan
{
    /// <summary>
    /// Sorts a unit's behavior trees into the one named Action, which stays enabled and restarts on
    /// completion, and the rest, which are AI controllers. The AI controllers are enabled only on
    /// the network master or on the client whose index matches this unit. It also relays events and
    /// variables to the AI trees and triggers or cancels the Action tree.
    /// </summary>
    public class UnitBehaviorTreeMsgCenter : MonoBehaviour
    {
        [HideInInspector]
        public bool Complete;
        [HideInInspector]
        public bool MsgReceived;

        private BehaviorTree _btAction;
        private List<BehaviorTree> _AIController = new List<BehaviorTree>();
        private List<BehaviorTree> _allTrees;
        [HideInInspector]
        public string ActionName;
        [HideInInspector]
        public List<object> ListParameters;

        void Awake(){
            // AI trees start disabled until Start decides whether this client should run them.
            EnableAIController(false);
        }

        IEnumerator Start (){
            // Waits one frame at a time until the network is connected before deciding.
            while(!GameNetWorkMgr.shared.IsConnected)
                yield return null;
            var unit = GetComponent<UnitController>();
            if (GameNetWorkMgr.shared.IsMaster || ( unit != null && unit.UnitInstanceID == GameNetWorkMgr.shared.ClientIndex))
                EnableAIController(true);
        }

        public List<BehaviorTree> AIControllers{
            get{
                // Filled on first use with child trees not named Action; if none exist, the search
                // repeats on each access, and the getter never returns null.
                if (_AIController.Count == 0)
                {
                    var tree = GetComponentsInChildren<BehaviorTree>();
                    if (tree != null && tree.Length > 0 )
                    {
                        foreach (var t in tree )
                        {
                            if (t.BehaviorName == "Action")
                                continue;
                            _AIController.Add(t);
                        }
                    }
                }
                return _AIController;
            }
        }

        public void SetAIValue(string name, object value){
            foreach (var t in AIControllers )
            {
                if (t.enabled)
                    t.SetVariableValue(name, value);
            }
        }

        public void CancelAIMessage( string msgName ){
            if (AIControllers != null)
            {
                foreach (var t in AIControllers)
                {
                    // Cancel events use the same suffixed name as PostAIMessage plus _cancel, so
                    // each message has a matching cancel event.
                    t.SendEvent<object>(msgName + "_2202d744-d513-42c0-9327-cddfb4cf176c_cancel", null);
                }
            }
        }

        public void PostAIMessage(string msgName, List<object> Parameters = null) {
            if (AIControllers != null)
            {
                foreach (var t in AIControllers)
                {
                    // Every AI tree receives the event, enabled or not, under msgName plus a fixed
                    // suffix.
                    t.SendEvent<object>(msgName + "_2202d744-d513-42c0-9327-cddfb4cf176c", Parameters);
                }
            }
        }

        public void EnableAIController( bool bEnable ){
            // The tree list is gathered once and reused by later calls.
            if (_allTrees == null)
            {
                _allTrees = new List<BehaviorTree>(8);
                GetComponentsInChildren<BehaviorTree>(_allTrees);
            }

            if (_allTrees.Count == 0)
                return;
            
            for (int i = 0; i < _allTrees.Count; i++)
            {
                var tree = _allTrees[i];
                if (tree.BehaviorName.Equals("Action"))
                {
                    // The Action tree is enabled regardless of bEnable, and is set to start when
                    // enabled and to restart on completion, which TriggerAction relies on.
                    _btAction = tree;
                    _btAction.StartWhenEnabled = true;
                    _btAction.RestartWhenComplete = true;
                    _btAction.enabled = true;
                }
                else
                {
                    tree.enabled = bEnable;
                }
                // Every tree keeps its variable values across restarts.
                tree.ResetValuesOnRestart = false;
            }
        }

        public void TriggerAction( string actionName, List<object> listParameters )
        {
            if (_btAction == null)
            {
                Complete = true;
                return;
            }
            Complete = false;
            MsgReceived = false;
            // Disabling then enabling the tree within one call makes it start again, as
            // StartWhenEnabled is set.
            _btAction.enabled = false;
            _btAction.enabled = true;
            ActionName = actionName;
            ListParameters = listParameters;
        }

        public void CancelCurrentAction()
        {
            // NameToLayer gives -1 for an unknown name, which matches no collider, so in that case
            // none are disabled.
            int layer = LayerMask.NameToLayer("EnemyUnitOffence");
            foreach(var collider in GetComponentsInChildren<Collider2D>() )
            {
                if( collider.isTrigger && collider.gameObject.layer == layer)
                    collider.enabled = false;
            }

            if (_btAction)
                _btAction.enabled = false;
            Complete = true;
        }
    }
}
