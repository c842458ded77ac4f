using Mivador;
using SeldaVan;
using UnityEngine;

/// <summary>
/// Has no members. It only adds the ICommonDamage interface to its game object.
/// </summary>
public class PropertyCommonDamage : MonoBehaviour, ICommonDamage
{
}
