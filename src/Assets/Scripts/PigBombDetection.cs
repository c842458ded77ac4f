/*
 * Sets off the pig bomb when it touches a collider carrying UnitHit whose parent unit is alive, is
 * not the stone's thrower, and has none of the ListIgnore entries in its SpecialProperties. It
 * then spawns Prefab at the Spine object's position and destroys ParentGameobject, which must be
 * assigned.
 */
using SeldaVan;
using System.Collections.Generic;
using UnityEngine;

public class PigBombDetection : MonoBehaviour
{
    public List<string> ListIgnore = new List<string>();
    public GameObject ParentGameobject;
    public GameObject Prefab;
    public GameObject SpineGameObject;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision != null && collision.gameObject != null && collision.GetComponent<UnitHit>() != null)
        {
            var controller = collision.GetComponentInParent<UnitController>();
            var thrownStone = ParentGameobject.GetComponent<ThrowStone>();
            if (thrownStone != null)
            {
                // This also returns when neither the hit collider nor the thrower has a
                // controller, since both are null.
                if (thrownStone.Thrower == controller)
                {
                    return;
                }
            }

            if (controller != null && controller.Alive)
            {
                bool ignored = false;
                foreach (var ii in ListIgnore)
                {
                    if (controller.SpecialProperties.Contains(ii))
                    {
                        ignored = true;
                        break;
                    }
                }

                if (!ignored)
                {
                    var g = Instantiate(Prefab);
                    g.transform.position = SpineGameObject.transform.position;
                    Destroy(ParentGameobject);
                }
            }
        }
    }
}
