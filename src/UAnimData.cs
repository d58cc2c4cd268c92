using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The animation database the players' one-shot animations and the keeper's dives read, loaded from
/// the game's data/anims.bytes as AnimDB writes it. orderedContacts are the keeper's dive and save
/// contacts, nearest reach first.
/// </summary>
public static class UAnimData
{
	public static AnimDB mDB = Load();
	public static int[] orderedContacts = Enumerable.Range(0, mDB.contacts.Count)
		.Where(i => mDB.anims[mDB.contacts[i].animIdx].name.StartsWith("os_dive") || mDB.anims[mDB.contacts[i].animIdx].name.StartsWith("os_save"))
		.OrderBy(i => Mathf.Abs(mDB.contacts[i].position.x)).ThenBy(i => mDB.contacts[i].position.y).ToArray();

	static AnimDB Load()
	{
		var db = new AnimDB();
		using (var r = new BinaryReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "data", "anims.bytes"))))
			db.Deserialize(r);
		return db;
	}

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
