using UnityEngine;

/// <summary>
/// 给碰到的单位施加buff的组件; 子弹把自己的ID设为它们的BuffID (叠加上限按BuffID计)
/// </summary>
public interface IBuffApplier {
	void SetId(string id);
	void Apply(Collider2D other);
}
