using System;
using UnityEngine;

/// <summary>
/// The animation database the players' one-shot animations and the keeper's dives read.
/// </summary>
public static class UAnimData
{
	public static AnimDB mDB;
	public static int[] orderedContacts;

	public class Solution
	{
		public float ballTimeNow;
		public Vector3 ballPos;
	}

	public class SearchThread
	{
		public static SearchThread _;
		public Solution bestSolution;
	}
}
