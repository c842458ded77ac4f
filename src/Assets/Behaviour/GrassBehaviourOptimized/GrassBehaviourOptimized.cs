/*
 * Drives a grass tuft's reactions by writing a state number into the behaviour tree's shared
 * "index" variable and restarting the tree so it plays that state. Trigger enters choose the new
 * state from the other collider's layer and components. Freezing sources set 5, fire raisers or
 * "Ignite" units start burning, and treads, arrows, hammers and throws set 1. Other attacks set 3
 * (or 6 when frozen) and turn the colliders off. Burning runs a coroutine on the shared
 * CoroutineUtil that spawns fire, later enables IgniteOthers and ends by setting 4. SetBtIndex
 * raises OnIndexChanged for listeners, but OnTriggerExit2D writes 2 straight into the tree without
 * raising it.
 */
using SeldaVan;
using System;
using System.Collections;
using BehaviorDesigner.Runtime;
using Mivador;
using static PlayerWallet;
using LordeTo;
using SCBUtility;
using NorviLor;
using Spine;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

public class GrassBehaviourOptimized : MonoBehaviour, Ignitable {
    /// <summary>
    /// 行为树变量index的取值: 草的状态
    /// </summary>
    public enum COLLIDER_TYPE {
        FIRE = 0,
        MOVING = 1,
        NORMAL_ATTACK = 2,
        DAMAGE = 3,
        BROKEN = 4,
        ICE = 5,
        ICE_HIT = 6,
        UITL_POISON = 7,
        SPECIAL_ATTACK = 8,
    }


    /// <summary>
    /// Raised by SetBtIndex with the new index and whether a hammer caused it; Awake subscribes
    /// DisableStencil for 3 and 4.
    /// </summary>
    public event Action<int, bool> OnIndexChanged;
    
    /// <summary>
    /// When null, Ignite falls back to the first child IFireRaiser; the burn coroutine activates
    /// this object 2 seconds after ignition and destroys it after burning.
    /// </summary>
    public GameObject IgniteOthers;  // Can be null.
    public GameObject FreezeObstacle;
    /// <summary>
    /// x and y are the minimum and maximum burn time in seconds.
    /// </summary>
    public Vector2 BurnDuration;
    public GameObject FreezeGrassDamageObject;
    /// <summary>
    /// Cleared when the grass is cut; OnTriggerExit2D ignores exits once it is false.
    /// </summary>
    private bool _alive = true;
    private BehaviorTree _bt;
    private SharedVariable<int> _index;
    private Collider2D[] _colliders;
    private Component marshOnFire;  // Reference to the speed reduction script.

    private GameObject _LastFireParticle;
    private Coroutine _LastFireCoroutine;

    private SkeletonAnimation spine;

    /// <summary>
    /// Static, so every instance shares the two fire prefabs, loaded by the first Awake that finds
    /// them missing.
    /// </summary>
    private static GameObject prefabFireG1;
    private static GameObject prefabFireG2;

    void Awake() {

        _bt = GetComponent<BehaviorTree>();
        if (_bt) {
            _index = _bt.GetVariable("index") as SharedVariable<int>;
        }
        // Every handler reads _index, so without the tree or its variable the component removes
        // itself.
        if (_bt == null || _index == null) {
            Destroy(this);
            return;
        }

        OnIndexChanged += (int idx, bool isHammer) => {
            if (idx == 4 || idx == 3) {
                DisableStencil();
            }
        };

        // The true argument includes inactive children, such as an IgniteOthers object that starts
        // disabled.
        foreach (var fireRaiser in GetComponentsInChildren<IFireRaiser>(true)) {
            fireRaiser.Intermittent = true;
        }

        if (!prefabFireG1) {
            prefabFireG1 = Resources.Load<GameObject>("VisualEffect/grass_fire_grade1");
        }
        
        if (!prefabFireG2) {
            prefabFireG2 = Resources.Load<GameObject>("VisualEffect/grass_fire_grade2");
        }

        _colliders = GetComponents<Collider2D>();
        spine = GetComponent<SkeletonAnimation>();
    }

    void OnDisable() {
        AkGameObj sound = GetComponent<AkGameObj>();
        if (sound) Destroy(sound);
    }

    /// <summary>
    /// Toggling enabled restarts the tree so it re-enters from the new index. The burn coroutine
    /// runs on CoroutineUtil and can outlive this component, hence the destroyed-object check.
    /// </summary>
    void StartBT() {
        if (!this) return;

        SkeletonAnimation skeleton = GetComponent<SkeletonAnimation>();
        if (skeleton) skeleton.timeScale = 1.0f;
        
        _bt.enabled = false;
        _bt.enabled = true;
    }

    public void Stop() {
        GetComponent<SkeletonAnimation>().enabled = false;
        this.enabled = false;
    }

    // Collision trigger.
    void OnTriggerEnter2D(Collider2D other) {

        if (other.gameObject.layer == LayerMask.NameToLayer("ObjectOffence"))
            return;

        int index = _index.Value;

        // The obstacle is shown only while the grass is frozen (5).
        if (FreezeObstacle) FreezeObstacle.SetActive(index == 5);

        // 3 and 6 are the final cut states, so later hits do nothing.
        if (index == 6 || index == 3) {
            this.enabled = false;
            return;
        }

        // Determine what the collider attached is.
        if (other.GetComponentInChildren<IFreezing>() != null) {
            // Exceptions while freezing are swallowed and the hit falls through to the checks
            // below.
            try {
                // If we are cut
                if (index == 3 || index == 4)
                    return;

                if (IsIgnited) {
                    PutOutFire();
                }
                Freeze(true);

                StartBT();
                return;
            }
            catch { }
        }

        // if ignited, we don't need anyone anymore.
        if (IsIgnited)
            return;

        // If hit by a fire raiser, say an imp or such.
        IFireRaiser fireRaiser = other.GetComponent<IFireRaiser>();
        if (fireRaiser != null) {
            // A raiser of grade 0 or lower ignites nothing but still returns, so fire never cuts
            // the grass.
            int grade = other.GetComponent<IFireRaiser>().FireRaiserGrade;

            if (!IsIgnited && grade >= 1) {
                Ignite(grade);
            }
            return;
        }

        // If hit by a special attack.
        var unitController = other.GetComponentInParent<UnitController>();
        if (unitController != null) {
            bool igniteTrigger = false;
            igniteTrigger |= (unitController.SpecialProperties.Contains("Ignite"));

            if (igniteTrigger && !IsIgnited) {
                Ignite(1);
                return;
            }
        }

        bool outOfIdleOrCut = false;
        bool isHit = false;
        // With ShrubHit present, arrows, hammers and throws skip the bend (1) and fall through to
        // the cut path.
        bool shrubHashHit = GetComponent<SeldaVan.ShrubHit>() != null;
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence") ||
            other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence")) {

            if (!IsIgnited) { // not ignited

                bool isArrow = other.GetComponent<RangeWeaponArrow>() != null;

                var attackerUnitController = other.GetComponentInParent<UnitController>();
                // isHit is true only when the attacker's current weapon is in the "Hammer"
                // category.
                isHit = attackerUnitController != null && attackerUnitController.Weapons != null &&
                        attackerUnitController.Weapons.CurWeapon() != null &&
                        attackerUnitController.Weapons.CurWeapon().CategoryName == "Hammer";

                bool isThrow = other.gameObject.GetComponentInParent<IThrowItem>() != null;

                if ((isArrow || isHit || isThrow) && !shrubHashHit && index != 5) {
                    SetBtIndex(1, isHit);
                    outOfIdleOrCut = true;
                }
            }
        }

        if (!outOfIdleOrCut) {
            // If a unit runs over us.
            if (other.gameObject.layer == LayerMask.NameToLayer("UnitTread")) {
                // Treading frozen grass leaves it as it is.
                if (index != 5) {
                    SetBtIndex(1);
                    outOfIdleOrCut = true;
                }
            }
            // If we are attacked by enemies.
            else if (other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence") ||
                     other.gameObject.GetComponent<ICommonDamage>() != null) {
                if (!IsIgnited) {
                    _alive = false;
                    foreach (Collider2D c in _colliders) c.enabled = false;
                    outOfIdleOrCut = true;
                    // Frozen grass shatters to 6, other grass is cut to 3.
                    SetBtIndex(index == 5 ? 6 : 3);
                }
            }
            // If player is trying to destroy us.
            else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence")) {
                if (!IsIgnited) {
                    // A hammer on unfrozen grass without ShrubHit already bent it above, so only
                    // frozen or ShrubHit grass is cut by a hammer here.
                    if (!isHit || shrubHashHit || index == 5) {
                        _alive = false;
                        foreach (Collider2D c in _colliders) c.enabled = false;

                        SetBtIndex(index == 5 ? 6 : 3, isHit);

                        // destroy grass by lawnmower if freezen
                        if (index == 5 && FreezeGrassDamageObject) {
                            try {
                                var a = other.GetComponentInParent<UnitController>();
                                if (a && a.Weapons != null) {
                                    var w = a.Weapons.CurWeapon();
                                    if (w != null && w.WeaponGameObject) {  // fan effect is the child of the weapon game object itself
                                        GameObject g = Instantiate(FreezeGrassDamageObject, transform.position, Quaternion.identity);
                                        Vector3 offset = new Vector3(0, 0.15f, 0);
                                        // Rotates the effect to the direction from the attacker to
                                        // a point 0.15 below the grass.
                                        float angle = MathUtility.AngleBetween(Vector2.right,
                                            ((Vector2) (transform.position - offset - a.gameObject.transform.position)).normalized);
                                        g.transform.localEulerAngles = new Vector3(0, 0, angle);
                                        Destroy(g, 5);
                                    }
                                }
                            }
                            catch {

                            }
                        }

                        // drop coin for lawn mower
                        else if (unitController && unitController.GetUnitProperty("LawnMower") > 0f) {
                            // Threshold 1 always passes because Random.value is at most 1, and
                            // Random.Range(1, 4) on ints gives 1 to 3 coins.
                            DropCoins(transform.position, 1, 4);
                        }

                        outOfIdleOrCut = true;
                    }
                }
            }
        }

        // If state div from 1 to 2, start the behavior tree.
        if (outOfIdleOrCut) {
            if (index == 3) {
                AkSoundEngine.PostEvent("Play_IN_KC", other.gameObject);
            }

            StartBT();
        }
    }

    /// <summary>
    /// Values of 3 and up (cut, burnt, frozen, ice hit and the rest) already ended the idle state,
    /// so a dodge cuts only grass below 3.
    /// </summary>
    public void DodgeToCut() {
        int val = _index.Value;
        if (val >= 3) {
            return;
        }

        _alive = false;
        foreach (Collider2D c in _colliders) c.enabled = false;
        
        SetBtIndex(3, false);
        StartBT();
    }

    /// <summary>
    /// Drops coins only when Random.value is at most the threshold, about a 10% chance at the
    /// default 0.1. The integer Random.Range excludes maxCount, so the default gives 1 to 9 coins,
    /// followed by a "LawnMower" message.
    /// </summary>
    public static void DropCoins(Vector2 pos, float shreshold = 0.1f, int maxCount = 10) {
        float probility = Random.value;
        if (probility > shreshold) return;
        
        int count = Random.Range(1, maxCount);
        UnitController.DropCoins(Currency.Coin, count, pos);
        Share<MessageCenter>.shared.SendMessage("LawnMower", null);
    }

    // NEVER call Destroy() to materials in any circumstance.
    private void DisableStencil() {
        // Swaps every atlas material for a Sprites/Default material that keeps the current
        // texture. The skeleton data and atlas assets are cloned first so other grass sharing them
        // keeps its materials, then the skeleton is rebuilt from the copy.
        if (spine) {
            Renderer r = GetComponent<Renderer>();
            if (r == null || r.sharedMaterial == null)
                return;

            Material mat = new Material(Shader.Find("Sprites/Default"));
            mat.mainTexture = r.sharedMaterial.mainTexture;

            SkeletonDataAsset newDataAsset = Instantiate(spine.SkeletonDataAsset);
            AtlasAsset[] atlasAssets = newDataAsset.atlasAssets;
            for (int i = 0; i < atlasAssets.Length; ++i) {
                atlasAssets[i] = Instantiate(atlasAssets[i]);
                for (int j = 0; j < atlasAssets[i].materials.Length; ++j)
                    atlasAssets[i].materials[j] = mat;
            }

            spine.skeletonDataAsset = newDataAsset;
            spine.skeleton = new Skeleton(newDataAsset.GetSkeletonData(true));
        }
    }

    void SetBtIndex(int index, bool isHammer = false) {
        // Entering the cut state stops the wind sway and plays the cut sound.
        if (index == 3) {
            SCBWind wind = GetComponent<SCBWind>();
            if (wind) wind.enabled = false;

            AkSoundEngine.PostEvent("Play_IN_KC", gameObject);
        }

        _index.Value = index;
        OnIndexChanged?.Invoke(index, isHammer);
    }

    /// <summary>
    /// When a tread or player attack leaves living, unburnt grass that is not cut, burnt or frozen,
    /// this resets the idle animation and sets index 2 directly, without raising OnIndexChanged.
    /// </summary>
    void OnTriggerExit2D(Collider2D other) {

        int index = (int) _bt.GetVariable("index").GetValue();
        if (index == 3 || index == 4 || index == 5)
            return;

        if (IsIgnited || !_alive)
            return;

        bool outOfCut = false;
        if (other.gameObject.layer == LayerMask.NameToLayer("UnitTread")) {
            outOfCut = true;
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence")) {
            outOfCut = true;
        }

        if (outOfCut && index != 5) {
            _bt.GetVariable("idle anim")?.SetValue("grass_stand_01");
            _bt.GetVariable("index").SetValue(2);
            StartBT();
        }
    }

    public bool IsIgnited { get; set; }

    /// <summary>
    /// Resets fire and frost first; Freeze(false) writes 0 and raises OnIndexChanged. Child raisers
    /// get grade minus one, so spread weakens per hop. Grade 2 gives raisers of grade 1, which
    /// ignite neighbours at grade 1, whose raisers get 0 and ignite nothing. Colliders are turned
    /// off so no further triggers arrive while burning.
    /// </summary>
    public void Ignite(int grade = 1) {
        PutOutFire();
        Freeze(false);
        IFireRaiser igniteOthers = IgniteOthers == null ? GetComponentInChildren<IFireRaiser>(true) : IgniteOthers.GetComponent<IFireRaiser>();
        if (igniteOthers != null) {
            igniteOthers.FireRaiserGrade = grade - 1;  // offset = -1
            var fireRaisers = GetComponentsInChildren<IFireRaiser>(true);
            if (fireRaisers != null) {
                foreach (IFireRaiser fireRaiser in fireRaisers) {
                    fireRaiser.FireRaiserGrade = igniteOthers.FireRaiserGrade;
                }
            }
        }

        foreach (Collider2D c in _colliders) {
            c.enabled = false;
        }

        IsIgnited = true;

        marshOnFire = gameObject.AddComponent<GrassOnFireSpeedReduction>();


        // The coroutine runs on the CoroutineUtil singleton, so disabling this component does not
        // stop it; PutOutFire stops it through this handle.
        _LastFireCoroutine = Singleton<CoroutineUtil>.shared.StartCoroutine(IgniteCoroutine(grade));
    }

    public void Freeze(bool bFreeze) {
        if(FreezeObstacle != null) {
            FreezeObstacle.SetActive(bFreeze);
        }
        SetBtIndex(bFreeze ? 5 : 0);
    }

    /// <summary>
    /// Stops the coroutine, fire particles, IgniteOthers and speed reduction and clears IsIgnited,
    /// but leaves the tree index unchanged; callers set it.
    /// </summary>
    void PutOutFire() {
        if (_LastFireCoroutine != null) {
            Singleton<CoroutineUtil>.shared.StopCoroutine(_LastFireCoroutine);
            _LastFireCoroutine = null;
        }

        if (_LastFireParticle != null) {
            ParticleSystem ps = _LastFireParticle.GetComponent<ParticleSystem>();
            if (ps != null) {
                ps.Stop();
            }
        }

        if (IgniteOthers != null) {
            IgniteOthers.SetActive(false);
        }

        if (marshOnFire) {
            Destroy(marshOnFire);
        }

        IsIgnited = false;
    }

    public void Extinguish() {
        PutOutFire();
        SetBtIndex(4);
        StartBT();

        // Moving to the Default layer takes the extinguished grass out of its former layer's
        // collisions.
        gameObject.layer = LayerMask.NameToLayer("Default");
    }

    IEnumerator IgniteCoroutine(int igniteGrade) {
        SetBtIndex(0);
        StartBT();

        // Grade 2 and up use the grade-2 effect; grade 1 and lower use grade 1.
        GameObject fireObjPrefab = igniteGrade >= 2 ? prefabFireG2 : prefabFireG1;
        GameObject fire = null;
        if (fireObjPrefab != null) {
            fire = Instantiate(fireObjPrefab);

            SpaceArrangement arrangement = fire.GetComponent<SpaceArrangement>();
            if (!arrangement) {
                arrangement = fire.AddComponent<SpaceArrangement>();
            }

            SpaceArrangement script = GetComponentInChildren<SpaceArrangement>(true);

            // The fire takes the owner of the child SpaceArrangement (or that child itself) and
            // sorts one step above it.
            if (script) {
                if (script.Owner) {
                    arrangement.Owner = script.Owner;
                }
                else {
                    arrangement.Owner = script.gameObject;
                }
                arrangement.OrderOffset = 1;
                fire.transform.position = script.Owner ? script.Owner.transform.position : script.transform.position;
            }
            else {
                fire.transform.position = transform.position;
            }
        }

        _LastFireParticle = fire;

        if (IgniteOthers) {
            AOEDamage aoe = IgniteOthers.GetComponent<AOEDamage>();
            // Zeroes any AOE damage, so the spreading object only ignites.
            if (aoe && aoe.Damage > 0) {
                Debug.Log(string.Format("{0} has AOE damage {1}", name, aoe.Damage));
                aoe.Damage = 0;
            }
            yield return new WaitForSeconds(2);

            IgniteOthers.SetActive(true);

            Rigidbody2D[] rbs = IgniteOthers.GetComponentsInChildren<Rigidbody2D>();
            foreach (var rb in rbs) {
                if (rb.gameObject != IgniteOthers) {
                    // Keeps child bodies, but not IgniteOthers' own, from sleeping.
                    rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
                }
            }
        }

        yield return new WaitForSeconds(Random.Range(BurnDuration.x, BurnDuration.y));

        // Burning ends in the burnt state 4.
        SetBtIndex(4);
        StartBT();

        if (fire != null && fire.GetComponent<FireLightController>() != null) {
            fire.GetComponent<FireLightController>().FadeOut = true;
        }

        // Gives the light half a second to fade before the fire objects are removed.
        yield return new WaitForSeconds(.5f);

        if (IgniteOthers)
            Destroy(IgniteOthers);

        if (fire != null) {
            fire.GetComponent<ParticleSystem>().Stop();
        }

        if (marshOnFire) {
            Destroy(marshOnFire);
        }

        _LastFireCoroutine = null;
    }

}
