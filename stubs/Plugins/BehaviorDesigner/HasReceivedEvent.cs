// Stand-in for Behavior Designer's HasReceivedEvent conditional (of its task library): succeeds once its tree
// has received the named event (Behavior.SendEvent) since the task last ran. The game's trees receive the
// events its scripts send ("kick", "climb_wall", ...) with it.
namespace BehaviorDesigner.Runtime.Tasks
{
    public class HasReceivedEvent : Conditional
    {
        public string eventName = "";
        bool eventReceived;
        bool registered;

        public override void OnStart()
        {
            if (registered) return;
            Owner.RegisterEvent(eventName, ReceivedEvent);
            Owner.RegisterEvent<object>(eventName, ReceivedEvent);
            registered = true;
        }

        public override TaskStatus OnUpdate() { return eventReceived ? TaskStatus.Success : TaskStatus.Failure; }
        public override void OnEnd() { eventReceived = false; }

        void ReceivedEvent() { eventReceived = true; }
        void ReceivedEvent(object arg) { eventReceived = true; }
    }
}
