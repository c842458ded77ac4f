/*
 * Component whose Start and Update methods have empty bodies.
 */
using UnityEngine;
public class ItemTraceTargetType2 : MonoBehaviour
{
    void Start()
    {
    }
    void Update()
    {
    }
}
