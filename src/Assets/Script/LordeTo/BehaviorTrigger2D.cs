/*
 * Passes 2D trigger contacts to a behavior tree as the TriggerEnter2D and TriggerExit2D events,
 * and keeps the contact's attached rigidbody in player while it is inside. A contact counts only
 * if its layer is in layer and, when checkPlayerTag is set, its tag is Player.
 */
using UnityEngine;
using Pathfinding;
using BehaviorDesigner.Runtime;

namespace LordeTo
{
    public class BehaviorTrigger2D : MonoBehaviour
    {
        public BehaviorTree Tree;

        [SerializeField] LayerMask layer = 1 << 14;
        [SerializeField] bool checkPlayerTag = true;
        protected Rigidbody2D player;
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!checkPlayerTag || other.tag.Equals("Player"))
            {
                if ((1 << other.gameObject.layer & layer) != 0)
                {
                    player = other.attachedRigidbody;
                    if (Tree)
                    {
                        Tree.SendEvent("TriggerEnter2D");
                    }
                }
            }
        }
        private void OnTriggerStay2D(Collider2D other)
        {
            // Picks up a matching contact that is inside while player is empty, for example after
            // another matching collider exited; no event is sent from here.
            if (player == null)
            {
                if (!checkPlayerTag || other.tag.Equals("Player"))
                {
                    if ((1 << other.gameObject.layer & layer) != 0)
                    {
                        player = other.attachedRigidbody;
                    }
                }
            }
        }
        private void OnTriggerExit2D(Collider2D collision)
        {
            // Exit uses the same filter as enter and clears player even if another matching
            // collider is still inside.
            if ((checkPlayerTag && !collision.tag.Equals("Player")) || (1 << collision.gameObject.layer & layer) == 0) return;
            if (Tree)
            {
                Tree.SendEvent("TriggerExit2D");
            }
            player = null;
        }
    }
}
