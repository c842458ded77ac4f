/*
 * Plays, looping on track 0 of the Spine animation component, the animation from the first config
 * whose Locale equals LocalizeUtil.Suffix. Start applies it once, and the public Refresh reapplies
 * it on demand. If no config matches, the current animation is left alone.
 */
using System;
using System.Linq;
using UnityEngine;
using Spine.Unity;
public class LocalizedSpine : MonoBehaviour
{
    [SerializeField] Config[] configs;

    [Serializable]
    class Config
    {
        public string Locale;
        public string Animation;
    }

    void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        var locale = LocalizeUtil.Suffix;
        var localizedConfigs = configs.Where(m => m.Locale.Equals(locale));
        if (localizedConfigs.Any())
        {
            var animStateComp = GetComponent<IAnimationStateComponent>();
            animStateComp.AnimationState.SetAnimation(0, localizedConfigs.First().Animation, true);
        }
    }
}
