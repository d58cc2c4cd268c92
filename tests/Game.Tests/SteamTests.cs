/*
 * Exercises the Steam layer: weekly rating resets, per-account rating storage, hard-quit
 * penalties, leaderboard download with avatars, and trophy unlocks. Environment variables set the
 * server time, the signed-in account and the storage folders. RankManager reads them each time it
 * is initialized, and Restart re-runs that initialization against the same folder. Private members
 * are reached through reflection, using the static non-public flags below.
 */
using System;
using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SteamTests
{
	const string Alice = "76561190000000101", Bob = "76561190000000102";
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

	static void ServerTime(DateTime utc)
	{
		// Stored as whole Unix seconds, so sub-second parts of the time are dropped.
		Environment.SetEnvironmentVariable("STEAM_SERVER_TIME", new DateTimeOffset(utc).ToUnixTimeSeconds().ToString());
	}

	static void User(string id, string name)
	{
		Environment.SetEnvironmentVariable("STEAM_USER_ID", id);
		Environment.SetEnvironmentVariable("STEAM_USER_NAME", name);
	}

	/// <summary>
	/// Fresh Steam store and data folder, signed in as Alice on a Wednesday; Steam, ratings and
	/// trophies started.
	/// </summary>
	static string Fresh()
	{
		ServerTime(new DateTime(2024, 5, 15, 10, 0, 0, DateTimeKind.Utc));
		// A new GUID folder per call keeps each test's rating file and Steam store apart.
		string dir = Path.Combine(Path.GetTempPath(), "steamtests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("STEAM_DATA_PATH", Path.Combine(dir, "steam"));
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(dir, "data"));
		User(Alice, "Alice");
		EngineLoop.Reset();
		// Clears a callback a previous test may have left on the static event.
		RankManager.GlobalRankUpdated = null;
		// Initialized is reset through reflection so the new SteamManager initializes RankManager
		// again instead of reusing the last test's state.
		typeof(RankManager).GetProperty("Initialized").SetValue(null, false);
		new GameObject("SteamManager").AddComponent<SteamManager>();
		EngineLoop.Frame();
		Assert.True(SteamManager.Initialized && RankManager.Initialized);
		// The returned path is the local rating file that RankManager reads and writes.
		return Path.Combine(dir, "data", "ratingstatus.bin");
	}

	/// <summary>RankManager starts again and reloads its local file.</summary>
	static void Restart()
	{
		typeof(RankManager).GetProperty("Initialized").SetValue(null, false);
		// One frame lets the reload of the local file complete before the caller asserts.
		RankManager.EnsureInitialized();
		EngineLoop.Frame();
	}

	static string Warnings(Action act)
	{
		TextWriter err = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		// The finally restores the real error stream even if act throws.
		try { act(); }
		finally { Console.SetError(err); }
		return log.ToString();
	}

	[Fact]
	public void RatingsOfWinLossAndDrawAreFlooredAtZero()
	{
		MethodInfo compute = typeof(RankManager).GetMethod("ComputeRanking", Private);
		int[] Rate(int r1, int r2, int s1, int s2) => (int[])compute.Invoke(null, new object[] { r1, r2, s1, s2 });
		// Each case gives two ratings and two scores and expects both new ratings. Here the
		// lower-rated winner gains 218 and the loser drops 168.
		Assert.Equal(new[] { 1218, 1032 }, Rate(1000, 1200, 3, 1));
		Assert.Equal(new[] { 880, 1170 }, Rate(1000, 1000, 0, 2));
		Assert.Equal(new[] { 1020, 1220 }, Rate(1000, 1200, 1, 1));
		// Losing 0-9 from 100 would go below zero, so the first rating is floored at 0.
		Assert.Equal(new[] { 0, 278 }, Rate(100, 0, 0, 9));
	}

	[Fact]
	public void RatingsResetEachMondayButNeverOnSunday()
	{
		string file = Fresh();
		// Seconds since RankManager.epoch, the unit the file stores for last play.
		long Seconds(DateTime t) => (t.Ticks - RankManager.epoch) / TimeSpan.TicksPerSecond;
		string magic = (string)typeof(RankManager).GetField("magic", Private).GetValue(null);
		// Alice last played on the Sunday before this week's Monday, Bob on the Monday.
		File.WriteAllText(file, $"{magic}\n{Alice}\n1500\n{Seconds(new DateTime(2024, 5, 12, 23, 59, 59))}\n0\n{Bob}\n1400\n{Seconds(new DateTime(2024, 5, 13))}\n0\n");
		Restart();
		// True marks a reset: the first account's record predates this week's Monday, so its
		// rating falls back to DefaultRanking.
		Assert.True(RankManager.CheckRatingStatus());
		Assert.Equal(RankManager.DefaultRanking, RankManager.OwnRanking);
		User(Bob, "Bob");
		// The second account played on the Monday itself, so 1400 is kept and no reset is
		// reported.
		Assert.False(RankManager.CheckRatingStatus());
		Assert.Equal(1400, RankManager.OwnRanking);

		// The test expects this later server time to leave the 1400 unchanged as well.
		ServerTime(new DateTime(2024, 5, 26, 12, 0, 0, DateTimeKind.Utc));
		Assert.False(RankManager.CheckRatingStatus());
		Assert.Equal(1400, RankManager.OwnRanking);
	}

	[Fact]
	public void RatingsAreKeptPerAccountInTheLocalFileAndAHardQuitCostsOnce()
	{
		string file = Fresh();
		RankManager.OwnRanking = 1500;
		// A status of 1 left at check time counts as a hard quit; 1500 loses 200 here.
		RankManager.netplayStatus = 1;
		RankManager.CheckRatingStatus();
		Assert.Equal(1300, RankManager.OwnRanking);
		// A second check must not charge again, so the status must be cleared by the first.
		RankManager.CheckRatingStatus();
		Assert.Equal(1300, RankManager.OwnRanking);
		User(Bob, "Bob");
		RankManager.OwnRanking = 150;
		RankManager.netplayStatus = 1;
		RankManager.CheckRatingStatus();
		// 150 minus the penalty would be negative, so the rating is floored at 0.
		Assert.Equal(0, RankManager.OwnRanking);

		Restart();
		Assert.Equal(0, RankManager.OwnRanking);
		// After a restart the cleared status and both accounts' ratings come back from the file.
		Assert.Equal(0, RankManager.netplayStatus);
		User(Alice, "Alice");
		Assert.Equal(1300, RankManager.OwnRanking);

		// Windows line endings must still parse to the same record.
		File.WriteAllText(file, File.ReadAllText(file).Replace("\n", "\r\n"));
		Restart();
		Assert.Equal(1300, RankManager.OwnRanking);

		string[] lines = File.ReadAllLines(file);
		// A damaged magic line makes the whole file ignored and the rating default.
		lines[0] = "WRONG" + lines[0];
		File.WriteAllLines(file, lines);
		Restart();
		Assert.Equal(RankManager.DefaultRanking, RankManager.OwnRanking);
	}

	[Fact]
	public void LeaderboardShowsTheDownloadedRanksAndTheirAvatars()
	{
		Fresh();
		void Play(int own, int opponent)
		{
			// Each call reports one match's scores, and the frame lets the result upload.
			RankManager.UpdateRanking(own, opponent);
			EngineLoop.Frame();
		}
		Play(3, 1);
		User(Bob, "Bob");
		Play(1, 1);

		var row = new GameObject("Row");
		// The row template stays inactive so it is only a prefab for Leaderboard's copies.
		row.SetActive(false);
		var item = row.AddComponent<LeaderboardItem>();
		Text Label(string name) { var go = new GameObject(name); go.transform.SetParent(row.transform, false); return go.AddComponent<Text>(); }
		item.rank = Label("Rank");
		item.player = Label("Player");
		item.score = Label("Score");
		var avatar = new GameObject("Avatar");
		avatar.transform.SetParent(row.transform, false);
		item.avatar = avatar.AddComponent<Image>();
		item.labels = new[] { item.rank, item.player, item.score };
		item.backgrounds = new Image[0];
		var board = new GameObject("Leaderboard").AddComponent<Leaderboard>();
		board.itemPrefab = row;
		// Fills the board from the downloaded ranks and then asks for avatars, which arrive on a
		// later frame.
		RankManager.GlobalRankUpdated = ranks => { board.Init(ranks, 0); RankManager.GetAvatarsForGlobal(); };

		RankManager.RequestTopRanks();
		EngineLoop.Frame();
		LeaderboardItem[] rows = board.GetComponentsInChildren<LeaderboardItem>();
		Assert.Equal(2, rows.Length);
		// Ranks are zero-padded to four digits. 1170 equals the winner's figure in the
		// equal-ratings case of the ratings test.
		Assert.Equal(("0001", "Alice", "1170"), (rows[0].rank.text, rows[0].player.text, rows[0].score.text));
		Assert.Equal(("0002", "Bob", "1020"), (rows[1].rank.text, rows[1].player.text, rows[1].score.text));
		Assert.True(rows[0].selected && !rows[1].selected);
		Assert.Equal(Color.white, rows[0].rank.color);

		// A row set to another entry while its first entry's avatar loads shows the new entry's only.
		LeaderboardData bob = rows[1].data;
		// Retargets the second row while avatars load; the next frame must show the first entry's
		// avatar, not a stale one.
		rows[1].Set(rows[0].data);
		EngineLoop.Frame();
		Assert.Same(rows[0].data.avatar, rows[1].avatar.sprite);
		rows[1].Set(bob);
		rows[0].Set(rows[0].data);

		EngineLoop.Frame();
		foreach (LeaderboardItem r in rows)
		{
			Assert.True(r.data.avatarLoaded);
			Assert.Same(r.data.avatar, r.avatar.sprite);
			// Every loaded avatar texture is expected 64 pixels wide.
			Assert.Equal(64, r.avatar.sprite.texture.width);
		}
		board.Clear(true);
		Assert.Empty(board.GetComponentsInChildren<LeaderboardItem>());
	}

	[Fact]
	public void PracticeMakesPerfectUnlocksAfterTheSeventhPracticeTrophyOnly()
	{
		Fresh();
		// Unlocked only when the query succeeds and the achievement is set.
		bool Unlocked(KORTrophy t) => SteamUserStats.GetAchievement(t.ToString(), out bool got) && got;
		KORTrophy[] practice = { KORTrophy.CentreScore, KORTrophy.ChainOf20, KORTrophy.CrossAndHeader, KORTrophy.CrossAndSlide, KORTrophy.PowerLob, KORTrophy.PrecisionLob, KORTrophy.TenTaps };
		foreach (KORTrophy t in practice)
		{
			// The meta trophy must stay locked until all seven practice trophies are awarded.
			Assert.False(Unlocked(KORTrophy.PracticeMakesPerfect));
			TrophyManager.AwardTrophy(t);
			Assert.True(Unlocked(t));
		}
		Assert.True(Unlocked(KORTrophy.PracticeMakesPerfect));

		// Awarding twice, or a value that is not a defined trophy, only writes a warning to the
		// error stream.
		Assert.Contains("CentreScore : already unlocked", Warnings(() => TrophyManager.AwardTrophy(KORTrophy.CentreScore)));
		Assert.Contains("99 : it doesn't exist", Warnings(() => TrophyManager.AwardTrophy((KORTrophy)99)));
	}
}
