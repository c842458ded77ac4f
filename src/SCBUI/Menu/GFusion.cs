/*
 * Keeps this object only for builds whose version starts with the prefix (compared without case).
 * For those builds, it deactivates the listed objects each time it is enabled.
 */
using System;
using UnityEngine;

namespace SCBUI
{
    public class GFusion : MonoBehaviour
    {
        [SerializeField] private string prefix = "GFusion_";

        [SerializeField] private GameObject[] toBeDisabled = null;

        private void Awake()
        {
            if (!Menu.Version.StartsWith(this.prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                Destroy(gameObject);
                return;
            }
        }

        /// <summary>
        /// Destroy in Awake takes effect only at the end of the frame, and OnEnable still runs
        /// right after Awake, so the check is repeated here to keep other builds from hiding the
        /// objects.
        /// </summary>
        private void OnEnable()
        {
            if (!Menu.Version.StartsWith(this.prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            foreach (var item in this.toBeDisabled)
            {
                if (item)
                {
                    item.SetActive(false);
                }
            }
        }
    }
}
