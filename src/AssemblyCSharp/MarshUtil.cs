/*
 * Randomly keeps or removes this marsh when it spawns, then destroys grass objects that overlap
 * it.
 */
using UnityEngine;

public class MarshUtil : MonoBehaviour
{
	[Header("沼泽出现的概率")]
	[Range(0f, 1f)]
	public float Percent = 0.5f;

	private bool _valid;

	private void Awake()
	{
		// Example: Percent 0.5 gives a threshold of 50, and Random.Range(0, 100) yields 0 to 99.
		// Rolls of 51 to 99 destroy the object, so it survives 51 percent of the time.
		if (Random.Range(0, 100) > (int)(Percent * 100f))
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			_valid = true;
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (_valid)
		{
			GrassBehaviourOptimized component = collision.GetComponent<GrassBehaviourOptimized>();
			BombGrassBehaviourOptimized component2 = collision.GetComponent<BombGrassBehaviourOptimized>();
			if (component != null)
			{
				Object.Destroy(component.gameObject);
			}
			if (component2 != null)
			{
				Object.Destroy(component2.gameObject);
			}
		}
	}
}
