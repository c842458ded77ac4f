/*
 * Disables this object's bullet action component once it touches a solid collider. Each LateUpdate
 * lists colliders on mask within radius and invokes OnBlocked for the solid ones; Awake adds
 * StopBulletHell as a listener.
 */
using Mivador;
using SeldaVan;
using UnityEngine;
using UnityEngine.Events;

public class DroneObstacleDetection : MonoBehaviour
{
    [SerializeField]
    LayerMask mask;
    [SerializeField]
    bool useTrigger = false;
    [SerializeField]
    float radius = 0.2f; 
    [SerializeField]
    UnityEvent OnBlocked; 
    ContactFilter2D filter;
    /// <summary>
    /// Shared by all instances and sized 8, so at most 8 overlaps are seen per check.
    /// </summary>
    static Collider2D[] obstacles;

    void Awake()
    {
        if (obstacles == null)
        {
            obstacles = new Collider2D[8];
        }

        filter = new ContactFilter2D
        {
            layerMask = mask,
            useTriggers = useTrigger
        };
        OnBlocked.AddListener(StopBulletHell);
    }
    
    void LateUpdate()
    {
        var size = Physics2D.OverlapCircleNonAlloc(transform.position, radius, obstacles, mask);
        for (int i = 0; i < size; ++i)
        {
            if (!obstacles[i].isTrigger)
            {
                // Raised once per solid collider found, so several times in one frame when several
                // overlap.
                OnBlocked.Invoke();
            }
        }
    }

    void StopBulletHell()
    {
        var component = GetComponent<MivadorBulletActionComponent>();
        if (component)
        {
            component.enabled = false;
        }
    }
}
