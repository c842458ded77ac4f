// The start: plays Unity's part. It registers what the game's scenes hold (Unity loads them
// from scene files, which are not part of the scripts), loads the boot scene and runs the
// player loop. Each line on standard input is a set of Rewired actions (e.g. "UISubmit",
// "Atk Roll") pressed for one frame; the game then runs on for half a second.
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
        SceneManager.LoadScene("Boot");
        Engine.Step(60);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            var player = ReInput.players.GetPlayer(0);
            var buttons = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var b in buttons) player.SetButton(b, true);
            Engine.Step();
            foreach (var b in buttons) player.SetButton(b, false);
            Engine.Step(FramesPerLine - 1);
        }
        Engine.Step(60);
        Debug.Log("host: stopped after " + Time.frameCount + " frames");
    }
}
