// Stand-in for Fungus's Invoke Event command, with which flowchart assets call scene objects' methods with the
// arguments set in the asset: it invokes its event and goes on.
using UnityEngine;
using UnityEngine.Events;

namespace Fungus
{
    public class InvokeEvent : Command
    {
        [SerializeField] protected UnityEvent staticEvent = new UnityEvent();

        public override void OnEnter()
        {
            staticEvent.Invoke();
            Continue();
        }
    }
}
