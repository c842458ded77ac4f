using SCBUtility;
using SeldaVan;
using AUSEC;
using UnityEngine;

namespace SeldaVan
{
public class BuffExplodeOnDamage : BuffDataMonobehaviour
{
}
}
