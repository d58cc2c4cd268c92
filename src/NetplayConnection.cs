using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Lobby;
using UnityEngine;

/// <summary>
/// Two-peer transport for a netplay match: typed messages, reliable or not, over one TCP
/// connection. The host listens on the address the setting NETPLAY_HOST names (this machine when
/// unset) and publishes its port in the session; the guest reads it there and connects.
/// </summary>
public class NetplayConnection : MonoBehaviour {
	public enum ConnectionStatus {
		NotStarted, Connecting, Connected, ConnectionFailed, CouldNotConnect, CouldNotStart, Disconnected,
	}

	static NetplayConnection instance;
	/// <summary>
	/// Made on first use, and kept across scenes.
	/// </summary>
	public static NetplayConnection _ {
		get {
			if( instance == null ) {
				var go = new GameObject( "NetplayConnection" );
				DontDestroyOnLoad( go );
				instance = go.AddComponent<NetplayConnection>();
			}
			return instance;
		}
	}
	/// <summary>
	/// Round-trip time in milliseconds.
	/// </summary>
	public static int ping { get { return NetInputSharing.ping; } }

	public ConnectionStatus status { get; private set; }
	public bool connected { get { return status == ConnectionStatus.Connected; } }
	public bool isHost { get; private set; }

	const double connectTimeout = 20;
	Matching.Session session;
	Socket listener, socket;
	Task connecting;
	double deadline;
	readonly List<byte> received = new List<byte>();
	readonly Dictionary<NetworkMessageType, Queue<byte[]>> queues = new Dictionary<NetworkMessageType, Queue<byte[]>>();

	static IPAddress address {
		get {
			string host = Environment.GetEnvironmentVariable( "NETPLAY_HOST" );
			return string.IsNullOrEmpty( host ) ? IPAddress.Loopback : IPAddress.Parse( host );
		}
	}

	void Awake() {
		if( instance == null ) instance = this;
	}
	void OnDestroy() {
		CloseConnection();
	}

	public void HostConnection( Matching.Session session ) {
		Begin( session, true );
		try {
			listener = new Socket( address.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
			listener.Bind( new IPEndPoint( address, 0 ) );
			listener.Listen( 1 );
		} catch( SocketException ) {
			status = ConnectionStatus.CouldNotStart;
			return;
		}
		LobbyService.SetPort( session.id, ( ( IPEndPoint )listener.LocalEndPoint ).Port );
	}
	public void ConnectAsGuest( Matching.Session session ) {
		Begin( session, false );
	}
	void Begin( Matching.Session session, bool host ) {
		CloseConnection();
		this.session = session;
		isHost = host;
		status = ConnectionStatus.Connecting;
		deadline = Platform.universalTime + connectTimeout;
	}

	/// <summary>
	/// Accepts or connects while connecting, then reads what has arrived into the queues.
	/// </summary>
	void Update() {
		try {
			if( status == ConnectionStatus.Connecting ) Connect();
			if( status == ConnectionStatus.Connected ) Receive();
		} catch( SocketException ) {
			status = ConnectionStatus.ConnectionFailed;
		}
	}
	void Connect() {
		if( isHost && listener.Poll( 0, SelectMode.SelectRead ) ) {
			socket = listener.Accept();
			status = ConnectionStatus.Connected;
		} else if( !isHost && connecting == null ) {
			int port = LobbyService.GetPort( session.id );
			if( port != 0 ) {
				socket = new Socket( address.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
				connecting = socket.ConnectAsync( address, port );
			}
		} else if( !isHost && connecting.IsCompleted ) {
			status = connecting.IsCompletedSuccessfully ? ConnectionStatus.Connected : ConnectionStatus.CouldNotConnect;
		}
		if( status == ConnectionStatus.Connected ) socket.NoDelay = true;
		else if( Platform.universalTime > deadline ) status = isHost ? ConnectionStatus.ConnectionFailed : ConnectionStatus.CouldNotConnect;
	}
	/// <summary>
	/// Each message is a type byte, a 32-bit length, then the data.
	/// </summary>
	void Receive() {
		while( socket.Available > 0 ) {
			var chunk = new byte[ socket.Available ];
			int n = socket.Receive( chunk );
			received.AddRange( new ArraySegment<byte>( chunk, 0, n ) );
		}
		while( received.Count >= 5 ) {
			int length = BitConverter.ToInt32( received.GetRange( 1, 4 ).ToArray(), 0 );
			if( received.Count < 5 + length ) break;
			Queue( ( NetworkMessageType )received[ 0 ] ).Enqueue( received.GetRange( 5, length ).ToArray() );
			received.RemoveRange( 0, 5 + length );
		}
		if( socket.Poll( 0, SelectMode.SelectRead ) && socket.Available == 0 ) status = ConnectionStatus.Disconnected;
	}

	public void CloseConnection() {
		if( listener != null ) listener.Close();
		if( socket != null ) socket.Close();
		listener = socket = null;
		connecting = null;
		session = null;
		received.Clear();
		queues.Clear();
		status = ConnectionStatus.NotStarted;
	}
	/// <summary>
	/// Every message arrives, in order, whether reliable or not. Dropped while not connected.
	/// </summary>
	public void Send( NetworkMessageType type, byte[] data, int offset, int length, bool reliable ) {
		if( !connected ) return;
		var packet = new byte[ 5 + length ];
		packet[ 0 ] = ( byte )type;
		BitConverter.GetBytes( length ).CopyTo( packet, 1 );
		Array.Copy( data, offset, packet, 5, length );
		try {
			socket.Send( packet );
		} catch( SocketException ) {
			status = ConnectionStatus.Disconnected;
		}
	}
	/// <summary>
	/// Oldest queued message of this type, or null when there is none.
	/// </summary>
	public byte[] GetMessage( NetworkMessageType type ) {
		var q = Queue( type );
		return q.Count > 0 ? q.Dequeue() : null;
	}
	Queue<byte[]> Queue( NetworkMessageType type ) {
		Queue<byte[]> q;
		if( !queues.TryGetValue( type, out q ) ) queues[ type ] = q = new Queue<byte[]>();
		return q;
	}
}
