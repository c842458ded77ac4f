/*
 * Recycle hands this GameObject back to MivadorObjectPool rather than destroying it.
 */
using Mivador;
using UnityEngine;
public class MivadorRecycleOnAnimatorEvent : MonoBehaviour
{
	public void Recycle()
	{
		MivadorObjectPool.shared.Recycle(base.gameObject);
	}
}
