/*
 * Charged ice-cone item. Releasing the button reads how far the guide line's charge got and spawns
 * a SpawnerIceCone at the holder, picking the weaker or stronger stage of projectile count and
 * damage.
 */
using UnityEngine;

namespace NorviLor
{
    public class PickUpIceCone : PickUpCommonItems
    {

        public int DamageStage1 = 30;
        public int DamageStage2 = 45;
        public int FireCountStage1 = 5;
        public int FireCountStage2 = 9;

        protected override void Awake()
        {
            base.Awake();
            // Stage counts come from the configured maximum and override the inspector values:
            // with 9, stage two fires 9 and stage one fires 5.
            FireCountStage2 = m_maxProjectileCount;
            FireCountStage1 = FireCountStage2 - 4;
        }

        public override bool OnConsumeBtnUp()
        {
            if (!ShowGuideLine)
                return true;
            if (_guideLine != null)
            {
                // Fraction of the charge time that has elapsed; 0.4 s of a 1 s maximum gives 0.4,
                // and anything up to 0.5 picks stage one.
                float guideLineFullRate = _guideLine.ShowTimeElapsed / _guideLine.ShowTimeMax;

                _guideLine.ShowAccum (false, 1.0f);

                var obj = GameObject.Instantiate(PrefabGameObject);
                obj.transform.position = Mgr.UC.transform.position;
                SpawnerIceCone instance = obj.GetComponent<SpawnerIceCone>();
                if (instance != null)
                {
                    instance.UC = Mgr.UC;

                    if (guideLineFullRate <= 0.5f)
                    {
                        instance.SpawnCount = FireCountStage1;
                        instance.Damage = DamageStage1;
                    }
                    else
                    {
                        instance.SpawnCount = FireCountStage2;
                        instance.Damage = DamageStage2;
                    }
                    instance.GuideLine = _guideLine;

                    return true;
                }
            }

            // Reached when there is no guide line or the prefab has no SpawnerIceCone.
            return false;
        }
        [ItemConfig ( Param = "最大发射次数")]
        private int m_maxProjectileCount = 9;
    }
}
