using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The title: takes the player's name and the game's password, hosts, joins by address or from
/// the master server's list of hosted games, and goes to the lobby once connected.
/// </summary>
public class TitleScreen : MonoBehaviour {
	public UIInput nameInput;
	public UIInput passwordInput;
	public UIInput addressInput;
	public UIGrid serverList;
	/// <summary>
	/// Inactive row of the server list, copied for each hosted game.
	/// </summary>
	public ServerBrowserEntry serverEntryTemplate;
	
	protected List< GameObject > _serverEntries = new List< GameObject >();
	
	void Start() {
		serverEntryTemplate.gameObject.SetActive( false );
	}
	
	void Update() {
		if( NetworkManager.GetInstance().IsConnected() ) {
			Application.LoadLevel( "Lobby" );
		}
	}
	
	/// <summary>
	/// Takes the name, unless it is empty, and the password.
	/// </summary>
	protected void SetAccount() {
		string user_name = NetworkManager.GetInstance().FormatUsername( nameInput.text );
		if( user_name != string.Empty ) {
			NetworkManager.GetInstance().SetAccountName( user_name );
		}
		
		NetworkManager.GetInstance().SetGamePassword( passwordInput.text );
	}
	
	public void Host() {
		SetAccount();
		NetworkManager.GetInstance().SetRegisterInMasterServer( true );
		NetworkManager.GetInstance().Host();
	}
	
	public void Join() {
		SetAccount();
		NetworkManager.GetInstance().Connect( addressInput.text.Trim() );
	}
	
	public void Refresh() {
		MasterServer.RequestHostList( NetworkManager.GetInstance().GetGameType() );
	}
	
	void OnMasterServerEvent( MasterServerEvent ms_event ) {
		if( ms_event != MasterServerEvent.HostListReceived ) {
			return;
		}
		
		foreach( GameObject old_entry in _serverEntries ) {
			old_entry.SetActive( false );
			Destroy( old_entry );
		}
		_serverEntries.Clear();
		
		HostData[] hosts = MasterServer.PollHostList();
		for( int i = 0; i < hosts.Length; i++ ) {
			GameObject row = Util.CreateChild( serverEntryTemplate.gameObject , serverList.gameObject );
			row.name = "Server " + ( i + 1 );
			row.SetActive( true );
			
			ServerBrowserEntry entry = row.GetComponent< ServerBrowserEntry >();
			entry.title = this;
			entry.Initialize( hosts[ i ] );
			
			_serverEntries.Add( row );
		}
		serverList.Reposition();
	}
	
	public void StartJoin( HostData host ) {
		SetAccount();
		NetworkManager.GetInstance().Connect( host );
	}
}
