/*
 * Sets up a thrown boomerang. It plays the launch sound, passes the throw direction and a
 * strength-based range to its BoomerangMovement, and spawns a launch effect at the thrower,
 * rotated to the throw angle. After one frame it gives the thrower an IncreaseBaseDamage bonus,
 * which OnDestroy takes back. After 1.5 s it posts a second sound, which OnDestroy stops.
 * RemoveGameobject is the teardown that BoomerangMovement and BoomerangDestructable call: it
 * detaches particles and fragments so they finish on their own, notifies listeners and the pickup
 * item, and then destroys the object.
 */
using System.Collections;
using SeldaVan;
using SCBUtility;
using NorviLor;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(AkGameObj))]
public class Boomerang : MonoBehaviour, IThrowItem {

    public float Strength = -1f;
	[HeaderAttribute("回旋镖发射特效")]
    public GameObject FireEffect;

    public GameObject TheParticle;

    public GameObject TheFragments;

    [SerializeField]
    private Transform particleRoot;

    [SerializeField]
    private AK.Wwise.Event startSound = new AK.Wwise.Event();
    [SerializeField]
    private AK.Wwise.Event m_sound = new AK.Wwise.Event();


    public UnitController Thrower { get; set; }

    public Vector3 ThrowItemDirection { get; set; }

    public IItem TheItem { get; set; }
    
    public static float ExtraDamagePercent { get; set; }

    private bool m_bonusApplied;

    IEnumerator Start()
    {
        if (startSound.IsValid())
        {
            startSound.Post(gameObject);
        }
        var movement = GetComponentInChildren<BoomerangMovement>();
        if (movement != null) {
            // A Strength below zero leaves MaxDistance unset, so the range has no cap. Otherwise
            // Mathf.Lerp clamps Strength to 0..1; for example, 0.5 gives 0.3 + 0.5 × 4.7 = 2.65
            // units.
            if (Strength >= 0)
                movement.MaxDistance = Mathf.Lerp(0.3f, 5f, Strength);
            movement.Direction = ((Vector2)ThrowItemDirection).normalized;
        }

        if (Thrower != null && FireEffect != null) {
            var go = Instantiate(FireEffect);
            go.transform.position = Thrower.transform.position;
            var r = go.GetComponentInChildren<Renderer>();
            if (r != null) {
                r.transform.localEulerAngles = new Vector3(0,0, MathUtility.AngleBetween(Vector2.right, movement.Direction, MathUtility.AngleSignFlag.Angle360));
            }
            Destroy(go, 3);
        }

        yield return new WaitForEndOfFrame();
        if (ExtraDamagePercent > 0) {
            Thrower.AddUnitProperty("IncreaseBaseDamage", ExtraDamagePercent);
            // Records that the bonus was applied, so OnDestroy removes it only when this boomerang
            // added it.
            m_bonusApplied = true;
        }
        yield return new WaitForSeconds(1.5f);
        if (m_sound.IsValid())
        {
            m_sound.Post(gameObject);
        }
    }

    void OnDestroy() {
        if (m_bonusApplied && ExtraDamagePercent > 0) {
            Thrower.AddUnitProperty("IncreaseBaseDamage", -ExtraDamagePercent);
        }
        m_sound.Stop(gameObject, 0, AkCurveInterpolation.AkCurveInterpolation_Linear);
    }

    private void DisableAllParticles()
    {
        if (!particleRoot) return;
        // Walks backward because detaching a child shifts the indices of the children after it.
        for (int i = particleRoot.childCount - 1; i >= 0; --i)
        {
            var p = particleRoot.GetChild(i).GetComponent<ParticleSystem>();
            if (p == null) continue;
            if (p.isPlaying)
            {
                // Detached and stopped rather than destroyed at once, so the emitted particles can
                // fade out during the 5 s before removal.
                p.transform.parent = null;
                p.Stop(true);
                Destroy(p.gameObject, 5f);
            }
        }
    }

    public void RemoveGameobject(bool fragment) {
        DisableAllParticles();
        if (TheFragments != null && fragment) {
            TheFragments.SetActive(true);
            TheFragments.transform.parent = null;
            Destroy(TheFragments, 5f);
        }
        Mivador.Share<Mivador.MessageCenter>.shared.SendMessage("RECYCLE_BOOMERANG", this);
        var pickup = TheItem as PickupBoomerang;
        if (pickup) {
            pickup.OnBoomerangBreak(this);
        }
        Destroy(this.gameObject);
    }
}
