/*
 * Plain grass driven by the behavior tree's 'index' variable, with the tree restarted through
 * Start after each change. A unit with a FIRE buff, the 'Ignite' property or an IFireRaiser
 * ignites it. Otherwise, player bodies or treads set state 1, their leaving sets state 2 with the
 * standing idle animation, and offence hits set state 3, with player hits sometimes dropping a
 * gem. Ignition shows a fire effect for 3 to 5 seconds, then sets state 4.
 */
using System.Collections;
using System.Collections.Generic;
using Mivador;
using SeldaVan;
using UnityEngine;

public class GrassBehaviour : MonoBehaviour, Ignitable
{
    public GameObject GemPrefab;

    private BehaviorDesigner.Runtime.BehaviorTree _bt;

    void Awake()
    {
        _bt = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();

        // The handlers read 'index' without a check, so the component removes itself when that
        // variable is missing.
        if (_bt == null || _bt.GetVariable("index") == null)
        {
            Destroy(this);
            return;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Nothing in this class clears IsIgnited, so a grass that has burnt ignores all later
        // contacts.
        if (IsIgnited)
            return;

        bool bModified = false;
        UnitController controller = other.GetComponentInParent<UnitController>();
        if (controller != null)
        {
            // Any one source ignites the grass: a positive FIRE buff count, the 'Ignite' property,
            // or an IFireRaiser on the controller's own object. No grade is checked.
            bool ig1 = controller.TheBuffMgr != null && controller.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.FIRE) > 0;
            bool ig2 = controller.SpecialProperties.Contains("Ignite");
            bool ig3 = controller.GetComponent<IFireRaiser>() != null;

            if ((ig1 || ig2 || ig3) && !IsIgnited)
            {
                Ignite();
                return;
            }
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnit") || 
            other.gameObject.layer == LayerMask.NameToLayer("UnitTread"))
        {
            _bt.GetVariable("index").SetValue(1);
            bModified = true;
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence"))
        {
            _bt.GetVariable("index").SetValue(3);
            bModified = true;
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence"))
        {
            // Random.value must exceed 0.8, so this is roughly a one-in-five chance.
            if (GemPrefab && UnityEngine.Random.value > 0.8f)
            {
                StartCoroutine(CoCreateGem());
            }
            _bt.GetVariable("index").SetValue(3);
            bModified = true;
        }

        if (bModified)
            _bt.Start();
    }

    /// <summary>
    /// The gem is spawned after a random delay of up to 0.2 s, scaled to 0.7 divided by this
    /// grass's local scale, and placed at a random offset within ±0.3.
    /// </summary>
    IEnumerator CoCreateGem()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0, 0.2f));
        var gem = Instantiate(GemPrefab, transform);
        yield return new WaitForEndOfFrame();
        Vector3 vec = transform.localScale;
        Vector3 vec1 = Vector3.one;
        vec1.x = 0.7f / vec.x;
        vec1.y = 0.7f / vec.y;
        vec1.z = 0.7f / vec.z;
        gem.transform.localScale = vec1;
        gem.transform.localPosition = new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (IsIgnited)
            return;

        bool bModified = false;
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnit") ||
            other.gameObject.layer == LayerMask.NameToLayer("UnitTread"))
        {
            bModified = true;
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence"))
        {
            bModified = true;
        }

        if (bModified)
        {
            _bt.GetVariable("idle anim").SetValue("grass_stand_01");
            _bt.GetVariable("index").SetValue(2);
            _bt.Start();
        }
    }

    public bool IsIgnited { get; set; }
    public void Ignite(int grade=1)
    {
        IsIgnited = true;
        // The grade is ignored here, and the burn coroutine runs on CoroutineUtil.shared.
        CoroutineUtil.shared.StartCoroutine(IgniteCoroutine());
    }
    public void Extinguish()
    {
    }
    IEnumerator IgniteCoroutine()
    {
        GameObject fireResource = Resources.Load<GameObject>("VisualEffect/grass_fire");
        GameObject fire = null;
        if (fireResource != null)
        {
            fire = Instantiate(fireResource);
        }
        if (fire != null)
        {
            Renderer fireRenderer = fire.GetComponentInChildren<Renderer>();
            Renderer renderer = GetComponent<Renderer>();
            if (fireRenderer != null && renderer != null)
            {
                fireRenderer.sortingLayerID = renderer.sortingLayerID;
                fireRenderer.sortingOrder = renderer.sortingOrder;
            }
            // The fire takes the grass's position and the same sorting order, with no offset.
            fire.transform.position = transform.position;
        }
        // The grass burns for 3 to 5 seconds, then state 4 plays and the particles stop in the
        // same step.
        yield return new WaitForSeconds(UnityEngine.Random.Range(3.0f, 5.0f));

        _bt.GetVariable("index").SetValue(4);
        _bt.Start();
        if (fire != null)
        {
            fire.GetComponent<ParticleSystem>().Stop();
        }
    }
}
