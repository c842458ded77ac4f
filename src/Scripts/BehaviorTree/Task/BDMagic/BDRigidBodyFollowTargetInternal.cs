/*
 * Each physics step moves the object to Target's position plus Offset, by Rigidbody2D.MovePosition
 * when one exists, else by setting the transform.
 */
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// BDRigidBodyFollowTarget加在单位上的组件: 每个物理帧用刚体移动到目标位置+偏移, 保留碰撞检测
    /// </summary>
    public class BDRigidBodyFollowTargetInternal : MonoBehaviour
    {
        public GameObject Target;
        public Vector3 Offset;

        private Rigidbody2D _rigidbody;

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody2D>();
        }

        private void FixedUpdate()
        {
            if (Target == null)
            {
                // Only this component is removed once Target is gone or destroyed; the object
                // stays where it last was.
                Destroy(this);
                return;
            }
            Vector3 pos = Target.transform.position + Offset;
            if (_rigidbody != null)
            {
                _rigidbody.MovePosition(pos);
            }
            else
            {
                transform.position = pos;
            }
        }
    }
}
