/*
 * Base for components that spawn drop items from a Resources prefab near the triggering unit and
 * tag each item with the unit it is meant for.
 */
using SeldaVan;
using UnityEngine;

public class ItemDropBase : MonoBehaviour {

  public GameObject CreateDropItem(string path, UnitController ucTriggering, UnitController ucTarget)
    {
        GameObject pfb = Resources.Load(path) as GameObject;
        Vector3? pos = null;
        if (ucTriggering && ucTriggering.gameObject != null)
        {
            // A random offset of up to 0.1 on x and y spreads out drops spawned together.
            pos = ucTriggering.transform.position + new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0);
        }
        
        GameObject dropItem = SeldaVan.ItemDrop.Create(pfb, pos);
        if (dropItem != null)
        {
            dropItem.AddComponent<UnitBaseItemDropTargetInfo>().UCTarget = ucTarget;
            dropItem.SetActive(true);
        }
        return dropItem;
    }
}
