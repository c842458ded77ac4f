/*
 * Reacts to the player rolling through enemy offence colliders. While the static ExtinguishFire
 * switch is on, each frame of a roll puts out every ignited fire overlapping this collider and
 * raises OnFireExtingguished once if any went out. Entering an enemy offence trigger during a roll
 * spawns an effect for 5 s, broadcasts Message with the unit's instance ID and freezes the player
 * for 0.1 s. With a positive RubbingInterval, it also blocks further triggers until that ease
 * finishes.
 */
using Mivador;
using SCB;
using SCBUtility;
using NorviLor;
using SeldaVan;
using UnityEngine;
using System;

public class PlayerRubbing : MonoBehaviour
{
  public float RubbingInterval;
  static public bool ExtinguishFire { get; set; }
  static public event Action OnFireExtingguished;

  public string Message = "PLAYER_RUBBING";

  public GameObject Fx;
  UnitController _uc;
  SCBEase _ease = new SCBEase();
  Collider2D _collider;
  Collider2D[] _ignitables;
  ContactFilter2D _filter;
  PlayerFrameFreeze frameFreezer;

  bool PlayerRolling
  {
    get
    {
      return _uc != null
        && _uc.ActionMgr != null
        && _uc.ActionMgr.ActiveActionCategory != null
        && _uc.ActionMgr.ActiveActionCategory.CurAction == "roll";
    }
  }

  void Start()
  {
    // Overlap results are capped at 16 colliders per frame.
    _ignitables = new Collider2D[16];
    _collider = GetComponent<Collider2D>();
    _filter = new ContactFilter2D()
    {
      useTriggers = true,
      layerMask = LayerMask.GetMask("EnemyUnitOffence")
    };

    _uc = GetComponentInParent<UnitController>();
    if (_uc == null) { Destroy(this); }

    frameFreezer = _uc.GetComponentInChildren<PlayerFrameFreeze>();
  }

  void Update()
  {
    bool flag = true;
    if (!ExtinguishFire || !PlayerRolling) { return;}

    // Starts false and turns true with the first extinguished fire.
    bool extinguished = !flag;
    int count = _collider.OverlapCollider(_filter, _ignitables);
    for (int i = 0; i < count; ++i)
    {
      Ignitable fire = _ignitables[i].GetComponentInParent<Ignitable>();
      if (fire != null && fire.IsIgnited)
      {
        fire.Extinguish();
        extinguished |= flag;
      }
    }

    if (extinguished)
    {
      OnFireExtingguished?.Invoke();
    }
  }

  void OnTriggerEnter2D(Collider2D other)
  {
    if (!_ease.IsFinished || !PlayerRolling) { return; }
    if (other.gameObject.layer != UnityEngine.LayerMask.NameToLayer("EnemyUnitOffence")){
      return;
    }
    GameObject fx = Instantiate(Fx);
    fx.transform.position = transform.position;
    Destroy(fx, 5f);
    // notify
    Share<MessageCenter>.shared.SendMessage(Message, _uc.UnitInstanceID);
    if (RubbingInterval > 0)
    {
      _ease.StartEasing(duration: RubbingInterval, ease: SCBEase.EaseType.linear);
    }

    frameFreezer.FreezePlayer(0.1f);
  }
}
