/*
 * Runs matchmaking, the lobby, netplay connections and input sharing end to end in one process,
 * each test getting its own lobby directory through LOBBY_PATH and a reset engine loop. RunUntil
 * pumps EngineLoop frames with short sleeps and measures its timeout in wall-clock seconds rather
 * than frames. Connect pairs a host and a guest NetplayConnection over one lobby session, and
 * Receive and the Frames packet builder send and read typed messages over them. Dispose clears the
 * global Configuration flags and the input-ignore switch so one test's netplay or matchmaking
 * state does not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lobby;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OnlineTests : IDisposable
{
	public OnlineTests()
	{
		// A unique temporary path for each instance, so lobbies created by one test do not show up
		// in another's searches.
		Environment.SetEnvironmentVariable("LOBBY_PATH", Path.Combine(Path.GetTempPath(), "lobby-tests-" + Guid.NewGuid()));
		EngineLoop.Reset();
		MatchScene.Register();
	}

	public void Dispose()
	{
		Configuration.netPlay = Configuration.isHost = Configuration.homeHuman = Configuration.awayHuman = Configuration.matchmaking = false;
		ProjectGlobals.Input.inputIgnored = false;
		EngineLoop.Reset();
	}

	/// <summary>
	/// Returns false on timeout instead of failing, so callers either assert on it or use it as a
	/// plain timed wait with a condition that never holds.
	/// </summary>
	static bool RunUntil(Func<bool> done, double seconds = 6)
	{
		var sw = Stopwatch.StartNew();
		while (!done())
		{
			if (sw.Elapsed.TotalSeconds > seconds) return false;
			EngineLoop.Frame();
			Thread.Sleep(5);
		}
		return true;
	}

	static Matchmaking.Status status { get { return Matchmaking.status; } }

	static void StartUp()
	{
		new GameObject("SteamManager").AddComponent<SteamManager>();
		new GameObject("Matchmaking").AddComponent<Matchmaking>();
		// One frame lets the new SteamManager and Matchmaking components start before the Startup
		// request is presented.
		EngineLoop.Frame();
		Matchmaking.PresentRequest(new Matchmaking.Requests.Startup());
		Assert.True(RunUntil(() => status == Matchmaking.Status.Available));
	}

	static void CancelToAvailable()
	{
		var cancel = new Matchmaking.Requests.Cancel();
		Matchmaking.PresentRequest(cancel);
		Assert.True(RunUntil(() => cancel.done));
		Assert.Equal(Matchmaking.Status.Available, status);
		Assert.False(Matching.inSession);
	}

	static (NetplayConnection host, NetplayConnection guest) Connect()
	{
		LobbySession lobby = LobbyService.Create(1, "Host", false, 1);
		var host = new GameObject("host").AddComponent<NetplayConnection>();
		var guest = new GameObject("guest").AddComponent<NetplayConnection>();
		// Both sessions wrap the same lobby; the bool marks which side hosts.
		host.HostConnection(new Matching.Session(lobby, true));
		guest.ConnectAsGuest(new Matching.Session(lobby, false));
		Assert.True(RunUntil(() => host.connected && guest.connected));
		return (host, guest);
	}

	static byte[] Receive(NetplayConnection to, NetworkMessageType type)
	{
		byte[] m = null;
		// Returns null if nothing of that type arrives within 2 seconds, leaving the check to the
		// caller.
		RunUntil(() => (m = to.GetMessage(type)) != null, 2);
		return m;
	}

	[Fact]
	public void CancelWhileSearchingReturnsToAvailable()
	{
		StartUp();
		Matchmaking.PresentRequest(new Matchmaking.Requests.FindMatch());
		// While waiting, exactly one lobby is listed by the search; after the cancel none is, so
		// cancelling removes the lobby.
		Assert.True(RunUntil(() => MatchmakingMessages.primaryInfo.key == "WaitingForOpponent"));
		Assert.Equal(Matchmaking.Status.FindingMatch, status);
		Assert.Single(LobbyService.Search(0, 1));
		CancelToAvailable();
		Assert.Empty(LobbyService.Search(0, 1));
	}

	[Fact]
	public void AnOpponentJoiningLeadsThroughPrepingMatchAndThePrematchInfoExchangeToTheMatch()
	{
		StartUp();
		DataManager.netplayTeam = TeamID.Brazil;
		var find = new Matchmaking.Requests.FindMatch();
		Matchmaking.PresentRequest(find);
		Configuration.matchmaking = true;
		SceneManager.LoadScene("Match");
		// The Global from the local match is kept so the test can later see that the netplay match
		// replaced it.
		Global local = Global._;
		Assert.True(RunUntil(() => GameHUD._.matchMakingStatus.text == "Waiting for an opponent"));
		Assert.True(Matching.inSession);
		ulong id = Matching.currentSession.id;
		// Another member joining the host's lobby is what moves status on to PrepingMatch.
		Assert.Equal(LobbyService.JoinResult.Joined, LobbyService.Join(id, 99, "Guest", 1));
		Assert.True(RunUntil(() => status == Matchmaking.Status.PrepingMatch));
		Assert.True(Matching.isHost);
		Assert.Equal("Guest", Matching.currentSession.GetOpponent().memberName);

		var guest = new GameObject("guest").AddComponent<NetplayConnection>();
		// Keeps the guest connection alive across the scene load that starts the match.
		UnityEngine.Object.DontDestroyOnLoad(guest);
		guest.ConnectAsGuest(new Matching.Session(new LobbySession { Id = id }, false));
		Assert.True(RunUntil(() => guest.connected));
		// 12 bytes: an int ranking at offset 0 and an int team id at offset 4, with the last 4
		// bytes left zero; BitConverter writes in the machine's byte order.
		var info = new byte[12];
		BitConverter.GetBytes(1234).CopyTo(info, 0);
		BitConverter.GetBytes((int)TeamID.Japan).CopyTo(info, 4);
		guest.Send(NetworkMessageType.PrematchInfo, info, 0, 12, true);
		Assert.True(RunUntil(() => status == Matchmaking.Status.StartingMatch));
		Assert.Equal(1234, RankManager.OpponentRanking);
		// The host keeps its own netplay team as home and takes the guest's team as away.
		Assert.Equal(TeamID.Brazil, DataManager.homeTeam);
		Assert.Equal(TeamID.Japan, DataManager.awayTeam);
		// The host answers with its own 12-byte PrematchInfo.
		Assert.Equal(12, Receive(guest, NetworkMessageType.PrematchInfo).Length);

		Assert.True(RunUntil(() => find.done));
		Assert.Equal(Matchmaking.Status.InMatch, status);
		Assert.True(Configuration.netPlay && Configuration.isHost && Global._ != null && Global._ != local);
		Assert.False(Configuration.matchmaking);
		Assert.False(ProjectGlobals.Input.inputIgnored);
		var quit = new Matchmaking.Requests.QuitMatch();
		Matchmaking.PresentRequest(quit);
		Assert.True(RunUntil(() => quit.done && status == Matchmaking.Status.Available));
		Assert.False(Matching.inSession);
	}

	[Fact]
	public void AnInvitationQuitsTheLocalMatchPlayedWhileMatchmaking()
	{
		StartUp();
		Configuration.matchmaking = true;
		SceneManager.LoadScene("Match");
		// A condition that never holds turns this into a 0.2-second run of the local match.
		RunUntil(() => false, 0.2);
		Assert.False(Game.Referee._.matchOver);
		// The friend to invite is this process's own persona name, so the invitation comes back to
		// this same client.
		LobbyService.friendToInvite = SteamFriends.GetPersonaName();
		Assert.True(LobbyService.InviteDialog(LobbyService.Create(98, "Inviter", false, 1).Id));
		Assert.True(RunUntil(() => Game.Referee._.matchOver));
		Assert.True(Matching.receivedInvitation);
		Assert.True(Global._ == null);
	}

	[Fact]
	public void AGuestWhoseHostHasGoneGetsAnErrorThenCancelReturnsToAvailable()
	{
		StartUp();
		LobbySession gone = LobbyService.Create(98, "Gone", true, 1);
		// Binding to port 0 takes a free loopback port, which is stored for the lobby and then
		// closed, so the lobby advertises a port with nothing listening and the connection attempt
		// fails with CantConnectToRemote.
		var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		LobbyService.SetPort(gone.Id, ((IPEndPoint)socket.LocalEndPoint).Port);
		socket.Close();
		Matchmaking.PresentRequest(new Matchmaking.Requests.FindMatch());
		Assert.True(RunUntil(() => status == Matchmaking.Status.PrepingMatch));
		Assert.True(RunUntil(() => status == Matchmaking.Status.Error && MatchmakingMessages.secondaryInfo.key == "CantConnectToRemote"));
		CancelToAvailable();
	}

	[Fact]
	public void TwoConnectionsOnLoopbackDeliverTypedMessages()
	{
		var (host, guest) = Connect();
		// Offset 1 and count 3 send only 1, 2, 3; messages are queued by type and come out in send
		// order within each type.
		host.Send(NetworkMessageType.PrematchInfo, new byte[] { 9, 1, 2, 3 }, 1, 3, true);
		host.Send(NetworkMessageType.SynchronizedInput, new byte[] { 7 }, 0, 1, false);
		host.Send(NetworkMessageType.PrematchInfo, new byte[] { 4 }, 0, 1, true);
		guest.Send(NetworkMessageType.SynchronizedInput, new byte[] { 5, 6 }, 0, 2, false);
		Assert.Equal(new byte[] { 1, 2, 3 }, Receive(guest, NetworkMessageType.PrematchInfo));
		Assert.Equal(new byte[] { 4 }, Receive(guest, NetworkMessageType.PrematchInfo));
		Assert.Equal(new byte[] { 7 }, Receive(guest, NetworkMessageType.SynchronizedInput));
		// Both PrematchInfo messages have been read, so that queue is now empty.
		Assert.Null(guest.GetMessage(NetworkMessageType.PrematchInfo));
		Assert.Equal(new byte[] { 5, 6 }, Receive(host, NetworkMessageType.SynchronizedInput));

		host.CloseConnection();
		// A second close is allowed, and the guest sees the host's close as Disconnected.
		host.CloseConnection();
		Assert.False(host.connected);
		Assert.True(RunUntil(() => guest.status == NetplayConnection.ConnectionStatus.Disconnected));
	}

	/// <summary>
	/// Builds a SynchronizedInput packet: int 0, int -1, the number of the first frame, then one
	/// InputState per button value. The echo test further down overwrites the first int with the ID
	/// it echoes.
	/// </summary>
	static byte[] Frames(int first, params int[] buttons)
	{
		using (var stream = new MemoryStream())
		using (var writer = new BinaryWriter(stream))
		{
			writer.Write(0);
			writer.Write(-1);
			writer.Write(first);
			foreach (int b in buttons) writer.Write(new InputState { Buttons = b });
			return stream.ToArray();
		}
	}

	[Fact]
	public void NetInputSharingThrowsOnFramesOutOfOrderAndSkipsResentFrames()
	{
		var (host, guest) = Connect();
		Assert.Same(host, NetplayConnection._);
		TurnBasedInputChannel.remotePlayer = new TurnBasedInputChannel();
		new GameObject("sharing").AddComponent<NetInputSharing>();

		NetInputSharing.SendInputState(0, new InputState());
		// Frame 2 straight after frame 0 skips frame 1, which throws.
		Assert.Throws<InvalidOperationException>(() => NetInputSharing.SendInputState(2, new InputState()));

		// first carries frames 0 and 1 with buttons 1 and 2; resent repeats them and adds frame 2
		// with button 3, so only button 3 is new and the inputs end up as 1, 2, 3.
		byte[] first = Frames(0, 1, 2), resent = Frames(0, 1, 2, 3);
		guest.Send(NetworkMessageType.SynchronizedInput, first, 0, first.Length, false);
		guest.Send(NetworkMessageType.SynchronizedInput, resent, 0, resent.Length, false);
		Assert.True(RunUntil(() => TurnBasedInputChannel.remotePlayer.inputs.Count >= 3));
		// An extra 0.1 seconds gives any wrongly accepted duplicate time to arrive before the list
		// is compared.
		RunUntil(() => false, 0.1);
		Assert.Equal(new[] { 1, 2, 3 }, TurnBasedInputChannel.remotePlayer.inputs.ConvertAll(s => s.Buttons));

		// The host times each packet once, however often the guest echoes its ID.
		byte[] echo = Frames(0);
		BitConverter.GetBytes(5).CopyTo(echo, 0);
		// The first echo of ID 5 changes ping; the identical second echo must leave it unchanged
		// over 0.3 seconds.
		int before = NetInputSharing.ping;
		guest.Send(NetworkMessageType.SynchronizedInput, echo, 0, echo.Length, false);
		Assert.True(RunUntil(() => NetInputSharing.ping != before, 2));
		int ping = NetInputSharing.ping;
		guest.Send(NetworkMessageType.SynchronizedInput, echo, 0, echo.Length, false);
		RunUntil(() => false, 0.3);
		Assert.Equal(ping, NetInputSharing.ping);
	}

	[Fact]
	public void FrameRegulatorStepsAFrameOnlyWhenBothInputsAreThere()
	{
		var (host, guest) = Connect();
		new GameObject("sharing").AddComponent<NetInputSharing>();
		var pad = new LocalController(InputSource.Player1) { channel = new TurnBasedInputChannel() };
		var remote = new TurnBasedInputChannel();
		var regulator = new FrameRegulator(pad, remote);
		// For the first delay steps the buffer is still filling; the next step waits for the
		// remote, and once one remote input is registered the step succeeds as frame 0 with that
		// input's buttons.
		for (int i = 0; i < FrameRegulator.delay; i++)
		{
			Assert.False(regulator.Step());
			Assert.Equal(FrameRegulator.reasons.BUFFER_FILLING, regulator.reason);
		}
		Assert.False(regulator.Step());
		Assert.Equal(FrameRegulator.reasons.WAITING_FOR_REMOTE, regulator.reason);
		remote.RegisterInput(new InputState { Buttons = 4 });
		Assert.True(regulator.Step());
		Assert.Equal(0, FrameRegulator.frame);
		Assert.Equal(4, remote.CurrentInput.Buttons);
		Assert.False(regulator.Step());
		Assert.False(regulator.Step());
		Assert.Equal(FrameRegulator.reasons.WAITING_FOR_REMOTE, regulator.reason);
		// By this point the pad's channel has collected delay + 2 local inputs, and local input
		// has been sent to the other side.
		Assert.Equal(FrameRegulator.delay + 2, pad.channel.inputs.Count);
		Assert.NotNull(Receive(guest, NetworkMessageType.SynchronizedInput));

		host.CloseConnection();
		// Once the connection is closed, Step fails with reason OTHER rather than
		// WAITING_FOR_REMOTE.
		Assert.False(regulator.Step());
		Assert.Equal(FrameRegulator.reasons.OTHER, regulator.reason);
	}

	/// <summary>
	/// One side of a netplay match, its opponent's inputs sent ahead through the other connection:
	/// the ball's position at each frame. The host's pad pushes the stick up, the guest's is left alone.
	/// </summary>
	static List<Vector3> PlayAs(bool isHost, int frames)
	{
		// Each run starts from a reset engine loop and fresh connections, so the host and guest
		// runs do not share state.
		EngineLoop.Reset();
		var (host, guest) = Connect();
		UnityEngine.Object.DontDestroyOnLoad(host);
		UnityEngine.Object.DontDestroyOnLoad(guest);
		RankManager.EnsureInitialized();
		// Only the host's own pad pushes up. The pre-sent remote stream carries AxisY 0 when this
		// side hosts and 1 when it is the guest, so in both runs the host pushes up and the guest
		// does nothing.
		Input.SetAxis("P1_MoveY", isHost ? 1 : 0);
		using (var stream = new MemoryStream())
		using (var writer = new BinaryWriter(stream))
		{
			writer.Write(0);
			writer.Write(-1);
			writer.Write(0);
			for (int f = 0; f < frames; f++) writer.Write(new InputState { AxisY = isHost ? 0 : 1 });
			guest.Send(NetworkMessageType.SynchronizedInput, stream.ToArray(), 0, (int)stream.Length, false);
		}
		MatchStarter.StartNetplay(isHost, isHost ? "127.0.0.1" : null, 7);
		var ball = new List<Vector3>();
		for (var sw = Stopwatch.StartNew(); ball.Count < frames && sw.Elapsed.TotalSeconds < 20; )
		{
			EngineLoop.Frame();
			// A position is recorded only when frameCount reaches the next index, so engine frames
			// where the match did not step add nothing; the loop gives up after 20 seconds.
			if (Game.Frame.frameCount == ball.Count + 1) ball.Add(Game.Ball._.pos);
		}
		return ball;
	}

	[Fact]
	public void HostAndGuestGivenTheSameInputsPlayTheSameMatch()
	{
		// Both runs must reach 900 frames with identical ball positions, and the ball must have
		// moved between the first and last frame.
		List<Vector3> asHost = PlayAs(true, 900), asGuest = PlayAs(false, 900);
		Assert.Equal(900, asHost.Count);
		Assert.Equal(asHost, asGuest);
		Assert.NotEqual(asHost[0], asHost[899]);
	}
}
