/*
 * SelectExecuteTarget filters enemies by Radius and by the CanExecute predicate, picks the
 * nearest, spawns the optional effect at it and sets its HP to 0. Target keeps the chosen unit, or
 * null.
 */
using System;
using System.Linq;
using UnitSpawn;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 处决: 由 buff 提供可处决条件与特效, 玩家按交互键时处决身边满足条件的敌人
    /// </summary>
    public class PlayerExecute : MonoBehaviour
    {
        [Header("处决范围")]
        public float Radius = 1.5f;

        /// <summary>
        /// 目标是否可被处决
        /// </summary>
        public Func<UnitController, bool> CanExecute;

        /// <summary>
        /// 处决目标时的特效
        /// </summary>
        public Func<UnitController, GameObject> Effect;

        public UnitController Target { get; private set; }

        /// <summary>
        /// 选出范围内最近的可处决目标并处决它
        /// </summary>
        public bool SelectExecuteTarget()
        {
            Target = null;
            // With no predicate assigned, execution is off.
            if (CanExecute == null)
            {
                return false;
            }

            var position = transform.position;
            // Converting to Vector2 drops z. OrderBy is stable, so among equal distances the unit
            // listed first wins.
            Target = UnitMgr.shared.GetAllEnemies(m => Vector2.Distance(m.transform.position, position) <= Radius && CanExecute(m))
                .OrderBy(m => Vector2.Distance(m.transform.position, position))
                .FirstOrDefault();
            if (Target == null)
            {
                return false;
            }

            // Effect may be unset or return null; either way no effect is spawned.
            var prefab = Effect?.Invoke(Target);
            if (prefab)
            {
                var fx = Instantiate(prefab);
                fx.transform.position = Target.transform.position;
                // Each effect instance is removed after 3 seconds.
                Destroy(fx, 3f);
            }
            Target.CurrentHP = 0;
            return true;
        }
    }
}
