/*
 * Starts or clears a bullet pattern on a unit through its MivadorFireBulletHell component, and
 * adds that component if the unit lacks one. OnStart does all the setup and stores the returned
 * pattern in _theBulletHell. OnUpdate reads only that field, WaitForComplete and FireCount to
 * decide whether to keep running until the pattern reports it is finished.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Mivador;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit")]
    [TaskDescription("发射弹幕")]
    public class BDFireBulletHell : Action
    {
        [Tooltip(" 发射弹幕的单位")]
        public SharedGameObject TriggeringUnit;

        [Tooltip("弹幕名称， 空表示清除该单位的所有弹幕")]
        public SharedString BulletHellName;

        [Tooltip("弹幕发射次数。 -1 表示无限次")]
        public SharedInt FireCount;

        [Tooltip("弹幕速度系数")]
        public SharedFloat BulletHellSpeedRatio;

        [Tooltip("是否等待弹幕发射结束")]
        public SharedBool WaitForComplete;

        /// <summary>
        /// Stays null after a clear request, and OnUpdate then succeeds at once.
        /// </summary>
        protected MivadorBullethell _theBulletHell;

        public override void OnStart()
        {
            // Reset on every start so that a pattern from an earlier run is never waited on.
            _theBulletHell = null;

            //1. get the bullethell from the owner GameObject or create it
            GameObject go = GetDefaultGameObject(TriggeringUnit.Value);
            MivadorFireBulletHell BH = go.GetComponent<MivadorFireBulletHell>();
            if (BH == null)
            {
                BH = go.AddComponent<MivadorFireBulletHell>();
            }

            //2. 如果名字为空 要清空所有弹幕
            if (string.IsNullOrEmpty(BulletHellName.Value))
            {
                BH.RemoveAllBulletHell();
                // Returning here leaves _theBulletHell null, which OnUpdate treats as done.
                return;
            }

            //3. Add the bullethell information
            MivadorFireBulletHell.BulletHellInfo BulletHellInfo;
            // The bullet layer is two above the firing unit's layer, so a unit on layer 8 fires on
            // layer 10.
            BulletHellInfo.bulletLayerID = go.layer + 2;
            BulletHellInfo.fireCount = FireCount.Value;
            // An unset speed ratio passes the component's default marker rather than the
            // variable's zero value.
            if (BulletHellSpeedRatio.IsNone)
            {
                BulletHellInfo.bulletHellSpeedRatio = MivadorFireBulletHell.USE_DEFAULT_BULLETHELL_SPEEDRATIO;
            }
            else
            {
                BulletHellInfo.bulletHellSpeedRatio = BulletHellSpeedRatio.Value;
            }

            _theBulletHell = BH.AddBulletHell(BulletHellName.Value, BulletHellInfo);
        }


        public override TaskStatus OnUpdate()
        {
            // Any negative FireCount, such as the tooltip's -1, succeeds at once, as does a
            // cleared pattern or WaitForComplete being false.
            if (_theBulletHell == null || !WaitForComplete.Value || FireCount.Value < 0) // not to check infinite case
            {
                return TaskStatus.Success;
            }
            else
            {
                if (_theBulletHell.bIsFinished)
                {
                    return TaskStatus.Success;
                }
                else
                {
                    return TaskStatus.Running;
                }
            }
        }
    }
}
