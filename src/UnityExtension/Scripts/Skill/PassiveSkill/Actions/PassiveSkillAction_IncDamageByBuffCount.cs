/*
 * Adds a damage ratio based on the buffs on the target. Each buff type present adds
 * damageMultiplyPerBuff, for at most MaxBuffMultiply types. Each type's stack count adds
 * damageMultiplyPerStack per stack, for at most MaxStackMultiply stacks in total, and the first
 * stack of each type can be left out.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    /// <summary>
    /// 获取玩家当前异常效果数量，指定倍率后提升伤害
    /// </summary>
    public class PassiveSkillAction_IncDamageByBuffCount : PassiveSkillActionBase, IIncreaseDamage {

        [Header("每种异常的伤害倍率")]
        [SerializeField]
        private float damageMultiplyPerBuff = 0.5f;

        [Header("种类累加上限")]
        [SerializeField]
        private int MaxBuffMultiply = 1;

        [Header("每层异常的伤害倍率")]
        [SerializeField]
        private float damageMultiplyPerStack;

        [Header("层数累加上限")]
        [SerializeField]
        private int MaxStackMultiply;

        [Header("是否计入每种异常的第一层")]
        [SerializeField]
        private bool count_first_stack = true;

        public float GetRatio(UnitController uc_target) {
            float result = 0f;
            int buff_multiply = 0;
            int stack_multiply = 0;
            BuffMgr buff_manager = uc_target.TheBuffMgr;
            // Types are visited in enum declaration order, so when a cap is reached the earlier
            // types are the ones counted.
            foreach (BuffMgr.BuffEnum buff_type in System.Enum.GetValues(typeof(BuffMgr.BuffEnum))) {
                int stack_count = buff_manager.HasBuffType(buff_type);
                if (stack_count > 0) {
                    if (buff_multiply < MaxBuffMultiply) {
                        result += damageMultiplyPerBuff;
                        buff_multiply++;
                    }

                    if (count_first_stack) {
                        // Example: per-buff 0.5 capped at 1 type, per-stack 0.1 capped at 3
                        // stacks, two types with 2 stacks each. The first type adds 0.5 + 0.2, and
                        // the second adds only 0.1 since one stack remains, for 0.8. Without first
                        // stacks the result is 0.5 + 0.1 + 0.1 = 0.7.
                        result += Mathf.Min(Mathf.Max(stack_count, 0), MaxStackMultiply - stack_multiply) * damageMultiplyPerStack;
                        stack_multiply += Mathf.Min(Mathf.Max(stack_count, 0), MaxStackMultiply - stack_multiply);
                    } else {
                        result += Mathf.Min(Mathf.Max(stack_count - 1, 0), MaxStackMultiply - stack_multiply) * damageMultiplyPerStack;
                        stack_multiply += Mathf.Min(Mathf.Max(stack_count - 1, 0), MaxStackMultiply - stack_multiply);
                    }
                }
            }
            // The skill display is shown only when some bonus applies.
            if (result > 0) {
                _skill?.Show(Vector3.zero);
            }

            return result;
        }
    }
}
