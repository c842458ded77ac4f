/*
 * Empty component whose only role is to mark its object as an IFreezing.
 */
using UnityEngine;

public class FreezingImpl : MonoBehaviour, IFreezing
{

}
