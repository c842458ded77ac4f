/*
 * Base for trigger areas that sink non-player units. A unit whose position stays inside the
 * collider bounds for over half a second is killed by sinking and gets an effect spawned at it.
 * Subclasses override Active, AllowSwim and ShowSfx.
 */
using System.Linq;
using UnityEngine;
using Mivador;
using System.Collections.Generic;
using SeldaVan;

public class ProgrammableObstacle : MonoBehaviour
{
    [SerializeField]
    private GameObject sfx;

    public virtual bool Active => true;
    public virtual bool AllowSwim => false;

    public virtual void ShowSfx(Vector3 position, float scale = 1.0f)
    {
        if (sfx)
        {
            var new_sfx = GameObject.Instantiate(sfx, position, Quaternion.identity);
            new_sfx.transform.localScale = Vector3.one * scale;
            Destroy(new_sfx, 5.0f);
        }
    }
    Collider2D collider;
    Dictionary<UnitHit, float> unitStayMap;
    int playerLayer;
    protected virtual void Awake()
    {
        collider = GetComponent<Collider2D>();
        unitStayMap = new Dictionary<UnitHit, float>();
        playerLayer = LayerMask.NameToLayer("PlayerUnit");
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.layer == playerLayer) return;
        if (!collider.bounds.Contains(other.transform.position)) return;
        var unit = other.GetComponentInParent<UnitController>();
        if (!unit) return;
        var hit = unit.GetComponentInChildren<UnitHit>();
        if (!hit) return;
        if (!unitStayMap.ContainsKey(hit))
        {
            unitStayMap[hit] = 0;
        }
        // Past 0.5 s the timer stops growing, so KillBySink and the effect repeat on every later
        // stay callback while the unit remains. Inside physics callbacks, Time.deltaTime gives the
        // fixed step.
        if (unitStayMap[hit] > 0.5f)
        {
            hit.KillBySink();
            ShowSfx(hit.transform.position);
        }
        else
        {
            unitStayMap[hit] += Time.deltaTime;
        }
    }


    void OnTriggerExit2D(Collider2D collision)
    {
        var unit = collision.GetComponent<UnitHit>();
        if (unit)
        {
            unitStayMap.Remove(unit);
        }
    }
}
