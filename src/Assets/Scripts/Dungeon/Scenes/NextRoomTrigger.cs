/*
 * A door trigger that puts itself on the minimap and starts a single transition coroutine when the
 * player walks in. If otherRoomConfig is set, it finds that room in LayoutMgr.Graph and pushes it
 * as the active room after a fade. Otherwise it disables the player's behaviour trees, runs the
 * player out along Direction and changes the active room through Door. The collider stops being a
 * trigger once entry begins, and OnEnable resets it, so only one entry runs per enable.
 */
using System.Collections;
using System.Linq;
using BehaviorDesigner.Runtime;
using ProceduralDungeon;
using LordeTo;
using SeldaVan;
using SCBUtility;
using UnityEngine;

namespace ProceduralDungeon
{
  public class NextRoomTrigger : MonoBehaviour, IMapMark
  {
    public Door Door { get; set; }

    public LordeTo.Room Room { get; set; }

    public Door.Dir Direction { get; set; }

    [SerializeField]
    private Sprite icon;

    [SerializeField]
    private Sprite dangerousDoor;

    public Sprite Icon
    {
      get { return icon; }
    }

    public bool Available
    {
      get { return true; }
    }

    [SerializeField]
    private RoomConfiguration otherRoomConfig;

    public bool ShowAlways
    {
      get { return true; }
    }
    private Collider2D collider;
    private Coroutine enterRoutine;

    void Awake()
    {
      var ps = GetComponentsInChildren<ParticleSystem>();
      foreach (var item in ps)
      {
        item.gameObject.layer = 1;
      }

      collider = GetComponent<Collider2D>();
    }

    void Start()
    {
      MiniMap.AddMark(this, GetComponentInParent<Area>());
    }

    void OnEnable()
    {
      enterRoutine = null;
      collider.isTrigger = true;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
      // Ignored while a transition is already running, or when the trigger has neither a door nor
      // a target config.
      if (enterRoutine != null || (Door == null && otherRoomConfig == null)) return;

      if (other.gameObject.tag.Equals("Player"))
      {
        // Making the collider solid stops further trigger calls until OnEnable restores it.
        collider.isTrigger = false;
        // When both are set, otherRoomConfig takes precedence over Door.
        var routine = otherRoomConfig ? CoEnterNextRoom(other.gameObject) : CoEnterNextRoom(other.gameObject, Door);
        enterRoutine = StartCoroutine(routine);
      }
    }

    public void SetAsDangerous()
    {
      var sps = GetComponentsInChildren<SpriteRenderer>(true);
      foreach (var item in sps)
      {
        var name = item.name;
        // Only renderers whose object name contains lowercase "door" are swapped, because the
        // match is case-sensitive.
        if (name.Contains("door"))
        {
          item.sprite = dangerousDoor;
        }
      }
    }

    IEnumerator CoEnterNextRoom(GameObject player)
    {
      var otherRoom = LayoutMgr.Graph.Vertices.FirstOrDefault(m => m.Config == otherRoomConfig);
      // If no vertex uses the config, the routine exits with the player still active; enterRoutine
      // stays set, so the trigger will not fire again until it is re-enabled.
      if (otherRoom == null) yield break;

      player.SetActive(false);
      SCBUtility.UnitUtility.EnableInput(false, "Dialog");
      yield return new WaitForSeconds(0.5f);
      LoadingImageEffect.FadeIn();
      yield return new WaitForSeconds(0.5f);
      LayoutMgr.PushActiveRoom(GetComponentInParent<LordeTo.Room>(), otherRoom, null, player.transform.position);
      LayoutMgr.ClearPrevState();
    }

    IEnumerator CoEnterNextRoom(GameObject player, Door door)
    {
      DisablePlayer(player);

      // The run direction comes from the Direction property, not from the door argument.
      var direction = Door.ToVector(Direction);
      PlayerRunOut(player, direction);

      // The 0.5-second move tween finishes before this 1-second wait ends.
      yield return new WaitForSeconds(1f);
      LayoutMgr.ChangeActiveRoom(door);
    }

    /// <summary>
    /// Turns off camera following, faces the unit toward direction, plays "run" and turns off its
    /// physics body. It then tweens the player along direction over 0.5 s and deactivates it at the
    /// end, optionally fades in, and turns global input off. None of these are restored here.
    /// </summary>
    public static void PlayerRunOut(GameObject player, Vector3 direction, bool fadeIn = true)
    {
      CameraFollower.active.enabled = false;

      var unit = player.GetComponent<UnitController>();
      if (unit)
      {
        unit.Orientation = UnitUtility.Direction2UnitOrientation(direction);
        unit.ActionMgr.ActiveActionCategory.DoAction("run", unit.Orientation, true);
        unit.Body.simulated = false;
      }

      // direction is added unscaled, so a unit vector moves the player one world unit.
      var target = player.transform.position + direction;
      var tween = LeanTween.move(player, target, 0.5f);
      tween.setEaseLinear();
      tween.setOnComplete(() =>
      {
        player.SetActive(false);
      });

      if (fadeIn)
      {
        LoadingImageEffect.FadeIn();
      }

      SCBInput.InputMgr.shared.bEnable = false;
    }

    public static void DisablePlayer(GameObject player)
    {
      // Only BehaviorTree components on the player object itself are disabled, not those on its
      // children.
      var bts = player.GetComponents<BehaviorTree>();
      foreach (var item in bts)
      {
        item.enabled = false;
      }
    }
  }
}
