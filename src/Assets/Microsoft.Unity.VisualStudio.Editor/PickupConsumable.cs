/*
 * Base for one-shot consumables. Pressing applies every BuffCustomProperties under this object
 * with this item as the source. Releasing does nothing, and the description is returned unchanged.
 */
using UnityEngine;

namespace NorviLor
{
    public class PickupConsumable : ItemBase
    {
        public GameObject Effect;

        public bool AttachOwner;

        public override bool ShowSfx
        {
            get { return true; }
        }
        public override bool OnConsumeBtnDown()
        {
            foreach (var customProperty in GetComponentsInChildren<SeldaVan.BuffCustomProperties>())
            {
                customProperty.Apply(this);
            }
            return true;
        }

        public override bool OnConsumeBtnUp()
        {
            return false;
        }

        public override void OnPickUp()
        {
            // Unparents the item's object so it no longer moves with whatever it lay under.
            ItemGameObject.transform.SetParent(null);
            base.OnPickUp();
        }

        protected override string UpdateItemDescription()
        {
            return Description;
        }
    }
}
