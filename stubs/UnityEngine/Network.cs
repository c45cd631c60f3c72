// Stand-in for the Unity 4 engine (headless): legacy networking. SKELETON, to be written.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }

	public enum NetworkConnectionError {
		NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
		ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2,
		IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5, NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
	}

	public enum MasterServerEvent { RegistrationFailedGameName, RegistrationFailedGameType, RegistrationFailedNoServer, RegistrationSucceeded, HostListReceived }

	public struct NetworkPlayer {
		internal int _index;
		public static bool operator ==( NetworkPlayer a, NetworkPlayer b ) { return a._index == b._index; }
		public static bool operator !=( NetworkPlayer a, NetworkPlayer b ) { return a._index != b._index; }
		public override bool Equals( object o ) { return o is NetworkPlayer p && p._index == _index; }
		public override int GetHashCode() { return _index; }
		public override string ToString() { return _index.ToString(); }
	}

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
		public void RPC( string name, RPCMode mode, params object[] args ) {}
		public void RPC( string name, NetworkPlayer target, params object[] args ) {}
	}

	public static class Network {
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
		public static bool isServer { get { return false; } }
		public static bool isMessageQueueRunning = true;
		public static string incomingPassword = string.Empty;
		public static void InitializeSecurity() {}
		public static NetworkConnectionError InitializeServer( int connections, int port, bool use_nat ) { return NetworkConnectionError.NoError; }
		public static bool HavePublicAddress() { return false; }
		public static NetworkConnectionError Connect( HostData host, string password ) { return NetworkConnectionError.NoError; }
		public static NetworkConnectionError Connect( string ip, int port, string password ) { return NetworkConnectionError.NoError; }
		public static void Disconnect() {}
		public static void CloseConnection( NetworkPlayer target, bool send_notification ) {}
		public static void SetSendingEnabled( int group, bool enabled ) {}
		public static void RemoveRPCs( NetworkViewID id ) {}
		internal static void Poll() {}
		internal static void Shutdown() {}
		internal static bool IsActive() { return false; }
	}

	public static class MasterServer {
		public static void RegisterHost( string game_type, string game_name ) {}
		public static void UnregisterHost() {}
		public static void RequestHostList( string game_type ) {}
		public static HostData[] PollHostList() { return new HostData[ 0 ]; }
	}
}
