/*
 * From round one onward, Start sets the chest's key to Chest.FormatKey for its golden flag.
 * Without a Room on this object it logs an error and stops there.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using Spine.Unity;

namespace LordeTo
{
    public class SetupChest : MonoBehaviour
    {
        [SerializeField] Chest m_chest;
        [SerializeField] string m_openAnim = "chest_opened";

        private void Start()
        {
            if (RoundMgr.CurrentRound > 0)
            {
                m_chest.ChestKey = Chest.FormatKey(m_chest.Golden);
                Debug.LogFormat("Setup Chest {0}", m_chest.ChestKey);
            }
            var r = GetComponent<Room>();
            if (r == null)
            {
                Debug.LogError("Use with Room!");
                return;
            }
            // Only a visited room turns the chest into a static opened prop.
            if (!r.Visited)
            {
                return;
            }
            var interaction = m_chest.GetComponent<Interaction>();
            if (interaction)
            {
                Destroy(interaction);
            }
            var tree = m_chest.GetComponent<BehaviorTree>();
            if (tree)
            {
                Destroy(tree);
            }
            var anim = m_chest.GetComponentInChildren<SkeletonAnimation>();
            if (anim)
            {
                anim.AnimationName = m_openAnim;
            }
            // Destroys the Chest component last, after the animation is set from its child
            // skeleton; the GameObject stays.
            Destroy(m_chest);
        }
    }
}
