/*
 * Consumable item that makes its user squat and, half a second later, spawns PrefabGameObject
 * where the user stood when the button was pressed.
 */
using UnityEngine;

namespace NorviLor;

public class PickUpSnareKnife : ItemBase
{
	[Header("释放的技能预制体")]
	public GameObject PrefabGameObject;

	private SeldaVan.PlayerAimGuideLine _guideLine;

	public override bool OnConsumeBtnDown()
	{
		// The coroutine runs on the shared CoroutineUtil rather than on this item, and the user's
		// position is captured at press time.
		Mivador.Singleton<Mivador.CoroutineUtil>.shared.StartCoroutine(CoConsume(Mgr.UC.GetComponent<SeldaVan.UnitBehaviorTreeMsgCenter>(), Mgr.UC.gameObject.transform.position));
		return true;
	}

	public override bool OnConsumeBtnUp()
	{
		return true;
	}

	private System.Collections.IEnumerator CoConsume(SeldaVan.UnitBehaviorTreeMsgCenter m, Vector3 pos)
	{
		m.PostAIMessage("Squat");
		yield return new WaitForSeconds(0.5f);
		UnityEngine.Object.Instantiate(PrefabGameObject).transform.position = pos;
	}
}
