/*
 * Replaces a unit with a newly spawned unit of another type, all within one OnUpdate. The new unit
 * is spawned locally at the old position and scale under the old instance ID and takes the old
 * orientation. It is announced through OnUnitReplaced, stored in StoredValue, may start an
 * animation, and is registered before the old object is destroyed.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCB;
using UnitSpawn;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit"),
     TaskDescription("将旧单位 OldGameObject 替换为 NewUnitTypeName\n" +
                     " OldGameObject 为空， 表示替换当前单位\n" +
                     " NewUnitTypeName 为 Resources/Unit 目录中的单位 prefab 名字")]
    public class BDReplaceUnit : Action
    {
        [Tooltip("要替换哪一个单位;\n 如果为空，替换当前单位; \n否则替换指定的单位 ;\n OldGameObject 必须拥有 UnitController 组件")]
        public SharedGameObject OldGameObject;

        [Tooltip(" 将单位替换为 NewUnitTypeName\n NewUnitTypeName 为 Resources/Unit 目录中的单位 prefab 名字")]
        public SharedString NewUnitTypeName;

        [Tooltip(" 将新单位存储到 StoredValue 变量中")]
        public SharedGameObject StoredValue;

        [Tooltip(" 新单位创建后， 播放 DefaultAnimationName 动画")]
        public SharedString DefaultAnimationName;

        [Tooltip(" 动画是否循环")]
        public SharedBool AnimationLoop;
     

        public override TaskStatus OnUpdate()
        {
            TaskStatus retStatus = TaskStatus.Failure;
            // An empty OldGameObject falls back to the task's own GameObject, so by default the
            // unit running this tree replaces itself.
            var go = GetDefaultGameObject(OldGameObject.Value);
            if (go == null)
            {
                //没有找到旧单位， 失败
                return retStatus;
            }

            UnitProperty_Proto proto = new UnitProperty_Proto();
            // The value -1 remains when the old object has no UnitController, which also skips the
            // dictionary registration below.
            proto.UnitInstanceID = -1;
            proto.UnitTypeID = NewUnitTypeName.Value;
            proto.Position = (Vector3_Proto)go.transform.position;
            proto.LocalScale = (Vector3_Proto)go.transform.localScale;

            var oldUc = go.GetComponent<UnitController>();
            if (oldUc != null)
            {
                proto.UnitInstanceID = oldUc.UnitInstanceID;
            }          

            var newGo = UnitMgr.shared.SpawnUnitLocal(proto);
            // If spawning fails, the task returns Failure and the old unit is left in place.
            if (newGo == null)
            {
                return retStatus;
            }

            var newUc = newGo.GetComponent<UnitController>();
            if(newUc != null && oldUc != null)
            {
                //默认继承旧的朝向
                newUc.Orientation = oldUc.Orientation;
            }
            // Either controller may be null here when the old or new object lacks one.
            UnitMgr.shared.OnUnitReplaced?.Invoke(oldUc, newUc);

            //变量赋值
            StoredValue.Value = newGo;

            //播放默认动画
            if (newUc!=null && DefaultAnimationName.Value != null)
            {
                bool loop = AnimationLoop != null ? AnimationLoop.Value : false;
                newUc.DoAction(DefaultAnimationName.Value, loop);
            }

            //注册单位
            if (proto.UnitInstanceID >= 0 && newGo != null)
            {
                UnitMgr.shared.AddUnitToDict(proto.UnitInstanceID, newGo);
            }

            // The old object is destroyed only after the new one is registered under the same ID.
            Object.Destroy(go);
            retStatus = TaskStatus.Success;
            return retStatus;
        }
    }
}
