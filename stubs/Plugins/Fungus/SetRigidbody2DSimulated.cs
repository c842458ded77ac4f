// Stand-in for Fungus's command that sets a Rigidbody2D variable's Simulated, with which flowchart assets end a talk: DialogTrigger
// and RabbitHoleTrigger put the player's body in the flowchart's "body" variable and stop it; this gives it back.
namespace Fungus
{
    public class SetRigidbody2DSimulated : Command
    {
        /// Host: the variable and the value, as set in the flowchart asset.
        public Rigidbody2DVariable body;
        public BooleanData simulated;

        public override void OnEnter()
        {
            if (body != null && body.Value) body.Value.simulated = simulated.Value;
            Continue();
        }
    }
}
