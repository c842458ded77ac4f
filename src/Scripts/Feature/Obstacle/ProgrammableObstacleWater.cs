/*
 * Water obstacle that can freeze and melt back. Freeze plays a dissolve tween, then an ice-blend
 * tween on the renderer's property block. It then moves every child collider to the frozen layer,
 * refreshes A* graphs over their bounds and starts a repeating heat timer. While frozen, setting
 * HeatingUp before a tick raises heat and plays steam, and unheated ticks lower it. Reaching the
 * threshold calls Melt, which reverses the visuals and layers and stops the timer. Frozen is read
 * from collider layers, not stored.
 */
using System.Linq;
using UnityEngine;
using Mivador;
using System.Collections;
using System.Collections.Generic;
using SeldaVan;

public class ProgrammableObstacleWater : ProgrammableObstacle
{
    [SerializeField]
    ParticleSystem smokePrefab;
    [SerializeField]
    ParticleSystem meltPrefab;

    /// <summary>
    /// Built on the first EmitSteam call, one per collider. Freeze and Melt both use
    /// freezeParticles.
    /// </summary>
    List<ParticleSystem> freezeParticles;
    List<ParticleSystem> meltParticles;
    MaterialPropertyBlock _mpb;

    IEnumerable<Collider2D> colliders;
    public float FrozenDuration = 0.3f;
    public const float MeltInterval = 0.1f;
    public const float MeltThreshold = 0.7f;

    public static int FrozenLayer => LayerMask.NameToLayer("PostProcessing");
    public static int NormalLayer => LayerMask.NameToLayer("ProgrammableObstacle");

    public bool HeatingUp { get; set; }
    float heatDuration;
    bool isMelting;

    /// <summary>
    /// With no child colliders, All returns true, so Frozen reads true.
    /// </summary>
    public bool Frozen => colliders.All(m => m.gameObject.layer == FrozenLayer);
    public override bool Active => !Frozen;
    public override bool AllowSwim => true;
    protected override void Awake()
    {
        base.Awake();
        _mpb = new MaterialPropertyBlock();
        colliders = GetComponentsInChildren<Collider2D>();

        // Paired with the UnRegister call in OnDestroy.
        Share<MessageCenter>.shared.Register(this, true);
    }

    void ReduceHeatTimer()
    {
        // Melt's tween keeps Frozen true until it ends, so ticks keep arriving. isMelting turns
        // the repeated Melt calls into no-ops.
        if (!Frozen) return;
        if (HeatingUp)
        {
            HeatingUp = false;
            // HeatingUp must be set again before each tick. Each heated tick adds 0.1, and each
            // unheated one takes 0.1 off until heat reaches zero.
            heatDuration += MeltInterval;
            EmitSteam(meltPrefab, ref meltParticles);
        }
        else if (heatDuration > 0)
        {
            heatDuration -= MeltInterval;
        }
        if (heatDuration >= MeltThreshold)
        {
            Melt();
        }
    }
    void OnDestroy()
    {
        Share<MessageCenter>.shared.UnRegister(this, false);
    }

    void EmitSteam(ParticleSystem prefab, ref List<ParticleSystem> list)
    {
        // Later calls only restart systems that have stopped.
        if (list != null)
        {
            foreach (var p in list)
            {
                if (!p.isPlaying)
                {
                    p.Play();
                }
            }
        }
        else if (prefab)
        {
            list = new List<ParticleSystem>(colliders.Count());
            foreach (var c in colliders)
            {
                var p = Instantiate(prefab, c.bounds.center, Quaternion.identity);
                p.transform.SetParent(transform, true);
                list.Add(p);
            }
        }
        else
        {
            Debug.Log("Water " + name + " is missing particle prefab!", this);
        }
    }
    public void Freeze()
    {
        if (Frozen) return;
        EmitSteam(smokePrefab, ref freezeParticles);

        // Falls back to a parent renderer. Without either, the tweens still run but only the
        // property block values change.
        var rend = GetComponentInChildren<Renderer>();
        if (!rend)
        {
            rend = GetComponentInParent<Renderer>();
        }
        if (rend)
        {
            rend.GetPropertyBlock(_mpb);
        }
        var blend = new System.Action<string, float>((name, val) =>
        {
            _mpb.SetFloat(name, val);
            if (rend)
            {
                rend.SetPropertyBlock(_mpb);
            }
        });
        LeanTween.value(0, 1, 1)
            .setOnUpdate((float val) => { blend("_DisolveAmount", val); })
            .setOnComplete(() =>
            {
                // Starts from the current ice blend value, so a partly blended surface continues
                // from there.
                LeanTween.value(rend ? _mpb.GetFloat("_IceTexBlendAmount") : 0, 1, FrozenDuration)
                    .setOnComplete(() =>
                        {
                            foreach (var c in colliders)
                            {
                                var bounds = c.bounds;
                                // Each collider's area is passed to the active A* graph after its
                                // layer changes, so pathfinding is rebuilt there.
                                c.gameObject.layer = FrozenLayer;
                                if (AstarPath.active)
                                {
                                    AstarPath.active.UpdateGraphs(bounds);
                                }
                            }
                            blend("_IceTexBlendAmount", 1f);
                            heatDuration = 0f;
                            HeatingUp = false;
                            var methodName = "ReduceHeatTimer";
                            // Guarded so a second freeze does not start a second repeating timer.
                            if (!IsInvoking(methodName))
                            {
                                InvokeRepeating(methodName, MeltInterval, MeltInterval);
                            }
                        })
                    .setOnUpdate((float val) => { blend("_IceTexBlendAmount", val); });

            })
            .setEaseOutQuad();
    }

    public void Melt()
    {
        if (!Frozen || isMelting) return;
        isMelting = true;
        EmitSteam(smokePrefab, ref freezeParticles);

        var rend = GetComponentInChildren<Renderer>();
        if (!rend)
        {
            rend = GetComponentInParent<Renderer>();
        }
        if (rend)
        {
            rend.GetPropertyBlock(_mpb);
        }
        var blend = new System.Action<string, float>((name, val) =>
        {
            _mpb.SetFloat(name, val);
            if (rend)
            {
                rend.SetPropertyBlock(_mpb);
            }
        });
        // Waits 0.12 s (MeltInterval times 1.2) and clears the ice blend at start. It then
        // dissolves from 1 to 0 over half a second.
        LeanTween.value(1, 0, 0.5f)
            .setOnStart(() => { blend("_IceTexBlendAmount", 0f); })
            .setOnUpdate((float val) => { blend("_DisolveAmount", val); })
            .setOnComplete(() =>
            {
                foreach (var c in colliders)
                {
                    var bounds = c.bounds;
                    c.gameObject.layer = NormalLayer;
                    if (AstarPath.active)
                    {
                        AstarPath.active.UpdateGraphs(bounds);
                    }
                }
                heatDuration = 0f;
                isMelting = false;
                // Stops heat ticks until the next Freeze.
                CancelInvoke("ReduceHeatTimer");
            }).setDelay(MeltInterval * 1.2f).setEaseInCubic();
    }


    [OnMessage("MsgIDCollections.PlayerCanSwim")]
    void OnCanSwim(object w, object a)
    {
        if (w is bool b)
        {
            foreach (var c in colliders)
            {
                // A trigger collider does not block movement, so a true payload lets units enter
                // the water. Payloads that are not bool are ignored.
                c.isTrigger = b;
            }
        }
    }
    /// <summary>
    /// The base class calls ShowSfx through a ProgrammableObstacle reference, which passes 1.0. So
    /// 0.3 applies only when called on this type.
    /// </summary>
    public override void ShowSfx(Vector3 position, float scale = 0.3f)
    {
        CreateWaterSplash(position, scale);
    }

    public static bool Sink(Vector2 position, float colliderRadius = 0.1f)
    {
        // Only colliders on the normal water layer are tested. Each is mapped to its owning
        // obstacle, which may be null.
        var obstacles = Physics2D.OverlapPointAll(position, 1 << NormalLayer)
            .Select(m => m.GetComponentInParent<ProgrammableObstacle>());
        // True when something was hit and none of it is frozen water. The effect scale is the
        // radius divided by 0.1, so the default radius gives 1.0. If no hit has an obstacle
        // parent, First throws.
        if (obstacles.Any() && !obstacles.Any(m => m ? ((m as ProgrammableObstacleWater)?.Frozen ?? false) : false))
        {
            obstacles.First(m => m).ShowSfx(position, colliderRadius / MeltInterval);
            return true;
        }
        return false;
    }

    static void CreateWaterSplash(Vector2 position, float scale = 0.5f)
    {
        var prefab = Resources.Load<GameObject>("VisualEffect/Sink");
        // A missing resource skips the effect. Spawned splashes last three seconds.
        if (prefab)
        {
            var new_sfx = GameObject.Instantiate(prefab, position, Quaternion.identity);
            new_sfx.transform.localScale = Vector3.one * scale;
            Destroy(new_sfx, 3.0f);
        }
    }
}
