/*
 * Exposes a single vertical layout group through a public field.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWeaponDetailInfoPanel : MonoBehaviour
{
    public VerticalLayoutGroup Group;
}
