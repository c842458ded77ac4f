/*
 * Consuming restores the holder's roll count to its maximum, then applies the base consumable
 * behaviour.
 */
namespace NorviLor {
public class PickupCola : PickupConsumable {

	public override bool OnConsumeBtnDown()
	{var rc = Mgr.UC.GetComponent<PlayerRollController>();
	rc.CurRollCount = rc.RollMax;
	return base.OnConsumeBtnDown ();}
}}
