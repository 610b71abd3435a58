// Plays the engine's part of starting the launcher: makes the scene's objects, sends them Awake and Start, then runs
// frames until Application.Quit or the end of the input. After each frame it prints the frame's controls with their
// numbers and reads one line: "N" clicks control N, "N text" types text into field N or sets slider N, and an
// empty line runs a frame with no input. No scene file: the inspector's rects, styles and textures stay at defaults.
using System;
using System.Collections.Generic;
using UnityEngine;

new Main();
new PopupWindow();
new LauncherClient();
Player.SendMessage("Awake");
Player.SendMessage("Start");

int control = -1;
string text = null;
while (true)
{
    List<GUIControl> controls = Player.RunFrame(control, text);
    if (Player.quitting)
    {
        break;
    }
    Console.WriteLine("--- frame ---");
    for (int i = 0; i < controls.Count; i++)
    {
        Console.WriteLine(i + ": " + controls[i]);
    }
    string line = Console.ReadLine();
    if (line == null)
    {
        break;
    }
    string[] words = line.Trim().Split(' ', 2);
    control = int.TryParse(words[0], out int number) ? number : -1;
    text = words.Length > 1 ? words[1] : null;
}
