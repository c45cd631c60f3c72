/*
 * Runs one networked match: it registers network command handlers, waits for the host's shared
 * random seed, builds the teams from the global team setup, plays an intro and then loops rounds
 * of team turns until a team has no living monster. Turns advance with an escalating sudden-death
 * penalty. Shots follow a host round trip: SendShot asks the host with RequestShot, the host
 * checks the shooter and rebroadcasts AddShot, and every peer queues only host-sent shots. Turn
 * results follow the same pattern through BroadcastTurnResults, AddTurnResults and
 * FlushAndSyncMarkers. Received commands only run when Update drains the "game" and "chat" queues
 * each frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class Game : MonoBehaviour {
	public RageSpline shotPreviewer;
	public BubbleField field;
	public GameCamera gameCamera;
	public GameObject centerDivider;
	
	public List< AudioClip > musicList;
	public AudioClip musicIntro;
	public AudioClip matchEndMusic;
	
	protected int _playerIndex = 0;
	public List< PlayerData > playerDatas;
	
	public AudioClip takeDamageSound;
	public AudioClip dieSound;
	public AudioClip getResourceSound;
	public AudioClip absorbSound;
	public AudioClip turnStartSound;
	public AudioClip moveRevealSound;
	public AudioClip healSound;
	public AudioClip followUpSound;
	public AudioClip evolveSound;
	public AudioClip suddenDeathSound;
	public AudioClip buffSound;

	/// <summary>
	/// Full rounds before sudden death begins. With 5, Initialize sets the counter to 5 and it
	/// drops by one per round, so the sixth round opens in sudden death with a 1 HP penalty.
	/// </summary>
	public int suddenDeathStart = 5;
	/// <summary>
	/// Rounds between escalations once sudden death is active. With 3, the penalty goes from 1 to 2
	/// HP three rounds after sudden death begins.
	/// </summary>
	public int suddenDeathAnteUp = 3;
	
	public GameObject currentPlayerCursor;
	public Cursor cursor;
	
	public GameObject baseBubblePrefab;
	public BubbleType baseBubbleType;
	public BubbleType suddenDeathBubbleType;
	public GameObject absorbEffectPrefab;
	public GameObject fireEffectPrefab;
	public GameObject evolveEffectPrefab;
	
	public UIScrollableTextList gameLog;
	public UIScrollableTextList chatLog;
	
	public List< CombatTeam > combatTeams;
	protected CombatTeam _currentTeam;
	
	/// <summary>
	/// FlushAndSyncMarkers waits until this and the next two counters are all zero, so each
	/// increment must be matched by a decrement or the turn never resolves.
	/// </summary>
	public int fallingBubbles = 0;
	public int firedBubbles = 0;
	public int runningCoroutines = 0;
	
	/// <summary>
	/// Set only by a host-sent SetSharedSeed; GameLoop does nothing until it is true.
	/// </summary>
	protected bool _seedReceived = false;
	protected bool _partyReceived = false;
	
	/// <summary>
	/// Host-approved shots in arrival order, appended by AddShot.
	/// </summary>
	public List< ShotData > shots;
	/// <summary>
	/// FIFO of host turn results; FlushAndSyncMarkers removes and applies the oldest one each turn.
	/// </summary>
	public List< TurnResults > turnResults;
	
	public ShowMessageText showMessageText;
	
	public UIInput chatInput;
	public UILabel chatInstructions;
	
	public ChatPanel chatWindow;
	public GameObject chatBubble;
	public UILabel chatBubbleText;
	public int chatCount;
	public float chatHideTime;
	
	protected bool _initialized = false;
	
	/// <summary>
	/// Keyed by uniqueId and filled only for human players, so AI players can never be found here.
	/// </summary>
	protected Dictionary< string , PlayerData > _playerIdLookup;
	
	public AbilitySelector abilitySelector;
	public DescriptionPanel descriptionPanel;
	
	public List< GameObject > cinematicBars;
	
	protected int _playedTurns = 0;
	protected bool _suddenDeath = false;
	/// <summary>
	/// Rounds left before sudden death starts or next escalates; reset to suddenDeathAnteUp each
	/// time it reaches zero.
	/// </summary>
	protected int _escalationTurns;
	protected int _suddenDeathDamage;
	
	/// <summary>
	/// Cache from a source material to its black shadow copy, so each source is cloned at most
	/// once.
	/// </summary>
	protected Dictionary< Material , Material > _shadowMaterials;
	
	public List< TemporaryFieldEntity > temporaryEntities;
	
	public List< ConditionMarkerDefinition > conditionMarkerDefinitions;
	
	public CombatMonster mousedOverMonster;
	public CombatMonster clickedMonster;
	
	protected int _shotNumber = 0;
	
	/// <summary>
	/// Removes exactly the handlers and callbacks Start added, and only when a manager instance
	/// still exists. Queued "game" messages are dropped so they cannot reach a destroyed component.
	/// </summary>
	public void OnDestroy() {
		Debug.Log("Cleaning up");
		if( NetworkManager.DoesInstanceExists() ) {
			NetworkManager.GetInstance().GetCommandDefinition( "SetSharedSeed" ).RemoveHandler( SetSharedSeed );
			NetworkManager.GetInstance().GetCommandDefinition( "AddShot" ).RemoveHandler( AddShot );
			NetworkManager.GetInstance().GetCommandDefinition( "RequestShot" ).RemoveHandler( RequestShot );
			NetworkManager.GetInstance().GetCommandDefinition( "AddTurnResults" ).RemoveHandler( AddTurnResults );
			NetworkManager.GetInstance().GetCommandDefinition( "AddChat" ).RemoveHandler( AddChat );
			NetworkManager.GetInstance().GetCommandDefinition( "AlertDesync" ).RemoveHandler( AlertDesync );
			NetworkManager.GetInstance().GetCommandDefinition( "EndGame" ).RemoveHandler( EndGame );
			NetworkManager.GetInstance().GetCommandDefinition( "TransferPlayerControl" ).RemoveHandler( TransferPlayerControl );
			
			NetworkManager.GetInstance().logCallback -= LogServerText;
			NetworkManager.GetInstance().ClearMessageQueue( "game" );
			
			NetworkManager.GetInstance().onPlayerDisconnected -= OnPlayerDisconnect;
		}
	}
	
	// Use this for initialization
	void Start () {
		// Handlers are all registered before EnableProcessing, and seed generation comes after
		// registration, so the host's SetSharedSeed has a handler to land on.
		NetworkManager.GetInstance().logCallback += LogServerText;
			
		_playerIdLookup = new Dictionary< string , PlayerData >();
		
		Initialize();
		
		shots = new List< ShotData >();
		turnResults = new List< TurnResults >();
		
		NetworkManager.GetInstance().ClearMessageQueue( "lobby" );
		
		NetworkManager.GetInstance().GetCommandDefinition( "SetSharedSeed" ).AddHandler( SetSharedSeed ).SetPredicted( true ).SetBuffered( true );
		NetworkManager.GetInstance().GetCommandDefinition( "RequestShot" ).AddHandler( RequestShot ).SetPredicted( false ).SetBuffered( false );
		NetworkManager.GetInstance().GetCommandDefinition( "AddShot" ).AddHandler( AddShot ).SetPredicted( true ).SetBuffered( true );
		NetworkManager.GetInstance().GetCommandDefinition( "AddChat" ).AddHandler( AddChat ).SetPredicted( true ).SetBuffered( false );
		NetworkManager.GetInstance().GetCommandDefinition( "EndGame" ).AddHandler( EndGame ).SetPredicted( true ).SetBuffered( true );
		NetworkManager.GetInstance().GetCommandDefinition( "AddTurnResults" ).AddHandler( AddTurnResults ).SetPredicted( false ).SetBuffered( true );
		NetworkManager.GetInstance().GetCommandDefinition( "TransferPlayerControl" ).AddHandler( TransferPlayerControl ).SetPredicted( false ).SetBuffered( true );
		NetworkManager.GetInstance().GetCommandDefinition( "AlertDesync" ).AddHandler( AlertDesync ).SetPredicted( true ).SetBuffered( false );
		NetworkManager.GetInstance().onPlayerDisconnected += OnPlayerDisconnect;
		
		NetworkManager.GetInstance().EnableProcessing( true );
		
		// When online, inspector-assigned player data is discarded; CreatePlayerData rebuilds the
		// list from the lobby's team entries in GameLoop.
		if( NetworkManager.GetInstance().IsConnected() ) {
			playerDatas.Clear();
		}
		
		if( NetworkManager.GetInstance().IsHost() ) {
			Hashtable shared_seed = new Hashtable();
			// Ticks are reduced modulo int.MaxValue so the value fits the int.Parse in
			// SetSharedSeed.
			shared_seed[ "seed" ] = System.DateTime.Now.Ticks % int.MaxValue;
			
			NetworkManager.GetInstance().SendCommand( "SetSharedSeed" , shared_seed );
		}
		
		_initialized = true;
		
		StartCoroutine( GameLoop() );
	}
	
	/// <summary>
	/// Host only. For each team that holds the leaver's monsters, control goes to the first other
	/// human on that team, else to the first human on any other team. If no human remains anywhere,
	/// the match ends. Example: leaver A shares team 0 with AI only and B plays team 1, so A's team
	/// 0 monsters go to B.
	/// </summary>
	public void OnPlayerDisconnect( string account_id ) {
		if( NetworkManager.GetInstance().IsHost() == false ) {
			return;
		}
		
		foreach( CombatTeam team in combatTeams ) {
			bool found = false;
			string transfer_id = string.Empty;
			
			foreach( CombatMonster monster in team.GetMonsters() ) {
				// Compares playerName to the account id; for humans CreatePlayerData sets
				// playerName and uniqueId to the same lobby player id.
				if( monster.GetPlayer().GetData().playerName == account_id ) {
					found = true;
				}
				else {
					if( transfer_id == string.Empty && monster.GetPlayer().GetData().isPlayer == true ) {
						transfer_id = monster.GetPlayer().GetData().playerName;
					}
				}
			}
			
			if( found == true ) {
				if( transfer_id == string.Empty ) {
					foreach( CombatTeam other_team in combatTeams ) {
						if( other_team == team ) {
							continue;
						}
						
						foreach( CombatMonster monster in other_team.GetMonsters() ) {
							if( monster.GetPlayer().GetData().isPlayer == true && monster.GetPlayer().GetData().playerName != account_id && transfer_id == string.Empty ) {
								transfer_id = monster.GetPlayer().GetData().playerName;
							}
						}
					}
					
					if( transfer_id == string.Empty ) {
						NetworkManager.GetInstance().SendCommand( "EndGame" , new Hashtable() );
						return;
					}
				}
				
				Hashtable ht = new Hashtable();
				ht[ "team_index" ] = team.GetIndex();
				ht[ "from" ] = account_id;
				ht[ "to" ] = transfer_id;
				
				NetworkManager.GetInstance().SendCommand( "TransferPlayerControl" , ht );
			}
		}
	}
	
	/// <summary>
	/// Applied only when the host sent it, so every peer moves control the same way. The new owner
	/// is added to the team first so GetCombatPlayer finds it. The old owner is removed last, after
	/// its controller has handed over.
	/// </summary>
	public void TransferPlayerControl( NetCommand command ) {
		int team_index = int.Parse( command.data[ "team_index" ].ToString() );
		string from_id = command.data[ "from" ].ToString();
		string to_id = command.data[ "to" ].ToString();
		
		if( command.GetSenderId() == NetworkManager.GetInstance().GetHostID() ) {
			PlayerData to_data = GetPlayerData( to_id );
			PlayerData from_data = GetPlayerData( from_id );
			
			CombatTeam team = combatTeams[ team_index ];
			
			team.AssignToTeam( to_data );
			CombatPlayer to = team.GetCombatPlayer( to_data );
			CombatPlayer from = team.GetCombatPlayer( from_data );
			
			foreach( CombatMonster monster in team.GetMonsters() ) {
				if( monster.GetPlayer().GetData().playerName == from_id ) {
					monster.SetPlayer( to );
				}
			}
			
			from.GetController().TransferControlTo( to.GetController() );
			team.RemoveFromTeam( from_data );
			
			LogServerText( "All of " + from_id + "'s monsters on team " + team.GetEncodedName() + " have been relinquished to " + to_id + "!" );
		}
	}
	
	/// <summary>
	/// Seeds SharedRandom, which drives every shared roll (such as GetRandomElement), so all peers
	/// must apply this same host value before the loop starts.
	/// </summary>
	public void SetSharedSeed( NetCommand command ) {
		if( command.GetSenderId() == NetworkManager.GetInstance().GetHostID() ) {
			SharedRandom.GetInstance().SetSeed( int.Parse( command.data[ "seed" ].ToString() ) );
			_seedReceived = true;
		}
	}
	
	public void OnMessage( string message ) {
		LogText( "Message: " + message );
	}
	
	/// <summary>
	/// Resets the UI and sudden-death counters. Start calls this before any network handler is
	/// registered.
	/// </summary>
	public void Initialize() {
		chatLog.textLabel.text = string.Empty;
		gameLog.textLabel.text = string.Empty;
		
		abilitySelector.Initialize( this );
		descriptionPanel.Initialize( this );
		
		currentPlayerCursor.SetActive( false );
		showMessageText.gameObject.SetActive( false );
		
		_escalationTurns = suddenDeathStart;
		_suddenDeathDamage = 0;
		
		_shadowMaterials = new Dictionary< Material , Material >();
		
		chatWindow.gameObject.SetActive( false );
		chatCount = 0;
		chatBubble.SetActive( false );
	}
	
	public void LogServerText( string message ) {
		// NGUI color tags: [009900] turns the prefix green and [-] restores the previous color.
		LogChat( "[009900](SERVER) [-]: " + message );
	}
	
	/// <summary>
	/// Drives the whole match as one coroutine. Nothing in the field, camera or teams is set up
	/// until the host's seed has arrived.
	/// </summary>
	public IEnumerator GameLoop() {
		while( _seedReceived == false ) {
			yield return 0;
		}
		
		field.Initialize( this );
		gameCamera.Initialize( this );
		
		gameCamera.CutTo( "Nothing Node" );
		
		float cursor_z = currentPlayerCursor.transform.position.z;
		// Centers the turn cursor on the middle tile while keeping its original depth.
		currentPlayerCursor.transform.position = field.GetTile( field.levelWidth / 2 , field.levelHeight / 2 ).GetPosition();
		currentPlayerCursor.transform.position = new Vector3( currentPlayerCursor.transform.position.x , currentPlayerCursor.transform.position.y , cursor_z );
		
		foreach( CombatTeam team in combatTeams ) {
			team.Initialize( this );
		}
		
		// Teams and entries map by position: the i-th global team fills combatTeams[i], and its
		// n-th entry fills slingshot n. Extra entries would index past the lists.
		int team_index = 0;
		foreach( TeamData team_data in Globals.GetInstance().teams ) {
			CombatTeam team = combatTeams[ team_index ];
			
			team.teamName = team_data.teamName;
			team.teamColor = team_data.teamColor;
			
			int entry_index = 0;
			foreach( TeamEntryData entry_data in team_data.players ) {
				PlayerData player_data = CreatePlayerData( entry_data );
				team.AssignToTeam( player_data );
				
				team.slingshots[ entry_index ].AssignMonster( Globals.GetInstance().monsters[ entry_data.monsterIndex ] , team.GetCombatPlayer( player_data ) );
				
				entry_index++;
			}
			
			team_index++;
		}
		
		/* Game starting sequence: */
		if( !Globals.GetInstance().debug ) {
			foreach( CombatTeam team in combatTeams ) {
				foreach( CombatMonster monster in team.GetMonsters() ) {
					monster.statContainer.SetActive( false );
				}
			}
			
			yield return 0;
	
			PlayMusic( musicIntro , false );
			
			LogText( "Get ready..." );
			
			gameCamera.CutTo( "Team 1 Flyby In" );
			gameCamera.InterpolateTo( "Team 1 Flyby Out" , 2f , EaseType.EaseInOutQuad );
			yield return new WaitForSeconds( 2f );
	
			gameCamera.CutTo( "Team 2 Flyby In" );
			gameCamera.InterpolateTo( "Team 2 Flyby Out" , 2f , EaseType.EaseInOutQuad );
			yield return new WaitForSeconds( 2f );
			
			SetCinematicMode( true );
			
			gameCamera.CutTo( "Close Node" );
		}
		
		// Reached on both the debug and normal paths, so the intro clip always plays before the
		// looping battle track.
		PlayMusic( musicIntro , false );
		
		yield return 0;
		
		// Uses Unity's local random rather than SharedRandom, so the track may differ per peer
		// without advancing the shared sequence.
		PlayMusic( musicList[ UnityEngine.Random.Range( 0 , musicList.Count ) ] , true );
		
		LogText( "[FF0000]FIGHT![-]" );
		
		gameCamera.InterpolateTo( "Default Node" , 0.5f , EaseType.EaseOutQuad );
		yield return new WaitForSeconds( 0.5f );
		
		foreach( CombatTeam team in combatTeams ) {
			foreach( CombatMonster monster in team.GetMonsters() ) {
				monster.statContainer.SetActive( true );
			}
		}
		
		yield return new WaitForSeconds( 1f );
		
		// One pass is a round in which every team takes a turn.
		while( !IsGameOver() ) {
			/* Sudden Death stuff */
			if( _escalationTurns <= 0 ) {
				SoundSystem.GetInstance().PlaySound( suddenDeathSound );
				
				if( _suddenDeath == false ) {
					_suddenDeath = true;
					LogText( "The game has entered [FF0000]Sudden Death![-]!" );
					yield return new WaitForSeconds( 1f );
				}
				
				_suddenDeathDamage++;
				LogText( "[FF0000]Sudden Death[-] penalty is now " + _suddenDeathDamage + "HP!" );
				
				_escalationTurns = suddenDeathAnteUp;
				
				yield return new WaitForSeconds( 1f );
			}
			
			// Warns only when 1 to 3 rounds remain, worded for onset or escalation.
			if( _escalationTurns <= 3 && _escalationTurns > 0 ) {
				if( _suddenDeath == false ) {
					LogText( _escalationTurns + " turn(s) until [FF0000]Sudden Death[-]!" );
				}
				else {
					LogText( _escalationTurns + " turn(s) until [FF0000]Sudden Death[-] escalates!" );
				}
				
				yield return new WaitForSeconds( 0.25f );
			}
			
			foreach( CombatTeam team in combatTeams ) {
				// Rechecked before each team so a turn that ends the match skips the remaining
				// teams.
				if( IsGameOver() ) {
					break;
				}
				
				_currentTeam = team;
				
				// The acting team's absorber gets the "Team Absorber" layer and all others get
				// "Other Absorber", so physics and rendering can tell them apart.
				foreach( CombatTeam absorber_team in combatTeams ) {
					if( absorber_team == _currentTeam ) {
						Util.SetLayerRecursively( absorber_team.absorber.gameObject , LayerMask.NameToLayer( "Team Absorber" ) );
					}
					else {
						Util.SetLayerRecursively( absorber_team.absorber.gameObject , LayerMask.NameToLayer( "Other Absorber" ) );
					}
				}
				
				LogText( "Team " + team.GetEncodedName() + "'s turn!" );
				
				// The start, run and end phases of a turn run one after another; the next team
				// waits for all three.
				yield return StartCoroutine( team.StartTurn() );
				yield return StartCoroutine( team.RunTurn() );
				yield return StartCoroutine( team.EndTurn() );
				
				yield return 0;
			}
			
			// Rounds are counted only after every team has acted.
			_playedTurns += 1;
			_escalationTurns -= 1;
			
			yield return 0;
		}
		
		abilitySelector.Hide();
		descriptionPanel.Hide();
		
		PlayMusic( matchEndMusic , false );
		
		bool found_alive = false;
		
		foreach( CombatTeam team in combatTeams ) {
			foreach( CombatMonster monster in team.GetMonsters() ) {
				monster.statContainer.SetActive( false );
			}
		}
		
		// The first team in list order with any living slingshot monster is declared the winner.
		// If every monster is dead, the match is a draw.
		foreach( CombatTeam team in combatTeams ) {
			foreach( Slingshot slingshot in team.slingshots ) {
				if( !slingshot.GetMonster().IsDead() ) {
					gameCamera.CutTo( "Team " + ( team.GetIndex() + 1 ) + " Victory In");
					gameCamera.InterpolateTo( "Team " + ( team.GetIndex() + 1 ) + " Victory Out" , 1.0f , EaseType.EaseInOutElastic );
					yield return new WaitForSeconds( 1f );
					
					LogText( "[00FF00]" + team.GetEncodedName() + " has won the match![-]" );
					found_alive = true;
					break;
				}
			}
			
			if( found_alive ) {
				break;
			}
		}
		
		if( !found_alive ) {
			LogText( "Draw!" );
		}
	}
	
	/// <summary>
	/// Returns 0 before sudden death begins, whatever the counter holds.
	/// </summary>
	public int GetSuddenDeathDamage() {
		if( !_suddenDeath ) {
			return 0;
		}
		
		return _suddenDeathDamage;
	}
	
	/// <summary>
	/// Reuses this object's single AudioSource, so a new track replaces the current one.
	/// </summary>
	public AudioSource PlayMusic( AudioClip music , bool loop ) {
		AudioSource audio = this.GetComponent< AudioSource >();
		
		audio.clip = music;
		audio.loop = loop;
		audio.Play();
		
		return audio;
	}
	
	/// <summary>
	/// True as soon as any single team has no living slingshot monster, even if several other teams
	/// still have some.
	/// </summary>
	public bool IsGameOver() {
		foreach( CombatTeam team in combatTeams ) {
			int alive_count = 0;
		
			foreach( Slingshot slingshot in team.slingshots ) {
				if( !slingshot.GetMonster().IsDead() ) {
					alive_count++;
				}
			}

			if( alive_count == 0 ) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Walks the keys, subtracting each weight until r fits. Example: Fire 1 and Water 3 give a
	/// total of 4. If r is 2.5, it is over 1, leaving 1.5, which is within 3, so Water is returned.
	/// The draw uses SharedRandom, so peers agree only if they call it in the same order with the
	/// same key order.
	/// </summary>
	public Element GetRandomElementWeighted( Dictionary< Element , float > weights ) {
		float total_weights = 0f;
		
		foreach( Element key in weights.Keys ) {
			total_weights += weights[ key ];
		}
		
		float r = SharedRandom.GetInstance().Range( 0f , total_weights );
		
		foreach( Element key in weights.Keys ) {
			if( r <= weights[ key ] ) {
				return key;
			}
			
			r -= weights[ key ];
		}
		
		// Falls back to an unweighted pick if r is left over after every key, for example from
		// float rounding.
		Debug.Log( "Weighted random element find failed" );
		
		return GetRandomElement();
	}
	
	/// <summary>
	/// The host ends the match for everyone through EndGame; a client only disconnects itself.
	/// </summary>
	public void ConfirmQuit( PopupButton button = null ) {
		if( NetworkManager.GetInstance().IsHost() ) {
			NetworkManager.GetInstance().SendCommand( "EndGame" , new Hashtable() );
		} else {
			Network.Disconnect();
		}
	}
	
	public Element GetRandomElement() {
		return Globals.GetInstance().elements[SharedRandom.GetInstance().Range( 0 , Globals.GetInstance().elements.Count )];
	}
	
	/// <summary>
	/// Network handlers run here, once per frame, when the "game" and "chat" queues are processed.
	/// </summary>
	void Update () {
		GetComponent< AudioSource >().mute = SoundSystem.GetInstance().musicMuted;
		NetworkManager.GetInstance().ProcessCommand( "game" );
		NetworkManager.GetInstance().ProcessCommand( "chat" );
		
		// Escape asks to confirm quitting unless the chat window is open, in which case it closes
		// the chat.
		if( !UICamera.inputHasFocus && Input.GetKeyDown( KeyCode.Escape ) ) {
			if( !chatWindow.gameObject.activeSelf ) {
				if( !Globals.GetInstance().IsScreenBlocked() ) {
					if( NetworkManager.GetInstance().IsHost() ) {
						PopupSystem.GetInstance().ShowPopup( PopupSystem.GetInstance().CreatePopup().SetTitle( "Return To Lobby?" ).SetText( "Are you sure you want to abandon the game and return to the lobby?" ).AddButton( "Yes" , ConfirmQuit ).AddButton( "No" , null ) );
					} else {
						PopupSystem.GetInstance().ShowPopup( PopupSystem.GetInstance().CreatePopup().SetTitle( "Abandon Game?" ).SetText( "Are you sure you want to abandon the game?" ).AddButton( "Yes" , ConfirmQuit ).AddButton( "No" , null ) );
					}
				}
			} else {
				ToggleChat();
			}
		}
		
		// The R key reloads the scene, but only offline.
		if( !NetworkManager.GetInstance().IsConnected() && !UICamera.inputHasFocus && Input.GetKeyDown( KeyCode.R ) ) {
			Application.LoadLevel( Application.loadedLevel );
		}
		
		// Hover and click picking only run when the pointer is not over UI and the screen is not
		// blocked. The ray only hits the "Monsters" layer, up to 1000 units.
		if( UICamera.hoveredObject == null && !Globals.GetInstance().IsScreenBlocked() ) {
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			
			RaycastHit hit;
			Physics.Raycast( ray , out hit , 1000 , 1 << LayerMask.NameToLayer( "Monsters" ) );
			
			if( hit.collider ) {
				CombatMonster monster = hit.collider.GetComponent< CombatMonster >();
				
				if( monster != null && !monster.IsDead() ) {
					mousedOverMonster = monster;
				} else {
					mousedOverMonster = null;
				}
			}
			else
			{
				mousedOverMonster = null;
			}
			
			// A press then release on the same living monster opens its Monsterpedia entry;
			// dragging off it cancels.
			if( Input.GetMouseButtonDown( 0 ) ) {
				clickedMonster = mousedOverMonster;
			}
			
			if( Input.GetMouseButtonUp( 0 ) ) {
				if( clickedMonster != null && clickedMonster == mousedOverMonster ) {
					Monsterpedia.GetInstance().Show( clickedMonster.GetData() );
				}
				
				clickedMonster = null;
			}
		}
		
		if( Input.GetKeyDown( KeyCode.G ) ) {
			Debug.Log( field.GetGridPosition( cursor.transform.position ) + " " + field.IsValidTile( field.GetGridPosition( cursor.transform.position ) ) );
		}
		
		/* Chat stuff */
		if( !UICamera.inputHasFocus && Input.GetKeyUp( KeyCode.T ) ) {
			if( !chatWindow.gameObject.activeSelf ) {
				ToggleChat();
			}
			
			chatInput.text = string.Empty;
			chatInput.selected = true;
			
			chatInput.gameObject.SetActive( true );
		}
		
		// Hides the input once it loses focus; the instructions label shows whenever the input is
		// hidden.
		if( !chatInput.selected && chatInput.gameObject.activeSelf ) {
			chatInput.text = string.Empty;
			chatInput.gameObject.SetActive( false );
		}
		
		chatInstructions.gameObject.SetActive( !chatInput.gameObject.activeSelf );
	}
	
	public void LogText( string text ) {
		gameLog.Add( text );
	}
	
	/// <summary>
	/// While the chat window is hidden, each line raises the unread count on the bubble. The bubble
	/// pulses down to 0.75 scale over 0.15 s, then back up after a 0.15 s delay.
	/// </summary>
	public void LogChat( string text ) {
		SoundSystem.GetInstance().PlaySound( Globals.GetInstance().chatSound );
		chatLog.Add( text );
		
		if( !chatWindow.gameObject.activeInHierarchy ) {
			chatCount++;
			chatBubbleText.text = chatCount + string.Empty;
			chatBubble.transform.localScale = Vector3.one;
			HOTween.To( chatBubble.transform , 0.15f , new TweenParms().Ease( EaseType.EaseInQuad ).Prop( "localScale" , Vector3.one * 0.75f ) );
			HOTween.To( chatBubble.transform , 0.15f , new TweenParms().Ease( EaseType.EaseOutQuad ).Prop( "localScale" , Vector3.one ).Delay( 0.15f ) );
			chatBubble.SetActive( true );
		} else {
			chatBubble.SetActive( false );
		}
	}
	
	/// <summary>
	/// Either direction clears the unread count and hides the bubble.
	/// </summary>
	public void ToggleChat() {
		if( !chatWindow.gameObject.activeSelf ) {
			SoundSystem.GetInstance().PlaySound( Globals.GetInstance().acceptSound );
		} else {
			SoundSystem.GetInstance().PlaySound( Globals.GetInstance().cancelSound );
		}
		
		chatWindow.gameObject.SetActive( !chatWindow.gameObject.activeSelf );
		chatCount = 0;
		chatBubble.SetActive( false );
	}
	
	public CombatTeam GetCurrentTeam() {
		return _currentTeam;
	}
	
	public void ShowMonsterDescription( CombatMonster monster ) {
		abilitySelector.ShowAbilities( monster );
		abilitySelector.SetMode( AbilitySelector.AbilitySelectorMode.AttackSelect );
		
		abilitySelector.Show();
	}
	
	/// <summary>
	/// Shots go only to the host, which decides whether everyone receives them.
	/// </summary>
	public void SendShot( ShotData shot ) {
		Hashtable ht = new Hashtable();
		ht[ "data" ] = shot.Serialize();
		
		NetworkManager.GetInstance().SendCommandTo( "RequestShot" , ht , "game" , NetworkManager.GetInstance().GetHostID() );
	}
	
	/// <summary>
	/// Host-side check that the shot's monster is the one on the current slingshot. The sender must
	/// also own it, unless an AI controls it. A valid shot is rebroadcast unchanged as AddShot.
	/// </summary>
	public void RequestShot( NetCommand command ) {
		Debug.Log( "Shot requested" );
		ShotData shot = new ShotData( 0 , Vector3.zero );
		shot.game = this;
		shot.Deserialize( command.data[ "data" ].ToString() );
		
		if( shot.monster == _currentTeam.GetCurrentSlingshot().GetMonster() ) {
			if( !shot.monster.GetPlayer().GetData().isPlayer || shot.monster.GetPlayer().GetData().playerName == command.GetSenderId() ) {
				NetworkManager.GetInstance().SendCommand( "AddShot" , command.data );
			} else {
				Debug.Log( "Shooter mismatch!" + shot.monster.GetPlayer().GetData().playerName + " " + command.GetSenderId() );
			}
		} else {
			Debug.Log( "Monster mismatch!" + shot.monster.GetData().monsterName + " " + _currentTeam.GetCurrentSlingshot().GetMonster().GetData().monsterName );
		}
	}
	
	/// <summary>
	/// Ignored unless the host sent it.
	/// </summary>
	public void EndGame( NetCommand command ) {
		if( command.GetSenderId() == NetworkManager.GetInstance().GetHostID() ) {
			Application.LoadLevel( "Lobby" );
		}
	}
	
	/// <summary>
	/// Only host-sent shots are queued, so every peer's list matches the host's order.
	/// </summary>
	public void AddShot( NetCommand command ) {
		if( command.GetSenderId() == NetworkManager.GetInstance().GetHostID() ) {
			ShotData shot = new ShotData( 0 , Vector3.zero );
			shot.game = this;
			shot.Deserialize( command.data[ "data" ].ToString() );
			
			shots.Add( shot );
			_shotNumber += 1;
			
			Debug.Log( "Added shot #" + _shotNumber + " (Size is now: " + shots.Count + "): " + shot.velocity + " Ability #" + shot.abilityNumber );
		}
	}
	
	/// <summary>
	/// First waits on fixed updates until the bubble and coroutine counters reach zero. The host
	/// then broadcasts the results, and every peer waits for and applies the oldest queued result.
	/// Finally each team's markers are flushed, starting with the current team and wrapping: with
	/// three teams and current index 1, the order is 1, 2, 0.
	/// </summary>
	public IEnumerator FlushAndSyncMarkers() {
		while( firedBubbles > 0 || fallingBubbles > 0 || runningCoroutines > 0 ) {
			yield return new WaitForFixedUpdate();
		}
		
		if( NetworkManager.GetInstance().IsHost() ) {
			BroadcastTurnResults();
		}
		
		while( turnResults.Count == 0 ) {
			yield return new WaitForFixedUpdate();
		}
		
		TurnResults turn_results = turnResults[0];
		turnResults.RemoveAt( 0 );
		
		turn_results.ApplyToGame( this );
		
		int team_index = combatTeams.IndexOf( _currentTeam );		
		for( int i = 0; i < combatTeams.Count; i++ ) {
			yield return StartCoroutine( combatTeams[ team_index ].FlushMarkers() );			
			team_index = ( team_index + 1 ) % combatTeams.Count;
		}
	}
	
	/* Begin chat stuff */
	
	public void SubmitChat() {
		// The text is trimmed and stripped of NGUI symbols first; an empty result is not sent, but
		// the input is cleared either way.
		Hashtable ht = new Hashtable();
		
		string message = chatInput.text.Trim();
		
		message = NGUITools.StripSymbols( message );
		
		ht[ "text" ] = message;
		
		if( message != string.Empty ) {
			NetworkManager.GetInstance().SendCommand( "AddChat" , ht , "chat" );
		}
		
		chatInput.text = string.Empty;
	}
	
	public PlayerData CreatePlayerData( TeamEntryData entry_data ) {
		// A human listed in more than one slot reuses one PlayerData; every AI slot gets a new
		// one.
		if( entry_data.slotType == "player" && GetPlayerData( entry_data.playerId ) != null ) {
			return GetPlayerData( entry_data.playerId );
		}
		
		if( entry_data.slotType == "player" ) {
			Debug.Log( "Adding player: " + entry_data.playerId );
		}
		
		GameObject new_player_data_object = new GameObject( "Player Data" );
		PlayerData player_data = new_player_data_object.AddComponent< PlayerData >();
		
		player_data.skill = entry_data.skill;
		
		if( entry_data.slotType == "player" ) {
			player_data.playerName = entry_data.playerId;
			player_data.uniqueId = entry_data.playerId;
			player_data.isPlayer = true;
		} else {
			// AI names embed the skill level in yellow NGUI markup and get an empty uniqueId,
			// which keeps them out of the lookup.
			player_data.playerName = "[FFFF00]AI (Skill Level: " + player_data.skill + ")[-]";
			player_data.uniqueId = string.Empty;
		}
		
		player_data.name = "Player Data (" + player_data.playerName + ")";
		player_data.monsters = new List< MonsterData >();
		
		playerDatas.Add( player_data );
		
		if( player_data.isPlayer ) {
			_playerIdLookup[ player_data.uniqueId ] = player_data;
		}
		
		return player_data;
	}
	
	/// <summary>
	/// Returns null for unknown ids, including every AI.
	/// </summary>
	public PlayerData GetPlayerData( string player_id ) {
		if( !_playerIdLookup.ContainsKey( player_id ) ) {
			return null;
		}
		
		return _playerIdLookup[ player_id ];
	}
	
	public void AddChat( NetCommand command ) {
		LogChat( "[FF0000]" + command.GetSenderId() + "[-]: " + command.data[ "text" ].ToString() );
	}
	
	public PlayerData GetPlayer( string user_id ) {
		if( _playerIdLookup.ContainsKey( user_id ) ) {
			return _playerIdLookup[ user_id ];
		}
		
		return null;
	}
	
	public void SetCinematicMode( bool enable ) {
		// Bars scale to full height when enabled and flatten to 0.001 height when disabled, over
		// 0.25 s.
		foreach( GameObject bar in cinematicBars ) {
			if( enable ) {
				HOTween.To( bar.transform , 0.25f , new TweenParms().Ease( EaseType.EaseInOutQuad ).Prop( "localScale" , new Vector3( 1 , 1 , 1 ) ) );
			} else {
				HOTween.To( bar.transform , 0.25f , new TweenParms().Ease( EaseType.EaseInOutQuad ).Prop( "localScale" , new Vector3( 1 , 0.001f , 1 ) ) );
			}
		}
	}
	
	/// <summary>
	/// Asks the network manager whether the current slingshot monster's owner id is the local
	/// player.
	/// </summary>
	public bool IsLocalPlayerTurn() {
		if( NetworkManager.GetInstance().IsLocalPlayer( _currentTeam.GetCurrentSlingshot().GetMonster().GetPlayer().GetData().uniqueId ) ) {
			return true;
		}
		
		return false;
	}

	 /// <summary>
	 /// The copy is black and drawn one render-queue step earlier than its source.
	 /// </summary>
	 public Material GetShadowMaterial( Material original ) {
		 if( !_shadowMaterials.ContainsKey( original ) ) {
			 Material material = new Material( original );
			 material.renderQueue -= 1;
			 material.color = Color.black;
			
			 _shadowMaterials[ original ] = material;
		 }
				
		 return _shadowMaterials[ original ];
	 }
	 
	 public void AlertDesync( NetCommand command ) {
		 string message = command.data[ "reason" ].ToString();
		 
		 LogServerText( "Warning! " + command.GetSenderId() + " is desynchronized!: " + message );
	 }
	 
	 /// <summary>
	 /// Snapshots the game state into a TurnResults and sends its table to every peer, the host
	 /// included, through AddTurnResults.
	 /// </summary>
	 public void BroadcastTurnResults() {
		TurnResults results = TurnResults.CreateFromGame( this );
		NetworkManager.GetInstance().SendCommand( "AddTurnResults" , results.data );
	}
	
	/// <summary>
	/// Queues results only from the host; FlushAndSyncMarkers consumes them in order.
	/// </summary>
	public void AddTurnResults( NetCommand command ) {
		if( command.GetSenderId() == NetworkManager.GetInstance().GetHostID() ) {
			TurnResults results = TurnResults.CreateFromTable( this , command.data );
			this.turnResults.Add( results );
		}
	}
	
	public void AddTemporaryEntity( TemporaryFieldEntity temp_ent ) {
		temporaryEntities.Add( temp_ent );
	}
	
	public void RemoveTemporaryEntity( TemporaryFieldEntity temp_ent ) {
		temporaryEntities.Remove( temp_ent );
	}
}
