/*
 * Builds a Steam bootstrap and a SteamIDGetter with a child Text label, then steps frames until
 * steamID.txt appears and prints it; on failure it prints the label's text instead.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Steam ID export scene: Steam's bootstrap and the SteamIDGetter with its label.
/// </summary>
public static class SteamIDScene
{
	public static int Run()
	{
		new GameObject("SteamManager").AddComponent<SteamManager>();
		var getter = new GameObject("SteamIDGetter").AddComponent<SteamIDGetter>();
		var label = new GameObject("Label");
		label.transform.SetParent(getter.transform, false);
		getter.label = label.AddComponent<Text>();

		string path = Path.Combine(Application.persistentDataPath, "steamID.txt");
		// Deleting first means only a file written in this run ends the loop, which gives up after
		// 600 frames.
		File.Delete(path);
		for (int i = 0; i < 600 && !File.Exists(path); i++)
			EngineLoop.Frame();
		if (!File.Exists(path))
		{
			Console.Error.WriteLine("steamID.txt was not written: " + getter.label.text);
			return 1;
		}
		Console.WriteLine(path + ":");
		Console.WriteLine(File.ReadAllText(path));
		return 0;
	}
}
