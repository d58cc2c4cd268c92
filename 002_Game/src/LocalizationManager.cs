using System;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
	public static LocalizationManager _;

	public string GetLocalizedText(string key) { throw new NotImplementedException("#6"); }
	public void DebugUseChinese() { throw new NotImplementedException("#6"); }
}
