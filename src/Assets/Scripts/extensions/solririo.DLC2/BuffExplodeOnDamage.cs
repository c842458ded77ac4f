/*
 * Empty buff data component with no fields or behaviour of its own.
 */
using SCBUtility;
using SeldaVan;
using UnityEngine;

namespace SeldaVan
{
public class BuffExplodeOnDamage : BuffDataMonobehaviour
{
}
}
