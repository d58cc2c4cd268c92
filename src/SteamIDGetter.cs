/*
 * Waits for Steam to initialize, then writes the user's Steam ID and persona name to steamID.txt
 * under the persistent data path. It shows them on an optional label and opens the file.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using Steamworks;

public class SteamIDGetter : MonoBehaviour {
	public Text label;
	
	IEnumerator Start () {
		if (label != null) {
			label.text = "Waiting for Steam Init";
		}
	
		// Polls once per frame, so the coroutine stays here for as long as Steam is not
		// initialized.
		while (!SteamManager.Initialized) {
			yield return null;
		}
		if (label != null) {
			label.text = "Done";
		}
		yield return null;
		// Copy to file
		string name = SteamFriends.GetPersonaName();
		CSteamID steamID = SteamUser.GetSteamID();
		string user = "UserID = " + steamID.ToString() + "\nName = " + name;
		string path = Application.persistentDataPath + "/steamID.txt";
		File.WriteAllText(path, user);
		string pathMsg = "Data copied into " + path;
		if (label != null) {
			label.text = user + "\n\n" + pathMsg;
		}
		Application.OpenURL(path);
	}
}
