/*
 * Accumulates float amounts and hands out their whole part, keeping the fraction for later.
 */
using UnityEngine;


public class FloatRemainder : MonoBehaviour
{
    private float _theFloat;
	
    public void Add(float value)
    {
        _theFloat += value;
    }

    public int GetIntAndLeftFraction()
    {
        int intValue = (int) _theFloat;
        _theFloat -= intValue;
        return intValue;
    }
}
