using System;
using System.Collections.Generic;
using UnityEngine;
using Game;

/// <summary>
/// The match scene's root: on Start it builds the match from Configuration and DataManager on the
/// scene's player and ball objects, then runs one match step each fixed update.
/// </summary>
public class Global : ProcBehaviour
{
	public static Global _;

	public UPlayer[] homePlayers;
	public UPlayer[] awayPlayers;

	public bool GUIMode { get; set; }

	FrameRegulator regulator;

	void Awake()
	{
		_ = this;
	}

	void Start()
	{
		Platform.gameTime = 0;
		Frame.frameCount = 0;
		Frame.skipUpdate = false;
		Pause.SetImmediate(false);
		Pause.SetRunningImmediate(false);
		Master._ = new Master();
		Ball._ = new Ball(UBall._);
		Referee._ = new Referee();
		AudioManager._ = new AudioManager();
		Game.Input.controllers.Clear();
		Captain.home = new Captain(Captain.Side.Home, Configuration.homeHuman, true);
		Captain.away = new Captain(Captain.Side.Away, Configuration.awayHuman, false);
		Captain.home.other = Captain.away;
		Captain.away.other = Captain.home;
		if (Configuration.netPlay)
		{
			// Both sides play from the exchanged inputs: this machine's pad (P1) through its own channel.
			var pad = new LocalController(InputSource.Player1) { channel = new TurnBasedInputChannel() };
			TurnBasedInputChannel remote = TurnBasedInputChannel.remotePlayer;
			Captain.home.input.controller = new RemoteTurnBasedController(Configuration.isHost ? pad.channel : remote);
			Captain.away.input.controller = new RemoteTurnBasedController(Configuration.isHost ? remote : pad.channel);
			regulator = new FrameRegulator(pad, remote);
		}
		AddPlayers(Captain.home, homePlayers, 0);
		AddPlayers(Captain.away, awayPlayers, 100);
		UGameRecorder._.Reset();
		UGameRecorder._.AddToTargets(Ball._);
		foreach (Captain captain in new[] { Captain.home, Captain.away })
			foreach (Player player in captain.team)
				UGameRecorder._.AddToTargets(player);
		new Clock(new ClockPlatform());
		EventsManager.Initialise();
		if (GameHUD._ != null)
			GameHUD._.FirstUpdate();
	}

	static void AddPlayers(Captain captain, UPlayer[] platforms, int dataIndex)
	{
		for (int spot = 0; spot < platforms.Length; spot++)
		{
			platforms[spot].spot = spot;
			captain.team.Add(new Player(platforms[spot], captain, PlayerData.GetDefaultRandomData(dataIndex + spot)));
		}
	}

	void FixedUpdate()
	{
		if (regulator != null && !regulator.Step())
		{
			if (GameHUD._ != null)
				GameHUD._.StepUpdate();
			return;
		}
		foreach (Game.Input input in Game.Input.controllers)
			input.StepUpdate();
		// While a replay plays the records back the match stands still and the players only animate.
		bool replaying = UGameRecorder._.replaying;
		if (!Pause.pause && !replaying)
		{
			Frame.frameCount++;
			Platform.gameTime += Platform.fixedDeltaTime;
			EventsManager.StepUpdate();
			Captain.home.StepUpdate();
			Captain.away.StepUpdate();
		}
		foreach (Captain captain in new[] { Captain.home, Captain.away })
			foreach (Player player in captain.team)
				if (replaying)
					player.AnimUpdate();
				else
					player.StepUpdate();
		if (!Pause.pause && !replaying)
		{
			Ball._.StepUpdate();
			Referee._.StepUpdate();
			Clock._.Update();
		}
		if (!Pause.pause)
			UGameRecorder._.StepUpdate();
		if (GameHUD._ != null)
			GameHUD._.StepUpdate();
	}
}
