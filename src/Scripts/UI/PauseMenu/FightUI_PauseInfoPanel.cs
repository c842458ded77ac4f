/*
 * Localizes the title once at Start, using its serialized text as the cn source. Focus(true)
 * selects target in the EventSystem, and the title is red while focused and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FightUI_PauseInfoPanel : MonoBehaviour
{
    [SerializeField] Text title;
    [SerializeField] GameObject target;

    public VerticalLayoutGroup Group;
    void Start()
    {
        title.text = LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", title.text);
    }

    public void Focus(bool focus)
    {
        if (focus == true)
            EventSystem.current.SetSelectedGameObject(target);
        title.color = focus ? Color.red : Color.white;
    }
}
