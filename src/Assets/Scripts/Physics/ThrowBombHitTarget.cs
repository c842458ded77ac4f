/*
 * Bounces a thrown bomb off target triggers. On entering a trigger collider whose layer name is
 * listed in TargetLayers, it reverses Sim2D's velocity at 40% and fires OnHit. Hits on the
 * thrower's unit, its own throw item or a pickup are ignored, as is any hit while Sim2D is unset.
 */
using SeldaVan;
using NorviLor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Holds layer names that are matched by exact string; used by both the bomb and the stone hit
/// scripts.
/// </summary>
[System.Serializable]
public class TargetLayerHelper
{
    public List<string> Layers = new List<string>();
    public bool Match(string layerName)
    {
        return Layers.Contains(layerName);
    }
}

public class ThrowBombHitTarget : MonoBehaviour
{
    public TargetLayerHelper TargetLayers = new TargetLayerHelper();

    public UnityEvent OnHit;

    public Rigidbody2D Sim2D;

    private UnitController _uc;
    private IThrowItem _throw;
    void Start()
    {
        _throw = GetComponentInParent<IThrowItem>();
        if (_throw != null)
        {
            // The thrower is read once in Start, so it must be set before this object's first
            // frame.
            _uc = _throw.Thrower;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (_uc != null && _uc == other.GetComponentInParent<UnitController>())
        {
            return;
        }

        if (_throw != null && _throw == other.GetComponentInParent<IThrowItem>())
        {
            return;
        }

        if(other.GetComponentInParent<IItemPickUp>() != null)
        {
            return;
        }

        if (Sim2D == null)
        {
            return;
        }

        bool effected = false;

        // Is target layer
        if (other.isTrigger)
        {
            var layerName = LayerMask.LayerToName(other.gameObject.layer);
            if (TargetLayers.Match(layerName))
            {
                effected = true;
            }
        }

        if (effected)
        {
            // Example: a velocity of (5, 0) becomes (-2, 0).
            var newV = -Sim2D.velocity * 0.4f;

            Sim2D.velocity = (newV);
            OnHit.Invoke();
        }
    }
}
