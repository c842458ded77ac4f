/*
 * Passive skill that grants swimming. Activation adds the unit property with value 1 and
 * broadcasts true under the same key; deactivation removes the property and broadcasts false.
 */
using Mivador;
using SeldaVan;
using NorviLor;

namespace NorviLor;

public class SwimSkillBook : PassiveSkillActionBase
{
	protected override void OnActive(UnitController uc)
	{
		uc.AddUnitProperty("MsgIDCollections.PlayerCanSwim", 1f);
		Mivador.Share<MessageCenter>.shared.SendMessage("MsgIDCollections.PlayerCanSwim", true);
	}

	protected override void OnDeactive(UnitController uc)
	{
		uc.RemoveUnitProperty("MsgIDCollections.PlayerCanSwim");
		Mivador.Share<MessageCenter>.shared.SendMessage("MsgIDCollections.PlayerCanSwim", false);
	}
}
