/*
 * Holds one item as a child and runs a named Fungus block once, when the item is removed or moved
 * to another parent.
 */
using UnityEngine;

namespace LordeTo
{
    /// <summary>
    /// 旅行商人的货架: 摆放一件商品, 商品被拿走时执行商人的对话块
    /// </summary>
    public class ItemForSale : MonoBehaviour
    {
        GameObject item;
        Fungus.Flowchart flowchart;
        string blockName;

        public void SetItem(GameObject item, Fungus.Flowchart flowchart, string blockName)
        {
            this.item = item;
            this.flowchart = flowchart;
            this.blockName = blockName;
            item.transform.SetParent(transform, false);
            item.transform.localPosition = Vector3.zero;
        }

        void Update()
        {
            // Waits while no flowchart is set or the item is still parented here; a destroyed item
            // also counts as taken.
            if (flowchart == null || (item != null && item.transform.parent == transform))
                return;

            var chart = flowchart;
            // The field is cleared before executing so the block fires only once.
            flowchart = null;
            chart.ExecuteBlock(blockName);
        }
    }
}
