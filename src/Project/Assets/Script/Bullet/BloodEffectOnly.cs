/*
 * On Start, sets each listed particle system's start rotation to this object's z rotation negated
 * and converted to radians, then activates it.
 */
using System.Collections.Generic;
using UnityEngine;


public class BloodEffectOnly : MonoBehaviour
{
    public List<ParticleSystem> ListParticleRotated = new List<ParticleSystem>();

    private void Awake()
    {
    }
    private void Start()
    {
        foreach (var ii in ListParticleRotated)
        {
            ii.startRotation = -transform.localEulerAngles.z * Mathf.Deg2Rad;
            ii.gameObject.SetActive(true);
        }
    }
}
