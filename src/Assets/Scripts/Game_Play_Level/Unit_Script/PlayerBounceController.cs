/*
 * When the unit collides while its current action is "roll", this clears the buffered Roll press,
 * mirrors the movement direction off the first contact's normal and sends "climb_wall" to the
 * behavior tree. The gizmo pass draws whatever rays the normals list holds.
 */
namespace SeldaVan
{
    using BehaviorDesigner.Runtime;
    using Mivador;
    using SCBInput;
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerBounceController : MonoBehaviour
    {
        private UnitController uc;
        private BehaviorTree tree;
        private List<Ray> normals = new List<Ray>();

        private void Awake()
        {
            this.uc = base.GetComponent<UnitController>();
            this.tree = base.GetComponent<BehaviorTree>();
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (this.uc.ActionMgr.ActiveActionCategory.CurAction.Equals("roll"))
            {
                Mivador.Singleton<InputMgr>.shared.ClearButtonDown("Roll");

                UnityEngine.ContactPoint2D contact = other.GetContact(0);
                // Reflect mirrors the direction across the surface: moving (1, 0) into a wall
                // whose normal is (-1, 0) gives (-1, 0).
                Vector2 v = Vector2.Reflect(this.uc.UnitMovementDirection, contact.normal);
                this.uc.UnitMovementDirection = v.normalized;
                this.tree.SendEvent("climb_wall");
            }
        }
        private void OnDrawGizmos()
        {
            foreach (Ray ray in normals)
            {
                Gizmos.DrawRay(ray);
            }
        }
    }
}
