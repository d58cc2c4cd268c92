/*
 * Holds a netplay start entry point and a helper that logs to the Unity console and an optional
 * Logger.
 */
using System.Diagnostics;
using UnityEngine;

public class NetplayMatcher : ProcBehaviour {
	public Logger	log;
	
	public static void StartNetplay (bool host, string ip, ushort port, TeamID team, int rank)
	{
	}
	
	// Logger Calls
	void Log (string msg) {
		UnityEngine.Debug.Log(msg);
		if (log != null) log.Log(msg);
	}
}
