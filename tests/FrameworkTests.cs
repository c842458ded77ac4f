/*
 * Tests startup, localization and message routing by building objects, stepping frames with
 * Engine.Step and then checking the scene and the Errors collected by TestWorld. Boot clears
 * GameInit's private static bInit flag by reflection before it loads the Boot scene, so each test
 * that calls it gets a fresh initialization pass.
 */
using Mivador;
using SCBUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FrameworkTests : TestWorld
{
    static void Boot()
    {
        // bInit is static, so it keeps its value across tests in the same process; setting it to
        // false lets GameInit run its setup again here.
        typeof(GameInit).GetField("bInit", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        Scenes.Register();
        SceneManager.LoadScene("Boot");
        Engine.Step(5);
    }

    [Fact]
    public void GameInitAutoLoadsTheMarkedComponentsOnce()
    {
        Boot();
        Assert.NotNull(DbUtil.active);
        Assert.Single(Object.FindObjectsOfType<UIMgr>());
        Assert.Single(Object.FindObjectsOfType<SCBInput.InputMgrHelper>());
        Assert.Null(Object.FindObjectOfType<GameInit>());

        // A second GameInit after boot must not create another DbUtil; the Single assert below
        // still finds only the one from boot.
        new GameObject("GameInit again").AddComponent<GameInit>();
        Engine.Step();
        Assert.Single(Object.FindObjectsOfType<DbUtil>());
    }

    [Fact]
    public void TextFollowsTheLanguageFromTheDatabase()
    {
        Boot();
        var go = new GameObject("Label");
        var text = Child(go, "Text", typeof(Text)).GetComponent<Text>();
        var localized = go.AddComponent<LocalizedText>();
        // Under "en" this key is expected to resolve to "Save", and under "cn" to itself.
        localized.AddTextGroup(text, "存档");

        LocalizeUtil.ChangeSuffix("en");
        MessageCenter.shared.SendMessage("UI_CHANGE_LANGUAGE_SETTINGS");
        Assert.Equal("Save", text.text);

        LocalizeUtil.ChangeSuffix("cn");
        Share<MessageCenter>.shared.SendMessage("UI_CHANGE_LANGUAGE_SETTINGS");
        Assert.Equal("存档", text.text);

        Object.Destroy(go);
        Engine.Step();
        // The label is destroyed, so this language change must leave the last text as it was and
        // log no error.
        LocalizeUtil.ChangeSuffix("en");
        MessageCenter.shared.SendMessage("UI_CHANGE_LANGUAGE_SETTINGS");
        Assert.Equal("存档", text.text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void OnMessageMethodsOfARegisteredObjectGetTheMessages()
    {
        var circle = new GameObject("circle", typeof(RectTransform), typeof(Image));
        Child(circle, "fill", typeof(RectTransform), typeof(Image));
        circle.SetActive(false);
        var ui = new GameObject("ReloadUI", typeof(RectTransform), typeof(CanvasGroup));
        ui.SetActive(false);
        circle.transform.SetParent(ui.transform, false);
        // The component is added while ui is inactive, so the private circle field is set before
        // the component wakes on SetActive(true).
        Set(ui.AddComponent<LauncherReloadUI>(), "circle", circle.GetComponent<Image>());
        ui.SetActive(true);

        MessageCenter.shared.SendMessage("SYSTEM_PLAYER_UPDATE_AMMO", 1.5f);
        Engine.Step();
        Assert.True(ui.GetComponent<CanvasGroup>().alpha > 0f);

        MessageCenter.shared.SendMessage("SYSTEM_PLAYER_CANCEL_RELOAD");
        // No frame is stepped here, so the cancel message hides the UI at once.
        Assert.Equal(0f, ui.GetComponent<CanvasGroup>().alpha);

        Object.Destroy(ui);
        Engine.Step();
        MessageCenter.shared.SendMessage("SYSTEM_PLAYER_UPDATE_AMMO", 2f);
        Assert.Empty(Errors);
    }
}
