// The start: plays Unity's part. It registers what the game's scenes hold (Unity loads them
// from scene files, which are not part of the scripts), loads the boot scene and runs the
// player loop. Each line on standard input is a set of Rewired actions (e.g. "UISubmit",
// "Atk Roll") and keyboard keys (KeyCode names: "C", "Delete") pressed for one frame, of
// buttons held for the line's half second when written with a "+" ("+MiniMap"), and of stick
// directions (Left, Right, Up, Down) held for the line's half second of play (they move the
// player and the UI's selection). The end of the input ends the run, as quitting the game does.
using System;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const int FramesPerLine = 30;

    public static void Main()
    {
        Run(Console.In);
    }

    public static void Run(TextReader input)
    {
        Scenes.Register();
        // The project's Physics2D layer matrix: the player's offence triggers don't touch his own defence.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerUnitOffence"), LayerMask.NameToLayer("PlayerUnitDefence"));
        SceneManager.LoadScene("Boot");
        Engine.Step(60);
        string line;
        while (!Application.isQuitting && (line = input.ReadLine()) != null)
        {
            var player = ReInput.players.GetPlayer(0);
            var buttons = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            float x = 0f, y = 0f;
            foreach (var b in buttons)
            {
                if (b == "Left") x = -1f; else if (b == "Right") x = 1f; else if (b == "Up") y = 1f; else if (b == "Down") y = -1f;
                else Press(player, b.TrimStart('+'), true);
            }
            Stick(player, x, y);
            Engine.Step();
            foreach (var b in buttons) if (b[0] != '+') Press(player, b, false);
            Engine.Step(FramesPerLine - 1);
            foreach (var b in buttons) if (b[0] == '+') Press(player, b.TrimStart('+'), false);
            Stick(player, 0f, 0f);
        }
        if (!Application.isQuitting) Engine.Step(60);
        // The end of the input ends the run as closing the game's window does.
        Application.Quit();
        Engine.Step();
        Debug.Log("host: stopped after " + Time.frameCount + " frames");
    }

    /// <summary>A keyboard key by its KeyCode name, else a Rewired action.</summary>
    static void Press(Rewired.Player player, string button, bool pressed)
    {
        if (Enum.IsDefined(typeof(KeyCode), button)) Input.SetKey(Enum.Parse<KeyCode>(button), pressed);
        else player.SetButton(button, pressed);
    }

    /// <summary>The stick drives the game's movement axes and the UI's navigation axes.</summary>
    static void Stick(Rewired.Player player, float x, float y)
    {
        player.SetAxis("Horizontal", x);
        player.SetAxis("vertical", y);
        player.SetAxis("UIHorizontal", x);
        player.SetAxis("UIVertical", y);
    }
}
