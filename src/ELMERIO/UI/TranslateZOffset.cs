/*
 * Holds a Y offset that is added to an object's height before its depth or sorting order is
 * computed.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class TranslateZOffset : MonoBehaviour
{
    public float OffsetY;
}
