// The start: plays the game in the console, as the Unity player would run it. Typed commands:
// `click NAME` presses a visible button, `wait SECONDS` runs the game's frames; after each, what is on
// screen is printed. The menu's Quit or the end of input ends it. The Unity player's options
// -screen-width N, -screen-height N and -screen-fullscreen 0|1 set the screen (1280x800 windowed).
using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		int nWidth = 1280, nHeight = 800;
		bool bFullScreen = false;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "-screen-width")
				nWidth = int.Parse(args[i + 1]);
			else if (args[i] == "-screen-height")
				nHeight = int.Parse(args[i + 1]);
			else if (args[i] == "-screen-fullscreen")
				bFullScreen = args[i + 1] == "1";
		}
		Scene.Build(nWidth, nHeight, bFullScreen);
		Scene.Wait(Scene.FRAME);
		Console.WriteLine(Scene.Describe());
		string sLine;
		while (!Engine.QuitRequested && (sLine = Console.ReadLine()) != null)
		{
			string[] words = sLine.Trim().Split(' ', 2);
			float fSeconds;
			if (words[0] == "click" && words.Length == 2)
			{
				if (!Scene.Click(words[1]))
					Console.WriteLine("no visible button " + words[1]);
			}
			else if (words[0] == "wait" && words.Length == 2 && float.TryParse(words[1], out fSeconds))
			{
				Scene.Wait(fSeconds);
			}
			else
			{
				Console.WriteLine("commands: click NAME, wait SECONDS");
				continue;
			}
			Console.WriteLine("> " + sLine.Trim());
			Console.WriteLine(Engine.QuitRequested ? "(quit)" : Scene.Describe());
		}
	}
}
