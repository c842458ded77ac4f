/*
 * Manages a single persistent loading overlay that fades the screen to black, loads a scene and
 * fades back out. FadeIn creates the overlay from the Misc/LoadingFx resource on first use or
 * reactivates the existing one. It also disables input and keeps the overlay across scene loads.
 * LoadScene starts a coroutine that clears dungeons, unloads extra scenes and loads the next
 * scene, then optionally fades out and invokes the callback. FadeOut restores input and lowers the
 * overlay's alpha over time before deactivating it. While enabled, the footstep text gains a space
 * every 0.2 real seconds and a dot on each Spine sound event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LordeTo;
using SCBUI;
using SCBUtility;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Animation = UnityEngine.Animation;

public class LoadingImageEffect : MonoBehaviour
{
    /// <summary>
    /// Disable means idle, FadeIn means the screen is covered, and FadeOut means the overlay is
    /// being removed.
    /// </summary>
    private enum State
    {
        Disable,
        FadeIn,
        FadeOut
    }
    [SerializeField] Shader shader;
    [SerializeField] Image foreground;
    [SerializeField] private Color color = Color.white;
    [SerializeField] GameObject healthyGamingAdvice;
    [SerializeField] Text footstep;

    public static LoadingImageEffect active { get; private set; }
    static bool adviceShown = true;
    Material material;
    LoadingTip loadingTip;
    Animation animation;
    SkeletonGraphic spineGirl;
    StringBuilder footstepBuilder;
    State state;
    int curSceneIdx;
    bool autoFadeOut;
    string nextSceneName;
    Action callback;
    Coroutine fadeOutRoutine;
    Coroutine tipRoutine;

    public void Show()
    {
        animation.Play();
    }

    public bool IsFading
    {
        // True both while covering and while fading out; only Disable counts as idle.
        get { return state != State.Disable; }
    }

    public bool NeedFadeOut
    {
        get { return state == State.FadeIn; }
    }

    public float Alpha
    {
        get { return foreground.color.a; }
    }

    public static void ShowTip()
    {
        if (!active || !active.gameObject.activeSelf)
        {
            return;
        }
        // A running tip coroutine is not restarted. FadeOut clears tipRoutine so the next loading
        // screen can show tips again.
        if (active.tipRoutine != null)
        {
            return;
        }
        active.tipRoutine = active.StartCoroutine(active.loadingTip.CoDisplay());
    }

    public static void LoadScene(string sceneName, bool autoFadeOut = true, Action callback = null)
    {
        // FadeIn runs first because it may create active, whose fields are written next.
        FadeIn();
        active.callback = callback;
        active.autoFadeOut = autoFadeOut;
        active.nextSceneName = sceneName;
        active.StartCoroutine(active.CoLoadScene());
    }

    public static void FadeIn()
    {
        if (active == null)
        {
            active = Instantiate(Resources.Load<LoadingImageEffect>("Misc/LoadingFx"));
        }
        else
        {
            // A second fade-in while already covering returns without resetting colours or input.
            if (active.state == State.FadeIn)
            {
                return;
            }
            // Stops a running fade-out, which would otherwise deactivate the object partway
            // through this fade-in.
            if (active.fadeOutRoutine != null)
            {
                active.StopCoroutine(active.fadeOutRoutine);
            }
            active.gameObject.SetActive(true);
            active.animation.Play();
        }
        // Input is disabled under the "Dialog" key, and FadeOut re-enables it with the same key.
        UnitUtility.EnableInput(false, "Dialog");
        active.state = State.FadeIn;
        if (active.spineGirl)
        {
            active.spineGirl.color = Color.white;
        }
        active.footstep.color = Color.white;
        // Opaque black foreground covers the screen until CoFadeOut lowers its alpha.
        active.foreground.color = Color.black;
        // Keeps the overlay alive through the scene load that CoLoadScene performs.
        DontDestroyOnLoad(active.gameObject);
    }

    public static void FadeOut()
    {
        if (!active)
        {
            return;
        }
        // Reactivates first, because Unity cannot start a coroutine on an inactive GameObject.
        if (!active.gameObject.activeSelf)
        {
            active.gameObject.SetActive(true);
        }
        UnitUtility.EnableInput(true, "Dialog");

        active.tipRoutine = null;
        active.loadingTip.Clear();
        active.state = State.FadeOut;
        active.healthyGamingAdvice.SetActive(false);
        active.fadeOutRoutine = active.StartCoroutine(active.CoFadeOut());
    }

    IEnumerator CoFadeOut()
    {
        float time = 0;
        float duration = 2.0f;

        Graphic[] images = new Graphic[] { spineGirl, footstep };

        loadingTip.Clear();
        while (time < duration)
        {
            // Time runs at twice the frame time, so the 2-second duration takes about 1 real
            // second. At time 1.0, alpha is 0.5.
            time += Time.deltaTime * 2;
            float alpha = 1 - (time / duration);

            if (foreground == null)
            {
                // Stops early if the foreground has been destroyed, leaving state unchanged.
                yield break;
            }
            Color color = foreground.color;
            color.a = alpha;
            foreground.color = color;

            foreach (var graphic in images)
            {
                if (!graphic)
                {
                    continue;
                }
                color = graphic.color;
                // The character and footstep text drop to fully transparent once time passes 1.6,
                // while the foreground keeps fading.
                color.a = time > duration * 0.8f ? 0 : alpha;
                graphic.color = color;
            }

            yield return new WaitForEndOfFrame();
        }

        if (foreground)
        {
            foreground.color = new Color(0, 0, 0, 0);
        }

        foreach (var graphic in images)
        {
            if (graphic)
            {
                graphic.color = new Color(1, 1, 1, 0);
            }
        }

        state = State.Disable;

        // Deactivating triggers OnDisable, which clears the loading tip.
        gameObject.SetActive(false);
    }

    IEnumerator CoLoadScene()
    {
        // The half-second wait lets the fade-in show before dungeons are destroyed.
        yield return new WaitForSeconds(.5f);

        DungeonMgr.DestroyAll();

        yield return new WaitForEndOfFrame();

        // unload other scenes.
        while (SceneManager.sceneCount > 1)
        {
            // Unloads the last scene in the list, one at a time, until only one scene remains. The
            // single-mode LoadSceneAsync below then replaces that scene.
            Scene scene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
            yield return SceneManager.UnloadSceneAsync(scene);
            yield return new WaitForEndOfFrame();
        }
        yield return SceneManager.LoadSceneAsync(nextSceneName);

        // When autoFadeOut is false, the screen stays black until the caller invokes FadeOut.
        if (autoFadeOut)
        {
            FadeOut();
        }
        // The callback runs after loading finishes, and after the fade-out has started when it is
        // automatic.
        callback?.Invoke();
    }

    private void Awake()
    {
        // This material tints the camera image with color in OnRenderImage.
        material = new Material(shader);
        loadingTip = GetComponent<LoadingTip>();
        animation = foreground.GetComponent<Animation>();
        // Shows the advice only while the flag is false, then sets it so the advice is not shown
        // again.
        if (!adviceShown)
        {
            healthyGamingAdvice.SetActive(true);
            adviceShown = true;
        }
        footstepBuilder = new StringBuilder();
    }

    IEnumerator Start()
    {
        // Waits one frame before looking up the SkeletonGraphic. CoAddGap polls until this lookup
        // succeeds.
        yield return null;
        spineGirl = GetComponentInChildren<SkeletonGraphic>();
        if (spineGirl != null)
        {
            spineGirl.AnimationState.Event += OnFootStep;
        }
    }

    private void OnEnable()
    {
        StartCoroutine(CoAddGap());
    }

    IEnumerator CoAddGap()
    {
        footstepBuilder.Clear();
        while (!spineGirl)
        {
            yield return null;
        }
        // Adds a space every 0.2 real seconds, unaffected by timeScale. Deactivating the object
        // also stops this coroutine.
        while (enabled)
        {
            footstepBuilder.Append(' ');
            yield return new WaitForSecondsRealtime(.2f);
        }
    }

    private void OnFootStep(TrackEntry trackEntry, Spine.Event e)
    {
        // Only Spine events named "sound" add a dot, so dots mark footsteps between the timed
        // spaces.
        if (e.Data.Name.Equals("sound"))
        {
            footstepBuilder.Append('.');
        }
    }

    private void LateUpdate()
    {
        // The text is rebuilt every frame from a builder that keeps growing until OnEnable clears
        // it.
        footstep.text = footstepBuilder.ToString();
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        material.SetColor("_Color", color);
        Graphics.Blit(src, dst, material);
    }

    private void OnDisable()
    {
        loadingTip.Clear();
    }
}
