/*
 * Drives a water plant through states kept in the integer "index" of its BehaviorTree, restarting
 * the tree after each change. Trigger entries choose the state: freezing colliders make it ICE,
 * poison buffs set UITL_POISON unless the plant is immune, arrows, hammers, throwables and
 * treading play NORMAL_ATTACK, and other attacks cut it to DAMAGE, or to ICE_HIT when frozen.
 * SetBtIndex raises OnIndexChanged, and Awake subscribes to it so that a cut or broken plant
 * switches its Spine materials to a plain sprite material. Trigger exits replay MOVING while the
 * plant stands.
 */
using System;
using UnityEngine;
using Spine.Unity;
using LordeTo;
using SeldaVan;
using SCBUtility;
using NorviLor;
using BehaviorDesigner.Runtime;

public class WaterPlant : MonoBehaviour
{
    /// <summary>
    /// Active only while the plant is ICE; it is refreshed on Freeze and on every trigger entry.
    /// </summary>
    public GameObject FreezeObstacle;
    /// <summary>
    /// Spawned for 5 seconds when a player attack hits the frozen plant, and rotated to point away
    /// from the attacker.
    /// </summary>
    public GameObject FreezeGrassDamageObject;
    public event Action<int, bool> OnIndexChanged;
    BehaviorTree _bt;
    /// <summary>
    /// Typed handle to the tree's "index". Awake removes this component if the variable is missing
    /// or isn't an int variable.
    /// </summary>
    SharedVariable<int> _index;
    Collider2D _collider;
    SkeletonAnimation spine;

    bool _alive = true;

    /// <summary>
    /// Set this to POISON to have poison buff colliders ignored entirely.
    /// </summary>
    [UnityEngine.SerializeField]
    BuffMgr.BuffEnum immuneBuff = BuffMgr.BuffEnum.OTHER;

    void Awake()
    {
        _bt = GetComponent<BehaviorTree>();
        if (_bt)
        {
            _index = _bt.GetVariable("index") as SharedVariable<int>;
        }
        if((null == _bt) || (null == _index))
        {
            Destroy(this);
            return;
        }

        // Only DAMAGE and BROKEN switch the materials; see DisableStencil.
        OnIndexChanged += (int idx, bool isHammer) =>
        {
            if (idx == (int)GrassBehaviourOptimized.COLLIDER_TYPE.BROKEN
                || idx == (int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE
                )
            {
                DisableStencil();
            }
        };
        
        // Every child fire raiser, inactive ones included, is marked Intermittent.
        foreach(var v in GetComponentsInChildren<IFireRaiser>(true))
        {
            v.Intermittent = true;
        }

        _collider = GetComponent<Collider2D>();

        spine = GetComponent<SkeletonAnimation>();
    }

    void OnDisable()
    {
        AkGameObj akObj = GetComponent<AkGameObj>();
        if (akObj)
        {
            Destroy(akObj);
        }
    }

    /// <summary>
    /// Resets the Spine animation's time scale to 1, then turns the tree off and on so it runs
    /// again with the current index.
    /// </summary>
    void StartBT()
    {
        var anim = GetComponent<SkeletonAnimation>();
        if (anim)
        {
            anim.timeScale = 1.0f;
        }
        _bt.enabled = false;
        _bt.enabled = true;
    }

    /// <summary>
    /// Expects a SkeletonAnimation on this object.
    /// </summary>
    public void Stop()
    {
        GetComponent<SkeletonAnimation>().enabled = false;
        this.enabled = false;
    }

    /// <summary>
    /// Order matters: freezing, then poison, then arrows, hammers and throwables, then treading or
    /// cutting. A plant in ICE_HIT or DAMAGE disables this component, so it stays in that state.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("ObjectOffence"))
            return;

        int index = _index.Value;
        // Done before the early exits, so the obstacle follows the current index on any contact.
        if (null != FreezeObstacle)
        {
            FreezeObstacle.SetActive(index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE);
        }

        if (index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE_HIT
        || index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE)
        {
            this.enabled = false;
            return;
        }

        bool bValidCollider = false;
        // Plants that aren't cut or broken turn to ice, and the freeze path returns before any
        // other check.
        bool skillStaySand = (null != other.GetComponentInChildren(typeof(IFreezing)));
        if (skillStaySand)
        {
            try
            {
                if ((int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE == index
                    || (int)GrassBehaviourOptimized.COLLIDER_TYPE.BROKEN == index)
                    return;
                Freeze(true);
                StartBT();
                return;
            }
            catch { }
        }

        UnitController localUnitUc = other.GetComponentInParent<UnitController>();

        bool bCheckHammer = false;

        // Plants that also carry a ShrubHit are never played as NORMAL_ATTACK by attacks; a player
        // attack cuts them instead.
        bool bCheckShrub = null != GetComponent<ShrubHit>();

        // check immune
        Utility_BuffBase buffutility = other.GetComponent<Utility_BuffBase>();
        // The local index is set to UITL_POISON too, so the ICE checks below see the poisoned
        // state rather than the old one.
        if (buffutility && buffutility.BuffType == BuffMgr.BuffEnum.POISON)
        {
            if (immuneBuff == BuffMgr.BuffEnum.POISON)
            {
                return;
            }
            else
            {
                bValidCollider = true;
                index = (int)GrassBehaviourOptimized.COLLIDER_TYPE.UITL_POISON;
                SetBtIndex(index);
            }
        }

        // On the attack layers, an arrow, a hammer-wielding unit or a thrown item only plays
        // NORMAL_ATTACK, provided the plant is neither a shrub nor frozen.
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence")
            || other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence"))
        {
            bool isArrow = other.GetComponent<RangeWeaponArrow>() != null;
            bCheckHammer = localUnitUc != null
                && localUnitUc.Weapons != null
                && localUnitUc.Weapons.CurWeapon() != null
                && localUnitUc.Weapons.CurWeapon().CategoryName == "Hammer";
            bool isThrowable = other.gameObject.GetComponentInParent<IThrowItem>() != null;

            if ((isArrow || bCheckHammer || isThrowable) && !bCheckShrub && (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE != index)
            {
                SetBtIndex((int)GrassBehaviourOptimized.COLLIDER_TYPE.NORMAL_ATTACK, bCheckHammer);
                bValidCollider = true;
            }
        }

        // Reached only when nothing above handled the hit. Treading plays NORMAL_ATTACK unless the
        // plant is frozen, enemy attacks and ICommonDamage objects always cut, and player attacks
        // cut when the NORMAL_ATTACK path didn't apply.
        if (!bValidCollider)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("UnitTread"))
            {
                if ((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE != index)
                {
                    SetBtIndex((int)GrassBehaviourOptimized.COLLIDER_TYPE.NORMAL_ATTACK);
                    bValidCollider = true;
                }
            }
            else if (other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence")
                    || null != other.gameObject.GetComponent(typeof(ICommonDamage)))
            {
                // Clearing _alive and the collider makes the cut final: ICE becomes ICE_HIT, and
                // any other state becomes DAMAGE.
                _alive = false;
                if (_collider)
                    _collider.enabled = false;

                bValidCollider = true;
                SetBtIndex((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE == index ? 
                    ((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE_HIT) 
                    : ((int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE));
            }
            else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence"))
            {
                if(!bCheckHammer || bCheckShrub || (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE == index)
                {
                    _alive = false;
                    if (_collider)
                        _collider.enabled = false;

                    SetBtIndex((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE == index ? (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE_HIT : (int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE, bCheckHammer);

                    // A frozen plant hit by a unit holding a weapon object spawns the shatter
                    // prefab. It is aimed by the angle from +x to the direction from the attacker
                    // to a point 0.15 below the plant.
                    if ((int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE == index && FreezeGrassDamageObject)
                    {
                        try
                        {
                            localUnitUc = other.GetComponentInParent<UnitController>();
                            if (localUnitUc && localUnitUc.Weapons != null)
                            {
                                IWeapon curWeapon = localUnitUc.Weapons.CurWeapon();
                                if (curWeapon != null && curWeapon.WeaponGameObject)
                                {
                                    GameObject damageObject = Instantiate(FreezeGrassDamageObject, transform.position, Quaternion.identity);
                                    Vector3 offset = new Vector3(0, 0.15f, 0);
                                    float angle = MathUtility.AngleBetween(Vector2.right, ((Vector2)(transform.position - offset - localUnitUc.gameObject.transform.position)).normalized, MathUtility.AngleSignFlag.Angle360);
                                    damageObject.transform.localEulerAngles = new Vector3(0, 0, angle);
                                    Destroy(damageObject, 5f);
                                }
                            }
                        }
                        catch { }
                    }
                    else if (localUnitUc && localUnitUc.GetUnitProperty("LawnMower", 0f) > 0f)
                    {
                        GrassBehaviourOptimized.DropCoins(transform.position, 1f, 4);
                    }
                    bValidCollider = true;
                }
            }
        }

        if (bValidCollider)
        {
            if ((int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE == index)
            {
                AkSoundEngine.PostEvent("Play_IN_KC", other.gameObject);
            }

            StartBT();
        }
    }

    /// <summary>
    /// Builds a Sprites/Default material with the current texture, then gives the skeleton cloned
    /// data and atlas assets that use it. Plants sharing the original assets therefore keep their
    /// materials, and the skeleton is rebuilt from the clone. Without Spine or a renderer material,
    /// nothing changes.
    /// </summary>
    void DisableStencil()
    {
        var skel = spine;
        if(!skel)
        {
            return;
        }
        Renderer rdr = GetComponent<Renderer>();
        if (rdr == null || rdr.sharedMaterial == null)
        {
            return;
        }

        Material mat = new Material(Shader.Find("Sprites/Default"));
        mat.mainTexture = rdr.sharedMaterial.mainTexture;

        var skelAsset = (SkeletonDataAsset)UnityEngine.Object.Instantiate(skel.SkeletonDataAsset);
        var atlases = skelAsset.atlasAssets;
        for(int i = 0; i < atlases.Length; ++i)
        {
            atlases[i] = (AtlasAsset)UnityEngine.Object.Instantiate(atlases[i]);
            for(int j = 0; j < atlases[i].materials.Length;++j)
            {
                atlases[i].materials[j] = mat;
            }
        }
        skel.skeletonDataAsset = skelAsset;
        skel.skeleton = new Spine.Skeleton(skelAsset.GetSkeletonData(true));
    }

    /// <summary>
    /// For DAMAGE, this also disables SCBWind and posts the cut sound. It then writes the index and
    /// raises OnIndexChanged with the hammer flag.
    /// </summary>
    private void SetBtIndex(int index, bool isHammer = false)
    {
        if (index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE)
        {
            var wind = GetComponent<SCBWind>();
            if(wind)
                wind.enabled = false;
            
            AkSoundEngine.PostEvent("Play_IN_KC", this.gameObject);
        }
        _index.Value = index;

        OnIndexChanged?.Invoke(index, isHammer);
    }

    /// <summary>
    /// Replays MOVING with the standing idle animation when a walker or a player attack leaves a
    /// live plant that isn't cut, broken or frozen. This write skips SetBtIndex, so OnIndexChanged
    /// isn't raised.
    /// </summary>
    void OnTriggerExit2D(Collider2D other)
    {
        int index = (int)_bt.GetVariable("index").GetValue();

        if (index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.DAMAGE
            || index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.BROKEN
            || index == (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE)
            return;

        if (!_alive)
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

        if (bCheckUnit && index != (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE)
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
    /// <summary>
    /// Unfreezing writes FIRE through SetBtIndex, which raises OnIndexChanged.
    /// </summary>
    public void Freeze(bool bFreeze)
    {
        if (null != FreezeObstacle)
        {
            FreezeObstacle.SetActive(bFreeze);
        }

        SetBtIndex(bFreeze ? (int)GrassBehaviourOptimized.COLLIDER_TYPE.ICE : (int)GrassBehaviourOptimized.COLLIDER_TYPE.FIRE);
    }
}
