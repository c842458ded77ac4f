/*
 * Wrapper around a dropped energy item. Its renderers draw on TopMost for half a second, then on
 * Default. Its detection trigger turns on 3 seconds later, or earlier if the ball rigidbody sleeps
 * or is gone. When a PlayerUnit enters, the wrapped RealEnergyGameObject is aimed at the local
 * player's unit and starts tracing it, and the wrapper is destroyed.
 */
using System.Collections;
using UnityEngine;
using SeldaVan;
public class EnergyDetectTargetType2 : MonoBehaviour
{
	public GameObject ParentGameObject;
	public Rigidbody BallRigidbody;
	public Collider2D DetectionCollider;
	public GameObject RealEnergyGameObject;
	private IEnumerator Start()
	{
		Renderer[] rs = GetComponentsInChildren<Renderer>();
		if (rs != null)
		{
			foreach (Renderer r in rs)
			{
				r.sortingLayerName = "TopMost";
			}
			yield return new WaitForSeconds(0.5f);
			foreach (Renderer r2 in rs)
			{
				r2.sortingLayerName = "Default";
			}
		}
		yield return new WaitForSeconds(3f);
		DetectionCollider.enabled = true;
	}
	private void Update()
	{
		if (BallRigidbody == null || BallRigidbody.IsSleeping())
		{
			DetectionCollider.enabled = true;
		}
	}
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.layer != LayerMask.NameToLayer("PlayerUnit"))
		{
			return;
		}
		try
		{
			// If the unit lookup throws, the exception is swallowed and the item is released
			// anyway, keeping whatever UCTarget it already had.
			RealEnergyGameObject.GetComponent<UnitBaseItemDropTargetInfo>().UCTarget = Mivador.Singleton<UnitSpawn.UnitMgr>.shared.GetUnit(Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex).GetComponent<UnitController>();
		}
		catch {}
		RealEnergyGameObject.GetComponent<Collider2D>().enabled = true;
		// Unparented before ParentGameObject is destroyed, so the real item survives the wrapper's
		// destruction.
		RealEnergyGameObject.transform.SetParent(null);
		RealEnergyGameObject.GetComponent<ItemTraceTarget>().enabled = true;
		Destroy(ParentGameObject);
	}
}
