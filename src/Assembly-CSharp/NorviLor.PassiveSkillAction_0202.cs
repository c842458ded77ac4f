/*
 * Passive skill that fires when one of the owner's attacks with index AttackIndex damages a
 * target. It spawns an extra effect at the target and deals Amount damage three times to every
 * distinct UnitHit within AoeRadius of it. A static flag then blocks further triggers until Update
 * has counted out about 0.1 seconds.
 */
using System.Collections.Generic;
using System.Linq;
using SeldaVan;
using UnityEngine;

namespace NorviLor;

public class PassiveSkillAction_0202 : PassiveSkillActionBase
{
	/// <summary>
	/// Static, so every instance of this skill shares one cooldown instead of each owner having its
	/// own.
	/// </summary>
	public static bool active = true;

	public float AoeRadius = 1f;

	public LayerMask AoeMask;

	public int AttackIndex = 3;

	public int Amount = 20;

	public GameObject extraEffectPrefab;

	private UnitController owner;

	private bool beginTimer;

	private float elapsedTime;

	private float intervalTime = 0.1f;

	private int repeatTime = 3;

	protected override void OnActive(UnitController uc)
	{
		owner = uc;
		Mivador.Share<Mivador.MessageCenter>.shared.Register("PLAYER_DAMAGE_OTHERS", OnDamageEnemy);
	}

	protected override void OnDeactive(UnitController uc)
	{
		Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("PLAYER_DAMAGE_OTHERS", OnDamageEnemy);
	}

	private void OnDamageEnemy(object w, object l)
	{
		if (!(l is PlayerDamageParam playerDamageParam) || AttackIndex != playerDamageParam.AttackIndex || !active)
		{
			return;
		}
		active = false;
		beginTimer = true;
		// OverlapCircleAll runs once here. The Select/Where/Distinct chain is deferred, though,
		// and runs again on each of the repeatTime passes below, so every pass looks up the
		// UnitHit components afresh.
		IEnumerable<UnitHit> enumerable = Physics2D.OverlapCircleAll(playerDamageParam.Target.transform.position, AoeRadius, AoeMask).Select((Collider2D m) => m.GetComponent<UnitHit>()).Where((UnitHit m) => (bool)m)
			.Distinct();
		UnityEngine.Object.Instantiate(extraEffectPrefab, playerDamageParam.Target.transform.position, new Quaternion(0f, 0f, 0f, 1f));
		for (int i = 0; i < repeatTime; i++)
		{
			foreach (UnitHit item in enumerable)
			{
				item.DealDamage(Amount, owner);
			}
		}
		_skill?.Show();
	}

	private void Update()
	{
		// Once a trigger starts the timer, each frame adds deltaTime until the total reaches
		// intervalTime. The next frame clears the timer and re-arms the static flag.
		if (beginTimer)
		{
			if (elapsedTime < intervalTime)
			{
				elapsedTime += Time.deltaTime;
				return;
			}
			elapsedTime = 0f;
			beginTimer = false;
			active = true;
		}
	}
}
