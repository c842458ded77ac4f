/*
 * At start, finds the vertical extent of every Default-layer renderer in the scene that is not
 * shadows-only. It resets the sorting order of those without a SpaceArrangement and turns each
 * one's Y into a Z depth. The lowest point gets -scale and the highest gets 0. Translate is public
 * and static, so other code can place objects on the same depth scale after Start has set the
 * range.
 */
using System.Linq;
using UnityEngine;

public class TranslateZ : MonoBehaviour
{
    [SerializeField] float scale = 0.5f;
    static float zScale = 0.5f;

    const string ignoreTag = "IgnoreZ";
    void Awake()
    {
        // Every instance writes the same static in Awake, so the last one to wake sets the scale
        // for all.
        zScale = scale;
    }

    /// <summary>
    /// The range is shared and set in Start; until it spans a nonzero height, Translate leaves
    /// positions unchanged.
    /// </summary>
    static float yMin, yMax;
    void Start()
    {
        /*这里计算场景中最底部和最顶部的y坐标*/

        var env = transform;
        // If nothing matches, Min throws and the rest of Start does not run.
        var defaultRenderer = FindObjectsOfType<Renderer>().Where(m => m.sortingLayerName.Equals("Default") && m.shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly);
        yMin = defaultRenderer.Min(m => m.transform.position.y);
        yMax = defaultRenderer.Max(m => m.transform.position.y);
        foreach (var item in defaultRenderer)
        {
            if (item.tag.Equals(ignoreTag)) continue;
            if (item.gameObject.GetComponent<SpaceArrangement>() != null) continue; //有SpaceArrangement的renderer会自行计算Z坐标
            item.sortingOrder = 0;
            if (!item.GetComponentInParent<Spine.Unity.SkeletonRenderer>())
            {
                // Goes backwards because SetParent removes the child from item, which would shift
                // the indices of a forward loop.
                for (int i = item.transform.childCount - 1; i >= 0; i--)
                {//环境资源需要把子节点挂载到根节点才对，故不对骨骼节点特效修改
                    item.transform.GetChild(i).SetParent(env);
                }
            }
            Translate(item.transform);//根据y坐标算z坐标
        }
    }

    /*根据y坐标算z坐标*/
    public static void Translate(Transform t)
    {
        var total = Mathf.Abs(yMax - yMin);
        if (total == 0) return;
        var pos = t.position;
        var offset = 0f;
        var tz = t.GetComponent<TranslateZOffset>();
        if (tz != null)
            offset = tz.OffsetY;
        // Example: yMin -5, yMax 5, scale 0.5, y 0 gives (0-5)*0.5/10 = -0.25; any y above yMax
        // clamps to z 0.
        pos.z = (Mathf.Clamp(pos.y + offset, yMin, yMax) - yMax) * zScale / total;
        t.position = pos;
    }
}
