/*
 * Tracks playtime across sessions and shows warnings. After Login, Enable reads the stored hours,
 * which reset to zero if the last save is at least ResetHours old. CoMinorPlay adds an hour at
 * each hour mark and moves from Good (under 3) to Poor (3 to 5) to Tired (5 and up). UpdateWarning
 * swaps the repeating warning coroutine, all messages pass through tipQueue for CoShowTips to
 * slide in one by one, and OnDestroy saves the hours and time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AntiIndulgenceSystem : MonoBehaviour
{
    [SerializeField]
    private Image m_tip;

    /// <summary>
    /// Real seconds per counted hour; every timer and the hour accounting here scale with it.
    /// </summary>
    [SerializeField]
    private float SecondsPerHour = 3600f;

    public string UserName { get; set; }
    public string Password { get; set; }
    public string Password2 { get; set; }
    public string Email { get; set; }
    public string RealName { get; set; }
    public string IdNumber { get; set; }

    private const int ResetHours = 5;
    
    private const string loginTip = "{0}，您好！网络游戏防沉迷系统已开启。";
    private const string tempGameTip = "游客体验模式将在 {0} 秒后结束！";
    private const string healthyTip = "您累计在线时间已满 <color=green>{0}</color> 小时。";
    private const string healthyMaxTip = "您累计在线时间已满 <color=red>{0}</color> 小时。请您下线休息，做适当身体活动。";
    private const string poorTip = "您已经进入疲劳游戏时间，您的游戏收益将降为正常值的<color=red> 50% </color>。\n为了您的健康，请尽快下线休息，做适当身体活动，合理安排学习生活。";
    private const string tiredTip = "您已进入不健康游戏时间，为了您的健康，请您立即下线休息。\n如不下线，您的身体将受到损害，您的收益已降为<color=red>零</color>，直到您的累计下线时间满 <color=red>5</color> 小时后，才能恢复正常。";

    private float totalHours;
    /// <summary>
    /// This is the hour total at login, to which OnDestroy adds the real session length instead of
    /// totalHours.
    /// </summary>
    private float loginHours;
    private Queue<string> tipQueue;
    private Coroutine warning;
    private DateTime? loginTime;

    private void Awake()
    {
        SceneManager.LoadScene("Menu");
    }

    private void Start()
    {
        tipQueue = new Queue<string>();
        m_tip.gameObject.SetActive(false);

        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (loginTime.HasValue)
        {
            var duration = DateTime.UtcNow - loginTime.Value;
            // Example: 1.5 stored hours plus an 1800 s session at 3600 s per hour saves 2.0. The
            // invariant culture keeps the decimal point.
            var total = loginHours + duration.TotalSeconds / SecondsPerHour;
            var now = DateTime.UtcNow.Ticks;
            DbUtil.active.Execute(string.Format(CultureInfo.InvariantCulture, "update anti_indulgence set duration = {0}, last_time = {1}", total, now));
        }
    }

    private void Enable()
    {
        DbUtil.active.Read("select * from anti_indulgence", (reader) => {
            var duration = reader.GetDouble(0);
            var lastTime = reader.GetInt64(1);
            // Column 0 holds the stored hours and column 1 the UTC ticks that OnDestroy writes.
            var dt = new DateTime(lastTime, DateTimeKind.Utc);
            var over = DateTime.UtcNow - dt;
            if (over.TotalHours >= ResetHours)
            {
                totalHours = 0;
            }
            else
            {
                totalHours = (float)duration;
            }
        });
        loginHours = totalHours;
        
        tipQueue.Enqueue(string.Format(loginTip, UserName));
        StartCoroutine(CoShowTips());

        var state = CheckState(totalHours);
        if (state != State.Good)
        {
            UpdateWarning(state);
        }

        // Seconds left in the current hour. For example, 2.25 hours played gives 0.75 × 3600 =
        // 2700 s.
        var surplusSeconds = (1 - (totalHours - Mathf.FloorToInt(totalHours))) * SecondsPerHour;
        StartCoroutine(CoMinorPlay(state, surplusSeconds));
    }

    private IEnumerator CoMinorPlay(State state, float secconds)
    {
        yield return new WaitForSeconds(secconds);
        totalHours++;

        // The hourly message depends on the state before this increment. Hours 1 and 2 use
        // healthyTip and later ones healthyMaxTip, so 2.25 becomes 3.25, queues healthyMaxTip and
        // then switches to Poor.
        if (state == State.Good)
        {
            var v = Mathf.FloorToInt(totalHours);
            var s = v <= 2 ? healthyTip : healthyMaxTip;
            var m = string.Format(s, v);
            tipQueue.Enqueue(m);
        }

        var newState = CheckState(totalHours);
        
        if (newState != state)
        {
            UpdateWarning(newState);
        }

        // Reschedules itself a full hour later with the new state, so the check repeats every hour
        // of play.
        StartCoroutine(CoMinorPlay(newState, SecondsPerHour));
    }

    private void UpdateWarning(State state)
    {
        // Stops the previous warning so only one repeats; Good starts none.
        if (warning != null)
        {
            StopCoroutine(warning);
        }

        switch (state)
        {
            case State.Poor:
                warning = StartCoroutine(CoPoorPlay());
                break;
            case State.Tired:
                warning = StartCoroutine(CoTiredPlay());
                break;
        }
    }

    private static State CheckState(float hours)
    {
        if (hours < 3)
        {
            return State.Good;
        }
        else if (hours < 5)
        {
            return State.Poor;
        }
        else
        {
            return State.Tired;
        }
    }

    private IEnumerator CoTempPlay()
    {
        int alert = 10;
        // Waits SecondsPerHour minus 10 seconds, then queues tempGameTip with 10 and loads the
        // Login scene.
        float seconds = SecondsPerHour - alert;
        tipQueue.Enqueue(string.Format(loginTip, "游客"));
        yield return new WaitForSeconds(seconds);

        tipQueue.Enqueue(string.Format(tempGameTip, alert));
        SceneManager.LoadScene("Login");
    }

    private IEnumerator CoShowTips()
    {
        while (true)
        {
            // Polls each frame while idle and runs each tip's animation to completion before
            // dequeuing the next.
            if (tipQueue.Count == 0)
            {
                yield return null;
            }
            else
            {
                var tips = tipQueue.Dequeue();
                yield return StartCoroutine(CoShowTips(tips));
            }
        }
    }

    private IEnumerator CoShowTips(string tips)
    {
        m_tip.GetComponentInChildren<Text>().text = tips;
        // The tip sits at an offset of 1000 for one frame, then at an offset equal to its height
        // read on the next frame.
        var pos = new Vector2(0, 1000);
        m_tip.rectTransform.anchoredPosition = pos;
        m_tip.gameObject.SetActive(true);
        
        yield return null;
        pos.y = m_tip.rectTransform.sizeDelta.y;
        m_tip.rectTransform.anchoredPosition = pos;
        yield return null;

        float t = 0;
        while (t < 1)
        {
            // For one second, each frame covers deltaTime × 5 of the remaining gap. Afterwards the
            // tip snaps to 0, holds for 5 s and eases back toward its height for half a second.
            pos.y = Mathf.Lerp(pos.y, 0, Time.deltaTime * 5);
            m_tip.rectTransform.anchoredPosition = pos;
            t += Time.deltaTime;
            yield return null;
        }

        t = 0;
        pos.y = 0;
        m_tip.rectTransform.anchoredPosition = pos;
        yield return new WaitForSeconds(5);

        while (t < 0.5f)
        {
            pos.y = Mathf.Lerp(pos.y, m_tip.rectTransform.sizeDelta.y, Time.deltaTime * 3);
            m_tip.rectTransform.anchoredPosition = pos;
            t += Time.deltaTime;
            yield return null;
        }

        m_tip.gameObject.SetActive(false);
    }

    private IEnumerator CoPoorPlay()
    {
        // Queues poorTip four times, half an hour apart, then ends.
        float halfHour = SecondsPerHour / 2;
        for (int i = 1; i <= 4; i++)
        {
            tipQueue.Enqueue(poorTip);
            yield return new WaitForSeconds(halfHour);
        }
    }

    private IEnumerator CoTiredPlay()
    {
        // Queues tiredTip every quarter hour until UpdateWarning stops it.
        float quaterHour = SecondsPerHour / 4;
        while (true)
        {
            tipQueue.Enqueue(tiredTip);
            yield return new WaitForSeconds(quaterHour);
        }
    }

    public void Login()
    {
        // loginTime is set only after the Menu load callback has run Enable, and any later call
        // returns here.
        if (loginTime != null)
        {
            return;
        }

        var isTemp = string.IsNullOrWhiteSpace(UserName) && string.IsNullOrWhiteSpace(Password);
        LoadingImageEffect.LoadScene("Menu", true, () => {
            Enable();
            loginTime = DateTime.UtcNow;
        });
    }

    public void TemporaryPlay()
    {
        LoadingImageEffect.LoadScene("Menu", true, () => {
            StartCoroutine(CoShowTips());
            StartCoroutine(CoTempPlay());
        });
    }

    public void Register()
    {
        // Only computes whether every field is filled and the two passwords match.
        var notEmpty = !string.IsNullOrWhiteSpace(UserName) &&
            !string.IsNullOrWhiteSpace(Password) &&
            Password.Equals(Password2) &&
            !string.IsNullOrWhiteSpace(Email) &&
            !string.IsNullOrWhiteSpace(RealName) &&
            !string.IsNullOrWhiteSpace(IdNumber);
    }

    private enum State
    {
        Good,
        Poor,
        Tired,
    }
}
