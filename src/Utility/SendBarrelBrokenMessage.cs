/*
 * A Behavior Designer action that sends "UnitBreakBarrel" when it starts. The payload is the
 * UnitController under Target, or under unit 0 when Target is empty, plus a tuple of the ImageUI
 * colour as hex and the score, which HpDamageUI shows as a label.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using UnitSpawn;
using UnityEngine;
using UnityEngine.UI;


namespace SeldaVan
{
    public class SendBarrelBrokenMessage : Action
    {
        public SharedGameObject Target;
        public Image ImageUI;
        public SharedInt Score = 1;

        public override void OnStart()
        {
            var targetObject = Target.Value ?? Singleton<UnitMgr>.shared.GetUnit(0);
            var unit = targetObject.GetComponentInChildren<UnitController>();
            var scoreTuple = System.Tuple.Create(ColorUtility.ToHtmlStringRGB(ImageUI.color), Score.Value);
            Share<MessageCenter>.shared.SendMessage("UnitBreakBarrel", unit, scoreTuple);
        }
    }
}
