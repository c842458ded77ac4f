/*
 * Aims a Spine skeleton toward the active CameraFollower. Setting Aim plays or clears a frozen aim
 * animation on track 1, together with its sound. While aiming, LateUpdate measures the angle to
 * the follower, snaps it to the nearest shootIntervals entry and scrubs the aim track to that
 * pose. Pose and Shoot play a non-looping shot animation named by that angle and return its
 * length, and an ICE buff on the parent unit cancels aiming.
 */
using System;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineRotateAnimation : MonoBehaviour
{
  public bool Aim
  {
    get => aim;
    set
    {
      aim = value;
      ToggleAim();
    }
  }

  public string ShootName
  {
    set { shootName = value; }
  }

  public float Pose()
  {
    if (String.IsNullOrWhiteSpace(shootName))
    {
      return 0;
    }
    dbgAngle = PoseAimAngle();
    // shootName is a format pattern whose {0} takes the snapped angle, for example 45.
    var animationName = String.Format(this.shootName, GetShootInterval(dbgAngle));
    var track = spine.AnimationState.SetAnimation(trackIndex, animationName, false);
    this.shootSound.Post(gameObject);
    return track.Animation.Duration;
  }

  public float Shoot()
  {
    if (playShotAnim)
    {
      var trackIndex = SpineRotateAnimation.trackIndex;
      // Shoots on the track that currently holds the aim animation, otherwise on track 1.
      var tracks = spine.AnimationState.Tracks.Where(m => m != null && m.Animation.Name.Equals(animName));
      //list non null tracks and animName
      if (tracks.Any())
      {
        trackIndex = tracks.First().TrackIndex;
      }
      // Sets the field rather than Aim, so ToggleAim does not clear the track before the shot
      // replaces it.
      aim = false;
      if (!String.IsNullOrWhiteSpace(shootName))
      {
        var shootName = String.Format(this.shootName, GetShootInterval(dbgAngle));
        var track = spine.AnimationState.SetAnimation(trackIndex, shootName, false);
        this.shootSound.Post(gameObject);
        return track.Animation.Duration;
      }
      else
      {
        UnityEngine.Debug.LogError($"SpineRotateAnimation: shootName is null or empty!");
      }
    }
    return 0;
  }

  [SerializeField]
  string animName;

  [SerializeField]
  string shootName;

  [SerializeField]
  AK.Wwise.Event aimSound;

  [SerializeField]
  AK.Wwise.Event shootSound;

  [SerializeField]
  Vector2 angleRange;

  public bool playShotAnim = true;

  [SerializeField]
  Transform follower;

  float dbgAngle;
  const int trackIndex = 1;
  Vector2 startDirection;
  SkeletonAnimation spine;
  bool aim = false;

  [SerializeField]
  int[] shootIntervals = new int[] { 0, 45, 90, 135, 180 };

  [SerializeField]
  Vector2 normalDir = Vector2.right;

  void Awake()
  {
    spine = GetComponent<SkeletonAnimation>();
    RegisterBuff();
    // Angles are measured from the x axis rotated by the lower range bound.
    var q = Quaternion.AngleAxis(angleRange.x, Vector3.forward);
    startDirection = q * Vector3.right;
  }

  void RegisterBuff()
  {
    var uc = GetComponentInParent<SeldaVan.UnitController>();
    if (uc && uc.TheBuffMgr != null)
    {
      uc.TheBuffMgr.OnBuffAdded += (buff) =>
      {
        // cancel aiming if player buffed by ICE.
        if (aim && buff == SeldaVan.BuffMgr.BuffEnum.ICE)
        {
          Aim = false;
        }
      };
    }
  }

  void ToggleAim()
  {
    if (spine.AnimationState == null) { return; }

    if (aim)
    {
      if (!String.IsNullOrWhiteSpace(animName))
      {
        var track = spine.AnimationState.SetAnimation(trackIndex, animName, true);
        track.Alpha = 1;
        // The track is frozen so LateUpdate can set its time directly.
        track.TimeScale = 0; // default timeScale = 1. pause animation while aiming
      }
      this.aimSound.Post(gameObject);
    }
    else
    {
      aimSound.Stop(gameObject);
      spine.AnimationState.ClearTrack(trackIndex);
    }
  }

  void LateUpdate()
  {
    if (CameraFollower.active == null || !Aim) { return; }
    dbgAngle = PoseAimAngle();
    var shootInterval = GetShootInterval(dbgAngle);
    // Converts the angle to a fraction of the range. For example, a 0..180 range and an interval
    // of 90 give 0.5, which shows the track's midpoint.
    var totalAngle = Mathf.Abs((angleRange.y - angleRange.x));
    var trackTime = (shootInterval / totalAngle);

    foreach (var track in spine.AnimationState.Tracks)
    {
      if (track != null && track.Animation.Name.Equals(animName))
      {
        track.TrackTime = Mathf.Clamp(trackTime, 0, 0.95f) * track.Animation.Duration;
      }
    }
  }
  float PoseAimAngle()
  {
    if (CameraFollower.active == null) { return 0; }
    var direction = CameraFollower.active.transform.position - this.transform.position;
    // Acos gives an unsigned angle from 0 to 180, and det, the 2D cross product, tells which side
    // the follower is on.
    float cos = Vector2.Dot(direction.normalized, startDirection);
    float rad = Mathf.Acos(cos);
    float angleDeg = Mathf.Rad2Deg * rad;

    float det = (this.startDirection.x * direction.y) - (this.startDirection.y * direction.x);
    float angle = angleDeg;
    if (follower)
    {
      // Only the follower gets a full 0..360 angle. For example, 90 on the positive-det side
      // becomes 270.
      if (det > 0)
      {
        angle = 360 - angleDeg;
      }

      var q = Quaternion.AngleAxis(angle, Vector3.back);
      follower.localRotation = q;
    }
    var scaleX = Mathf.Sign(Vector2.Dot(direction, normalDir));
    this.transform.localScale = new Vector3(scaleX, 1, 1);
    return angleDeg;
  }

  int GetShootInterval(float aimAngle)
  {
    int idx = 0;
    var angle = (int)aimAngle;
    // 0 and 180 are returned as they are. Other angles pick the nearer of the first interval not
    // below them and the interval before it, with ties going up. For example, 30 gives 30/45 =
    // 0.67, so 45, and 20 gives 0.44, so 0.
    if (angle == 0 || angle == 180)
    {
      return angle;
    }
    while (angle > shootIntervals[idx])
    {
      ++idx;
    }
    int diffRight = shootIntervals[idx - 1];
    int diffLeft = shootIntervals[idx];
    if (((float)(angle - diffRight)) / (diffLeft - diffRight) < 0.5f)
    {
      return diffRight;
    }
    return diffLeft;
  }
}
