/*
 * Player HUD controller with developer shortcuts. Start waits for the connection and the local
 * client's UnitController, polls until the unit dies, then runs CoGameOver. Update sets the HUD
 * alpha, handles cheat keys while IsHackEnabled, offers a save wipe and samples the frame rate.
 * CoGameOver disables input, fades the music, plays the Die action and fades Foreground to black.
 * It then loads home2 or the GameOver scene depending on a saved stage value.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mivador;
using SeldaVan;
using UnitSpawn;
using SCBInput;
using BehaviorDesigner.Runtime;
using System.Collections;
using System.Collections.Generic;
using LordeTo;

public class PlayerHPTest : MonoBehaviour
{
	/// <summary>
	/// At most 30 recent frame deltas are kept; 100 is only the initial capacity.
	/// </summary>
	readonly Queue<float> frameTimes = new Queue<float>(100);

	[SerializeField]
	UnityEngine.UI.Image Foreground;

    UnitController _uc;
    CanvasGroup _canvasGroup;
    bool bIncreaseAtkSpeed = false;
    bool frameLocked;
    bool hideUI;
    float frameRate;
    float totalTime;

    public static bool IsHackEnabled;

	IEnumerator Start()
	{
		// Outside the editor, the static flag keeps whatever value it already holds.
		if (Application.isEditor)
		{
			IsHackEnabled = true;
		}

        _canvasGroup = GetComponent<CanvasGroup>();

		GameNetWorkMgr gnw = Singleton<GameNetWorkMgr>.shared;
		while (!gnw.IsConnected)
			yield return null;

        while (true)
        {
            GameObject unit = Singleton<UnitMgr>.shared.GetUnit(gnw.ClientIndex);
            if (unit != null)
                _uc = unit.GetComponent<UnitController>();

            if (_uc != null)
                break;

            yield return null;
        }

        // Increase returns only once the unit is no longer alive, so the death sequence starts
        // after that.
        yield return StartCoroutine(Increase());
        StartCoroutine(CoGameOver(true));
	}

	bool ModifierKeyPressed
	{
		get
		{
			// In the editor the modifier always counts as held, so the number keys work on their
			// own.
			return Application.isEditor || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		}
	}
		
	void Hack()
	{
		// Only the first matching branch runs in a frame. Keys 1 and 3 disable and re-enable being
		// hit, 2 and 4 drop currency, 5 restores full HP, 6 hides the HUD, 8 and 0 toggle room
		// camera effects, and 9 opens doors.
		if (Input.GetKeyDown(KeyCode.Alpha1) && ModifierKeyPressed)
		{
			EnableUnitHit(false);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2) && ModifierKeyPressed)
		{
			DropCoin(PlayerWallet.Currency.Coin, 100);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha3) && ModifierKeyPressed)
		{
			EnableUnitHit(true);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha4) && ModifierKeyPressed)
		{
			DropCoin(PlayerWallet.Currency.Relic, 10);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha5) && ModifierKeyPressed)
		{
			_uc.CurrentHP = _uc.HPMAX;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha6) && ModifierKeyPressed)
		{
			hideUI = !hideUI;
		}
		else if (Input.GetKeyDown(KeyCode.Alpha8) && ModifierKeyPressed)
		{
			if (LordeTo.Area.Current is Room)
			{
				(LordeTo.Area.Current as LordeTo.Room).EnableCameraEffects(false);
			}
		}
		else if (Input.GetKeyDown(KeyCode.Alpha9) && ModifierKeyPressed)
		{
			Area.Current.ForceOpenDoors();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha0) && ModifierKeyPressed)
		{
			if (LordeTo.Area.Current is Room)
			{
				(LordeTo.Area.Current as LordeTo.Room).EnableCameraEffects(true);
			}
		}
		else if (Input.GetKeyDown(KeyCode.Equals))
		{
			// Equals needs no modifier and toggles the global audio pause.
			AudioListener.pause = !AudioListener.pause;
		}
		else if (Input.GetKeyDown(KeyCode.D) && Input.GetKey(KeyCode.LeftControl))
		{
			var teleporter = ProceduralDungeon.LayoutMgr.Teleporter;
			if (teleporter)
			{
				teleporter.transform.SetParent(null);
				teleporter.LoadNextScene();
			}
		}
		else if (Input.GetKeyDown(KeyCode.M) && Input.GetKey(KeyCode.LeftControl))
		{
			// Ctrl+M toggles between silence and a volume of 0.6.
			AudioListener.volume = (AudioListener.volume > 0 ? 0 : 0.6f);
		}
	}

	void Update()
	{
		if (IsHackEnabled && _uc != null)
		{
			Hack();
		}

        // A visible minimap fades the HUD out: a minimap Alpha of 0.3 gives a HUD alpha of 0.7.
        _canvasGroup.alpha = hideUI ? 0 : Mathf.Clamp01(MiniMap.active ? 1 - MiniMap.active.Alpha : 1);

        if (IsHackEnabled && _uc != null && Input.GetKeyDown(KeyCode.Alpha7))
        {
            StartCoroutine(CoGameOver(true));
        }

        // Ctrl+Shift with Minus or Delete wipes progress: round state, all PlayerPrefs and
        // abilities.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift))
        {
            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.Delete))
            {
                RoundMgr.Reset();
                PlayerPrefs.DeleteAll();
                PlayerPrefs.Save();
                PlayerAbility.DeleteAll();
            }
        }

        if (frameLocked || Application.isEditor)
        {
            CalculateFrameRate();
        }
	}

	void DropCoin(PlayerWallet.Currency currency, int count)
	{
		if (_uc)
		{
			UnitController.DropCoins(currency, count, _uc.transform.position);
		}
	}

	void CalculateFrameRate()
	{
		totalTime += Time.deltaTime;
		frameTimes.Enqueue(Time.deltaTime);
		while (frameTimes.Count > 30)
		{
			totalTime -= frameTimes.Dequeue();
		}

		// Thirty frames totalling 0.5 seconds give 60; before the queue fills, only the available
		// samples are used.
		frameRate = (float)frameTimes.Count / totalTime;
	}

	void ToggleFrameLock()
	{
		frameLocked = !frameLocked;
		Application.targetFrameRate = frameLocked ? 30 : 1000;
	}

	void EnableUnitHit(bool enableHit)
	{
		var hit = _uc.GetComponentInChildren<UnitHit>();
		if (hit)
		{
			// Turning off simulation takes the hit body out of 2D physics, so the unit cannot be
			// struck.
			hit.GetComponent<Rigidbody2D>().simulated = enableHit;
		}
	}

    IEnumerator Increase()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            // Death is checked once a second, so it can be noticed up to a second late.
            if (_uc != null && !_uc.Alive)
                break;
        }
    }
    void PlayerDie()
    {
        if (!_uc)
            return;

        // The behavior trees are disabled so they stop driving the unit while Die plays.
        var trees = _uc.GetComponents<BehaviorTree>();
        foreach (var tree in trees)
        {
            tree.enabled = false;
        }
        _uc.ActionMgr.ActiveActionCategory.DoAction("Die", _uc.Orientation);
    }

    public IEnumerator CoGameOver(bool playerDead)
    {
        GameOver.Success = !playerDead;
        Singleton<InputMgr>.shared.bEnable = false;
        // Waits for the time scale to return to normal before continuing.
        while (Time.timeScale < 1)
        {
            yield return new WaitForEndOfFrame();
        }

        StartCoroutine(BackgroundMusic.CoFadeOut());
        if (playerDead)
        {
            PlayerDie();
        }

        // A saved integer under a fixed key, defaulting to 0. A value of 0 takes the home2 path,
        // which removes the frame freeze, resets time and later destroys the unit.
        var stage = PrefsUtil.CurSaveData.GetValue("7142D701-C18F-4DCC-8F9D-3EBD22959B83", 0);
        if (stage == 0)
        {
            Destroy(_uc.GetComponentInChildren<PlayerFrameFreeze>());
            yield return null;
            TimeUtil.Reset();
        }
        else
        {
            yield return new WaitForSeconds(1f);
        }

        float alpha = 0;
        while (alpha < 0.95f)
        {
            // The step factor is deltaTime * 5; at 60 fps each frame covers about 8% of the
            // remaining gap, so alpha passes 0.95 after about 35 frames.
            alpha = Mathf.Lerp(alpha, 1, Time.deltaTime * 5f);
            var c = Foreground.color;
            c.a = alpha;
            Foreground.color = c;
            yield return new WaitForEndOfFrame();
        }
        // The fade stops short of 1, so the colour is snapped to opaque black.
        Foreground.color = Color.black;
        Singleton<InputMgr>.shared.bEnable = true;

        yield return new WaitForSeconds(1f);

        if (stage == 0)
        {
            Destroy(_uc.gameObject);
            yield return new WaitForSeconds(2f);
            SceneManager.LoadScene("home2");
        }
        else
        {
            SceneManager.LoadScene("GameOver");
        }
    }
}
