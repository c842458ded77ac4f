/*
 * Fungus flowchart command that calls Unity's SendMessage on the target GameObject with the
 * configured method name, then continues the block.
 */
using UnityEngine;

namespace Fungus {
    [CommandInfo("Scripting", 
                 "Send Message", 
                 "Send a message to a GameObject",
                 0)]
    public class SendMessage : Command {
        [SerializeField]
        protected GameObjectData Target;
        [SerializeField]
        protected StringData Message;
        
        public override void OnEnter() {
            Target.Value.SendMessage(Message.Value);
            Continue();
        }
        
        /// <summary>
        /// Only the Target variable counts as a reference; Message is not checked.
        /// </summary>
        public override bool HasReference(Variable variable)
        {
            if (Target.gameObjectRef == variable)
            {
                return true;
            }
            return false;
        }
    }
}
