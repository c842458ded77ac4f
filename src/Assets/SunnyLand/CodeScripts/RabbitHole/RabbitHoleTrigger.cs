/*
 * A portal that shows on the minimap and moves the player between dungeon rooms. On enable it
 * destroys units and grass on the Destructible layer within destructRadius. If NextRoom is set and
 * CanRepair is false, Teleport runs a Flowchart "Sorry" block instead of teleporting. Otherwise it
 * plays the leave effect and a screen shake, then CoTeleport fades out. CoTeleport either pops
 * back to the previous room when NextRoom is null, or pushes NextRoom and stores this hole's
 * OnReturn in a static field. That field is invoked by whichever hole next takes the pop path.
 */
using System.Collections;
using Fungus;
using Spine.Unity;
using LordeTo;
using SeldaVan;
using LORVIRAUtility;
using UnityEngine;
using SCBUtility;
using UnityEngine.Events;
using ProceduralDungeon;

[RequireComponent(typeof(Rigidbody2D))]
public class RabbitHoleTrigger : MonoBehaviour, IMapMark
{
    [SerializeField]
    private Collider2D repairCollider;
    [SerializeField]
    private RabbitHoleEffect sfx;
    [SerializeField]
    private bool autoDestroy;
    [SerializeField]
    private float destructRadius = 0.5f;
    [SerializeField]
    private float shakeDuration = 1f;
    [SerializeField]
    private float shakeAmount = 0.05f;
    [SerializeField]
    private Sprite icon;
    [SerializeField]
    private string teleportAnim;
    [SerializeField]
    private SkeletonAnimation baseAnim;

    /// <summary>
    /// A null NextRoom makes this a return hole, which pops the active room instead of pushing a
    /// new one.
    /// </summary>
    public ProceduralDungeon.Room NextRoom { get; set; }
    public ProceduralDungeon.Door Entrance { get; set; }
    public Sprite Icon { get { return icon; } }
    public bool Available { get { return true; } }
    public bool ShowAlways { get { return false; } }

    private Rigidbody2D body;
    private ShakeScreenUtil shake;
    [SerializeField]
    private GameObject breakEffect;
    [SerializeField]
    private string specialRoomName;

    [SerializeField]
    private UnityEvent OnReturn;
    /// <summary>
    /// Set by Repair or by a successful custom-room link; while true, CanRepair returns true
    /// without the saved unlock.
    /// </summary>
    private bool configured;
    /// <summary>
    /// Static, so the event survives the room change and is fired by a different instance than the
    /// one that stored it.
    /// </summary>
    private static UnityEvent pendingReturnEvent;

    public void AllowRepair(bool allow)
    {
        repairCollider.enabled = allow;
    }

    public void LearnRepairSkill()
    {
        // Written to save data, so CanRepair becomes true for every hole after this.
        PrefsUtil.CurSaveData.RabbitHoleUnlocked = true;
        PrefsUtil.Save();
    }

    public void Repair()
    {
        configured = true;
        var skels = new SkeletonAnimation[2] { GetComponent<SkeletonAnimation>(), baseAnim };
        foreach (var skel in skels)
        {
            var startAnimEntry = skel.AnimationState.SetAnimation(0, "start", false);
            // The loop is queued to begin once the start animation has run for its full duration.
            // This is done for both this skeleton and baseAnim, so both must be present.
            skel.AnimationState.AddAnimation(0, "loop", true, startAnimEntry.Animation.Duration);
        }
        SoundUtil.Play("rabbit_repair", gameObject);
    }

    public bool CanRepair()
    {
        return Application.isEditor || configured || PrefsUtil.CurSaveData.RabbitHoleUnlocked;
    }

    private void Start()
    {
        if (!string.IsNullOrWhiteSpace(specialRoomName))
        {
            // Must run before Teleport; a true result lets this hole teleport even without the
            // save unlock.
            configured = LayoutMgr.LinkCustomRabbitHole(this, specialRoomName);
        }
        shake = new ShakeScreenUtil();
        body = GetComponent<Rigidbody2D>();
        MiniMap.AddMark(this, GetComponentInParent<Area>());
    }

    void OnEnable()
    {
        var contactFilter = new ContactFilter2D
        {
            useTriggers = true,
        };
        contactFilter.SetLayerMask(LayerMask.GetMask("Destructible"));
        // At most 16 overlaps are collected; any beyond that are left in place.
        var colliders = new Collider2D[16];
        var count = Physics2D.OverlapCircleNonAlloc(transform.position, destructRadius, colliders, contactFilter.layerMask);
        for (var i = 0; i < count; i++)
        {
            if (colliders[i] == null)
                continue;
            // Units are checked first, so an object with both parts is removed through its
            // UnitController's game object.
            var unit = colliders[i].GetComponentInParent<UnitController>();
            if (unit)
            {
                Destroy(unit.gameObject);
                continue;
            }
            var grass = colliders[i].GetComponent<GrassBehaviourOptimized>();
            if (grass)
            {
                Destroy(grass.gameObject);
            }
        }
    }

    public void Teleport()
    {
        var player = CameraFollower.active.gameObject;
        // Only holes with a next room are blocked; return holes always teleport.
        if (NextRoom != null && !CanRepair())
        {
            var fc = GetComponent<Flowchart>();
            if (fc)
            {
                var playerBody = player.GetComponent<Rigidbody2D>();
                var fcBody = fc.GetVariable<Rigidbody2DVariable>("body");
                if (playerBody && fcBody != null)
                {
                    fcBody.Value = playerBody;
                    // The player's body goes into the Flowchart's "body" variable and its physics
                    // stops before the "Sorry" block runs.
                    playerBody.simulated = false;
                }
                fc.ExecuteBlock("Sorry");
            }

            return;
        }
        // The hole's own body stays unsimulated until CoTeleport reaches its room switch.
        body.simulated = false;

        AkSoundEngine.PostEvent("Play_IN_Rabbithole_delivery", gameObject);
        var spine = GetComponent<SkeletonAnimation>();
        if (spine)
        {
            var animEntry = spine.AnimationState.SetAnimation(0, teleportAnim, false);
        }

        // CoTeleport starts only when sfx.CoLeave invokes its callback.
        StartCoroutine(sfx.CoLeave(() =>
        {
            StartCoroutine(CoTeleport(player, spine));
        }));
        baseAnim.AnimationName = teleportAnim;
        shake.ShakeScreen(Camera.main, shakeDuration, shakeAmount);
    }

    IEnumerator CoTeleport(GameObject player, SkeletonAnimation spine)
    {
        var thisRoom = GetComponentInParent<LordeTo.Room>();
        // With no LordeTo.Room parent the coroutine ends here, before input is disabled and before
        // the hole's body is simulated again.
        if (!thisRoom) yield break;

        UnitUtility.EnableInput(false, "Dialog");
        yield return new WaitForSeconds(0.5f);
        LoadingImageEffect.FadeIn();
        yield return new WaitForSeconds(0.5f);
        thisRoom.PlayerSpawnPivot = transform;
        body.simulated = true;
        spine.AnimationState.SetAnimation(0, "loop", true);
        if (NextRoom == null)
        {
            // Started on the shared runner rather than on this component, so it keeps running if
            // the room change deactivates or destroys this object. Its one-frame wait lets
            // PopActiveRoom run first.
            Mivador.Singleton<Mivador.CoroutineUtil>.shared.StartCoroutine(CoInvokePendingEvent());
            LayoutMgr.PopActiveRoom();
            yield break;
        }
        pendingReturnEvent = OnReturn;
        LayoutMgr.PushActiveRoom(thisRoom, NextRoom, Entrance, player.transform.position);
    }

    IEnumerator CoInvokePendingEvent()
    {
        yield return null;
        pendingReturnEvent?.Invoke();
        pendingReturnEvent = null;
    }

    IEnumerator CoCreateBrokenStones(Vector3 pos)
    {
        yield return null;
        pendingReturnEvent?.Invoke();
        pendingReturnEvent = null;
        yield return new WaitForSeconds(0.5f);
        if (breakEffect)
        {
            Destroy(Instantiate(breakEffect, pos, Quaternion.identity), 5f);
		}
        AkSoundEngine.PostEvent("Play_IN_Rabbithole_blast", gameObject);
    }

    void OnDrawGizmos()
    {
        // The gizmo uses a fixed radius of 1, independent of destructRadius.
        Gizmos.DrawWireSphere(transform.position, 1);
    }
}
