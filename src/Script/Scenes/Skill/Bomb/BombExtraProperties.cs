/*
 * Lets code raise a shared bomb-released event and scales bombs by the static radiusModifier. With
 * scaleMe set, Awake multiplies the scale and each child UnitController's default damage, inactive
 * ones included, rounding: 7 with 1.2 gives 8.
 */
using SeldaVan;
using UnityEngine;

public class BombExtraProperties : MonoBehaviour
{
    public static event System.Action OnBombReleased;
    [SerializeField] private bool scaleMe;
    public static float radiusModifier = 1f;

    public static void ReleaseBomb()
    {
        OnBombReleased?.Invoke();
    }

    private void Awake()
    {
        if (scaleMe)
        {
            foreach (var unitController in GetComponentsInChildren<UnitController>(true))
            {
                unitController.SetDamage(Mathf.RoundToInt(unitController.DefaultDamage * radiusModifier));
            }
            transform.localScale *= radiusModifier;
        }
    }
}
