/*
 * Heats up nearby frozen water. Awake optionally destroys this object after 1 s and starts CoMelt.
 * CoMelt runs every 0.05 s while the object is active in the hierarchy and sets HeatingUp on the
 * ProgrammableObstacleWater parent of each frozen-layer collider overlapping this Collider2D. Melt
 * is a static one-shot call that melts a single Water-tagged collider on the frozen layer.
 */
using System.Collections;
using UnityEngine;

public class MeltIce : MonoBehaviour
{
    [SerializeField]
    private bool autoDestroy = true;
    private void Awake()
    {
        if(autoDestroy)
        {
            Destroy(gameObject, 1f);
        }
        StartCoroutine(CoMelt(gameObject));
    }

    public static IEnumerator CoMelt(GameObject gameObject)
    {
        var collider = gameObject.GetComponent<Collider2D>();
        if (!collider)
        {
            yield break;
        }
        var filter = new ContactFilter2D
        {
            layerMask = 1 << ProgrammableObstacleWater.FrozenLayer
        };
        // Reused each poll, and at most 64 overlaps are counted per tick.
        var overlapResults = new Collider2D[64];
        while (gameObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(0.05f);
            var count = collider.OverlapCollider(filter, overlapResults);
            for (int i = 0; i < count; i++)
            {
                var other = overlapResults[i];
                var ice = other.GetComponentInParent<ProgrammableObstacleWater>();
                if (ice)
                {
                    ice.HeatingUp = true;
                }
            }
        }
    }

    public static void Melt(Collider2D other)
    {
        if (other.gameObject.CompareTag("Water"))
        {
            if (other.gameObject.layer == ProgrammableObstacleWater.FrozenLayer)
            {
                var ice = other.GetComponentInParent<ProgrammableObstacleWater>();
                if (ice)
                {
                    ice.Melt();
                }
            }
        }
    }
}
