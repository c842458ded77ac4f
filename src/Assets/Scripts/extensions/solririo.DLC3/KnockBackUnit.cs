/*
 * Pushes units along a direction over time and reports when they meet a wall. A knockback first
 * clamps the requested distance with a raycast (Detect), then moves the unit in eased steps
 * (Move). When the path was cut short, it plays smoke and sends KNOCK_BACK_WALL once the ease
 * finishes. The GameObject overload derives a direction and forwards to KnockBack2, which tags the
 * target "endure" during the move so both public overloads refuse it. Weapon forces come from a
 * config asset loaded once in the static constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Mivador;
using SCB;
using UnityEngine;
using LordeTo;
using SeldaVan;

namespace SeldaVan
{
    public static class KnockBackUnit
    {
        private static Dictionary<string, float> forceByCategory;
        private static Dictionary<string, float> weakForceByCategory;
        static KnockBackUnit()
        {
            // If the asset is missing, both tables stay null and GetWeaponForce returns 0. A
            // repeated category name makes ToDictionary throw, which fails the type initialiser.
            var cfg = Resources.Load<KnockBackConfig>("Data/KnockBackConfig");
            if (cfg != null)
            {
                forceByCategory = cfg.Items.ToDictionary(m => m.WeaponCategory, m => m.Force);
                weakForceByCategory = cfg.WeakForces.ToDictionary(m => m.WeaponCategory, m => m.Force);
            }
        }


        private static bool KickToFly(float distance)
        {
            // Distances above 0.8 count as a kick into the air; this picks the flying smoke and
            // the charging flag in Move.
            return distance > 0.8f;
        }

        public static float GetWeaponForce(string category, bool death)
        {
            float ret = 0;
            var t = death ? forceByCategory : weakForceByCategory;
            if (t == null)
                return 0;
            // An unknown category leaves ret at 0.
            t.TryGetValue(category, out ret);
            return ret;
        }

        /// <summary>
        /// 击退(敌人，方向，距离，持续时间)
        /// </summary>
        public static void KnockBack(UnitController target, Vector3 dir, float distance, float duration, bool changeOrientation = true)
        {
            // Non-positive durations or distances, missing targets and units tagged endure are not
            // moved.
            if (duration <= 0)
                return;
            if (target == null || target.gameObject == null || distance <= 0)
            {
                return;
            }
            if (target.SpecialProperties.Contains("endure"))
            {
                return;
            }

            Vector3 direction = dir.normalized;
            float detectedDistance = Detect(target, dir, distance);
            // A result of 0 means the unit is already against an obstacle, so nothing moves.
            if (detectedDistance <= 0)
                return;
            var ease = Move(target, direction, duration, detectedDistance, changeOrientation);
            // Smoke and the wall message happen only when the path was clamped, and clamped moves
            // of 0.1 or less get no smoke.
            if (detectedDistance < distance)
            {
                var ps = detectedDistance > 0.1f ? CreateSmokeSfx(target.transform, KickToFly(distance)) : null;
                ease.OnFinish += () =>
                {
                    StopSmokeSfx(ps);
                    Share<MessageCenter>.shared.SendMessage("KNOCK_BACK_WALL", target.gameObject);
                };
            }
        }

        /// <summary>
        /// 碰撞检测。距离为目标移动窗口最小边界值。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="direction"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        private static float Detect(UnitController target, Vector3 direction, float distance)
        {
            // The ray is 2 units long, so only obstacles that close can clamp the move. Trigger
            // colliders are skipped. The first solid hit closer than the limit sets it to the hit
            // distance minus 0.3, never below 0. A wall 0.8 away with distance 1 gives 0.5; a wall
            // 1.5 away gives 1.2, which is not below 1 and is ignored.
            float ret = distance;
            const float COLLISION_OFFSET = 0.3f;
            var mask = LayerMask.GetMask("Default");
            var hits = Physics2D.RaycastAll(target.gameObject.transform.position, direction, 2f, mask);
            if (hits != null && hits.Length > 0)
            {
                foreach (var hit in hits)
                {
                    if (hit.collider != null && hit.collider.isTrigger)
                        continue;
                    if (hit.distance - COLLISION_OFFSET >= ret)
                        continue;
                    ret = Mathf.Max(hit.distance - COLLISION_OFFSET, 0f);
                    break;
                }
            }
            return ret;
        }

        private static SCBEase Move(UnitController target, Vector3 direction, float duration, float distance, bool changeOrientation)
        {
            SCBEase ease = new SCBEase();
            var deltaPos = direction * distance;
            var totalTime = duration;
            var lastPercent = 0f;
            const string charging = "BDPlayerCanCharge_PlayerCharging";
            // The charging property is added only if the unit lacked it, so remove records that
            // this call owns it and OnFinish takes away only what it added.
            var remove = KickToFly(distance) && Mathf.Approximately(target.GetUnitProperty(charging), 0);
            if (remove)
            {
                target.AddUnitProperty(charging);
            }
            ease.OnEasing += (percent) =>
            {
                // Each step moves by the change in ease progress, so the steps sum to deltaPos;
                // progress 0.3 then 0.5 moves 0.2 of it.
                Vector2 v = (percent - lastPercent) * deltaPos;
                lastPercent = percent;
                // Exceptions from UnitMove are swallowed, so a failing step does not stop the
                // ease.
                try {
                    if (target)
                    {
                        target.UnitMove(v, changeOrientation, false);
                    }
                }
                catch (System.Exception) {
                }
            };
            ease.OnFinish += () =>
            {
                if (!target)
                    return;
                if (remove)
                {
                    target.RemoveUnitProperty(charging);
                }
                // Called after the last step, once the unit has reached its final position.
                target.CheckWaterOrCliff();
            };
            // Both handlers are attached before starting; callers add more OnFinish handlers to
            // the returned ease.
            ease.StartEasing(totalTime, SCBEase.EaseType.easeOutCubic);
            return ease;
        }


        /// <summary>
        /// 击退(触发击退的单位(己方一攻方)，敌人，方向，距离，持续时间)
        /// </summary>
        public static void KnockBack2(GameObject triggeringUnit, UnitController target, Vector3 dir, float distance, float duration, bool changeOrientation = true)
        {
            if (duration <= 0 || distance <= 0 || triggeringUnit == null)
            {
                return;
            }
            if (target == null || target.gameObject == null || target.SpecialProperties.Contains("endure")) {
                return;
            }

            // Unlike KnockBack, dir is used as passed without normalising, and a zero detected
            // distance still starts the move.
            Vector3 direction = dir;
            var p = triggeringUnit.GetComponent<UnitController>();

            float detectedDistance = Detect(target, direction, distance);
            // The tag is inserted at index 0 and removed from index 0 on finish. If the target is
            // gone by then, nothing is removed.
            target.SpecialProperties.Insert(0, "endure");
            // Smoke here depends only on the detected distance exceeding 0.1, not on whether the
            // path was clamped.
            var ps = detectedDistance > 0.1f ? CreateSmokeSfx(target.transform, KickToFly(distance)) : null;
            Move(target, direction, duration, detectedDistance, changeOrientation).OnFinish += () =>
            {
                if (target)
                {
                    target.SpecialProperties.RemoveAt(0);
                }
                if (detectedDistance < distance)
                {
                    Share<MessageCenter>.shared.SendMessage("KNOCK_BACK_WALL", target.gameObject);
                }
                StopSmokeSfx(ps);
            };
        }

        /// <summary>
        /// 击退(触发击退的单位(己方一攻方)，敌人，距离，持续时间)
        /// </summary>
        public static void KnockBack(GameObject triggeringUnit, UnitController target, float distance, float duration, bool changeOrientation = true)
        {
            Vector3 dir = triggeringUnit.transform.position;
            // The default direction runs from attacker to target: an attacker at (0,0) and a
            // target at (2,0) give (1,0).
            Vector3 direction = (target.gameObject.transform.position - dir).normalized;

            //使用Player的方向作为击飞方向.
            var p = triggeringUnit.GetComponent<UnitController>();
            if (p)
            {
                // An attacker unit with a set orientation replaces that with its facing direction.
                if (p.Orientation != UnitOrientation.NONE)
                {
                    direction = SCBUtility.UnitUtility.Oritation2Direction(p.Orientation);
                }
            }
            KnockBack2(triggeringUnit, target, direction, distance, duration, changeOrientation);
        }

        private static ParticleSystem CreateSmokeSfx(Transform parent, bool flying)
        {
            // flying selects one of two prefab names under VisualEffect.
            string name = flying ? "cici" : "tong_qi_b";
            var psPrefab = Resources.Load<ParticleSystem>("VisualEffect/" + name);
            var ps = UnityEngine.Object.Instantiate(psPrefab, parent);
            if (ps)
            {
                // Placed at the parent's origin with unit local scale; it is played by hand only
                // when the prefab does not start on its own.
                ps.transform.localPosition = Vector3.zero;
                ps.transform.localScale = Vector3.one;
                if (!ps.main.playOnAwake)
                {
                    ps.Play();
                }
            }
            return ps;
        }

        private static void StopSmokeSfx(ParticleSystem ps)
        {
            if (ps)
            {
                ps.Stop();
                // Emission stops now, and the object is destroyed 3 seconds later, leaving time
                // for live particles to finish.
                UnityEngine.Object.Destroy(ps.gameObject, 3f);
            }
        }
    }
}
