/*
 * Every Awake stops all coroutines, but the static bInit flag limits the assembly autoload and
 * self-removal to the first instance.
 */
using Mivador;
using UnityEngine;
public class GameInit : MonoBehaviour
{
	private static bool bInit;
	private void Awake()
	{
		Singleton<Mivador.CoroutineUtil>.shared.StopAllCotoutines();
		if (bInit)
		{
			return;
		}
		bInit = true;
		Singleton<MRGameObject>.shared.AutoLoadComponentWithMRAttribute(GetType().Assembly);
		Destroy(this);
	}
}
