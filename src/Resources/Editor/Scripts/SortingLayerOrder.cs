/*
 * Copies a sorting layer and order onto this object's renderer, checking each frame until a
 * renderer exists. Owner's values are applied first. The inspector values then override each
 * setting whose Use flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Spine.Unity;

public class SortingLayerOrder : MonoBehaviour
{
    public int SortingOrder;
    public string SortingLayerName;
    public bool UseSortingOrder = true;
    public bool UseSortingLayerName = true;
    public Renderer Owner;

    IEnumerator Start()
    {
        var renderer = GetComponent<Renderer>();
        // Keeps polling every frame with no time limit until a renderer is found.
        while (!renderer)
        {
            yield return null;
            renderer = GetComponent<Renderer>();
        }

        if (Owner != null)
        {
            renderer.sortingLayerName = Owner.sortingLayerName;
            renderer.sortingOrder = Owner.sortingOrder;
        }
        if (UseSortingLayerName)
        {
            renderer.sortingLayerName = SortingLayerName;
        }
        if (UseSortingOrder)
        {
            renderer.sortingOrder = SortingOrder;
        }
    }
}
