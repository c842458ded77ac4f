/*
 * Declares a component with no fields or behaviour apart from an empty public constructor.
 */
using UnityEngine;

public class qb_Object : MonoBehaviour
{
    public qb_Object()
    {

    }
}
