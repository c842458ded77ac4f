/*
 * Declares a component with no fields or behaviour apart from an empty public constructor.
 */
using UnityEngine;
using UnityEngine.UI;

public class qb_ObjectContainer : MonoBehaviour
{
    public qb_ObjectContainer()
    {

    }
}
