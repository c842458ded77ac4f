/*
 * Ties a pooled instance to its MivadorGameObjectList. Recycle pushes the instance back into that
 * list, or destroys it when no list is set, and a flag blocks a second push until the list pops it
 * again.
 */
using UnityEngine;


namespace Mivador
{
    public class MivadorObjectPoolComponent : MonoBehaviour
    {
        public MivadorGameObjectList theRecycleArray;
        protected bool bRecycled = false;

        private void OnDestroy()
        {
            theRecycleArray = null;
        }

        public void Recycle()
        {
            if (bRecycled)
            {
                return;
            }
            
            if (theRecycleArray != null)
            {
                bRecycled = true;
                theRecycleArray.PushObject(this.gameObject);
            }
            else
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        public void ResetData()
        {
            bRecycled = false;
        }

    }
}
