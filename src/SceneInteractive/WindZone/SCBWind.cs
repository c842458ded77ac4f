/*
 * Drives a Spine skeleton's playback speed from wind. When the behavior tree's index variable is 0
 * and no easing runs, LateUpdate sets timeScale from the wind manager's horizontal force at this
 * position. Contact with an IBlow object jumps every track to a random time. It then eases
 * timeScale from 10 back to 1, and further triggers and wind sampling wait until that ends. The
 * first easing goes from 1 to 10 and then starts the second.
 */
using BehaviorDesigner.Runtime;
using Mivador;
using LordeTo;
using SCBEase = SCB.SCBEase;
using Spine;
using Spine.Unity;
using System;
using UnityEngine;

public class SCBWind : MonoBehaviour
{
    public SkeletonAnimation sa;

    bool canSimulate;

    Transform trans;
    BehaviorTree _bt;
    SharedVariable<int> _idx;
    void Start()
    {
        trans = transform;
        sa = GetComponent<SkeletonAnimation>();

        _bt = GetComponent<BehaviorTree>();
        // Needs a BehaviorTree with an int variable named index; otherwise _idx is null.
        _idx = _bt.GetVariable("index") as SharedVariable<int>;

        _ease.OnEasing += (e) =>
        {
            if ( canSimulate )
            {
                // Example: e = 0.5 gives timeScale 5.5.
                sa.timeScale = Mathf.Lerp( 1f , 10f , e );
            }
        };
        _ease.OnFinish += () => 
        {
            _ease2.StartEasing( 1 , SCBEase.EaseType.linear );
        };

        _ease2.OnEasing += (e) =>
        {
            if ( canSimulate )
            {
                sa.timeScale = Mathf.Lerp( 10f , 1f , e );
            }
        };
        _ease2.OnFinish += () =>
        {
            // Ends exactly at normal speed.
            sa.timeScale = 1f;
        };
    }

    SCBEase _ease = new SCBEase();
    SCBEase _ease2 = new SCBEase();

    bool CanWindSimulate() 
    {
        return enabled && _idx.Value == 0; //  只有 Idle 循环可以复位
    }

    void LateUpdate()
    {
        // Refreshed every frame and read by the easing callbacks, so easing changes speed only
        // while idle.
        canSimulate = CanWindSimulate();

        if ( !canSimulate || !_ease.IsFinished || !_ease2.IsFinished )
        {
            return;
        }

        if ( Mivador.CurrentBaseT<LORVIRAWindZoneMgr>.current != null )
        {
            sa.timeScale = Mivador.CurrentBaseT<LORVIRAWindZoneMgr>.current.HorizontalWindForce( trans.position ); 
        }
    }


    void OnDisable()
    {
        // Stops both easings and restores normal speed, so a disabled skeleton is not left fast.
        _ease.Cancel();
        _ease2.Cancel();
        if( sa )
        {
            sa.timeScale = 1f;
        }
    }
    void OnTriggerEnter2D( Collider2D other )
    {
        if (!enabled || !_ease.IsFinished || !_ease2.IsFinished)
        { // 复位动画播放过程中不接受触发
            return;
        }

        if(other.GetComponent<IBlow>() == null)
        { // 只接受能被风刮动的物体
            return;
        }

        foreach( var item in sa.state.Tracks)
        { // 当受到向量控制的风的碰撞瞬间 , 为了实现多次吹动感
            // The track jumps to a random point within its first second.
            item.trackTime = UnityEngine.Random.Range( 0f , 1f ); // 碰撞一瞬间 Track 随机跳转到中间某帧
        }
        _ease2.StartEasing( 1, SCBEase.EaseType.linear );
    }
}
