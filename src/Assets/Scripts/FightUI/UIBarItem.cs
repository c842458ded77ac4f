/*
 * Holds a front and a back Image assigned in the inspector and exposes both read-only.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBarItem : MonoBehaviour {
    [SerializeField]
    Image front;

    [SerializeField]
    Image back;

    public Image Front {
        get { return front; }
    }

    public Image Back {
        get { return back; }
    }
}
