// Stand-in for Fungus's Wait command, which flowchart assets use between their other commands: it goes on after a delay.
namespace Fungus
{
    public class Wait : Command
    {
        public float _duration = 1f;

        public override void OnEnter() { Invoke("OnWaitComplete", _duration); }

        void OnWaitComplete() { Continue(); }
    }
}
