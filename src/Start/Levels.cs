/*
 * Registers five scenes with Engine.AddLevel and builds each one in code. The scenes are a splash,
 * a test scene, the title screen with login fields and a server list, the lobby with teams and
 * character buttons, and the battle scene. Each builder creates the scene's main script with
 * Build.Add and fills the fields that script reads, including one template object for each list it
 * shows. The Game builder reads GameData and Prefabs fields when it runs, so those must already be
 * filled or the battle gets nulls.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The levels, built in code with the objects and field values their scripts read.
/// </summary>
public static class Levels {
	/// <summary>
	/// The field: 15 columns by 9 rows, the middle seven filled; each absorber covers two outer columns.
	/// </summary>
	const int FIELD_WIDTH = 15;
	/// <summary>
	/// With a bubble height of 1, the field is 9 units tall.
	/// </summary>
	const int FIELD_HEIGHT = 9;
	/// <summary>
	/// Slingshots, next-bubble containers and team camera nodes sit at x of plus or minus 8.5. This
	/// is beyond the absorbers at 5.9, whose 2-wide boxes span 4.9 to 6.9.
	/// </summary>
	const float SLINGSHOT_X = 8.5f;

	public static void Add() {
		Engine.AddLevel( "Splash", Splash );
		Engine.AddLevel( "Title", Title );
		Engine.AddLevel( "Lobby", Lobby );
		Engine.AddLevel( "Game", Game );
		Engine.AddLevel( "Test", Test );
	}

	static void Splash() {
		Build.MainCamera();
		Splash splash = Build.Add<Splash>( "Splash" );
		// The two splash labels sit 40 units above and below the centre.
		splash.authorText = Build.Label( "Author Text", splash.gameObject, "A game by its developers", 0f, 40f );
		splash.wipText = Build.Label( "WIP Text", splash.gameObject, "Work in progress: expect rough edges!", 0f, -40f );
	}

	static void Test() {
		Build.MainCamera();
		Build.Add<Test>( "Test" );
	}

	static void Title() {
		Build.MainCamera();
		TitleScreen title = Build.Add<TitleScreen>( "Title Screen" );
		GameObject root = title.gameObject;
		Build.Label( "Heading", root, "Bubble battle", 0f, 300f );
		// Name and password inputs pass null and "OnSubmit". The address input passes the title
		// root and "Join", the same name the Join button uses.
		title.nameInput = Build.Input( "Name Input", root, null, "OnSubmit", 0f, 200f );
		title.passwordInput = Build.Input( "Password Input", root, null, "OnSubmit", 0f, 160f );
		title.addressInput = Build.Input( "Address Input", root, root, "Join", 0f, 120f );
		title.addressInput.text = "127.0.0.1";
		// Host, Join and Refresh sit in one row at y 60, 200 units apart, and each names a method
		// on the title root.
		Build.Button( "Host", root, root, "Host", "Host", -200f, 60f );
		Build.Button( "Join", root, root, "Join", "Join", 0f, 60f );
		Build.Button( "Refresh", root, root, "Refresh", "Refresh", 200f, 60f );
		title.serverList = Build.Add<UIGrid>( "Server List", root, 0f, 0f );
		title.serverList.arrangement = UIGrid.Arrangement.Vertical;
		title.serverList.cellHeight = 30f;
		// This single entry is the server list's template. Its BoxCollider lets it receive clicks,
		// and it links back to the title screen.
		ServerBrowserEntry entry = Build.Add<ServerBrowserEntry>( "Server", title.serverList.gameObject );
		entry.gameObject.AddComponent<BoxCollider>();
		entry.title = title;
		entry.gameName = Build.Label( "Game Name", entry.gameObject );
		entry.playerCount = Build.Label( "Players", entry.gameObject, "", 300f );
		title.serverEntryTemplate = entry;
	}

	static void Lobby() {
		Build.MainCamera();
		// The lobby and the battle scene each instantiate their own Player List resource.
		Object.Instantiate( Resources.Load( "Player List" ) );
		Lobby lobby = Build.Add<Lobby>( "Lobby" );
		GameObject root = lobby.gameObject;
		lobby.log = Build.TextList( "Lobby Log", root, -400f, -200f );
		lobby.chatInput = Build.Input( "Chat Input", root, root, "SubmitChat", -400f, -330f );
		lobby.startGameEnableSound = Build.Clip( "Start Enabled" );
		lobby.startGameSound = Build.Clip( "Start Game" );
		lobby.playerButtonGrids = new List<UIGrid>();
		lobby.teams = new List<TeamData>();
		// Both teams start with empty player lists.
		lobby.teams.Add( new TeamData { teamName = "Red", teamColor = Build.Hex( "E03030" ), players = new List<TeamEntryData>() } );
		lobby.teams.Add( new TeamData { teamName = "Blue", teamColor = Build.Hex( "3060E0" ), players = new List<TeamEntryData>() } );

		lobby.lobbyRoot = Build.Node( "Lobby Root", root );
		// The panel on the lobby root is handed to the character button template as its container
		// panel.
		UIPanel panel = lobby.lobbyRoot.AddComponent<UIPanel>();
		lobby.characterList = Build.Add<UIGrid>( "Character List", lobby.lobbyRoot, -300f, 250f );
		lobby.characterList.cellWidth = 120f;
		lobby.templateCharacterButton = CharacterButton( lobby.lobbyRoot, panel );
		// The start button and the game start text share position (0, -250).
		lobby.startGameButton = Build.Button( "Start Button", lobby.lobbyRoot, root, "OnStartGamePressed", "Start Game!", 0f, -250f );
		lobby.gameStartText = Build.Label( "Game Start Text", lobby.lobbyRoot, "", 0f, -250f );

		TeamPanel team_panel = Build.Add<TeamPanel>( "Team Panel", lobby.lobbyRoot, -300f, 0f );
		team_panel.background = team_panel.gameObject.AddComponent<UISlicedSprite>();
		team_panel.teamName = Build.Label( "Team Name", team_panel.gameObject, "", 0f, 120f );
		team_panel.grid = Build.Add<UIGrid>( "Slots", team_panel.gameObject );
		team_panel.grid.arrangement = UIGrid.Arrangement.Vertical;
		team_panel.grid.cellHeight = 80f;
		// The slot template carries a collider and a drop target, so character buttons can be
		// dragged onto it.
		CharacterSlot slot = Build.Add<CharacterSlot>( "Slot", team_panel.grid.gameObject );
		slot.gameObject.AddComponent<BoxCollider>();
		slot.dropTarget = slot.gameObject.AddComponent<CharacterButtonDropTarget>();
		slot.buttonContainer = Build.Node( "Button", slot.gameObject );
		slot.label = Build.Label( "Label", slot.gameObject, "", 100f );
		slot.changeLabel = Build.Label( "Change Label", slot.gameObject, "(click to change)", 100f, -20f );
		team_panel.slotTemplate = slot;
		lobby.teamPanelTemplate = team_panel;
	}

	static CharacterButton CharacterButton( GameObject parent, UIPanel panel ) {
		CharacterButton button = Build.Add<CharacterButton>( "Character Button", parent );
		button.gameObject.AddComponent<BoxCollider>();
		button.sprite = Build.Add<UITK2DSprite>( "Sprite", button.gameObject );
		button.nameLabel = Build.Label( "Name", button.gameObject, "", 0f, -40f );
		button.containerPanel = panel;
		button.forwardEvents = button.gameObject.AddComponent<UIForwardEvents>();
		return button;
	}

	static void Game() {
		Object.Instantiate( Resources.Load( "Player List" ) );
		Game game = Build.Add<Game>( "Game" );
		GameObject root = game.gameObject;
		root.AddComponent<AudioSource>();
		game.musicIntro = Build.Clip( "Intro Music" );
		game.musicList = new List<AudioClip> { Build.Clip( "Battle Music 1" ), Build.Clip( "Battle Music 2" ) };
		game.matchEndMusic = Build.Clip( "Match End Music" );
		game.takeDamageSound = Build.Clip( "Take Damage" );
		game.dieSound = Build.Clip( "Die" );
		game.getResourceSound = Build.Clip( "Get Resource" );
		game.absorbSound = Build.Clip( "Absorb" );
		game.turnStartSound = Build.Clip( "Turn Start" );
		game.moveRevealSound = Build.Clip( "Move Reveal" );
		game.healSound = Build.Clip( "Heal" );
		game.followUpSound = Build.Clip( "Follow Up" );
		game.evolveSound = Build.Clip( "Evolve" );
		game.suddenDeathSound = Build.Clip( "Sudden Death" );
		game.buffSound = Build.Clip( "Buff" );
		game.playerDatas = new List<PlayerData>();
		game.temporaryEntities = new List<TemporaryFieldEntity>();
		// Only references are copied, so the battle shares GameData's objects rather than copies.
		game.conditionMarkerDefinitions = GameData.conditionMarkers;
		game.baseBubblePrefab = Prefabs.bubble;
		game.baseBubbleType = GameData.baseBubbleType;
		game.suddenDeathBubbleType = GameData.suddenDeathBubbleType;
		// One generic effect prefab serves for absorb, fire and evolve effects.
		game.absorbEffectPrefab = Prefabs.effect;
		game.fireEffectPrefab = Prefabs.effect;
		game.evolveEffectPrefab = Prefabs.effect;

		game.field = Build.Add<BubbleField>( "Field" );
		game.field.levelWidth = FIELD_WIDTH;
		game.field.levelHeight = FIELD_HEIGHT;
		game.field.bubbleHeight = 1f;
		game.field.filledColumns = 7;
		game.centerDivider = Build.Node( "Center Divider" );
		game.shotPreviewer = Build.Add<RageSpline>( "Shot Preview" );
		game.cursor = Build.Add<Cursor>( "Cursor" );
		// The current-player cursor sits half a unit nearer the camera (z -0.5).
		game.currentPlayerCursor = Build.Node( "Current Player Cursor", null, 0f, 0f, -0.5f );
		// Both borders are tagged "Level Border". Their 40-wide boxes cover x from -20 to 20, past
		// both slingshot columns at 8.5.
		Border( "Top Border", 5.5f );
		Border( "Bottom Border", -5.5f );
		game.gameCamera = Camera();

		// Team 1 plays the left side (-1) and Team 2 the right (1).
		game.combatTeams = new List<CombatTeam> { Team( 1, -1f ), Team( 2, 1f ) };
		GameUI( game );
	}

	static void Border( string name, float y ) {
		GameObject border = Build.Node( name, null, 0f, y );
		border.tag = "Level Border";
		border.AddComponent<BoxCollider>().size = new Vector3( 40f, 1f, 4f );
	}

	/// <summary>
	/// A team on one side (-1 left, 1 right): three slingshots outside an absorber that covers the
	/// field's two outer columns on that side.
	/// </summary>
	static CombatTeam Team( int number, float side ) {
		CombatTeam team = Build.Add<CombatTeam>( "Team " + number );
		team.teamName = "Team " + number;
		team.slingshots = new List<Slingshot>();
		for( int i = 0; i < 3; i++ ) {
			// For i of 0, 1 and 2, the slingshots sit at y 3, 0 and -3.
			Slingshot slingshot = Build.Add<Slingshot>( "Slingshot " + ( i + 1 ), team.gameObject, side * SLINGSHOT_X, 3f - 3f * i );
			slingshot.fireSound = Build.Clip( "Fire" );
			team.slingshots.Add( slingshot );
		}
		// The next-bubble indicator sits below the lowest slingshot, at y -5.
		team.nextBubbleIndicatorContainer = Build.Node( "Next Bubble", team.gameObject, side * SLINGSHOT_X, -5f );
		team.absorber = Build.Add<BubbleAbsorber>( "Absorber", team.gameObject, side * 5.9f, 0f );
		BoxCollider box = team.absorber.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		// The trigger box is 2 wide and 10 tall.
		box.size = new Vector3( 2f, 10f, 4f );
		team.absorber.gameObject.AddComponent<Renderer>();
		return team;
	}

	/// <summary>
	/// The camera with every node the scripts name, and its blocker stretched over the screen.
	/// </summary>
	static GameCamera Camera() {
		// The battle scene's only main camera is made here.
		Camera camera = Build.MainCamera();
		GameCamera game_camera = camera.gameObject.AddComponent<GameCamera>();
		// The blocker is a child of the camera, and StretchUI spans it over the screen.
		game_camera.blocker = Build.Node( "Blocker", camera.gameObject );
		game_camera.blocker.AddComponent<StretchUI>();
		game_camera.cameraNodesRoot = Build.Node( "Camera Nodes" );
		Node( game_camera, "Nothing Node", 0f, 0f, -60f, 60f );
		Node( game_camera, "Close Node", 0f, 0f, -12f, 50f );
		Node( game_camera, "Default Node", 0f, 0f, -20f, 60f );
		for( int team = 1; team <= 2; team++ ) {
			// Team 1's nodes use x -8.5 and Team 2's use 8.5. The spectate node at x / 3 lands
			// near plus or minus 2.83.
			float x = team == 1 ? -SLINGSHOT_X : SLINGSHOT_X;
			Node( game_camera, "Team " + team + " Flyby In", x, 4f, -10f, 50f );
			Node( game_camera, "Team " + team + " Flyby Out", x, -4f, -10f, 50f );
			Node( game_camera, "Team " + team + " Spectate Node", x / 3f, 0f, -20f, 60f );
			Node( game_camera, "Team " + team + " Victory In", x, 0f, -14f, 50f );
			Node( game_camera, "Team " + team + " Victory Out", x, 0f, -8f, 40f );
			for( int monster = 1; monster <= 3; monster++ ) {
				// Monsters 1 to 3 get y 3, 0 and -3, matching the three slingshot heights. The
				// nodes are named like "Team 1 Monster 2".
				Node( game_camera, "Team " + team + " Monster " + monster, x, 6f - 3f * monster, -6f, 40f );
			}
		}
		return game_camera;
	}

	static void Node( GameCamera game_camera, string name, float x, float y, float z, float fov ) {
		Build.Add<CameraNode>( name, game_camera.cameraNodesRoot, x, y, z ).fov = fov;
	}

	/// <summary>
	/// The logs, the chat, the ability selector, the panels and the cinematic bars.
	/// </summary>
	static void GameUI( Game game ) {
		GameObject ui = Build.Node( "UI" );
		// The whole UI tree hangs under this node, which is put on the "NGUI" layer.
		ui.layer = LayerMask.NameToLayer( "NGUI" );
		GameObject root = game.gameObject;
		game.gameLog = Build.TextList( "Game Log", ui, -400f, 300f );
		game.chatWindow = Build.Add<ChatPanel>( "Chat Window", ui, 400f, -200f );
		game.chatLog = Build.TextList( "Chat Log", game.chatWindow.gameObject );
		// The chat input passes the game root and "SubmitChat", the same name the lobby's chat
		// input uses on its own root.
		game.chatInput = Build.Input( "Chat Input", game.chatWindow.gameObject, root, "SubmitChat", 0f, -120f );
		game.chatInstructions = Build.Label( "Chat Instructions", ui, "Press T to chat", 400f, -330f );
		Build.Button( "Chat Button", ui, root, "ToggleChat", "Chat", 560f, -330f );
		game.chatBubble = Build.Node( "Chat Bubble", ui, 560f, -300f );
		game.chatBubbleText = Build.Label( "Unread", game.chatBubble );
		game.chatHideTime = 5f;
		game.showMessageText = Build.Add<ShowMessageText>( "Message", ui );
		game.cinematicBars = new List<GameObject> { Build.Node( "Top Bar", ui, 0f, 360f ), Build.Node( "Bottom Bar", ui, 0f, -360f ) };
		foreach( GameObject bar in game.cinematicBars ) {
			// A y scale of 0.001 leaves the top and bottom bars almost flat.
			bar.transform.localScale = new Vector3( 1f, 0.001f, 1f );
		}
		game.abilitySelector = AbilitySelector( ui );
		game.descriptionPanel = Build.Add<DescriptionPanel>( "Description Panel", ui, 0f, -300f );
		game.descriptionPanel.label = Build.Label( "Description", game.descriptionPanel.gameObject );
	}

	static AbilitySelector AbilitySelector( GameObject ui ) {
		AbilitySelector selector = Build.Add<AbilitySelector>( "Ability Selector", ui, 0f, -250f );
		selector.root = Build.Node( "Root", selector.gameObject );
		selector.grid = Build.Add<UIGrid>( "Grid", selector.root );
		// The button template is a label with a BoxCollider so it can take clicks.
		selector.buttonTemplate = Build.Label( "Ability Button", selector.grid.gameObject ).gameObject;
		selector.buttonTemplate.AddComponent<BoxCollider>();
		// The Cancel button sends OnCancelClicked to the selector's own object.
		selector.cancelButton = Build.Button( "Cancel", selector.root, selector.gameObject, "OnCancelClicked", "Cancel", 500f );
		selector.shotText = Build.Label( "Shot Text", selector.gameObject, "", 0f, 40f );
		return selector;
	}
}
