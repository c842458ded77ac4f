/*
 * Passive skill that makes the player's bow fire arrowCount arrows spread by ArrowOffset, using
 * static settings on PlayerBowActionGroup. It shows the skill each time an arrow is fired.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

namespace NorviLor;

public class PassiveSkill_MultiArrow : PassiveSkillActionBase
{
	public int arrowCount = 3;

	public float ArrowOffset = 10f;

	protected override void OnActive(UnitController uc)
	{
		PlayerBowActionGroup.ArrowCount = arrowCount;
		PlayerBowActionGroup.ArrowOffset = ArrowOffset;
		PlayerBowActionGroup.OnArrowFired += ShowUI;
	}

	protected override void OnDeactive(UnitController uc)
	{
		// Deactivation sets one arrow and zero offset, not whatever values were in place before
		// activation.
		PlayerBowActionGroup.ArrowCount = 1;
		PlayerBowActionGroup.ArrowOffset = 0f;
		PlayerBowActionGroup.OnArrowFired -= ShowUI;
	}

	private void ShowUI()
	{
		_skill?.Show();
	}
}
