// Stand-in for the Unity 4 engine (headless): legacy networking (Network, NetworkView RPCs and
// MasterServer). Peers talk over TCP on this machine, a JSON message a line; what they receive is
// acted on during Network.Poll, at the start of a frame. The master server is a file in the temp
// folder shared by the processes of this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace UnityEngine {
	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }

	public enum NetworkConnectionError {
		NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
		ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2,
		IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5, NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
	}

	public enum MasterServerEvent { RegistrationFailedGameName, RegistrationFailedGameType, RegistrationFailedNoServer, RegistrationSucceeded, HostListReceived }

	/// <summary>
	/// A process in the game: the server is 0, its clients 1, 2... in the order they joined.
	/// </summary>
	public struct NetworkPlayer {
		internal int _index;
		public static bool operator ==( NetworkPlayer a, NetworkPlayer b ) { return a._index == b._index; }
		public static bool operator !=( NetworkPlayer a, NetworkPlayer b ) { return a._index != b._index; }
		public override bool Equals( object o ) { return o is NetworkPlayer p && p._index == _index; }
		public override int GetHashCode() { return _index; }
		public override string ToString() { return _index.ToString(); }
	}

	/// <summary>
	/// Views with the same id in different processes are one view.
	/// </summary>
	public struct NetworkViewID {
		public int id;
	}

	public struct NetworkMessageInfo {
		public NetworkPlayer sender;
	}

	public class HostData {
		public string gameName;
		public string gameType;
		public string[] ip;
		public int port;
		public int connectedPlayers;
		public int playerLimit;
		public bool passwordProtected;
	}

	public class NetworkView : Behaviour {
		public NetworkViewID viewID;

		public void RPC( string name, RPCMode mode, params object[] args ) {
			Network.Call( viewID.id, name, (int)mode, -1, args );
		}

		public void RPC( string name, NetworkPlayer target, params object[] args ) {
			Network.Call( viewID.id, name, -1, target._index, args );
		}
	}

	public static class Network {
		/// <summary>
		/// One connection: the server's to a client, or a client's to the server.
		/// </summary>
		internal class Peer {
			public TcpClient tcp;
			public StreamWriter writer;
			public NetworkPlayer player;
			public bool welcomed;
			public bool closed;
		}

		/// <summary>
		/// What peers say (t): hello, refuse, welcome, ready (connected) or rpc.
		/// </summary>
		internal class Message {
			public string t, name, password;
			public int view, mode, target, sender, player;
			public NetworkConnectionError error;
			public string[] args;
		}

		public static bool isMessageQueueRunning = true;
		public static string incomingPassword = string.Empty;
		internal static JsonSerializerOptions _json = new JsonSerializerOptions { IncludeFields = true };
		static ConcurrentQueue<(Peer, Message)> _incoming = new ConcurrentQueue<(Peer, Message)>();
		static List<(Peer, Message)> _held = new List<(Peer, Message)>();
		static Queue<Action> _events = new Queue<Action>();
		static List<Peer> _peers = new List<Peer>();
		internal static List<Peer> _clients = new List<Peer>();
		static List<Message> _buffer = new List<Message>();
		static TcpListener _listener;
		static Peer _host;
		static NetworkPlayer _player;
		internal static int _maxConnections, _port;
		static int _nextIndex;

		public static NetworkPlayer player { get { return _player; } }
		public static bool isServer { get { return _listener != null; } }

		public static void InitializeSecurity() {}

		public static bool HavePublicAddress() { return false; }

		public static void SetSendingEnabled( int group, bool enabled ) {}

		public static NetworkConnectionError InitializeServer( int connections, int port, bool use_nat ) {
			TcpListener listener = new TcpListener( IPAddress.Any, port );
			try {
				listener.Start();
			} catch( SocketException ) {
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			_listener = listener;
			_maxConnections = connections;
			_port = port;
			_nextIndex = 1;
			Background( () => {
				while( true ) {
					Open( listener.AcceptTcpClient() );
				}
			} );
			// As in Unity, the server is up when this returns: scripts hear of it at once.
			Engine.SendToAll( "OnServerInitialized" );
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect( HostData host, string password ) {
			return Connect( host.ip[ 0 ], host.port, password );
		}

		public static NetworkConnectionError Connect( string ip, int port, string password ) {
			if( string.IsNullOrEmpty( ip ) ) {
				return NetworkConnectionError.EmptyConnectTarget;
			}
			if( _host != null || isServer ) {
				return NetworkConnectionError.AlreadyConnectedToServer;
			}
			TcpClient tcp = new TcpClient();
			try {
				tcp.Connect( ip, port );
				_host = Open( tcp );
				Send( _host, new Message { t = "hello", password = password ?? string.Empty } );
			} catch( SocketException ) {
				Later( "OnFailedToConnect", NetworkConnectionError.ConnectionFailed );
			}
			return NetworkConnectionError.NoError;
		}

		/// <summary>
		/// The server closes a client's connection once what was sent to it has gone out.
		/// </summary>
		public static void CloseConnection( NetworkPlayer target, bool send_notification ) {
			Peer peer = _clients.Find( p => p.player == target );
			if( peer != null ) {
				Drop( peer );
				Later( "OnPlayerDisconnected", target );
			}
		}

		public static void Disconnect() {
			if( _host != null || isServer ) {
				Later( "OnDisconnectedFromServer" );
			}
			MasterServer.UnregisterHost();
			_listener?.Stop();
			_listener = null;
			lock( _peers ) {
				Array.ForEach( _peers.ToArray(), Drop );
			}
			_host = null;
			_buffer.Clear();
			_player = new NetworkPlayer();
		}

		public static void RemoveRPCs( NetworkViewID id ) {
			_buffer.RemoveAll( m => m.view == id.id );
		}

		/* Engine hooks */

		/// <summary>
		/// Delivers the events and messages that came in since the last frame; calls wait while
		/// the message queue is not running.
		/// </summary>
		internal static void Poll() {
			for( int n = _events.Count; n > 0 && _events.Count > 0; n-- ) {
				_events.Dequeue()();
			}
			(Peer, Message) item;
			while( _incoming.TryDequeue( out item ) ) {
				_held.Add( item );
			}
			for( int i = 0; i < _held.Count; i++ ) {
				item = _held[ i ];
				if( isMessageQueueRunning || item.Item2?.t != "rpc" ) {
					_held.RemoveAt( i-- );
					Receive( item.Item1, item.Item2 );
				}
			}
		}

		/// <summary>
		/// Closes everything at once, with no events, and forgets all state.
		/// </summary>
		internal static void Shutdown() {
			Disconnect();
			MasterServer._hosts.Clear();
			_held.Clear();
			_events.Clear();
			_incoming.Clear();
			isMessageQueueRunning = true;
			incomingPassword = string.Empty;
		}

		internal static bool IsActive() {
			return _host != null || _clients.Count > 0 || _events.Count > 0 || !_incoming.IsEmpty;
		}

		/* Connections */

		static void Background( ThreadStart work ) {
			Thread thread = new Thread( () => {
				try {
					work();
				} catch( Exception ) {}
			} );
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Starts reading a new connection: what comes, then its end, goes to the queue.
		/// </summary>
		static Peer Open( TcpClient tcp ) {
			tcp.NoDelay = true;
			Peer peer = new Peer { tcp = tcp, writer = new StreamWriter( tcp.GetStream() ) };
			lock( _peers ) {
				_peers.Add( peer );
			}
			Background( () => {
				StreamReader reader = new StreamReader( tcp.GetStream() );
				try {
					for( string line; ( line = reader.ReadLine() ) != null; ) {
						_incoming.Enqueue( ( peer, JsonSerializer.Deserialize<Message>( line, _json ) ) );
					}
				} finally {
					tcp.Close();
					_incoming.Enqueue( ( peer, null ) );
				}
			} );
			return peer;
		}

		static void Send( Peer peer, Message message ) {
			if( !peer.closed ) {
				try {
					peer.writer.Write( JsonSerializer.Serialize( message, _json ) + "\n" );
					peer.writer.Flush();
				} catch( Exception ) {}
			}
		}

		/// <summary>
		/// Forgets the connection and ends its sending side (what was sent still goes out); the
		/// reader closes the socket once the other side has closed too.
		/// </summary>
		static void Drop( Peer peer ) {
			peer.closed = true;
			lock( _peers ) {
				_peers.Remove( peer );
			}
			if( _clients.Remove( peer ) ) {
				MasterServer.Write();
			}
			try {
				peer.tcp.Client.Shutdown( SocketShutdown.Send );
			} catch( Exception ) {}
		}

		static void Receive( Peer peer, Message message ) {
			if( peer.closed ) {
				return;
			}
			if( message == null ) {
				Drop( peer );
				if( peer == _host ) {
					_host = null;
					_player = new NetworkPlayer();
					if( peer.welcomed ) {
						Engine.SendToAll( "OnDisconnectedFromServer" );
					} else {
						Engine.SendToAll( "OnFailedToConnect", NetworkConnectionError.ConnectionFailed );
					}
				} else if( peer.welcomed ) {
					Engine.SendToAll( "OnPlayerDisconnected", peer.player );
				}
			} else if( message.t == "hello" ) {
				bool wrong_password = message.password != ( incomingPassword ?? string.Empty );
				if( wrong_password || _clients.Count >= _maxConnections ) {
					Send( peer, new Message { t = "refuse", error = wrong_password ? NetworkConnectionError.InvalidPassword : NetworkConnectionError.TooManyConnectedPlayers } );
					Drop( peer );
					return;
				}
				peer.player = new NetworkPlayer { _index = _nextIndex++ };
				peer.welcomed = true;
				_clients.Add( peer );
				MasterServer.Write();
				Send( peer, new Message { t = "welcome", player = peer.player._index } );
				_buffer.ForEach( buffered => Send( peer, buffered ) );
				Send( peer, new Message { t = "ready" } );
				Engine.SendToAll( "OnPlayerConnected", peer.player );
			} else if( message.t == "refuse" ) {
				Drop( peer );
				_host = null;
				Engine.SendToAll( "OnFailedToConnect", message.error );
			} else if( message.t == "welcome" ) {
				peer.welcomed = true;
				_player = new NetworkPlayer { _index = message.player };
			} else if( message.t == "ready" ) {
				Engine.SendToAll( "OnConnectedToServer" );
			} else if( peer == _host ) {
				Invoke( message );
			} else {
				message.sender = peer.player._index;
				Route( message, peer );
			}
		}

		/* RPCs */

		/// <summary>
		/// A call made here (target -1 when a mode is given): the server routes it; a client runs
		/// it at once if it is one of the addressees and sends it to the server unless it is the
		/// only one.
		/// </summary>
		internal static void Call( int view, string name, int mode, int target, object[] args ) {
			Message message = new Message { t = "rpc", view = view, name = name, mode = mode, target = target, sender = _player._index };
			message.args = Array.ConvertAll( args, arg => arg?.ToString() );
			bool here = target < 0 ? mode == (int)RPCMode.All || mode == (int)RPCMode.AllBuffered : target == _player._index;
			if( isServer ) {
				Route( message, null );
			} else {
				if( _host != null && !( target >= 0 && here ) ) {
					Send( _host, message );
				}
				if( here ) {
					Invoke( message );
				}
			}
		}

		/// <summary>
		/// On the server: a call of its own (from null) or a client's goes to its addressees;
		/// buffered ones are kept for later joiners.
		/// </summary>
		static void Route( Message message, Peer from ) {
			RPCMode mode = (RPCMode)message.mode;
			if( mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered ) {
				_buffer.Add( message );
			}
			foreach( Peer peer in _clients.ToArray() ) {
				if( peer != from && ( message.target < 0 ? mode != RPCMode.Server : peer.player._index == message.target ) ) {
					Send( peer, message );
				}
			}
			if( message.target < 0 ? from != null || mode == RPCMode.Server || mode >= RPCMode.All : message.target == _player._index ) {
				Invoke( message );
			}
		}

		/// <summary>
		/// Runs the call on every script of the view's object that has the method.
		/// </summary>
		static void Invoke( Message message ) {
			GameObject go = Engine.SceneObjects().Find( o => o.GetComponent<NetworkView>()?.viewID.id == message.view );
			bool found = false;
			foreach( MonoBehaviour mb in go?.GetComponents<MonoBehaviour>() ?? new MonoBehaviour[ 0 ] ) {
				MethodInfo method = FindRpc( mb.GetType(), message.name, message.args.Length );
				if( method != null ) {
					found = true;
					object[] args = new object[ method.GetParameters().Length ];
					message.args.CopyTo( args, 0 );
					if( args.Length > message.args.Length ) {
						args[ message.args.Length ] = new NetworkMessageInfo { sender = new NetworkPlayer { _index = message.sender } };
					}
					Engine.Guard( () => method.Invoke( mb, args ) );
				}
			}
			if( !found ) {
				Debug.LogError( "RPC call failed: no function '" + message.name + "' on the view " + message.view );
			}
		}

		static MethodInfo FindRpc( Type type, string name, int count ) {
			for( Type t = type; t != null; t = t.BaseType ) {
				foreach( MethodInfo m in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) ) {
					ParameterInfo[] parameters = m.GetParameters();
					if( m.Name == name && ( parameters.Length == count || parameters.Length == count + 1 && parameters[ count ].ParameterType == typeof( NetworkMessageInfo ) ) ) {
						return m;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Sends an engine message to every script at the next frame.
		/// </summary>
		internal static void Later( string message, object value = null ) {
			_events.Enqueue( () => Engine.SendToAll( message, value ) );
		}
	}

	public static class MasterServer {
		/// <summary>
		/// An entry of the shared list: a host and the process that serves it.
		/// </summary>
		internal class HostEntry : HostData {
			public int pid;
		}

		static string _path = Path.Combine( Path.GetTempPath(), "unity-stand-in-master-server.json" );
		static HostEntry _entry;
		internal static List<HostData> _hosts = new List<HostData>();

		public static void RegisterHost( string game_type, string game_name ) {
			if( !Network.isServer ) {
				Network.Later( "OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer );
				return;
			}
			_entry = new HostEntry {
				gameType = game_type, gameName = game_name, ip = new string[] { "127.0.0.1" }, port = Network._port,
				playerLimit = Network._maxConnections, passwordProtected = !string.IsNullOrEmpty( Network.incomingPassword ), pid = Environment.ProcessId
			};
			Write();
			Network.Later( "OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded );
		}

		public static void UnregisterHost() {
			if( _entry != null ) {
				_entry = null;
				Write();
			}
		}

		public static void RequestHostList( string game_type ) {
			_hosts = Edit( null ).FindAll( e => e.gameType == game_type && IsAlive( e.pid ) ).ConvertAll( e => (HostData)e );
			Network.Later( "OnMasterServerEvent", MasterServerEvent.HostListReceived );
		}

		public static HostData[] PollHostList() {
			return _hosts.ToArray();
		}

		/// <summary>
		/// Puts this host's entry, with its player count, in the shared list (or takes it out).
		/// </summary>
		internal static void Write() {
			Edit( list => {
				list.RemoveAll( e => e.pid == Environment.ProcessId );
				if( _entry != null ) {
					_entry.connectedPlayers = Network._clients.Count + 1;
					list.Add( _entry );
				}
			} );
		}

		/// <summary>
		/// Reads the shared list and changes it, holding the file so no other process can meanwhile.
		/// </summary>
		static List<HostEntry> Edit( Action<List<HostEntry>> change ) {
			while( true ) {
				try {
					using( FileStream file = new FileStream( _path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None ) ) {
						List<HostEntry> list = file.Length == 0 ? new List<HostEntry>() : JsonSerializer.Deserialize<List<HostEntry>>( file, Network._json );
						if( change != null ) {
							change( list );
							file.SetLength( 0 );
							file.Position = 0;
							JsonSerializer.Serialize( file, list, Network._json );
						}
						return list;
					}
				} catch( IOException ) {
					Thread.Sleep( 10 );
				}
			}
		}

		static bool IsAlive( int pid ) {
			try {
				return !Process.GetProcessById( pid ).HasExited;
			} catch( ArgumentException ) {
				return false;
			}
		}
	}
}
