/*
 * Runs the pre-game lobby: it lists base-form monsters, shows two team panels of three slots each,
 * and keeps a shared team roster in sync through named network commands on the "lobby" and "chat"
 * channels. The handlers registered in Start are run from Update, which drains those channels
 * every frame. Joining follows a fixed exchange: InitializeLobby resets the local roster and asks
 * the host for RequestTeamState. The host answers the sender with UpdateTeamState, which loads the
 * roster and reveals the lobby. Slot edits go out as AddMonster, RemoveMonster or SetSlotType, and
 * StartGame carries the host's final roster into the Game scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Lobby : MonoBehaviour 
{
	public CharacterButton templateCharacterButton;
	public UIGrid characterList;
	public GameObject lobbyRoot;
	
	protected bool _initialized = false;
	/// <summary>
	/// Roster for each team, indexed the same as _teamPanels; it is replaced wholesale whenever a
	/// serialized roster arrives.
	/// </summary>
	public List< TeamData > teams;
	public Dictionary< string, int > _teamLookup;
	
	public List< UIGrid > playerButtonGrids;
	
	public UIScrollableTextList log;
	
	public GameObject startGameButton;
	public UIInput chatInput;
	
	public TeamPanel teamPanelTemplate;
	/// <summary>
	/// Two panels created by InitializeTeams; index 0 and 1 are also the team_id used in slot
	/// commands.
	/// </summary>
	protected List< TeamPanel > _teamPanels;
	
	public UILabel gameStartText;
	
	public AudioClip startGameEnableSound;
	public AudioClip startGameSound;
	
	void Start()
	{
		// Gets the Globals instance first, because the monster list and later lookups depend on
		// it.
		Globals.GetInstance();
		log.textLabel.text = string.Empty;
		
		_teamLookup = new Dictionary< string, int >();
		
		// With no connection (for example, when the scene is started directly), the lobby hosts a
		// local session under the name "Local Host" so the host-only paths below still run.
		if ( !NetworkManager.GetInstance().IsConnected() )
		{
			NetworkManager.GetInstance().SetAccountName( "Local Host" );
			NetworkManager.GetInstance().Host();
		}
		
		templateCharacterButton.gameObject.SetActive( false );
		
		// The loop index i is the position in the full monsters list, not in the button list, so
		// skipped non-base forms leave gaps. For example, monsters at indices 0 and 2 get buttons
		// initialized with 0 and 2.
		for ( int i = 0; i < Globals.GetInstance().monsters.Count; ++i )
		{
			MonsterData monster_data = Globals.GetInstance().monsters[ i ];
			
			if ( !monster_data.isBaseForm )
			{
				continue;
			}
			
			CharacterButton button = CreateCharacterButton( characterList.gameObject );
			string id_text = monster_data.GetIdText();
			button.gameObject.name = id_text;
			button.Initialize( monster_data, i );
			button.onClick += OnCharacterClicked;
		}
		characterList.Reposition();
		
		// Stays hidden until UpdateTeamState delivers a roster, so no one sees or edits slots
		// before the state is loaded.
		lobbyRoot.SetActive( false );
		
		Debug.Log( "Clearing out existing RPCs..." );
		
		NetworkManager.GetInstance();
		
		// Only the host clears RPCs buffered on the manager's network view, so buffered commands
		// from an earlier session are not replayed to new joiners.
		if ( NetworkManager.GetInstance().IsHost() )
		{
			Network.RemoveRPCs( NetworkManager.GetInstance().networkView.viewID );
		}
		
		NetworkManager.GetInstance().logCallback += LogServerText;
		
		// InitializeLobby and StartGame are buffered, so peers that connect later still receive
		// them. Only AddChat is predicted. Handlers are registered before processing is enabled,
		// so no queued command arrives without a handler.
		NetworkManager.GetInstance().GetCommandDefinition( "InitializeLobby" ).AddHandler( InitializeLobby ).SetBuffered( true ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "SetTeamState" ).AddHandler( SetTeamState ).SetBuffered( false ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "RequestTeamState" ).AddHandler( RequestTeamState ).SetBuffered( false ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "UpdateTeamState" ).AddHandler( UpdateTeamState ).SetBuffered( false ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "AddMonster" ).AddHandler( AddMonster ).SetBuffered( false ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "SetSlotType" ).AddHandler( SetSlotType ).SetBuffered( false ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "RemoveMonster" ).AddHandler( RemoveMonster ).SetBuffered( false ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "LogMessage" ).AddHandler( LogMessage ).SetBuffered( false ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "StartGame" ).AddHandler( StartGame ).SetBuffered( true ).SetPredicted( false );
		NetworkManager.GetInstance().GetCommandDefinition( "AddChat" ).AddHandler( AddChat ).SetBuffered( false ).SetPredicted( true );
		
		startGameButton.SetActive( false );
		
		NetworkManager.GetInstance().EnableProcessing( true );
		
		teamPanelTemplate.gameObject.SetActive( false );
		
		// The guard keeps the panels from being built twice. Teams must exist before the host
		// sends InitializeLobby, because the reply path indexes _teamPanels.
		if ( !_initialized )
		{
			_initialized = true;
			InitializeTeams();
		}
		
		if ( NetworkManager.GetInstance().IsHost() )
		{
			// The host starts the handshake and lists the game on the master server. Only the host
			// watches for disconnects, because it is the one that frees the slots a leaving player
			// held.
			NetworkManager.GetInstance().SendCommand( "InitializeLobby", new Hashtable(), "lobby" );
			
			NetworkManager.GetInstance().RegisterMasterServer();
			
			NetworkManager.GetInstance().onPlayerDisconnected += OnPlayerDisconnect;
		}
	}
	
	public void InitializeTeams()
	{
		_teamPanels = new List< TeamPanel >();
		
		// Exactly two panels are built, with x mirrored about the parent. For example, a template
		// at x=200 puts team 0 at 200 and team 1 at -200.
		for ( int i = 0; i < 2; ++i )
		{
			GameObject root = Util.CreateChild( teamPanelTemplate.gameObject, teamPanelTemplate.transform.parent.gameObject );
			root.SetActive( true );
			
			root.transform.localPosition = new Vector3( teamPanelTemplate.transform.localPosition.x * ( i % 2 == 0 ? 1 : -1 ), teamPanelTemplate.transform.localPosition.y, teamPanelTemplate.transform.localPosition.z );
			TeamPanel panel = root.GetComponent< TeamPanel >();
			panel.Initialize( this, i );
			_teamPanels.Add( panel );
		}
	}
	
	public void InitializeLobby( NetCommand command )
	{
		// Forces every team to exactly three empty entries, overwriting existing ones and adding
		// missing ones, so indexing by slot is safe before the host's roster arrives.
		foreach ( TeamData team_data in teams )
		{
			for ( int i = 0; i < 3; ++i )
			{
				if ( i < team_data.players.Count )
				{
					team_data.players[ i ] = new TeamEntryData();
				}
				else
				{
					team_data.players.Add( new TeamEntryData() );
				}
			}
		}
		
		Hashtable requestData = new Hashtable();
		// Asks only the host for the roster. The reply comes back as UpdateTeamState to this
		// sender alone.
		NetworkManager.GetInstance().SendCommandTo( "RequestTeamState", requestData, "lobby", NetworkManager.GetInstance().GetHostID() );
	}
	
	public void RequestTeamState( NetCommand command )
	{
		Debug.Log( command.GetSenderId() + " requested team state... sending." );
		// Answers only the requesting peer, with a snapshot of the host's current teams.
		NetworkManager.GetInstance().SendCommandTo( "UpdateTeamState", SerializeTeams(), "lobby", command.GetSenderId() );
	}
	
	public void UpdateTeamState( NetCommand command )
	{
		Debug.Log( "Updating team state..." );
		DeserializeTeams( command.data );
		
		// The lobby first becomes visible here, once a roster has been loaded.
		lobbyRoot.SetActive( true );
		
		UpdateStartButton();
	}
	
	public void UpdateStartButton()
	{
		// The label always reflects the slot count. For example, with 2 teams of 3 and 4 slots
		// owned, it reads "Add 2 more monster(s) to start!".
		if ( IsGameValid() )
		{
			gameStartText.text = "Waiting for Host to start game...";
		}
		else
		{
			gameStartText.text = "Add " + CountEmptySlots() + " more monster(s) to start!";
		}
		
		// Only the host ever shows the start button. The enable sound plays only on the switch
		// from hidden to shown, not on every refresh.
		if ( NetworkManager.GetInstance().IsHost() )
		{
			if ( !IsGameValid() )
			{
				if ( startGameButton.activeSelf )
				{
					startGameButton.gameObject.SetActive( false );
				}
			}
			else if ( !startGameButton.gameObject.activeSelf )
			{
				startGameButton.gameObject.SetActive( true );
				SoundSystem.GetInstance().PlaySound( startGameEnableSound );
			}
		}
		
		// The status text and the start button are never shown together. On clients the button
		// stays hidden from Start, so the text always shows.
		gameStartText.gameObject.SetActive( !startGameButton.gameObject.activeSelf );
	}
	
	public void DeserializeTeams( Hashtable table )
	{
		Debug.Log( "Deserialized teams." );
		teams = new List< TeamData >();
		
		// Expects table["teams"] to be a list of string-keyed dictionaries. If the value is
		// another type, the as-cast gives null and the foreach throws.
		List< object > teamTable = table[ "teams" ] as List< object >;
		
		foreach ( Dictionary< string, object > t in teamTable )
		{
			TeamData data = new TeamData();
			data.DeserializeData( new Hashtable( t ) );
			teams.Add( data );
		}
		
		// Loads only as far as both sides reach. Teams beyond the two panels, or entries beyond a
		// panel's slots, stay in the data but get no UI.
		for ( int i = 0; i < teams.Count && i < _teamPanels.Count; ++i )
		{
			TeamData team_data = teams[ i ];
			
			TeamPanel panel = _teamPanels[ i ];
			panel.LoadFromTeamData( team_data );
			
			for ( int j = 0; j < team_data.players.Count && j < panel.GetSlots().Count; ++j )
			{
				panel.GetSlots()[ j ].LoadFromEntryData( team_data.players[ j ] );
			}
		}
	}
	
	public Hashtable SerializeTeams()
	{
		Hashtable table = new Hashtable();
		
		List< Hashtable > teamTable = new List< Hashtable >();
		foreach ( TeamData teamData in teams )
		{
			teamTable.Add( teamData.SerializeData() );
		}
		// Produces the shape that DeserializeTeams reads back: a "teams" key holding one table per
		// team.
		table[ "teams" ] = teamTable;
		
		return table;
	}
	
	public void SetTeamState( NetCommand command )
	{
		Debug.Log( "SET TEAM STATE" );
	}
	
	public void OnDestroy()
	{
		if ( NetworkManager.DoesInstanceExists() )
		{
			NetworkManager.GetInstance().logCallback -= LogServerText;
			
			NetworkManager.GetInstance().GetCommandDefinition( "InitializeLobby" ).RemoveHandler( InitializeLobby );
			NetworkManager.GetInstance().GetCommandDefinition( "SetTeamState" ).RemoveHandler( SetTeamState );
			NetworkManager.GetInstance().GetCommandDefinition( "RequestTeamState" ).RemoveHandler( RequestTeamState );
			NetworkManager.GetInstance().GetCommandDefinition( "UpdateTeamState" ).RemoveHandler( UpdateTeamState );
			NetworkManager.GetInstance().GetCommandDefinition( "AddMonster" ).RemoveHandler( AddMonster );
			NetworkManager.GetInstance().GetCommandDefinition( "SetSlotType" ).RemoveHandler( SetSlotType );
			NetworkManager.GetInstance().GetCommandDefinition( "LogMessage" ).RemoveHandler( LogMessage );
			NetworkManager.GetInstance().GetCommandDefinition( "StartGame" ).RemoveHandler( StartGame );
			NetworkManager.GetInstance().GetCommandDefinition( "AddChat" ).RemoveHandler( AddChat );
			NetworkManager.GetInstance().GetCommandDefinition( "RemoveMonster" ).RemoveHandler( RemoveMonster );
			
			// Unhooks every handler and event and drops queued lobby commands, so a destroyed
			// lobby is never called back. It is skipped when the manager is already gone.
			NetworkManager.GetInstance().ClearMessageQueue( "lobby" );
			
			NetworkManager.GetInstance().onPlayerDisconnected -= OnPlayerDisconnect;
		}
	}
	
	public void OnPlayerDisconnect( string account_name )
	{
		Hashtable data = new Hashtable();
		
		// Frees every slot the leaving account held. One player can hold several slots, and each
		// one gets its own RemoveMonster broadcast.
		for ( int teamId = 0; teamId < teams.Count; ++teamId )
		{
			for ( int slotId = 0; slotId < teams[ teamId ].players.Count; ++slotId )
			{
				if ( teams[ teamId ].players[ slotId ].playerId == account_name )
				{
					data[ "team_id" ] = teamId;
					data[ "slot_id" ] = slotId;
					NetworkManager.GetInstance().SendCommand( "RemoveMonster", data, "lobby" );
				}
			}
		}
	}
	
	public CharacterButton CreateCharacterButton( GameObject parent )
	{
		GameObject new_button = Instantiate( templateCharacterButton.gameObject ) as GameObject;
		// The clone must be activated explicitly, because Start deactivates the template it is
		// copied from.
		new_button.SetActive( true );
		
		new_button.transform.parent = parent.transform;
		Util.InitializeTransform( new_button );
		
		return new_button.GetComponent< CharacterButton >();
	}
	
	public void SetSlotType( NetCommand command )
	{
		// The ids are parsed through ToString, so they may arrive boxed as any numeric type.
		// Non-numeric text makes int.Parse throw.
		int slot_id = int.Parse( command.data[ "slot_id" ].ToString() );
		int team_id = int.Parse( command.data[ "team_id" ].ToString() );
		
		if ( !IsValidSlot( team_id, slot_id ) )
		{
			return;
		}
		
		string slot_type = command.data[ "slot_type" ].ToString();
		// Reuses this command's team_id and slot_id to empty the slot before its type changes.
		// That call also refreshes the start button.
		RemoveMonster( command );
		_teamPanels[ team_id ].GetSlots()[ slot_id ].SetSlotType( slot_type );
		
		// Sets skill from the type: player 0, ai_easy 10, ai_normal 50, ai_hard 100. Any other
		// type changes the panel slot but leaves the entry data as it was.
		if ( slot_type == "player" )
		{
			teams[ team_id ].players[ slot_id ].slotType = "player";
			teams[ team_id ].players[ slot_id ].skill = 0;
		}
		else if ( slot_type == "ai_easy" )
		{
			teams[ team_id ].players[ slot_id ].slotType = slot_type;
			teams[ team_id ].players[ slot_id ].skill = 10;
		}
		else if ( slot_type == "ai_normal" )
		{
			teams[ team_id ].players[ slot_id ].slotType = slot_type;
			teams[ team_id ].players[ slot_id ].skill = 50;
		}
		else if ( slot_type == "ai_hard" )
		{
			teams[ team_id ].players[ slot_id ].slotType = slot_type;
			teams[ team_id ].players[ slot_id ].skill = 100;
		}
	}
	
	public void AddMonster( NetCommand command )
	{
		int team_id = int.Parse( command.data[ "team_id" ].ToString() );
		int slot_id = int.Parse( command.data[ "slot_id" ].ToString() );
		int monster_index = int.Parse( command.data[ "monster_id" ].ToString() );
		
		// Rejects bad slots and monster indices outside 0..monsters.Count-1 before any list is
		// indexed.
		if ( !IsValidSlot( team_id, slot_id ) || monster_index < 0 || monster_index >= Globals.GetInstance().monsters.Count )
		{
			return;
		}
		
		MonsterData monster_data = Globals.GetInstance().monsters[ monster_index ];
		
		// The entry records the sender as owner only when the panel slot accepts the monster, so
		// the UI and the data change together.
		if ( _teamPanels[ team_id ].GetSlots()[ slot_id ].AddMonster( monster_data, command.GetSenderId() ) )
		{			
			TeamEntryData data = teams[ team_id ].players[ slot_id ];
			data.playerId = command.GetSenderId();
			data.monsterIndex = monster_index;
		}
		UpdateStartButton();
	}
	
	public void RemoveMonster( NetCommand command )
	{
		int team_id = int.Parse( command.data[ "team_id" ].ToString() );
		int slot_id = int.Parse( command.data[ "slot_id" ].ToString() );
		
		if ( !IsValidSlot( team_id, slot_id ) )
		{
			return;
		}
		
		// The entry is reset to no owner and monster index -1 only when the panel slot actually
		// held a monster.
		if ( _teamPanels[ team_id ].GetSlots()[ slot_id ].RemoveMonster() )
		{			
			TeamEntryData data = teams[ team_id ].players[ slot_id ];
			data.playerId = string.Empty;
			data.monsterIndex = -1;
		}
		UpdateStartButton();
	}
	
	private bool IsValidSlot( int team_id, int slot_id )
	{
		// Checks against both the panels and the roster, because a deserialized roster can hold a
		// different number of teams or entries than the panels.
		return team_id >= 0 && team_id < _teamPanels.Count && team_id < teams.Count
			&& slot_id >= 0 && slot_id < _teamPanels[ team_id ].GetSlots().Count && slot_id < teams[ team_id ].players.Count;
	}
	
	public void LogMessage( NetCommand command )
	{
		// Wraps the text in NGUI color markup, which renders it grey.
		log.Add( "[555555]" + command.data[ "text" ].ToString() + "[-]" );
	}
	
	public void OnCharacterClicked( CharacterButton button )
	{
	}
	
	public void ConfirmQuit( PopupButton button = null )
	{
		Network.Disconnect();
	}
	
	void Update()
	{
		// Every queued lobby and chat command runs its handler from here, on the main thread, once
		// per frame.
		NetworkManager.GetInstance().ProcessCommand( "lobby" );
		NetworkManager.GetInstance().ProcessCommand( "chat" );
		
		// Hotkeys are ignored while a text field has focus, so typing "t" or Escape in chat does
		// not trigger them.
		if ( !UICamera.inputHasFocus )
		{
			if ( Input.GetKeyDown( KeyCode.Escape ) && !Globals.GetInstance().IsScreenBlocked() )
			{
				PopupSystem.GetInstance().ShowPopup
				(
					PopupSystem.GetInstance().CreatePopup()
					.SetTitle( "Leave Game?" )
					.SetText( "Are you sure you want to leave the game?" )
					.AddButton( "Yes", ConfirmQuit )
					.AddButton( "No" )
				);
			}
			
			if ( Input.GetKeyUp( KeyCode.T ) )
			{
				chatInput.text = string.Empty;
				chatInput.selected = true;
			}
		}
		
		// Any text left in the chat box is discarded once it loses selection.
		if ( !chatInput.selected )
		{
			chatInput.text = string.Empty;
		}
	}
	
	public void Log( string text )
	{
		Hashtable data = new Hashtable();
		data[ "text" ] = text;
		// Broadcasts the text on the lobby channel, so every peer, not only the local one, shows
		// it through LogMessage.
		NetworkManager.GetInstance().SendCommand( "LogMessage", data, "lobby" );
	}
	
	public int CountEmptySlots()
	{
		int result = 0;
		
		foreach ( TeamData teamData in teams )
		{
			foreach ( TeamEntryData entryData in teamData.players )
			{
				// A slot counts as empty when it has no owning player id, whatever its slot type.
				if ( entryData.playerId == string.Empty )
				{
					result++;
				}
			}
		}
		
		return result;
	}
	
	public bool IsGameValid()
	{
		// Valid only when every entry in every team has an owner. Returns false at the first
		// unowned entry.
		foreach ( TeamData teamData in teams )
		{
			foreach ( TeamEntryData entryData in teamData.players )
			{
				if ( entryData.playerId == string.Empty )
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	public void OnStartGamePressed()
	{
		if ( !IsGameValid() )
		{
			Log( "Not enough players to start game!" );
			return;
		}
		
		// Takes the game off the master server listing before broadcasting StartGame with the
		// host's roster as the final state.
		NetworkManager.GetInstance().UnregisterMasterServer();
		NetworkManager.GetInstance().SendCommand( "StartGame", SerializeTeams(), "lobby" );
	}
	
	public void StartGame( NetCommand command )
	{
		SoundSystem.GetInstance().PlaySound( startGameSound );
		// Turns off command processing before the scene changes, then loads the roster the host
		// sent, so every peer starts from the same teams.
		NetworkManager.GetInstance().EnableProcessing( false );
		DeserializeTeams( command.data );
		
		if ( NetworkManager.GetInstance().IsHost() )
		{
			// Only the host records the start metrics: one per game, and one per valid monster
			// index.
			Playtomic.Log.CustomMetric( "Started Game", "Started Game" );
			
			foreach ( TeamData teamData in teams )
			{
				foreach ( TeamEntryData entryData in teamData.players )
				{
					if ( entryData.monsterIndex >= 0 && entryData.monsterIndex < Globals.GetInstance().monsters.Count )
					{
						Playtomic.Log.CustomMetric( Globals.GetInstance().monsters[ entryData.monsterIndex ].monsterName, "Started Game With Monster" );
					}
				}
			}

		}
		
		// Hands a new list holding the same TeamData objects to Globals, so the roster outlives
		// this scene's destruction.
		Globals.GetInstance().teams = new List< TeamData >( teams );
		Application.LoadLevel( "Game" );
	}
	
	public void SubmitChat()
	{
		Hashtable data = new Hashtable();
		string chat_content = chatInput.text.Trim();
		// Trims the text and strips NGUI markup symbols. Blank messages are not sent, but the
		// input is cleared either way.
		chat_content = NGUITools.StripSymbols( chat_content );
		data[ "text" ] = chat_content;
		if ( chat_content != string.Empty )
		{
			NetworkManager.GetInstance().SendCommand( "AddChat", data, "chat" );
		}
		
		chatInput.text = string.Empty;
	}
	
	public void AddChat( NetCommand command )
	{
		SoundSystem.GetInstance().PlaySound( Globals.GetInstance().chatSound );
		
		// Prefixes the sender id in red and shows the message in black, using NGUI color tags.
		log.Add( "[FF0000]" + command.GetSenderId() + "[-]: [000000]" + command.data[ "text" ].ToString() + "[-]" );
	}
	
	public void LogServerText( string message )
	{
		log.Add( "[009900](SERVER) [-]: " + message );
	}
}
