/*
 * Handles a thrown stone entering a trigger. After skipping the thrower, its own throw item,
 * pickups and a missing Sim2D, it stuns any unit with an active action category for
 * freezeDuration. Then, if the trigger's layer is listed in TargetLayers, it spawns StunFx, fires
 * OnHit and reflects the stone at 30% one frame later. Stop halts the stone, hides its Spine
 * renderer and destroys the throw item after autoDeleteDelay.
 */
using SeldaVan;
using NorviLor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
public class ThrowStoneHitTarget : MonoBehaviour
{
    public TargetLayerHelper TargetLayers = new TargetLayerHelper();
    public UnityEvent OnHit;

    public Rigidbody2D Sim2D;

    /// <summary>
    /// Static, so one effect prefab is shared by all stones, and nothing spawns while it is unset.
    /// </summary>
    public static GameObject StunFx { get; set; }

    private UnitController _uc;
    private IThrowItem _throw;

    private Rigidbody2D _body;

    [SerializeField]
    private float autoDeleteDelay = 0.3f;

    [SerializeField]
    private float freezeDuration = 0.5f;

    void Start()
    {
        _body = GetComponent<Rigidbody2D>();
        _throw = GetComponentInParent<IThrowItem>();
        if (_throw != null)
        {
            _uc = _throw.Thrower;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        var uc = other.GetComponentInParent<UnitController>();
        if (_uc != null && _uc ==  uc)
        {
            return;
        }

        if (_throw!=null && _throw== other.GetComponentInParent<IThrowItem>())
        {
            return;
        }

        if (other.GetComponentInParent<IItemPickUp>() != null)
        {
            return;
        }

        if (Sim2D == null)
        {
            return;
        }

        // The stun applies to any unit that passes the guards, before and regardless of the layer
        // check.
        if(uc && uc.ActionMgr && uc.ActionMgr.ActiveActionCategory!=null)
        {
            uc.ActionMgr.ActiveActionCategory.Stun(freezeDuration);
        }

        bool smash = false;

        // Is target layer
        if (other.isTrigger)
        {
            var layerName = LayerMask.LayerToName(other.gameObject.layer);
            if (TargetLayers.Match(layerName))
            {
                smash = true;
            }
        }

        if (smash)
        {
            if(StunFx)
            {
                UnitHit.CreateFx(StunFx, transform.position, other.gameObject);
            }

            OnHit.Invoke();
            // The velocity is captured now and applied next frame. For example, (4, 2) becomes
            // (-1.2, -0.6).
            StartCoroutine(CoReflect(Sim2D.velocity));
        }
    }
    private IEnumerator CoReflect(Vector2 v)
    {
        yield return null;
        Sim2D.velocity = v * -0.3f;
    }
    private void Stop()
    {
        var newV = -Sim2D.velocity * 0.4f;

            Sim2D.velocity = (newV);

        if (_body)
        {
            _body.simulated = false;
        }

        var component = _throw as Component;
        var renderer = component.GetComponentInChildren<Spine.Unity.SkeletonRenderer>();
        if(renderer)
        {
            renderer.gameObject.SetActive(false);
        }
        Destroy(component.gameObject, autoDeleteDelay);
    }
}
