/*
 * Exchanges per-frame input states with the remote peer, resending every local state until the
 * peer acknowledges it. Each Update while connected first drains incoming SynchronizedInput
 * messages, which trim the outgoing queue and register new remote states. It then sends one packet
 * with the packet ID, the last remote frame received, the first queued frame number and all queued
 * states. The host times packet IDs that the client echoes back, giving a round-trip ping. All
 * state is static and is reset in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class NetInputSharing : MonoBehaviour
{
    public static NetInputSharing _;
    public static int packetID;
    
    /// <summary>
    /// Newest remote frame registered; -1 means none yet, so frame 0 is expected first.
    /// </summary>
    static int _lastReceivedFrame = -1;
    /// <summary>
    /// Newest local frame the peer has confirmed; the queue holds the frames after it.
    /// </summary>
    static int _lastAcknowledgedFrame = -1;
    static Queue<InputState> _inputQueue = new Queue<InputState>();
    /// <summary>
    /// Host only: send time in ticks for each packet ID not yet echoed.
    /// </summary>
    static Dictionary<int, long> _framesTiming = new Dictionary<int, long>();
    static MovingAverage_fixed _pingAverage = new MovingAverage_fixed(60, 60);
    public static int ping
    {
        get
        {
			// Returns -1 while no packet awaits its echo, which is always the case on the client
			// because only the host fills the dictionary.
			if( _framesTiming.Count <= 0)
				return -1;

            return (int)_pingAverage.Get();
        }
    }
    public static int pingAsFrames
    {
        get
        {
			if( _framesTiming.Count <= 0)
				return -1;

            float ping = _pingAverage.Get();
            // Example: 40 ms at 60 frames per second gives 2.4, rounded up to 3 frames.
            return Mathf.CeilToInt(ping / 1000f * Platform.framesPerSec);
        }
    }

    void Awake()
    {
        _ = this;
        Network.sendRate = 60;
    }

    public void Update()
    {
        if (!NetplayConnection._.connected)
            return;

        ReceiveRemoteFrames();
        SendLocalFrames();
    }

    public void OnDestroy()
    {
        _lastReceivedFrame = -1;
        _lastAcknowledgedFrame = -1;
        _inputQueue.Clear();
        _framesTiming.Clear();
        _pingAverage.Set(-1);
    }
    
    static void SendLocalFrames()
    {
        using (var stream = new MemoryStream())
        using (var writer = new BinaryWriter(stream))
        {
			if(NetplayConnection._.isHost) 
			{
				_framesTiming.Add(packetID, DateTime.Now.Ticks);
				writer.Write(packetID++);
			}
			else
			{
				writer.Write(packetID);
			}

            writer.Write(_lastReceivedFrame);
            // Frame number carried by the first state written below.
            writer.Write(_lastAcknowledgedFrame + 1);
            int f = 1;
            foreach (var state in _inputQueue)
            {
                writer.Write(state);
                ++f;
            }
            NetplayConnection._.Send(NetworkMessageType.SynchronizedInput, stream.ToArray(), 0, (int)stream.Length, false);
        }
    }

    static void ReceiveRemoteFrames()
    {
        byte[] msg;
        while ((msg = NetplayConnection._.GetMessage(NetworkMessageType.SynchronizedInput)) != null)
        {
            HandleMessage(msg);
        }
    }

    static void HandleMessage(byte[] msg)
    {
        using (var stream = new MemoryStream(msg))
        using (var reader = new BinaryReader(stream))
        {
			if(NetplayConnection._.isHost) 
			{
				int rPacketID = reader.ReadInt32();
				if(_framesTiming.ContainsKey(rPacketID))
				{
					long rCurTime = DateTime.Now.Ticks;
					long rFrameDelta      = rCurTime - _framesTiming[rPacketID];
					_pingAverage.Next(rFrameDelta / (float)TimeSpan.TicksPerMillisecond);
					// Each ID is timed once; it goes with the older ones the client never echoed.
					foreach (int id in new List<int>(_framesTiming.Keys))
						if (id <= rPacketID)
							_framesTiming.Remove(id);
				}
			}
			else
			{
				packetID = reader.ReadInt32();
			}
            int acknowledgement = reader.ReadInt32();

            HandleAcknowledgement(acknowledgement);

            int firstFrame = reader.ReadInt32();
            while (stream.Position != stream.Length)
            {
                var state = reader.ReadInputState();
                // Skips states already registered. Example: with _lastReceivedFrame 10 and
                // firstFrame 8 followed by five states, frames 8 to 10 are skipped, 11 and 12 are
                // registered, leaving 12.
                if (firstFrame > _lastReceivedFrame)
                {
                    TurnBasedInputChannel.remotePlayer.RegisterInput(state);
                    _lastReceivedFrame++;
                }
                firstFrame++;
            }
        }
    }

    static void HandleAcknowledgement(int acknowledgement)
    {
        // Example: _lastAcknowledgedFrame 4, frames 5 to 9 queued, acknowledgement 7: three states
        // are dequeued and the counter becomes 7.
        while (acknowledgement > _lastAcknowledgedFrame && _inputQueue.Count > 0)
        {
            _lastAcknowledgedFrame++;
            _inputQueue.Dequeue();
        }
    }

    public static void SendInputState(int frame, InputState state)
    {
        // Frames must come in order with no gap: after acknowledged frame 9 with three queued,
        // only frame 13 is accepted.
        if (frame != _lastAcknowledgedFrame + _inputQueue.Count + 1)
            throw new InvalidOperationException("Trying to send the wrong frame over the network. Sending " + frame + " when " + (_lastAcknowledgedFrame + _inputQueue.Count + 1) + " was expected");

        _inputQueue.Enqueue(state);
    }
}
