/*
 * Timed modifier on one unit property. Add applies each stack to the UnitController at once and
 * accumulates Value, Count and a shared Duration. Update counts the duration down, and OnDestroy
 * removes the whole accumulated Value.
 */
using UnityEngine;
using SeldaVan;

namespace PassiveSkill
{
    public class PassiveUnitPropertyHelper : MonoBehaviour
    {
        public string Key;
        public float Value;
        public float Duration;
        public int Count;

        UnitController uc;

        private void Awake()
        {
            uc = gameObject.GetComponentInParent<UnitController>();
        }

        void Update()
        {
            Duration -= Time.deltaTime;
            if (Duration <= 0)
            {
                Destroy(this);
            }
        }

        void OnDestroy()
        {
            // Two stacks of 5 add 10 in total, and expiry or destroying the object subtracts all
            // 10 in one step.
            uc.AddUnitProperty(Key, -Value);
        }

        public void Add(float value, float duration)
        {
            uc.AddUnitProperty(Key, value);
            Count++;
            Value += value;
            Duration += duration;
        }
    }
}
