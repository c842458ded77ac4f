/*
 * Makes pointer hover select this Selectable through the EventSystem, and on deselect calls its
 * OnPointerExit to drop the hover visuals.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class HIghlightFix : MonoBehaviour, IPointerEnterHandler, IDeselectHandler {
    public void OnPointerEnter(PointerEventData eventData) {
        if (!EventSystem.current.alreadySelecting) {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public void OnDeselect(BaseEventData eventData) {
        GetComponent<Selectable>().OnPointerExit(null);
    }
}
