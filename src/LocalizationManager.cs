using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Texts by key from data/Localization.tsv: a header row naming each column's language (as
/// e_Languages), then one row a key. A key with no text in the current language is returned as it is.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
	public static LocalizationManager _;

	public e_Languages language = e_Languages.eL_English;

	string[] languages;
	Dictionary<string, string[]> texts = new Dictionary<string, string[]>();

	void Awake()
	{
		_ = this;
		string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "data", "Localization.tsv"));
		languages = lines[0].Split('\t');
		for (int i = 1; i < lines.Length; i++)
		{
			string[] row = lines[i].Split('\t');
			texts[row[0]] = row;
		}
	}

	public string GetLocalizedText(string key)
	{
		int column = Array.IndexOf(languages, language.ToString());
		string[] row;
		if (key != null && column > 0 && texts.TryGetValue(key, out row) && column < row.Length && row[column].Length > 0)
			return row[column];
		return key;
	}

	public void DebugUseChinese()
	{
		language = e_Languages.eL_Chinese;
	}
}
