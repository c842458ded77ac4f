/*
 * Fades between day and night lighting over three seconds. Day and Night flip the _day flag, stop
 * any running fade and start LightChange. LightChange lerps from the lights' current intensities:
 * the active light goes to its set intensity and the other goes to zero. A call for the state
 * already set does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mivador;

public class LightMgr : CurrentBaseT<LightMgr>
{
    public Light DayLight;
    public Light NightLight;

    bool _day = true;
    public float DayIntensity = 0.5f;
    public float NightIntensity = 1.0f;
    public void Day()
    {
        if (_day)
            return;
        _day = true;
        StopAllCoroutines();
        StartCoroutine(LightChange(3f));
    }

    public void Night()
    {
        if (!_day)
            return;
        _day = false;
        StopAllCoroutines();
        StartCoroutine(LightChange(3f));
    }

    IEnumerator LightChange(float Duration)
    {
        float timer = 0f;
        float curDayIntensity = DayLight.intensity;
        float curNightIntensity = NightLight.intensity;
        while (timer < Duration)
        {
            if (_day)
            {
                DayLight.intensity = Mathf.Lerp(curDayIntensity, DayIntensity, timer / Duration);
                NightLight.intensity = Mathf.Lerp(curNightIntensity, 0, timer / Duration);
            }
            else
            {
                DayLight.intensity = Mathf.Lerp(curDayIntensity, 0, timer / Duration);
                NightLight.intensity = Mathf.Lerp(curNightIntensity, NightIntensity, timer / Duration);
            }
            // The loop exits once timer reaches Duration without a final write, so the last values
            // sit just short of the targets.
            timer += Time.deltaTime;
            yield return null;
        }
    }
}
