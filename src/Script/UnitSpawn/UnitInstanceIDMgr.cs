/*
 * Hands out unit instance IDs from 1000 upward, skipping any ID that UnitMgr already holds a unit
 * for.
 */
using Mivador;

namespace UnitSpawn
{
    /// <summary>
    /// 单位实例ID分配: 玩家使用客户端编号 (0 起), 其他单位从 EnemyUnitIDOrigin 起
    /// </summary>
    public sealed class UnitInstanceIDMgr : Singleton<UnitInstanceIDMgr>
    {
        private int _nextUnitID;

        private UnitInstanceIDMgr()
        {
        }

        protected override void InitDataAfterInstance()
        {
            // Runs once after the singleton is created, so numbering starts at the enemy origin.
            _nextUnitID = EnemyUnitIDOrigin;
        }

        public int EnemyUnitIDOrigin
        {
            get { return 1000; }
        }

        /// <summary>
        /// 下一个未被 UnitMgr 占用的ID
        /// </summary>
        public int GenerateUnitID()
        {
            // Example: if 1000 and 1001 are taken, this returns 1002, and the next call starts
            // checking at 1003.
            while (UnitMgr.shared.GetUnit(_nextUnitID) != null)
            {
                _nextUnitID++;
            }
            return _nextUnitID++;
        }
    }
}
