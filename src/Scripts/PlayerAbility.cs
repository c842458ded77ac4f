using UnityEngine;
using Mivador;
using SeldaVan;
using UnitSpawn;
using UI;

public class PlayerAbilityUI : MonoBehaviour
{
}
