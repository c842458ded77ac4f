/*
 * An empty MonoBehaviour base with no members of its own.
 */
using LordeTo;
using UnityEngine;

public class MVCBase : MonoBehaviour
{
}
