/*
 * Runs bullet hells from the GameObject it sits on. AddBulletHell fetches a named pattern from
 * BulletHellManager.shared and points it at this transform. It then applies the layer, clearance,
 * speed ratio and fire count from a BulletHellInfo. Update steps each stored pattern by the frame
 * time and drops any whose Step returns false. With DestroyWhenFinished set, the GameObject
 * destroys itself once the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 弹幕发射器: 挂在发射弹幕的单位上, 每帧推进它发射的所有弹幕(MivadorBullethell.Step), 弹幕结束后移除
    /// </summary>
    public class MivadorFireBulletHell : MonoBehaviour
    {
        /// <summary>
        /// 弹幕速度系数取BulletHellManager的默认值
        /// </summary>
        public const float USE_DEFAULT_BULLETHELL_SPEEDRATIO = -1f;

        public struct BulletHellInfo
        {
            public int bulletLayerID;

            /// <summary>
            /// 发射次数, 小于0为无限次
            /// </summary>
            public int fireCount;

            public float bulletHellSpeedRatio;
        }

        /// <summary>
        /// 弹幕全部结束后销毁自身GameObject(子弹自爆时临时创建的发射点)
        /// </summary>
        public bool DestroyWhenFinished;

        private readonly List<MivadorBullethell> _bulletHells = new List<MivadorBullethell>();

        /// <summary>
        /// 按名称创建弹幕并开始发射, 名称不存在时返回null
        /// </summary>
        public MivadorBullethell AddBulletHell(string bulletHellName, BulletHellInfo info)
        {
            MivadorBullethell bulletHell = BulletHellManager.shared.BulletHell(bulletHellName);
            if (bulletHell == null)
            {
                Debug.LogWarning(string.Format("bullet hell {0} is not loaded", bulletHellName));
                return null;
            }

            bulletHell.Transform.transform = transform;
            bulletHell.Transform.layerID = info.bulletLayerID;
            bulletHell.Transform.clearence = BulletHellManager.shared.BulletClearence;
            // Only the sentinel -1 selects the manager's default. Any other value, 0 included, is
            // used as given.
            bulletHell.Transform.bulletSpeedRatio = Mathf.Approximately(info.bulletHellSpeedRatio, USE_DEFAULT_BULLETHELL_SPEEDRATIO)
                ? BulletHellManager.shared.BulletSpeedRatio
                : info.bulletHellSpeedRatio;
            // Example: fireCount -1 gives loop true and fireCount 0, while fireCount 3 gives loop
            // false and fireCount 3.
            bulletHell.loop = info.fireCount < 0;
            bulletHell.fireCount = Mathf.Max(info.fireCount, 0);

            _bulletHells.Add(bulletHell);
            return bulletHell;
        }

        /// <summary>
        /// Only drops the references, so the patterns are no longer stepped.
        /// </summary>
        public void RemoveAllBulletHell()
        {
            _bulletHells.Clear();
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            // Walks backwards so RemoveAt does not skip the next entry. The upper-bound check
            // stops indexing past the end if a Step call shrinks the list, for example through
            // RemoveAllBulletHell.
            for (int i = _bulletHells.Count - 1; i >= 0 && i < _bulletHells.Count; i--)
            {
                if (!_bulletHells[i].Step(deltaTime))
                {
                    _bulletHells.RemoveAt(i);
                }
            }
            // This also triggers on the first Update if nothing was ever added, or right after
            // RemoveAllBulletHell.
            if (DestroyWhenFinished && _bulletHells.Count == 0)
            {
                Destroy(gameObject);
            }
        }
    }
}
