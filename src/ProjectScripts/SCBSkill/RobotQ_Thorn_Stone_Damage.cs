/*
 * Between RobotQ.Jump.Start and RobotQ.Jump.Over, any Spine skeleton that enters this trigger is
 * frozen briefly. The freeze starts after WaitTime, and afterwards the parent RobotQ_Thorn_Stone
 * is switched back to low damage. _deal records that a hit happened. If no hit occurred, Jump.Over
 * performs the reset instead, so the reset happens once per jump.
 */
using Mivador;
using System.Collections;
using UnityEngine;

/// <summary>
/// 行动过程中，机械梿子
///     碰到玩家给很少的伤害并弹开，碰到其他伤害很大
/// </summary>
public class RobotQ_Thorn_Stone_Damage : MonoBehaviour
{
    public float WaitTime = 0.4f;
    public int FrozenFrames = 4; 

    void Awake()
    {
        Share<MessageCenter>.shared.Register(this,
            true);
    }
    void OnDestroy()
    {
        Share<MessageCenter>.shared.UnRegister(this);
    }
    bool _start, _deal;
    void OnTriggerEnter2D(Collider2D other)
    {
        if (!_start) return;

        var skel = other.GetComponentInParent<Spine.Unity.SkeletonAnimation>();
        if (skel != null)
        {
            _deal = true;
            // Converts frames to seconds at roughly 60 fps. The default 4 frames gives 0.064 s.
            Singleton<CoroutineUtil>.shared.StartCoroutine(Co(skel, FrozenFrames * 0.016f));
        }
    }
    IEnumerator Co(Spine.Unity.SkeletonAnimation anim, float duration)
    {
        float time = 0f;
        yield return new WaitForSeconds(WaitTime);
        // The do-while freezes the animation for at least one frame, even when duration is zero.
        do
        {
            anim.timeScale = 0f;
            time += Time.deltaTime;
            yield return null;
        } while (time < duration);
        anim.timeScale = 1f;
        // The coroutine runs on a shared runner and can outlive this component, so the reset is
        // skipped if it has been destroyed.
        if (this != null)
            GetComponentInParent<RobotQ_Thorn_Stone>().OnMsg2(null, null);
    }

    [OnMessage("RobotQ.Jump.Start")]
    void OnMsg1(object w, object l)
    {
        _start = true;
        _deal = false;
    }

    [OnMessage("RobotQ.Jump.Over")]
    void OnMsg2(object w, object l)
    {
        _start = false;
        if (!_deal)
        {
            GetComponentInParent<RobotQ_Thorn_Stone>().OnMsg2(null, null);
        }
        _deal = false;
    }
}
