/*
 * Makes a renderer and any extra renderers partly transparent while a 2D trigger overlaps this
 * object, and opaque once nothing does. Destroyed objects never send an exit event, so they are
 * swept out of the set every physics step.
 */
using System.Collections.Generic;
using UnityEngine;

public class BehindHide : MonoBehaviour
{
    public Renderer render;
    HashSet<GameObject> _hs = new HashSet<GameObject>();
    MaterialPropertyBlock prop;
    /// <summary>
    /// Counts enter minus exit events, so an object with two colliders counts twice while the set
    /// holds it once. It is reset to the set's size after destroyed objects are removed.
    /// </summary>
    int _counter;

    public List<Renderer> OtherRender = new List<Renderer>();
    void Awake()
    {
        // Without a renderer the component removes itself. prop then stays null and UpdateAlpha
        // does nothing.
        if (render == null) render = GetComponent<Renderer>();
        if (render == null)
        {
            Destroy(this);
            return;
        }
        prop = new MaterialPropertyBlock();
        render.GetPropertyBlock(prop);

    }

    void FixedUpdate()
    {
        if (_hs.Count > 0)
        {
            var removeOne = false;
            foreach (var go in _hs)
            {
                if (go == null)
                {
                    removeOne = true;
                    break;
                }
            }
            if (removeOne)
            {
                _hs.RemoveWhere(e => e == null);
                _counter = _hs.Count;
                UpdateAlpha(_counter);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        _counter++;
        _hs.Add(other.gameObject);
        UpdateAlpha(_counter);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        _counter--;
        _hs.Remove(other.gameObject);
        UpdateAlpha(_counter);
    }

    void UpdateAlpha(int counter)
    {
        if (prop != null)
        {
            // Alpha is 0.8 while the count is positive and 1.0 otherwise.
            prop.SetColor("_Color", new Color(1, 1, 1, counter > 0 ? 0.8f : 1.0f));
            render.SetPropertyBlock(prop);
            foreach (var r in OtherRender)
            {
                MaterialPropertyBlock props = new MaterialPropertyBlock();
                r.GetPropertyBlock(props);
                props.SetColor("_Color", new Color(1, 1, 1, counter > 0 ? 0.8f : 1.0f));
                r.SetPropertyBlock(props);
            }
        }
    }

}
