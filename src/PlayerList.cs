/*
 * Persistent player list panel, shown only while Tab is held during a connected session. It
 * rebuilds from NetworkManager.clientUserList whenever the connection state flips, and then stays
 * in step through the onPlayerConnected and onPlayerDisconnected callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerList : MonoBehaviour {
	public GameObject root;
	protected static PlayerList _instance;
	public UIGrid playerList;
	
	public PlayerListEntry playerListEntryTemplate;
	
	protected List<PlayerListEntry> _playerEntries;

	protected bool _lastConnectionState;
	
	public UILabel gameName;
	public UILabel passwordText;

	public static PlayerList GetInstance() {
		if(_instance == null) {
			_instance = FindObjectOfType(typeof(PlayerList)) as PlayerList;
			if(_instance == null) {
			    GameObject prefab = Instantiate(Resources.Load("Player List")) as GameObject;
			    _instance = prefab.GetComponent<PlayerList>();
			}
			_instance.Initialize();
		}

		return _instance;
	}
	
	public void Initialize() {
		root.SetActive(false);
		playerListEntryTemplate.gameObject.SetActive(false);
		
		_playerEntries = new List<PlayerListEntry>();
		DontDestroyOnLoad(gameObject);
		
		// Subscribed once per instance, when GetInstance first resolves it.
		NetworkManager.GetInstance().onPlayerConnected += AddPlayer;
		NetworkManager.GetInstance().onPlayerDisconnected += RemovePlayer;
	}

	// Use this for initialization
	void Start () {
	    // Any other copy, such as one in a newly loaded scene, destroys itself so only the
	    // persistent instance remains.
	    if(GetInstance() != this) {
			DestroyImmediate(gameObject);
			return;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Polls IsConnected every frame. A client reports true only after its handshake, so the
		// list is built from the complete user list.
		if(NetworkManager.GetInstance().IsConnected() != _lastConnectionState) {
			_lastConnectionState = NetworkManager.GetInstance().IsConnected();
			if(_lastConnectionState == true) {
				InitializePlayerList();
			} else {
				ClearPlayerList();
				root.SetActive(false);
			}
		}

		if(_lastConnectionState) {
			if(Input.GetKeyDown(KeyCode.Tab)) {
				root.SetActive(true);
				playerList.Reposition();
			} else if(Input.GetKeyUp(KeyCode.Tab)) {
				root.SetActive(false);
			}
		}
	}

	public void ClearPlayerList() {
		foreach(PlayerListEntry entry in _playerEntries) {
			Destroy(entry.gameObject);
		}

		_playerEntries.Clear();
	}

	public void InitializePlayerList() {
		ClearPlayerList();
		foreach(string user in NetworkManager.GetInstance().clientUserList) {
		    AddPlayer(user);
		}
		
		gameName.text = NetworkManager.GetInstance().GetHostID() + "'s Game";
		if(NetworkManager.GetInstance().GetGamePassword() != string.Empty) {
			passwordText.text = "Game Password: " + NetworkManager.GetInstance().GetGamePassword();
		} else {
			passwordText.text = string.Empty;
		}
	}

	public void AddPlayer(string account_name) {
		// Each entry clones the hidden template under the template's parent, where the grid lays
		// it out.
		GameObject new_entry = Util.CreateChild(playerListEntryTemplate.gameObject, playerListEntryTemplate.transform.parent.gameObject);
		new_entry.name = "Player List Entry " + _playerEntries.Count;
		PlayerListEntry new_entry_script = new_entry.GetComponent<PlayerListEntry>();
		new_entry_script.gameObject.SetActive(true);
		new_entry_script.Initialize(account_name);
		_playerEntries.Add(new_entry_script);
		
		playerList.Reposition();
	}

	public void RemovePlayer(string account_name) {
		for(int i = 0; i < _playerEntries.Count; i += 1) {
			if(_playerEntries[i].GetAccountName() == account_name) {
				Destroy(_playerEntries[i].gameObject);
				_playerEntries.RemoveAt(i);
				// Stepping back after a removal stops the next entry from being skipped, so every
				// entry with that name is removed.
				i -= 1;
			}
		}
		
		playerList.Reposition();
	}
}
