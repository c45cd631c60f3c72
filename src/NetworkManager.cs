/*
 * Keeps one persistent network session object that hosts or joins a Unity legacy networking game,
 * tracks player accounts and moves game commands between peers. Commands are wrapped as JSON
 * packets by SendCommandTo, relayed by the host, and queued per channel. Game code then pulls them
 * one at a time with ProcessCommand, which calls the handlers registered through
 * GetCommandDefinition. The host owns the account tables, which the handshake RPCs fill, and it
 * stamps each relayed packet with the sender's account id. Predicted commands are queued locally
 * at once, and their network echo is recognized by uid and dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Reach it through GetInstance, which also runs Initialize; until Initialize or Reset runs, the
/// tables and queues are null.
/// </summary>
public class NetworkManager : MonoBehaviour {
	public string nickname = string.Empty;
	public delegate void LogCallback(string text);
	public delegate void PlayerListCallback(string account_id);
	public delegate void NetworkCommandHandler(NetCommand command);
	
	/// <summary>
	/// Each is invoked with an account id: on every peer from OnUserJoinedGame and OnUserLeftGame,
	/// and on the host alone from KickPlayer.
	/// </summary>
	public PlayerListCallback onPlayerConnected;
	public PlayerListCallback onPlayerKicked;
	public PlayerListCallback onPlayerDisconnected;
	public LogCallback logCallback;
	
	/// <summary>
	/// Set to the local id when hosting, and to the id sent in HandshakeResponse when joining.
	/// </summary>
	protected string _hostId;
	protected string _localId = string.Empty;
	/// <summary>
	/// Holds the uids of predicted commands this peer already queued locally; _OnReceiveCommand
	/// removes an entry when its echo arrives, so the command is not queued twice.
	/// </summary>
	protected Dictionary<string, bool> _predictedCommands;
	/// <summary>
	/// Account ids for the player list, kept on every peer through OnUserJoinedGame, OnUserLeftGame
	/// and HandshakeResponse, while the account tables below are filled only on the host.
	/// </summary>
	public List<string> clientUserList;
	protected string _gamePassword;
	protected bool _registrationSucceeded;

	protected Dictionary<string, NetworkCommandDefinition> _commandDictionary;
	protected static NetworkManager _instance;

	protected bool _connected;
	protected bool _connectionAttempted;
	protected NetworkConnectionError _lastError;

	/// <summary>
	/// Pending commands per channel, oldest first.
	/// </summary>
	protected Dictionary<string, List<NetCommand>> _commandQueue;
	public List<NetworkAccount> connectedUsers;
	/// <summary>
	/// This table and _networkPlayerLookup index the same NetworkAccount objects, one by account id
	/// and one by connection.
	/// </summary>
	protected Dictionary<string, NetworkAccount> _userLookup;
	protected Dictionary<NetworkPlayer, NetworkAccount> _networkPlayerLookup;

	/// <summary>
	/// Last tick value seen by GenerateUID and the counter used within that tick.
	/// </summary>
	protected long _uidPrefix;
	protected int _uidSuffix;
	protected bool _registerInMasterServer;

	public void SetGamePassword(string password) {
		_gamePassword = password;
	}
	
	public static bool DoesInstanceExists() {
		return _instance != null;
	}

	/// <summary>
	/// Looks first for an existing scene component, otherwise instantiates the prefab from
	/// Resources; Initialize runs only when the instance is first resolved.
	/// </summary>
	public static NetworkManager GetInstance() {
		if(_instance == null) {
			_instance = FindObjectOfType(typeof(NetworkManager)) as NetworkManager;
			if(_instance == null) {
				_instance = (Instantiate(Resources.Load("Prefabs/Network Manager")) as GameObject).GetComponent<NetworkManager>();
			}
			_instance.Initialize();
		}

		return _instance;
	}
	
	/// <summary>
	/// Drops all accounts, queues, command definitions and predicted uids, so handlers registered
	/// through GetCommandDefinition must be added again after a reset. It also resumes message
	/// processing in case it was paused.
	/// </summary>
	public void Reset() {

		clientUserList = new List<string>();
		
		EnableProcessing(true);

		_connected = false;
		_commandDictionary = new Dictionary<string, NetworkCommandDefinition>();
		_commandQueue = new Dictionary<string, List<NetCommand>>();
		_userLookup = new Dictionary<string, NetworkAccount>();
		_networkPlayerLookup = new Dictionary<NetworkPlayer, NetworkAccount>();

		connectedUsers = new List<NetworkAccount>();

		_predictedCommands = new Dictionary<string, bool>();

		_registrationSucceeded = false;
	}

	/// <summary>
	/// Ignored while connected, so this only takes effect before hosting or joining.
	/// </summary>
	public void SetRegisterInMasterServer(bool new_value) {
		if(!IsConnected()) {
			_registerInMasterServer = new_value;
		}
	}
	
	/// <summary>
	/// The account id cannot change while connected, because accounts and packets are keyed by it.
	/// </summary>
	public void SetAccountName(string new_name) {
		if(!IsConnected()) {
			_localId = new_name;
		}
	}
	
	/// <summary>
	/// Both ids start as the same placeholder, so offline GetLocalID and GetHostID match.
	/// DontDestroyOnLoad keeps the manager alive across scene loads.
	/// </summary>
	public void Initialize() {
		_hostId = "Local Host";
		_localId = "Local Host";


		Reset();
		Network.InitializeSecurity();
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Unity calls this on the host once InitializeServer succeeds; the host registers its own
	/// account and becomes the host id.
	/// </summary>
	public void OnServerInitialized() {
		Log("Server initialized.");
		
		AddAccount(_localId, Network.player);
		
		_hostId = _localId;
		_connected = true;
		
		clientUserList.Add(_localId);
	}
	
	public NetworkAccount LookupAccount(NetworkPlayer player) {
		// Throws KeyNotFoundException for a connection that has no account, such as one that has
		// not completed the handshake.
		return _networkPlayerLookup[player];
	}
	
	public NetworkAccount GetAccount(string account_id) {
		return _userLookup[account_id];
	}
	
	public bool AccountExists(string account_id) {
		return _userLookup.ContainsKey(account_id);
	}

	/// <summary>
	/// Does nothing when the id already exists; HandshakeRequest calls UpdateAccount for that case
	/// instead.
	/// </summary>
	public void AddAccount(string account_id, NetworkPlayer player) {
		if(!AccountExists(account_id)) {
			Debug.Log("Added new account for " + player.ToString());
			NetworkAccount account = new NetworkAccount();
			account.uniqueId = account_id;
			account.player = player;
			account.connected = true;

			_userLookup[account_id] = account;
			_networkPlayerLookup[player] = account;
			connectedUsers.Add(account);
		}
	}
	
	public void UpdateAccount(string account_id, NetworkPlayer player) {
		if(AccountExists(account_id)) {
			Debug.Log("Updated account for " + player.ToString());
			NetworkAccount account = GetAccount(account_id);
			// Removing the old connection key first stops it from resolving to this account after
			// a reconnect.
			_networkPlayerLookup.Remove(account.player);
			account.player = player;
			_networkPlayerLookup[player] = account;
		}
	}

	public void OnPlayerConnected(NetworkPlayer player) {
		if(IsHost()) {

		}
	}

	public void OnPlayerDisconnected(NetworkPlayer player) {
		if(IsHost()) {

		}

		// The account is kept but marked disconnected, which lets the same id rejoin through
		// HandshakeRequest; every peer is told to drop the id from its user list.
		if(IsHost()) {
			if(_networkPlayerLookup.ContainsKey(player)) {
				networkView.RPC("OnUserLeftGame", RPCMode.All, new object[] {
					_networkPlayerLookup[player].uniqueId
				});
				_networkPlayerLookup[player].connected = false;
			}
		}
	}
	
	/// <summary>
	/// Client side: Unity calls this once the transport connects. The build number is sent as a
	/// string so HandshakeRequest can compare it with the host's.
	/// </summary>
	public void OnConnectedToServer() {
		Log("Sending handshake...");

		networkView.RPC("HandshakeRequest", RPCMode.Server, new object[] { 
																		_localId,
																		Globals.GetInstance().buildNumber + string.Empty
																	 });
	}
	
	public bool IsConnected() {
		return _connected;
	}

	/* COMMUNICATION STUFF */

	public NetworkCommandDefinition GetCommandDefinition(string command) {
		// Creates an empty definition on first use, so the result can be configured with chained
		// calls such as SetBuffered(true).AddHandler(h), and any command name ever sent gets an
		// entry.
		if(!_commandDictionary.ContainsKey(command)) {
			_commandDictionary[command] = new NetworkCommandDefinition();
		}

		return _commandDictionary[command];
	}

	/// <summary>
	/// Builds the id from clock ticks plus a counter that grows while the tick value repeats. Two
	/// calls at tick 100 give 100_0 and 100_1, and a later call at tick 101 gives 101_0. Ids are
	/// unique only per peer, so echoes are matched on account_user_id together with the uid.
	/// </summary>
	public string GenerateUID() {
		long current_ticks = DateTime.Now.Ticks;
		if(current_ticks == _uidPrefix) {
			_uidSuffix += 1;
		} else {
			_uidSuffix = 0;
			_uidPrefix = current_ticks;
		}

		return current_ticks + "_" + _uidSuffix;
	}

	/// <summary>
	/// isBuffered makes the host broadcast with RPCMode.AllBuffered, so peers that join later also
	/// receive the command. isPredicted makes the sender queue the command locally right away.
	/// </summary>
	public class NetworkCommandDefinition {
		public NetworkCommandHandler handler;
		public bool isBuffered;
		public bool isPredicted;
		public bool isServerCommand;

		public NetworkCommandDefinition SetBuffered(bool val) {
			isBuffered = val;
			return this;
		}

		public NetworkCommandDefinition SetPredicted(bool val) {
			isPredicted = val;
			return this;
		}

		public NetworkCommandDefinition AddHandler(NetworkCommandHandler val) {
			// Delegates combine, so several handlers can share one command, and ProcessCommand
			// runs them all.
			handler += val;
			return this;
		}

		public NetworkCommandDefinition RemoveHandler(NetworkCommandHandler val) {
			handler -= val;
			return this;
		}
	}

	/// <summary>
	/// Sends to one account when recipient is non-empty, otherwise to everyone. The uid and the
	/// predicted flag are recorded before sending so the network echo can be recognized.
	/// </summary>
	public void SendCommandTo(string command, Hashtable command_data, string channel, string recipient) {
		Hashtable packet = new Hashtable();
		bool is_predicted = GetCommandDefinition(command).isPredicted;
		string uid = GenerateUID();
		packet["command_uid"] = uid;
		packet["command_name"] = command;
		packet["command_channel"] = channel;
		packet["data"] = command_data;
		
		if(recipient != string.Empty) {
			packet["command_recipient"] = recipient;
		}
			   
		if(is_predicted) {
			_predictedCommands[uid] = true;
		}
		
		string packet_string = Json.Serialize(packet);
		Debug.Log("Send command:" + packet_string);
		
		if(IsConnected()) {
			// Host path: a JSON round trip lets the packet be stamped with the host's own id. When
			// the packet is queued locally, its values then have the same types as a packet
			// decoded from the network.
			if(IsHost()) {
				packet = new Hashtable(Json.Deserialize(packet_string) as Dictionary<string, object>);
				packet["account_user_id"] = GetInstance().GetLocalID();
				packet_string = Json.Serialize(packet);

				// An unknown recipient id falls through to the broadcast branches below.
				if(packet.ContainsKey("command_recipient") && AccountExists(packet["command_recipient"].ToString())) {
					NetworkPlayer packet_recipient = GetAccount(packet["command_recipient"].ToString()).player;
					if(packet_recipient != Network.player) {
						networkView.RPC("_OnReceiveCommand", packet_recipient, new object[] {
							packet_string
						});
					} else {
						// A command addressed to the host itself is never sent over the network;
						// setting the flag routes it into the local queue below.
						is_predicted = true;
					}
				} else if(GetCommandDefinition(command).isBuffered) {
					networkView.RPC("_OnReceiveCommand", RPCMode.AllBuffered, new object[] {
						packet_string
					});
				} else {
					// RPCMode.All also runs _OnReceiveCommand on the host. A non-predicted command
					// therefore reaches the host's queue through that echo, while a predicted one
					// is queued below and its echo is dropped.
					networkView.RPC("_OnReceiveCommand", RPCMode.All, new object[] {
						packet_string
					});
				}

				if(is_predicted) {
					packet_string = Json.Serialize(packet);
					_OnCommand(packet, new NetworkMessageInfo());
				}
			} else {
				// Client path: the host stamps the sender id and relays the packet back. A
				// non-predicted command reaches this client's own queue only after that round
				// trip.
				networkView.RPC("_SendCommand", RPCMode.Server, new object[] {
					packet_string
				});
				
				if(is_predicted) {
					packet = new Hashtable(Json.Deserialize(packet_string) as Dictionary<string, object>);
					packet["account_user_id"] = GetInstance().GetLocalID();
					packet_string = Json.Serialize(packet);
					_OnCommand(packet, new NetworkMessageInfo());
				}
			}
		} else {
			// Offline, every command is queued locally at once, stamped with the local id, and
			// recipients and buffering do not apply.
			packet = new Hashtable(Json.Deserialize(packet_string) as Dictionary<string, object>);
			packet["account_user_id"] = GetInstance().GetLocalID();
			packet_string = Json.Serialize(packet);
			_OnCommand(packet, new NetworkMessageInfo());
		}
	}
	
	/// <summary>
	/// Defaults to the game channel and no recipient.
	/// </summary>
	public void SendCommand(string command, Hashtable command_data) {
		SendCommand (command, command_data, "game");
	}
	
	public void SendCommand(string command, Hashtable command_data, string channel) {
		SendCommandTo(command, command_data, channel, string.Empty);
	}

	/// <summary>
	/// Runs on the host for packets sent by clients. The sender's account id overwrites any
	/// account_user_id the client set, and packets from accounts marked disconnected are dropped. A
	/// sender without an account makes LookupAccount throw.
	/// </summary>
	[RPC]
	protected void _SendCommand(string data, NetworkMessageInfo info) {
		NetworkAccount account = GetInstance().LookupAccount(info.sender);
		
		if(!account.connected) {
			return;
		}
		
		Hashtable new_data = new Hashtable(Json.Deserialize(data) as Dictionary<string, object>);
		new_data["account_user_id"] = account.uniqueId;

		data = Json.Serialize(new_data);

		if(new_data.ContainsKey("command_recipient") && AccountExists(new_data["command_recipient"].ToString())) {
			NetworkPlayer packet_recipient = GetAccount(new_data["command_recipient"].ToString()).player;
			if(packet_recipient != Network.player) {
				networkView.RPC("_OnReceiveCommand", packet_recipient, new object[] {
						data
					});
			} else {
				_OnCommand(new_data, new NetworkMessageInfo());
			}
		} else if(GetCommandDefinition(new_data["command_name"].ToString()).isBuffered) {
			networkView.RPC("_OnReceiveCommand", RPCMode.AllBuffered, new object[] {
				data
			});
		} else {
			networkView.RPC ("_OnReceiveCommand", RPCMode.All, new object[] {
				data
			});
		}
	}

	/// <summary>
	/// Runs on every receiver of a relayed packet, including the sending peer itself for
	/// broadcasts.
	/// </summary>
	[RPC]
	protected void _OnReceiveCommand(string data, NetworkMessageInfo info) {
		if(Globals.GetInstance().debug) {
			Debug.Log("Got command:" + data);
		}
		
		Hashtable packet = new Hashtable(Json.Deserialize(data) as Dictionary<string, object>);
		// Relayed packets always carry command_uid and account_user_id; if either is missing, the
		// ToString calls throw.
		string uid = packet["command_uid"].ToString();

		// ignore packets that we both sent and received
		if(packet["account_user_id"].ToString() == GetLocalID() &&
		   _predictedCommands.ContainsKey(uid)) {
			_predictedCommands.Remove(uid);
			return;
		}
		_OnCommand(packet, info);
	}
	
	/// <summary>
	/// Queues the packet on the channel that NetCommand reads from it; no handler runs until
	/// ProcessCommand is called for that channel.
	/// </summary>
	protected void _OnCommand(Hashtable data, NetworkMessageInfo info) {
		NetCommand command = new NetCommand(data);
		GetMessageQueue(command.GetChannel()).Add(command);
	}
	
	/// <summary>
	/// Creates the list on first use, so an unknown channel yields an empty queue rather than an
	/// error. The live list is returned, so callers can change the queue through it.
	/// </summary>
	public List<NetCommand> GetMessageQueue(string channel) {
		if(!_commandQueue.ContainsKey(channel)) {
			_commandQueue[channel] = new List<NetCommand>();
		}
		return _commandQueue[channel];
	}

	public bool HasCommands(string channel) {
		return GetMessageQueue(channel).Count > 0;
	}
	
	/// <summary>
	/// Takes the oldest command and runs its handlers, one command per call, so callers loop on
	/// HasCommands to drain a channel. A command whose definition has no handlers is dropped
	/// silently, and one with no definition at all is logged and dropped.
	/// </summary>
	public void ProcessCommand(string channel) {
		if(!HasCommands(channel)) {
			return;
		}
		
		NetCommand command = GetMessageQueue(channel)[0];
		GetMessageQueue(channel).RemoveAt(0);
		
		string command_name = command.GetCommandName();
		if(_commandDictionary.ContainsKey(command_name)) {
			if(_commandDictionary[command_name].handler != null) {
				_commandDictionary[command_name].handler(command);
			}
		} else {
			Debug.Log ("Received invalid command: " + command.GetCommandName());
		}
	}

	/// <summary>
	/// Pausing stops incoming RPCs from being delivered and stops sending on group 0; Reset always
	/// turns both back on.
	/// </summary>
	public void EnableProcessing(bool enable) {
		Debug.Log("Enable processing: " + enable);
		Network.isMessageQueueRunning = enable;
		Network.SetSendingEnabled(0, enable);
	}

	/// <summary>
	/// Trims the name, strips symbols, cuts it to 16 characters, then swaps parentheses for square
	/// brackets and spaces for underscores. The swaps keep the length, so the result never exceeds
	/// 16. For example, "  Bob (the) Great ", if StripSymbols has nothing to remove, becomes
	/// "Bob_[the]_Great".
	/// </summary>
	public string FormatUsername(string name) {
		name = name.Trim();
		name = NGUITools.StripSymbols(name);
		if(name.Length > 16) {
			name = name.Substring(0, 16);
		}
		
		name = name.Replace("(", "[");
		name = name.Replace(")", "]");
		name = name.Replace(" ", "_");
		return name;
	}

	/// <summary>
	/// Returns false only for errors that Network.Connect reports at once. Later failures arrive
	/// through Unity's OnFailedToConnect message, which is handled by the same method below.
	/// </summary>
	public bool Connect(HostData data) {
		Log("Attempting to connect...");
		NetworkConnectionError error = Network.Connect(data, _gamePassword);
		if(error != NetworkConnectionError.NoError) {
			OnFailedToConnect(error);
			return false;
		}

		return true;
	}

	public bool Connect(string address) {
		Log("Attempting to connect...");
		// Uses the same fixed port that Host listens on.
		NetworkConnectionError error = Network.Connect(address, 27015, _gamePassword);
		if(error != NetworkConnectionError.NoError) {
			OnFailedToConnect(error);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// The password is applied before the server starts, and only when it is non-empty.
	/// InitializeServer allows 5 connections and uses NAT punchthrough when the machine has no
	/// public address.
	/// </summary>
	public bool Host() {
		if(_gamePassword != string.Empty) {
			Network.incomingPassword = _gamePassword;
			Log ("Game password set.");
		}
		
		NetworkConnectionError error = Network.InitializeServer(5, 27015, !Network.HavePublicAddress());
		if(error != NetworkConnectionError.NoError) {
			PopupSystem.GetInstance().ShowBasicPopup("Failed to start server!", GetErrorReason(error));
			Log ("Could not start server: " + GetErrorReason(error));
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Registers under GetGameType, which embeds the build number and the debug flag.
	/// </summary>
	public void RegisterMasterServer() {
		if(_registerInMasterServer) {
			MasterServer.RegisterHost(GetGameType(), _localId + "'s Game");
		}
	}

	/// <summary>
	/// The success message is logged once; it is logged again only after a failure or Reset clears
	/// the flag.
	/// </summary>
	public void OnMasterServerEvent(MasterServerEvent ms_event) {
		if(ms_event == MasterServerEvent.RegistrationSucceeded) {
			if(!_registrationSucceeded) {
				Log("Successfully registered to Master Server.");
				_registrationSucceeded = true;
			}
		} else if(ms_event == MasterServerEvent.RegistrationFailedGameName) {
			Log ("Failed to register to Master Server: Invalid Game Name.");
			_registrationSucceeded = false;
		} else if(ms_event == MasterServerEvent.RegistrationFailedGameType) {
			Log ("Failed to register to Master Server: Invalid Game Type.");
			_registrationSucceeded = false;
		} else if(ms_event == MasterServerEvent.RegistrationFailedNoServer) {
			Log ("Failed to register to Master Server: No Master Server.");
			_registrationSucceeded = false;
		} else if(ms_event == MasterServerEvent.HostListReceived) {
			Log ("Received Game List.");
		}
	}

	public void UnregisterMasterServer() {
		if(_registerInMasterServer) {
			MasterServer.UnregisterHost();
		}
	}

	/// <summary>
	/// Offline, the local peer counts as host, so host-only code also runs in single player. A
	/// joining client also counts as host until HandshakeResponse sets _connected.
	/// </summary>
	public bool IsHost() {
		if(!IsConnected()) {
			return true;
		}
	    return Network.isServer;
	}

	public void ClearMessageQueue(string channel) {
		GetMessageQueue(channel).Clear();
	}
	
	/// <summary>
	/// Offline, every id counts as local.
	/// </summary>
	public bool IsLocalPlayer(string account_id) {
		if(!IsConnected()) {
			return true;
		}
		
		if(account_id == _localId) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Only a session that finished connecting is reset, after which the Title scene loads.
	/// </summary>
	public void OnDisconnectedFromServer() {
		if(_connected) {
			Log ("Disconnected from server.");
			_connected = false;
			Reset();
			Application.LoadLevel("Title");
		}
	}
	
	/// <summary>
	/// Host only, by account id. Both messages are sent before CloseConnection so the kicked player
	/// still receives its own, and true asks Unity to notify that peer of the disconnect.
	/// </summary>
	public void KickPlayer(string player_name) {
		if(IsHost()) {
			if(player_name != GetLocalID()) {
				if(AccountExists(player_name)) {
					NetworkAccount account = GetAccount(player_name);
					networkView.RPC("ServerMessage", RPCMode.Others, player_name + " was kicked from the game.");
					networkView.RPC("ServerMessage", account.player, "You were kicked from the game.");
					Network.CloseConnection(account.player, true);

					if(onPlayerKicked != null) {
						onPlayerKicked(player_name);
					}
				}
			} else {
				Log ("You cannot kick yourself.");
			}
		}
	}
	
	/// <summary>
	/// Host side of a join. A build mismatch, or an id already connected elsewhere, closes the new
	/// connection, while a known but disconnected id is rebound to the new connection.
	/// </summary>
	[RPC]
	public void HandshakeRequest(string user_id, string build, NetworkMessageInfo info) {
		networkView.RPC("ServerMessage", info.sender, "Received handshake...");

		if(build != Globals.GetInstance().buildNumber + string.Empty) {
			networkView.RPC("ServerMessage", info.sender, "You are running a different version than the host.");
			Network.CloseConnection(info.sender, true);
			return;
		}

		// check if account id already exists on this server
		// if so, refuse the new connection
		if(AccountExists(user_id)) {
			if(GetAccount(user_id).connected) {
				networkView.RPC("ServerMessage", info.sender, "You may only log into your account from one location.");
				Network.CloseConnection(info.sender, true);
				return;
			} else {
				UpdateAccount(user_id, info.sender);
			}
		} else {
			AddAccount(user_id, info.sender);
		}
		GetAccount(user_id).connected = true;
		
		// The list is serialized before OnUserJoinedGame adds the newcomer, so the joiner receives
		// everyone else and then adds itself from the broadcast below.
		string client_user_list_string = Json.Serialize(clientUserList);
		
		networkView.RPC("HandshakeResponse", info.sender, GetLocalID(), client_user_list_string);
		networkView.RPC("OnUserJoinedGame", RPCMode.All, user_id);
	}
	
	[RPC]
	public void OnUserJoinedGame(string new_user, NetworkMessageInfo info) {
		// This check stops a repeated announcement from duplicating a name.
		if(!clientUserList.Contains(new_user)) {
			clientUserList.Add(new_user);
		}
		
		Log (new_user + " has joined the game!");
		
		if(onPlayerConnected != null) {
			onPlayerConnected(new_user);
		}
	}
	
	[RPC]
	public void OnUserLeftGame(string user, NetworkMessageInfo info) {
		if(clientUserList.Contains(user)) {
			clientUserList.Remove(user);
		}
		
		Log (user + " has left the game!");
		
		if(onPlayerDisconnected != null) {
			onPlayerDisconnected(user);
		}
	}
	
	[RPC]
	public void ServerMessage(string text, NetworkMessageInfo info) {
		Log(text);
	}

	[RPC]
	public void HandshakeResponse(string host_id, string connected_users, NetworkMessageInfo info) {
		// Client side: the received users are appended without clearing the list, each entry is
		// cast to string by the foreach, and _connected turns true only here.
		_hostId = host_id;
		Log("Handshake response received.");

		Log("Connected!");
		Log("Host is " + GetHostID());
		
		List<object> user_list = Json.Deserialize(connected_users) as List<object>;
		Log("Connected users: ");
		foreach(string user in user_list) {
			clientUserList.Add(user);
			Log ("-" + user);
		}
		
		_connected = true;
	}
	
	/// <summary>
	/// Every network status message passes through here; logCallback receives the text without the
	/// console prefix.
	/// </summary>
	public void Log(string text) {
		Debug.Log("NETWORK MANAGER: " + text);
		
		if(logCallback != null) {
			logCallback(text);
		}
	}
	
	public string GetHostID() {
		return _hostId;
	}
	
	public string GetLocalID() {
		return _localId;
	}
	
	public string GetGameType() {
		return "PUZZLEMONSTER_GAME_TEST_V" + Globals.GetInstance().buildNumber + (Globals.GetInstance().debug ? "_DEBUG" : string.Empty);
	}

	public void OnFailedToConnect(NetworkConnectionError error) {	
		_lastError = error;
		
		PopupSystem.GetInstance().ShowBasicPopup("Failed to connect!", GetErrorReason(error));
		Log ("Failed to connect: " + GetErrorReason(error) + string.Empty);
	}
	
	/// <summary>
	/// Errors not listed keep the default text.
	/// </summary>
	public string GetErrorReason(NetworkConnectionError error) {
		string reason = "No reason specified.";
		if(error == NetworkConnectionError.AlreadyConnectedToAnotherServer) {
			reason = "Already connected to another server.";
		} else if(error == NetworkConnectionError.AlreadyConnectedToServer) {
			reason = "Already connected to server.";
		} else if(error == NetworkConnectionError.ConnectionBanned) {
			reason = "Banned.";
		} else if(error == NetworkConnectionError.ConnectionFailed) {
			reason = "Connection failed.";
		} else if(error == NetworkConnectionError.InvalidPassword) {
			reason = "Invalid password.";
		} else if(error == NetworkConnectionError.IncorrectParameters) {
			reason = "Incorrect parameters.";
		} else if(error == NetworkConnectionError.NATPunchthroughFailed) {
			reason = "NAT Punchthrough failed.";
		} else if(error == NetworkConnectionError.CreateSocketOrThreadFailure) {
			reason = "Failed to create socket or thread.";
		} else if(error == NetworkConnectionError.EmptyConnectTarget) {
			reason = "No connection target specified.";
		} else if(error == NetworkConnectionError.InternalDirectConnectFailed) {
			reason = "Internal direct connect failed.";
		} else if(error == NetworkConnectionError.TooManyConnectedPlayers) {
			reason = "Too many players.";
		} else if(error == NetworkConnectionError.NATTargetConnectionLost) {
			reason = "NAT target connection lost.";
		} else if(error == NetworkConnectionError.NATTargetNotConnected) {
			reason = "NAT target not connected.";
		} else if(error == NetworkConnectionError.NoError) {
			reason = "No error.";
		}

		return reason;
	}
	
	public NetworkConnectionError GetLastError() {
		return _lastError;
	}
	
	public string GetGamePassword() {
		return _gamePassword;
	}
}
