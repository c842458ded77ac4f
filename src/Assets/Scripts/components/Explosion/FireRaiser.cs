/*
 * Holds the settings of a fire source (grade, knockback, damage interval) for IFireRaiser readers,
 * and starts the ice-melt coroutine on its own object as soon as it wakes.
 */
using Mivador;
using Spine.Unity;
using UnityEngine;

public class FireRaiser : MonoBehaviour, IFireRaiser
{

	[SerializeField] bool knockback;
    /// <summary>
    /// FireRaiserGrade reads and writes this public field.
    /// </summary>
    public int _FireRaiserGrade = 2;

	public int FireRaiserGrade{
		get {
			return _FireRaiserGrade;
		}
		set{
			_FireRaiserGrade = value;
		}
	}

	public bool Intermittent { get; set; }
	public float DamageInterval { get{ return damageInterval; } }


	[SerializeField] float knockBackDistance = 0.1f;
	public bool KnockBack { get { return knockback; } }
    public float KnockBackDistance { get { return knockBackDistance; } }

    [SerializeField] float damageInterval = 1f;

    void Awake() {
        StartCoroutine(MeltIce.CoMelt(gameObject));
	}
}
