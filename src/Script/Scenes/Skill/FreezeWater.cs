using UnityEngine;

public class FreezeWater : MonoBehaviour
{
    void Awake()
    {
        // Lives one second and freezes any water it touches during that time.
        Destroy(gameObject, 1f);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Freeze(other);
    }

    /// <summary>
    /// Requires both the Water tag and the ProgrammableObstacle layer before looking for the water
    /// component.
    /// </summary>
    public static void Freeze(Collider2D other)
    {
        // 检查 Collider 是否具有 Tag "Water" 和 Layer "ProgrammableObstacle"
        if (!(other.gameObject.CompareTag("Water") && other.gameObject.layer == LayerMask.NameToLayer("ProgrammableObstacle"))) return;
        // 找到 Collider 是否被添加了组件 ProgrammableObstacleWater
        var water = other.GetComponentInParent<ProgrammableObstacleWater>();
        if (water)
        {
            // 如果是则需要Freeze
            water.Freeze();
        }
    }
}
