/*
 * At Start, sets the required Image's sprite from the first config whose locale equals
 * LocalizeUtil.Suffix. If no config matches, the sprite is left unchanged.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(Image))]
public class LocalizedImage : MonoBehaviour
{
    [SerializeField] Config[] configs;

    [Serializable]
    class Config
    {
        public string locale;
        public Sprite sprite;
    }

    void Start()
    {
        var locale = LocalizeUtil.Suffix;
        var localizedConfigs = configs.Where(m => m.locale.Equals(locale));
        if (localizedConfigs.Any())
        {
            var img = GetComponent<Image>();
            img.sprite = localizedConfigs.First().sprite;
        }
    }
}
