/*
 * Watches the player's overlap with the ProgrammableObstacle layer, such as water. LateUpdate
 * samples about every 0.2 s: on open ground RecordSafePosition keeps a short history of positions,
 * and once both probe points lie inside obstacle colliders, FallInWater chooses between drowning
 * and swimming. Drowning hides the unit, disables input, applies damage and returns the unit to
 * the newest recorded position that is still dry. HandleWater is the one place that reports
 * entering or leaving to the behavior trees and sets the swimming property, and obstacle holds the
 * current obstacle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using Mivador;
using SCBInput;
using Spine.Unity.Modules;
using UnityEngine;

namespace SeldaVan
{
    public class PlayerProgrammableObstacle : MonoBehaviour
    {
        public const string WaterTag = "Water";

        public Collider2D ObstacleCollider;
        public float Offset = 0.1f;
        private int _targetLayerID = -1;

        private bool inWater = false;
        private float nextCheckTime = 0;
        private ProgrammableObstacle obstacle;

        private Collider2D[] waterColliders = new Collider2D[8];

        private UnitController _uc;

        void Awake()
        {
            _uc = this.GetComponentInParent<UnitController>();

            _targetLayerID = LayerMask.NameToLayer("ProgrammableObstacle");
            ObstacleCollider = this.GetComponent<Collider2D>();

            safePositions = new List<Vector2>(MaxPositionCount);
        }

        private const int MaxPositionCount = 100;
        private float nextSafeCheck = 0;
        private List<Vector2> safePositions;

        public void RecordSafePosition()
        {
            if (_uc && _uc.GetUnitProperty("BDPlayerCanCharge_PlayerCharging", 0) > 0.1f) // 蓄力不会掉水里
            {
                return;
            }
            float radius = 0.02f;
            Vector2 position = transform.position;
            // Any hit returns before nextSafeCheck advances, so while the player overlaps an
            // obstacle this runs every frame.
            int count = Physics2D.OverlapCircleNonAlloc(position, radius, waterColliders, 1 << _targetLayerID);
            if (count > 0)
            {
                bool check0 = false;
                bool check1 = false;
                // Diagonal probes 0.02 to either side, for example (4.98, 4.98) and (5.02, 5.02)
                // around (5, 5). The player falls only when both are covered, so grazing an edge
                // does not count; the first collider found is passed on, whichever one matched.
                Vector2 p0 = position - Vector2.one * radius;
                Vector2 p1 = position + Vector2.one * radius;
                for (int i = 0; i < count; i++)
                {
                    Collider2D col = waterColliders[i];
                    check0 = check0 || col.OverlapPoint(p0);
                    check1 = check1 || col.OverlapPoint(p1);
                    if (obstacle && col.gameObject.CompareTag(WaterTag))
                    {
                        // Each frame spent in water pushes the exit time back 0.3 s for each
                        // water-tagged hit.
                        nextCheckTime += 0.3f;
                    }
                }
                if (check0 && check1)
                {
                    FallInWater(waterColliders[0]);
                }
                return;
            }
            else if (obstacle)
            {
                HandleWater(WaterTag, null);
            }
            // A position within about 0.316 units of the last one (0.1 squared) is not stored, and
            // the list keeps only the newest 100, dropping the oldest first.
            if (safePositions.Count > 0 && (safePositions.Last() - position).sqrMagnitude < 0.1f)
            {
                return;
            }
            while (safePositions.Count >= MaxPositionCount)
            {
                safePositions.RemoveAt(0);
            }
            safePositions.Add(position);
            nextSafeCheck = Time.time + 0.2f;
        }

        /// <summary>
        /// Walks back from the newest entry to the first with no obstacle within 0.1 units, drops
        /// every newer entry and returns it. For example, with five entries whose last two are now
        /// covered, index 2 is returned and two entries are removed. If every entry is covered, the
        /// newest is returned.
        /// </summary>
        private Vector2 GetLastSafePos()
        {
            bool del = false;
            int end = safePositions.Count - 1;
            for (int i = end; i >= 0; i--)
            {
                if (!Physics2D.OverlapCircle(safePositions[i], 0.1f, 1 << _targetLayerID))
                {
                    del = end != i;
                    end = i;
                    break;
                }
            }
            if (del)
            {
                var d = safePositions.Count - end - 1;
                safePositions.RemoveRange(end + 1, d);
            }
            return safePositions[end];
        }

        public Vector2 LastSafePosition
        {
            get
            {
                return GetLastSafePos();
            }
        }

        /// <summary>
        /// Skips units that have no UnitHit child; otherwise it flashes the unit, subtracts damage
        /// down to a floor of 0 HP and reports the hit.
        /// </summary>
        private void DealWaterDamage(int damage)
        {
            if (_uc.GetComponentInChildren<UnitHit>() == null)
                return;
            CoroutineUtil.shared.StartCoroutine(CoSetColor());
            _uc.CurrentHP = Mathf.Max(0, _uc.CurrentHP - damage);
            UnitDamageParam param = new UnitDamageParam
            {
                Damage = damage,
            };
            MessageCenter.shared.SendMessage("UnitABeatUnitB", param, _uc);
        }

        private IEnumerator CoSetColor()
        {
            for (int j = 0; j < 5; ++j)
            {
                if (_uc != null && _uc.ActionMgr != null && _uc.ActionMgr.SpineAnim != null)
                {
                    _uc.ActionMgr.SpineAnim.SetBrightness(3f);
                    for (int i = 0; i < 4; ++i)
                        yield return null;
                    _uc.ActionMgr.SpineAnim.SetBrightness(1f);
                    for (int i = 0; i < 4; ++i)
                        yield return null;
                }
            }
        }

        private bool _fallFlag = false;

        /// <summary>
        /// _fallFlag stops a second fall from starting while one is running. The unit is shrunk to
        /// zero scale with input off for 1 s, then takes 5 damage unless it has the life jacket
        /// property. It is moved only if still alive, and then gets its scale and input back.
        /// </summary>
        private IEnumerator CoFallInWater(ProgrammableObstacle po, Vector3 restorePosition)
        {
            if (_fallFlag)
            {
                yield break;
            }
            _fallFlag = true;
            obstacle = null;
            Singleton<InputMgr>.shared.bEnable = false;
            HandleWater(WaterTag, po);
            var localScale = _uc.transform.localScale;
            _uc.transform.localScale = Vector3.zero;

            yield return new WaitForSeconds(1f);

            HandleWater(WaterTag, null);
            if (_uc.GetUnitProperty("LifeJacket_NoDamageInWater", 0) < 0.1f)
            {
                DealWaterDamage(5);
            }
            else
            {
                MessageCenter.shared.SendMessage("SafeInWater", null, null);
            }
            if (_uc.CurrentHP > 0)
            {
                _uc.transform.position = restorePosition;
            }
            _uc.transform.localScale = localScale;
            Singleton<InputMgr>.shared.bEnable = true;
            _fallFlag = false;
        }

        private void FallInWater(Collider2D other)
        {

            var po = other.transform.GetComponentInChildren<ProgrammableObstacle>();
            if (!po)
            {
                po = other.transform.GetComponentInParent<ProgrammableObstacle>();
            }
            // Without AllowSwim or the swim property, the player drowns; the restore position is
            // captured now, before the coroutine starts.
            if (!po.AllowSwim || Mathf.Approximately(_uc.GetUnitProperty("MsgIDCollections.PlayerCanSwim", 0), 0))
            {
                var restorePosition = LastSafePosition;
                CoroutineUtil.shared.StartCoroutine(CoFallInWater(po, restorePosition));
                return;
            }
            string tag = other.gameObject.tag;
            if (tag == WaterTag)
            {
                ApplyOffset();
            }
            if (!obstacle)
            {
                HandleWater(other.gameObject.tag, po);
            }
        }

        /// <summary>
        /// Safe-position sampling comes first; the exit timeout is checked only between samples.
        /// </summary>
        void LateUpdate()
        {
            if (nextSafeCheck < Time.time)
            {
                RecordSafePosition();
            }
            else if (obstacle && nextCheckTime < Time.time)
            {
                HandleWater(WaterTag, null);
            }
        }

        /// <summary>
        /// Sets ProgrammableObstacleEnter (when po is given) or ProgrammableObstacleExit (when it
        /// is null), plus the obstacle name, on each AI tree that declares them. The swimming
        /// property is removed before it is re-added, so it never stacks.
        /// </summary>
        private void HandleWater(string tag, ProgrammableObstacle po)
        {
            string v = string.Format("ProgrammableObstacle{0}", po ? "Enter" : "Exit");
            UnitBehaviorTreeMsgCenter center = GetComponentInParent<UnitBehaviorTreeMsgCenter>();

            IList<BehaviorTree> list = center.AIControllers;

            for (int i = 0; i < list.Count; ++i)
            {
                BehaviorTree tree = list[i];
                if (tree.GetVariable(v) != null)
                    tree.SetVariableValue(v, true);
                if (tree.GetVariable("ProgrammableObstacleName") != null)
                    tree.SetVariableValue("ProgrammableObstacleName", tag);
            }
            if (po)
            {
                po.ShowSfx(transform.position, 1);
                nextCheckTime = Time.time + 0.1f;
            }
            obstacle = po;
            _uc.RemoveUnitProperty("MsgIDCollections.PlayerSwimming");
            if (obstacle)
            {
                _uc.AddUnitProperty("MsgIDCollections.PlayerSwimming", 1f);
            }
        }

        /// <summary>
        /// Does nothing when the unit is already swimming; otherwise it turns off ghost trails and
        /// moves the unit Offset units along its movement direction.
        /// </summary>
        private void ApplyOffset()
        {
            if (inWater || _uc.GetUnitProperty("MsgIDCollections.PlayerSwimming", 0) > 0.1f)
                return;
            SkeletonGhost ghost = _uc.GetComponentInChildren<SkeletonGhost>();
            if (ghost != null)
            {
                ghost.ghostingEnabled = false;
            }
            _uc.transform.position += _uc.UnitMovementDirection * Offset;
        }

        /// <summary>
        /// Empties the history and makes the next LateUpdate record a position immediately.
        /// </summary>
        public void Reset()
        {
            nextSafeCheck = Time.time;
            safePositions.Clear();
        }
    }
}
