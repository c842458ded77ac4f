/*
 * Moves a pooled bullet through a list of timed actions. ResetData starts the first action. Each
 * Update scales time by the global and parent speed ratios, integrates speed, angular speed and
 * spin, moves the bullet along its heading, and advances to the next action when the current one's
 * duration runs out. When self-destruct is set and the scaled lifetime reaches ExplosionTime, the
 * bullet fires the parent's SE pattern from its position and returns itself to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 弹幕子弹的运动: 依次执行ReadOnlyData里的动作(持续时间, 速度/加速度, 角速度/角加速度, 自转),
    /// 最后一个动作一直持续; 有自爆设置时到时在当前位置发射SE弹幕并回收自身
    /// </summary>
    public class MivadorBulletActionComponent : MonoBehaviour
    {
        public List<MivadorBulletActionReadonlyData> ReadOnlyData;
        public MivadorBulletHellAction parentBulletHellAction;

        public bool HasBulletHellAfterDeath;
        public float ExplosionTime;

        /// <summary>
        /// 每个动作开始时附加的速度
        /// </summary>
        public float InitSpeed;

        /// <summary>
        /// 镜像子弹: 角速度和自转反向
        /// </summary>
        public bool bMirror;

        /// <summary>
        /// 当前速度
        /// </summary>
        public float BulletSpeed;

        private int _actionIndex;
        private float _actionTime;
        private float _lifeTime;
        private float _angle;
        /// <summary>
        /// Heading in degrees; _spin is extra rotation added to the displayed angle only, not to
        /// the direction of movement.
        /// </summary>
        private float _angularSpeed;
        private float _spin;

        /// <summary>
        /// 运动方向(欧拉角, z为方向角)
        /// </summary>
        public Vector3 Direction
        {
            get { return new Vector3(0f, 0f, _angle); }
            set { _angle = value.z; }
        }

        /// <summary>
        /// 子弹放好位置和朝向后调用: 从第一个动作开始
        /// </summary>
        public void ResetData()
        {
            enabled = true;
            _actionIndex = 0;
            _actionTime = 0f;
            _lifeTime = 0f;
            _spin = 0f;
            _angle = transform.eulerAngles.z;
            BeginAction();
        }

        private float Sign
        {
            get { return bMirror ? -1f : 1f; }
        }

        private MivadorBulletActionReadonlyData CurrentAction
        {
            get
            {
                if (ReadOnlyData == null || ReadOnlyData.Count == 0)
                {
                    return null;
                }
                // Clamps to the last entry, so an index past the end keeps returning the final
                // action.
                return ReadOnlyData[Mathf.Min(_actionIndex, ReadOnlyData.Count - 1)];
            }
        }

        private void BeginAction()
        {
            var action = CurrentAction;
            if (action == null)
            {
                BulletSpeed = InitSpeed;
                _angularSpeed = 0f;
                return;
            }
            // Example: action speed 3 with InitSpeed 1 starts the action at 4; acceleration then
            // builds from there.
            BulletSpeed = action.Speed + InitSpeed;
            _angularSpeed = action.AngleSpeed * Sign;
        }

        private void Update()
        {
            float ratio = BulletHellManager.shared.DynamicBulletSpeedRatio;
            if (parentBulletHellAction != null && parentBulletHellAction.theTransform != null)
            {
                ratio *= parentBulletHellAction.theTransform.bulletSpeedRatio;
            }
            // Example: a 0.02 s frame with global ratio 0.5 and parent ratio 2 gives 0.02 s of
            // bullet time; a ratio of zero pauses the bullet.
            float deltaTime = Time.deltaTime * ratio;
            if (deltaTime <= 0f)
            {
                return;
            }

            _lifeTime += deltaTime;
            // Lifetime counts scaled time, so slowing bullets also delays the explosion.
            if (HasBulletHellAfterDeath && _lifeTime >= ExplosionTime)
            {
                Explode();
                return;
            }

            var action = CurrentAction;
            if (action != null)
            {
                BulletSpeed += action.Accelerate * deltaTime;
                _angularSpeed += action.AngleAccelerate * Sign * deltaTime;
                _spin += action.RotateSpeed * Sign * deltaTime;
            }
            _angle += _angularSpeed * deltaTime;

            float radian = _angle * Mathf.Deg2Rad;
            // Moves along the heading (0 degrees is +x, 90 is +y) at BulletSpeed units per scaled
            // second.
            transform.position += new Vector3(Mathf.Cos(radian), Mathf.Sin(radian), 0f) * (BulletSpeed * deltaTime);
            // Spin is added only to the displayed rotation.
            transform.eulerAngles = new Vector3(0f, 0f, _angle + _spin);

            // The last action is never timed out, so it keeps running.
            if (action != null && _actionIndex < ReadOnlyData.Count - 1)
            {
                _actionTime += deltaTime;
                if (action.Duration > 0f && _actionTime >= action.Duration)
                {
                    // Keeps the overflow: with duration 0.5, 0.48 elapsed and a 0.05 step, the
                    // next action starts 0.03 in. Only one advance happens per frame, and an
                    // action whose duration is zero or less never advances.
                    _actionTime -= action.Duration;
                    _actionIndex++;
                    BeginAction();
                }
            }
        }

        /// <summary>
        /// 自爆: 在当前位置发射SE弹幕, 回收子弹
        /// </summary>
        private void Explode()
        {
            // Cleared so that a later Update cannot trigger the explosion a second time.
            HasBulletHellAfterDeath = false;
            var data = parentBulletHellAction != null ? parentBulletHellAction.ReadOnlyData : null;
            if (data != null && !string.IsNullOrEmpty(data.SEBullet))
            {
                // Mode 0 aims relative to the bullet's heading (heading 30 with offset 90 gives
                // 120); any other mode uses the offset as an absolute angle.
                float direction = data.SEDirectionMode == 0 ? _angle + data.SEDirectionOffset : data.SEDirectionOffset;
                var source = new GameObject("SE_" + data.SEBullet);
                source.layer = gameObject.layer;
                source.transform.position = transform.position;
                source.transform.eulerAngles = new Vector3(0f, 0f, direction);

                var fire = source.AddComponent<MivadorFireBulletHell>();
                fire.DestroyWhenFinished = true;
                MivadorFireBulletHell.BulletHellInfo info;
                info.bulletLayerID = gameObject.layer;
                info.fireCount = 1;
                info.bulletHellSpeedRatio = parentBulletHellAction.theTransform != null
                    ? parentBulletHellAction.theTransform.bulletSpeedRatio
                    : MivadorFireBulletHell.USE_DEFAULT_BULLETHELL_SPEEDRATIO;
                // If the pattern cannot be added, the empty source object is destroyed.
                if (fire.AddBulletHell(data.SEBullet, info) == null)
                {
                    Destroy(source);
                }
            }
            // The bullet is recycled whether or not a pattern was fired.
            MivadorObjectPool.shared.Recycle(gameObject);
        }
    }
}
