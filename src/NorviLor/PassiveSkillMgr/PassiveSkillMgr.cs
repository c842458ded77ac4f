/*
 * Keeps the unit's passive skills, up to MaxPassiveSkillCount of them, and indexes the ones whose
 * object also carries IExtraDamage, IIncreaseDamage or IIncreaseOriginalDamage components so
 * damage code can enumerate them. Adding a skill first evicts the oldest entries until there is
 * room, then reparents the skill under the owning UnitController, activates it and broadcasts
 * PLAYER_PASSIVE_CHANGED. Every removal path ends in Remove(IPassiveSkill), which deactivates,
 * unindexes and destroys the skill and broadcasts the same message. Awake also resets the static
 * PassiveSkillShop counter, and OnDestroy removes every skill.
 */
using System.Collections.Generic;
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillMgr : MonoBehaviour
    {
        public int MaxPassiveSkillCount = 2;

        /// <summary>
        /// Kept in insertion order, so index 0 is the oldest skill, which Add evicts first.
        /// </summary>
        private List<IPassiveSkill> _hash = new List<IPassiveSkill>();

        private Dictionary<IPassiveSkill, IExtraDamage> _extraDamages = new Dictionary<IPassiveSkill, IExtraDamage>();

        private Dictionary<IPassiveSkill, IIncreaseDamage>
            _increaseDamages = new Dictionary<IPassiveSkill, IIncreaseDamage>();

        private Dictionary<IPassiveSkill, IIncreaseOriginalDamage> _increaseOrgDamages =
            new Dictionary<IPassiveSkill, IIncreaseOriginalDamage>();

        private UnitController _uc;

        void Awake()
        {
            PassiveSkillShop.Reset();
            _uc = GetComponentInParent<UnitController>();
        }

        void OnDestroy()
        {
            RemoveAll();
        }

        public IEnumerable<IExtraDamage> ExtraDamages
        {
            get { return _extraDamages.Values; }
        }

        public IEnumerable<IIncreaseDamage> IncreaseDamages
        {
            get { return _increaseDamages.Values; }
        }

        public IEnumerable<IIncreaseOriginalDamage> IncreaseOrgDamages
        {
            get { return _increaseOrgDamages.Values; }
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy; skills should be added and removed
        /// through Add and Remove so the damage dictionaries stay in step.
        /// </summary>
        public IList<IPassiveSkill> AllSkills()
        {
            return _hash;
        }

        public bool Contains(string id)
        {
            return _hash.Exists(m => m.ID.Equals(id));
        }

        public void Add(IPassiveSkill skill)
        {
            // Rejects null, the same instance, or another skill with the same ID, so each ID
            // appears at most once.
            if (skill == null || _hash.Contains(skill) || _hash.Find(e => e.ID.Equals(skill.ID)) != null)
            {
                return;
            }

            int removeCount = 0;
            // With MaxPassiveSkillCount 2 and two skills held, Remove(0) drops the oldest one and
            // the new skill brings the count back to two. If the cap is zero or below, the list is
            // emptied and the new skill is still added. The removeCount check ends the loop after
            // about a hundred passes.
            while (_hash.Count > 0 && _hash.Count >= MaxPassiveSkillCount)
            {
                Remove(0);
                if (removeCount++ > 100)
                {
                    break;
                }
            }


            _hash.Add(skill);

            // The skill must be a MonoBehaviour; its transform is parented under the unit and
            // reset to the unit's origin, unit scale and zero rotation.
            var tsc = ((skill as MonoBehaviour)).transform;
            tsc.SetParent(_uc.transform);
            tsc.localPosition = Vector3.zero;
            tsc.localScale = Vector3.one;
            tsc.localEulerAngles = Vector3.zero;

            skill.Active(_uc);

            var exDam = tsc.GetComponent<IExtraDamage>();
            if (exDam != null)
            {
                _extraDamages.Add(skill, exDam);
            }

            var incraDam = tsc.GetComponent<IIncreaseDamage>();
            if (incraDam != null)
            {
                _increaseDamages.Add(skill, incraDam);
            }
            var incrOrgDamage = tsc.GetComponent<IIncreaseOriginalDamage>();
            if (incrOrgDamage != null)
            {
                _increaseOrgDamages.Add(skill, incrOrgDamage);
            }

            // LearnRollCut receives the skill ID only when the unit has a PlayerAbility component.
            var player = _uc.GetComponent<PlayerAbility>();
            if (player)
            {
                player.LearnRollCut(skill.ID);
            }

            Share<MessageCenter>.shared.SendMessage("PLAYER_PASSIVE_CHANGED", _uc);
        }

        public void Remove(IPassiveSkill skill)
        {
            // Skills not in the list are ignored, so a second removal of the same skill does
            // nothing.
            if (!_hash.Contains(skill)) return;

            skill.Deactive(_uc);
            _hash.Remove(skill);
            _extraDamages.Remove(skill);
            _increaseDamages.Remove(skill);
            _increaseOrgDamages.Remove(skill);
            GameObject.Destroy((skill as MonoBehaviour).gameObject);


            Share<MessageCenter>.shared.SendMessage("PLAYER_PASSIVE_CHANGED", _uc);
        }

        public void Remove(int index)
        {
            if (index < 0 || index >= _hash.Count) return;

            Remove(_hash[index]);
        }

        /// <summary>
        /// IDs are parsed as long for the comparison. An ID that is not found gives index -1, which
        /// Remove(int) ignores.
        /// </summary>
        public void Remove(long id)
        {
            var index = _hash.FindIndex(m => long.Parse(m.ID) == id);
            Remove(index);
        }

        public void RemoveAll()
        {
            // Each pass removes the first element, and Remove shrinks the list, so the loop ends
            // when the list is empty.
            while (_hash.Count > 0)
            {
                Remove(_hash[0]);
            }
        }
    }
}
