/*
 * Declares an empty MonoBehaviour with no members.
 */
using UnityEngine;
using Mivador;
using SeldaVan;
using UnitSpawn;

public class PlayerAbilityUI : MonoBehaviour
{
}
