/*
 * Drives a grass or tree prop by writing a state code into the "index" variable of its
 * BehaviorTree and then restarting the tree. Trigger entries pick the state: freezing colliders
 * turn it to ice, fire raisers or units with the Ignite property set it alight, and unit attacks
 * cut it. Trigger exits replay a moving state while it is alive and unburnt. Ignite spawns a fire
 * prefab, adds a GrassOnFireSpeedReduction component and runs a burn coroutine on a shared runner
 * that ends in BROKEN. PutOutFire undoes the fire so that freezing or re-igniting can replace it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using BehaviorDesigner.Runtime;
using LordeTo;
using SCBUtility;
using Mivador;
using SeldaVan;
using NorviLor;

public class TreeHit : MonoBehaviour, Ignitable
{
    /// <summary>
    /// Optional fire spreader. On ignition its IFireRaiser grade is set, two seconds into the burn
    /// it is activated, and at the end it is destroyed.
    /// </summary>
    public GameObject IgniteOthers;
    /// <summary>
    /// Minimum (x) and maximum (y) burn time in seconds; e.g. (3, 5) burns for a random 3 to 5
    /// seconds before the plant turns BROKEN.
    /// </summary>
    public Vector2 BurnDuration;
    /// <summary>
    /// Spawned only when a hammer cuts the plant, and rotated to point away from the attacker.
    /// </summary>
    public GameObject BrokenEffect;

    /// <summary>
    /// Holds the "index" variable that every state change writes. Awake removes this component if
    /// the tree or that variable is missing, so later code can assume both exist.
    /// </summary>
    private BehaviorTree _bt;
    /// <summary>
    /// Added on ignition; destroyed when the fire is put out or burns out.
    /// </summary>
    private Component marshOnFire;

    /// <summary>
    /// This field and the coroutine handle track the current fire, so that PutOutFire can stop its
    /// particles and its burn sequence.
    /// </summary>
    private GameObject _LastFireParticle;
    private Coroutine _LastFireCoroutine;

    private SpriteRenderer _renderer;
    private MaterialPropertyBlock mpb;

    /// <summary>
    /// Raised only through SetBtIndex. The direct SetValue writes in trigger exit, Extinguish and
    /// the burn coroutine don't raise it.
    /// </summary>
    public event Action<int> OnIndexChanged;

    /// <summary>
    /// Loaded once from Resources and shared by every instance: one prefab for grade 1 and one for
    /// grade 2 and above.
    /// </summary>
    private static GameObject prefabFireG1;
    private static GameObject prefabFireG2;

    /// <summary>
    /// Cleared when an attack cuts the plant, which stops trigger exits from resetting it to
    /// MOVING.
    /// </summary>
    bool _alive = true;

    void Awake()
    {
        _bt = GetComponent<BehaviorTree>();
        if((null == _bt) || (null == _bt.GetVariable("index")))
        {
            Destroy(this);
            return;
        }
        if(!prefabFireG1)
        {
            prefabFireG1 = Resources.Load<GameObject>("VisualEffect/grass_fire_grade1");
        }
        if(!prefabFireG2)
        {
            prefabFireG2 = Resources.Load<GameObject>("VisualEffect/grass_fire_grade2");
        }
    }

    void Start()
    {
        // The sprite texture goes into the block as well, because Freeze applies the whole block
        // to the renderer when it sets the ice blend.
        mpb = new MaterialPropertyBlock();
        _renderer = GetComponentInChildren<SpriteRenderer>();
        mpb.SetTexture("_MainTex", _renderer.sprite.texture);
    }

    /// <summary>
    /// Turning the tree off and on restarts it, so it runs again with the index that was just
    /// written.
    /// </summary>
    void StartBT()
    {
        _bt.enabled = false;
        _bt.enabled = true;
    }

    public void Stop()
    {
        this.enabled = false;
    }

    /// <summary>
    /// Checks run in priority order and the first match wins: freezing colliders, then fire
    /// raisers, then units with Ignite, then melee or thrown hits. A plant already in ICE_HIT,
    /// DAMAGE or SPECIAL_ATTACK disables this component, so later triggers leave it alone.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("ObjectOffence"))
            return;
        int index = (int)_bt.GetVariable("index").GetValue();
        if (index == (int) GrassBehaviourOptimized.COLLIDER_TYPE.ICE_HIT
            || index == (int) GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE
            || index == (int) GrassBehaviourOptimized.COLLIDER_TYPE.SPECIAL_ATTACK)
        {
            this.enabled = false;
            return;
        }

        bool bValidCollider = false;
        UnitController localUnitUc;

        // A freezing collider turns even a burning plant to ice, unless the plant is already cut
        // or broken. The fire is put out first so the burn coroutine can't later overwrite ICE
        // with BROKEN.
        bool bSkillStaySand = (null != other.GetComponentInChildren(typeof(IFreezing)));
        if (bSkillStaySand)
        {
            try
            {
                if ((int) GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE == index 
                    || (int) GrassBehaviourOptimized.COLLIDER_TYPE.BROKEN == index
                    || (int) GrassBehaviourOptimized.COLLIDER_TYPE.SPECIAL_ATTACK == index)
                    return;
                if(IsIgnited)
                    PutOutFire();
                Freeze(true);
                StartBT();
                return;
            }
            catch { }
        }

        if (IsIgnited)
        {
            return;
        }

        // A fire raiser ignites the plant at the raiser's own grade. A grade of 0 or lower leaves
        // the plant as it is, but still ends the checks.
        if (null != other.GetComponent(typeof(IFireRaiser)))
        {
            int fireRaiserGrade = other.GetComponent<IFireRaiser>().FireRaiserGrade;
            if (!IsIgnited && (fireRaiserGrade >= 1))
            {
                Ignite(fireRaiserGrade);
            }

            return;
        }

        localUnitUc = other.GetComponentInParent<UnitController>();
        if (null != localUnitUc)
        {
            // special features for actors
            bool bSpecialIgnite = false;
            // A unit whose SpecialProperties contain "Ignite" sets the plant alight at grade 1 on
            // contact.
            bool bPropertyIgnite = localUnitUc.SpecialProperties.Contains("Ignite");

            bValidCollider = bSpecialIgnite || bPropertyIgnite;

            if (bValidCollider && !IsIgnited)
            {
                Ignite();

                return;
            }
        }

        bool bCheckHammer = false;
        bool bCheckSword = false;
        bool bCheckThrowItem = false;

        // The weapon category is read only for colliders on the unit offence layers. "Hammer"
        // enables the broken effect. A category ending in "Sword", or "DualWielding", picks DAMAGE
        // instead of SPECIAL_ATTACK.
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence")
            || other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence"))
        {
            if(!IsIgnited)
            {
                // check class
                UnitController localPlayerUnit = other.GetComponentInParent<UnitController>();
                if (null != localPlayerUnit)
                {
                    if (null != localPlayerUnit.Weapons && null != localPlayerUnit.Weapons.CurWeapon())
                    {
                        IWeapon curWeapon = localPlayerUnit.Weapons.CurWeapon();

                        bCheckHammer = curWeapon.CategoryName.Equals("Hammer");
                        bCheckSword = curWeapon.CategoryName.EndsWith("Sword", System.StringComparison.OrdinalIgnoreCase)
                            || curWeapon.CategoryName.Equals("DualWielding");
                    }
                }
                if (other.gameObject.GetComponentInParent<IThrowItem>() != null)  // 道具特例
                {
                    bCheckThrowItem = true;
                }
            }
        }

        // Thrown items skip cutting and only restart the tree. Other hits disable the colliders
        // and pick the next state: ICE becomes ICE_HIT, a sword gives DAMAGE, and anything else
        // gives SPECIAL_ATTACK. For example, an ICommonDamage object on another layer yields
        // SPECIAL_ATTACK.
        if (!bCheckThrowItem)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence")
                || other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence")
                || null != other.gameObject.GetComponent(typeof(ICommonDamage))
                )
            {
                if (!IsIgnited)
                {
                    bValidCollider = true;
                    _alive = false;
                    DisableColliders();

                    if (bCheckHammer && null != BrokenEffect)
                    {
                        CreateBrokenEffect(other, localUnitUc);
                    }
                    SetBtIndex(index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE ? ((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE_HIT) 
                        : (bCheckSword 
                            ? (int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE
                            : (int)GrassBehaviourOptimized.COLLIDER_TYPE.SPECIAL_ATTACK));
                }
            }
        }

        if (bValidCollider || bCheckThrowItem)
        {
            // The cut sound plays only when the stored index ends up as DAMAGE.
            if ((((int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE).Equals(_bt.GetVariable("index").GetValue())))
            {
                AkSoundEngine.PostEvent("Play_IN_KC", this.gameObject);
            }

            StartBT();
        }
    }

    /// <summary>
    /// Turns off every Collider2D on this object, so no further triggers reach this component.
    /// </summary>
    void DisableColliders()
    {
        var cols = GetComponents<Collider2D>();
        foreach (var col in cols)
        {
            col.enabled = false;
        }
    }

    /// <summary>
    /// Rotates the effect by the 0 to 360 degree angle from +x to the direction from the attacker
    /// to the plant. It uses the attacking unit's position when there is a unit, otherwise the
    /// collider's. An attacker straight to the left gives direction (1, 0) and angle 0.
    /// </summary>
    void CreateBrokenEffect(Collider2D other, UnitController uc)
    {
        GameObject effect = (GameObject)Instantiate(BrokenEffect);
        effect.transform.position = transform.position;
        Vector2 weaponpos = other.gameObject.transform.position;
        if (null != uc)
        {
            weaponpos = uc.transform.position;
        }
        float angle = MathUtility.AngleBetween(Vector2.right, ((Vector2)transform.position - weaponpos).normalized, MathUtility.AngleSignFlag.Angle360);
        effect.transform.localEulerAngles = new Vector3(0, 0, angle);
    }

    private void SetBtIndex(int index)
    {
        _bt.GetVariable("index").SetValue(index);

        OnIndexChanged?.Invoke(index);
    }

    /// <summary>
    /// Replays MOVING with the standing idle animation when a walker or a player attack leaves a
    /// live, unburnt plant that isn't cut, broken or frozen.
    /// </summary>
    void OnTriggerExit2D(Collider2D other)
    {
        int index = (int)_bt.GetVariable("index").GetValue();

        if (index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE
            || index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.BROKEN
            || index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE)
        {
            return;
        }

        if(IsIgnited || !_alive)
            return;

        bool bCheckUnit = false;

        if (other.gameObject.layer == LayerMask.NameToLayer("UnitTread"))
        {
            bCheckUnit = true;
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence"))
        {
            bCheckUnit = true;
        }

        if (bCheckUnit && index != (int) GrassBehaviourOptimized.COLLIDER_TYPE.ICE)
        {
            var localVariable = _bt.GetVariable("idle anim");
            if (null != localVariable)
            {
                localVariable.SetValue("grass_stand_01");
            }

            _bt.GetVariable("index").SetValue((int)GrassBehaviourOptimized.COLLIDER_TYPE.MOVING);
            StartBT();
        }
    }

    public bool IsIgnited { get; set; }

    /// <summary>
    /// Any earlier fire or ice is cleared first, and the unfreeze writes FIRE to the index. Spawned
    /// raisers get the grade minus one, so a grade-2 fire passes on grade 1, while a grade-1 fire
    /// passes on 0, which is below the grade OnTriggerEnter2D needs to ignite.
    /// </summary>
    public void Ignite(int grade = 1)
    {
        PutOutFire();
        Freeze(false);

        IFireRaiser localIgnition = null;
        if (null == IgniteOthers)
        {
            localIgnition = GetComponentInChildren<IFireRaiser>(true);
        }
        else
        {
            localIgnition = IgniteOthers.GetComponent<IFireRaiser>();
        }
        if (null != localIgnition)
        {
            localIgnition.FireRaiserGrade = grade - 1;    // 生成的grade-1

            // Every child fire raiser, active or not, is given the same grade.
            var ignitions = GetComponentsInChildren<IFireRaiser>(true);
            if (null != ignitions)
            {
                foreach (var item in ignitions)
                {
                    item.FireRaiserGrade = localIgnition.FireRaiserGrade;
                }
            }
        }

        IsIgnited = true;
        // Colliders go off while the plant burns, so triggers stop reaching it.
        DisableColliders();

        marshOnFire = gameObject.AddComponent(typeof(GrassOnFireSpeedReduction));

        // Runs on the shared CoroutineUtil runner instead of this object, so the burn continues
        // even if this object is deactivated. PutOutFire stops it through the stored handle.
        _LastFireCoroutine = CoroutineUtil.shared.StartCoroutine(IgniteCoroutine(grade));
    }

    /// <summary>
    /// Frozen sets an ice blend of 0.9 and unfrozen sets 0. Unfreezing writes FIRE through
    /// SetBtIndex, which raises OnIndexChanged.
    /// </summary>
    public void Freeze(bool bFreeze)
    {
        mpb.SetFloat("_IceTexBlendAmount", bFreeze ? 0.9f : 0.0f);
        _renderer.SetPropertyBlock(mpb);

        SetBtIndex(bFreeze ? (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE : (int)GrassBehaviourOptimized.COLLIDER_TYPE.FIRE);
    }

    /// <summary>
    /// Stops the burn coroutine and the fire particles, hides IgniteOthers, removes the fire
    /// component and clears IsIgnited.
    /// </summary>
    void PutOutFire()
    {
        if (_LastFireCoroutine != null)
        {
            CoroutineUtil.shared.StopCoroutine(_LastFireCoroutine);
            _LastFireCoroutine = null;
        }

        if (_LastFireParticle != null)
        {
            ParticleSystem particle = _LastFireParticle.GetComponent<ParticleSystem>();
            if (particle != null)
            {
                particle.Stop();
            }
        }

        if (null != IgniteOthers)
        {
            IgniteOthers.SetActive(false);
        }

        if (marshOnFire)
        {
            Destroy(marshOnFire);
        }

        IsIgnited = false;
    }

    /// <summary>
    /// Leaves the plant in BROKEN without raising OnIndexChanged.
    /// </summary>
    public void Extinguish()
    {
        PutOutFire();

        _bt.GetVariable("index").SetValue((int)GrassBehaviourOptimized.COLLIDER_TYPE.BROKEN);
        StartBT();
    }

    /// <summary>
    /// Restarts the tree with index 0 and spawns the fire. After 2 s it activates IgniteOthers,
    /// then waits the random burn time and switches to BROKEN while fading the light. After 0.5 s
    /// more it destroys IgniteOthers, stops the particles and removes the fire component. With
    /// IgniteOthers set and BurnDuration (3, 5), BROKEN comes 5 to 7 s after ignition.
    /// </summary>
    IEnumerator IgniteCoroutine(int igniteGrade)
    {
        _bt.GetVariable("index").SetValue(0);
        StartBT();

        // Grade 2 or above uses the grade-2 prefab; anything lower uses grade 1.
        GameObject prefab = igniteGrade >= 2 ? prefabFireG2 : prefabFireG1;

        GameObject fire = null;

        if(prefab != null)
        {
            fire = (GameObject) Instantiate(prefab);

            SpaceArrangement getOne = fire.GetComponent<SpaceArrangement>() ;
            if(null == getOne)
            {
                getOne = fire.AddComponent<SpaceArrangement>() ;
            }
            // The fire copies the plant's SpaceArrangement owner, with order offset 1, and is
            // placed at the owner's position. Without a SpaceArrangement it is placed at the
            // plant.
            SpaceArrangement srcOne = GetComponentInChildren<SpaceArrangement>();
            if(srcOne)
            {
                getOne.Owner = srcOne.Owner ?? srcOne.gameObject;	
                getOne.OrderOffset = 1;

                fire.transform.position = srcOne.Owner ? srcOne.Owner.transform.position : srcOne.transform.position;
            }
            else
            {
                fire.transform.position = transform.position;
            }
        }
        _LastFireParticle = fire;
        
        if (null != IgniteOthers)
        {
            yield return new WaitForSeconds(2);
            IgniteOthers.SetActive(true);
        }

        yield return new WaitForSeconds(UnityEngine.Random.Range(BurnDuration.x, BurnDuration.y));


        _bt.GetVariable("index").SetValue((int)GrassBehaviourOptimized.COLLIDER_TYPE.BROKEN);
        StartBT();

        if (null != fire && null != fire.GetComponent<FireLightController>())
        {
            fire.GetComponent<FireLightController>().FadeOut = true;
        }

        yield return new WaitForSeconds(0.5f);

        if (null != IgniteOthers)
        {
            Destroy(IgniteOthers);
        }

        if (fire != null)
        {
            fire.GetComponent<ParticleSystem>().Stop();
        }

        if (marshOnFire)
        {
            Destroy(marshOnFire);
        }

        _LastFireCoroutine = null;
    }
}
