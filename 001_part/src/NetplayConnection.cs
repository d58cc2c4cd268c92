using System;
using UnityEngine;

/// <summary>
/// Two-peer transport for a netplay match: typed messages, reliable or not.
/// </summary>
public class NetplayConnection : MonoBehaviour {
	public enum ConnectionStatus {
		NotStarted, Connecting, Connected, ConnectionFailed, CouldNotConnect, CouldNotStart, Disconnected,
	}

	public static NetplayConnection _;
	/// <summary>
	/// Round-trip time in milliseconds.
	/// </summary>
	public static int ping { get; private set; }

	public ConnectionStatus status { get; private set; }
	public bool connected { get; private set; }
	public bool isHost { get; private set; }

	public void HostConnection( Matching.Session session ) { throw new NotImplementedException( "#8" ); }
	public void ConnectAsGuest( Matching.Session session ) { throw new NotImplementedException( "#8" ); }
	public void CloseConnection() { throw new NotImplementedException( "#8" ); }
	public void Send( NetworkMessageType type, byte[] data, int offset, int length, bool reliable ) { throw new NotImplementedException( "#8" ); }
	/// <summary>
	/// Oldest queued message of this type, or null when there is none.
	/// </summary>
	public byte[] GetMessage( NetworkMessageType type ) { throw new NotImplementedException( "#8" ); }
}
