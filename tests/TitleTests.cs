/*
 * Drives the title screen through the host's standard input in three scenarios and checks what the
 * UI shows. A first run reaches the hub so that slot 1 holds a game, and a second run on the same
 * saves copies that game into slot 2. Changing a setting and then cancelling raises the discard
 * prompt. Holding MiniMap keeps the large map open while TeleportR moves its arrow. Each input
 * string is a list of newline-separated commands, and the callback given to RunHost reads UI state
 * while the host runs; every test ends by expecting no logged errors.
 */
using System.Linq;
using SCBUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The title's save slots and settings dialog, and a held button, played from the host's standard input.</summary>
public class TitleTests : TestWorld
{
    [Fact]
    public void TheTitlesSaveOpensTheSlotsWhereCCopiesTheSavedGameToAnotherSlot()
    {
        RunHost(ToHub);   // the first run wakes up in the hub: slot 1 holds a game

        // a new run of the game on the same saves
        Engine.Reset();
        // Static game state from the first run is reset along with the engine, so the second run
        // starts from the title rather than carrying over the hub.
        ResetGameStatics();
        string label = null;
        string[] rows = null;
        // The inputs step down five rows to the Save option and submit to open the slots. They
        // press C on slot 1, step down to slot 2 and submit there. The callback captures the Save
        // option's label and each slot's last-played text.
        RunHost("\nDown\nDown\nDown\nDown\nDown\nUISubmit\n\nC\nDown\nUISubmit\n\n", () =>
        {
            label = GameObject.Find("Menu/MenuOptions/Save/Text").GetComponent<Text>().text;
            rows = Object.FindObjectOfType<SaveDataUI>().GetComponentsInChildren<SaveRecord>().Select(r => r.transform.Find("lastTime").GetComponent<Text>().text).ToArray();
        });

        // The label still names file 1 after the copy, so the copy leaves the current slot
        // unchanged, as the saved index of 0 confirms further down.
        Assert.Equal("Save: File 1", label);
        // There are eight slots. After the copy, slots 1 and 2 show the same non-empty time and
        // every other slot is empty.
        Assert.Equal(8, rows.Length);
        Assert.NotEmpty(rows[1]);
        Assert.Equal(rows[0], rows[1]);
        Assert.All(rows.Skip(2), Assert.Empty);
        // Reloading the prefs shows the copy was written to storage and not just drawn in the
        // list.
        PrefsUtil.Initialize();
        Assert.False(PrefsUtil.SaveData.Records[1].Empty);
        Assert.Equal(0, PrefsUtil.SaveData.Index);
        Assert.Empty(Errors);
    }

    [Fact]
    public void CancellingChangedSettingsAsksWithTheDiscardMessage()
    {
        string message = null;
        // Down and submit open Settings and Left changes a value. Cancelling then brings up a
        // dialog instead of closing, and the callback reads that dialog's message.
        RunHost("\nDown\nUISubmit\n\nLeft\nUICancel\n\n", () => message = GameObject.Find("Menu/Settings/Dialog/Message").GetComponent<Text>().text);

        Assert.Equal("Discard changes?", message);
        Assert.Empty(Errors);
    }

    [Fact]
    public void HoldingMiniMapKeepsTheMapOpenWhileTeleportRBrowsesItsRooms()
    {
        Vector3? first = null;
        bool browsed = false;
        // FrameEnded runs after every frame. It records the arrow's position the first time the
        // large map exists and sets browsed on any later frame where the position differs, so one
        // moved frame anywhere in the run is enough.
        Engine.FrameEnded += () =>
        {
            var arrow = GameObject.Find("MiniMapCanvas/LargeMap/Arrow");
            if (!arrow) return;
            first = first ?? arrow.transform.localPosition;
            browsed |= arrow.transform.localPosition != first.Value;
        };
        RunHost(ToSafeRoom + ToBattleRoom + "+MiniMap\n+MiniMap TeleportR\n");

        Assert.True(browsed);
        Assert.Empty(Errors);
    }
}
