/*
 * Drives a match hosted from the lobby through typed console commands, mouse pixels and engine
 * frames, then checks what the game log, chat, popups and screen dump show. Each test first builds
 * its match with StartMatch, with Guest followed by Start, or with the Harness helpers, and that
 * step stores the Game in the static _game. The small helpers Current, Ready, GameLog and Shoot
 * all read that field, so they are only valid after a match has started. Timed waits either step
 * game frames (Harness.RunUntil) or run the engine for a peer process (Until, Peer.WaitFor); a
 * false result fails the assertion around it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// A match hosted from the lobby, the host's monsters on team 1 ("player" slots) and Hard AI on
/// team 2: shooting by hand, the AI and remote controllers, abilities, chat, leaving, the Monsterpedia.
/// </summary>
public class PlayTests {
	/// <summary>
	/// Shared by every test in the class and overwritten by each one's start, so a test only sees
	/// the match it began itself.
	/// </summary>
	static Game _game;

	static Slingshot Current() {
		// Assumes a team is current; calling it while GetCurrentTeam returns null would throw,
		// which is why Ready tests the team first.
		return _game.GetCurrentTeam().GetCurrentSlingshot();
	}

	static bool Ready() {
		// The order of the checks matters: each one guards the next against a null team or
		// slingshot.
		return _game.GetCurrentTeam() != null && Current() != null && Current().IsAcceptingInput();
	}

	static string GameLog() {
		return _game.gameLog.textLabel.text;
	}

	/// <summary>
	/// Makes a team's three slots Hard AI with the monster; suffix "#2" for team 2.
	/// </summary>
	static void SeatAI( string suffix, string monster ) {
		for( int i = 0; i < 3; i++ ) {
			string slot = "\"Slot " + i + suffix + "\"";
			// One click on a slot gives an Easy AI (the network test's lobby shows this label
			// after a single click); this method relies on three clicks reaching the Hard AI that
			// its summary names, and the drag then picks the monster.
			Harness.Do( "click " + slot, "click " + slot, "click " + slot, "drag " + monster + " " + slot );
		}
	}

	/// <summary>
	/// Team 2 made Hard AI Pebblits, then the start; true once the first turn awaits its shot.
	/// </summary>
	static bool Start() {
		SeatAI( "#2", "Pebblit" );
		Harness.Do( "click \"Start Button\"", "wait 0.1" );
		_game = (Game)UnityEngine.Object.FindObjectOfType( typeof( Game ) );
		// Bounded by 20 seconds of game time, so a first turn that never arrives returns false
		// instead of hanging.
		return Harness.RunUntil( Ready, 20f );
	}

	static void StartMatch() {
		Harness.Host();
		// The slots are only dragged onto and never clicked, so they stay the host's own player
		// slots and the first turns are shot by hand.
		Harness.Do( "drag Embercub \"Slot 0\"", "drag Puddlepup \"Slot 1\"", "drag Sproutling \"Slot 2\"" );
		Assert.True( Start() );
	}

	/// <summary>
	/// Moves the mouse over the point of the z = 0 plane at this offset from the current slingshot.
	/// </summary>
	static void Aim( float dx, float dy ) {
		// The mouse command takes screen pixels, so a world point is projected through the main
		// camera; Aim(4, 0) points four units straight ahead of the slingshot, Aim(-3, 1) behind
		// it.
		Vector3 pixel = Camera.main.WorldToScreenPoint( Current().transform.position + new Vector3( dx, dy, 0f ) );
		Harness.Do( "mouse " + pixel.x + " " + pixel.y );
	}

	/// <summary>
	/// Waits for the local player's next shot request, chooses the ability button if one is
	/// given, then aims ahead and clicks.
	/// </summary>
	static void Shoot( string ability = null ) {
		// The 120-second limit leaves time for the AI team's turns, which run between the local
		// ones.
		Assert.True( Harness.RunUntil( () => Ready() && _game.IsLocalPlayerTurn(), 120f ) );
		if( ability != null ) {
			Harness.Do( "click \"" + ability + "\"" );
		}
		Aim( 4f, 0f );
		Harness.Do( "press", "release" );
		// Once the slingshot stops accepting input, the click has been taken as a shot, so the
		// next Shoot cannot click into this same turn.
		Assert.True( Harness.RunUntil( () => !Ready(), 2f ) );
	}

	/// <summary>
	/// Runs frames in real time, so that a peer keeps pace, until the condition holds.
	/// </summary>
	static bool Until( Func<bool> condition ) {
		// At most 50 steps of 0.1 seconds each, about five seconds of engine time; the condition
		// is tested once more afterwards, so a last-step success still counts.
		for( int i = 0; i < 50 && !condition(); i++ ) {
			Engine.Run( 0.1f );
		}
		return condition();
	}

	/// <summary>
	/// A second process that joins the host's lobby as Guest.
	/// </summary>
	static Harness.Peer Guest() {
		Harness.Host();
		Harness.Peer peer = new Harness.Peer();
		// The press and release come before the name is typed, and the wait gives the peer time
		// before it joins; the caller owns the returned peer and must dispose it.
		peer.Send( "press", "release", "wait 0.5", "click \"Name Input\"", "type Guest", "click Join" );
		Assert.True( peer.WaitFor( "Lobby/Lobby Root/Team Panel", 10f ) );
		return peer;
	}

	[Fact]
	public void AClickOnTheLocalTurnFiresTheAimedShotButNotABackwardOne() {
		StartMatch();
		Aim( -3f, 1f );
		Harness.Do( "press", "release", "wait 1" );
		// An aim behind the slingshot is refused before any request is logged.
		Assert.DoesNotContain( "Shot requested", Harness.log.ToString() );
		// Up and ahead: the path bounces off the top border, then goes down to the field.
		Aim( 4f, 4f );
		RageSpline preview = _game.shotPreviewer;
		// Three points: the start, the bounce on the top border and the landing; point 1 lying
		// above point 2 shows the path goes down after the bounce.
		Assert.Equal( 3, preview.GetPointCount() );
		Assert.True( preview.GetPositionWorldSpace( 1 ).y > preview.GetPositionWorldSpace( 2 ).y );
		Harness.Do( "press", "release", "wait 0.1" );
		Assert.Contains( "Added shot #1", Harness.log.ToString() );
	}

	[Fact]
	public void TheHostRefusesOtherShotsUntilTheGuestLeavesMidTurnAndHandsTheTurnOver() {
		using( Harness.Peer peer = Guest() ) {
			peer.Send( "drag Embercub \"Slot 0\"" );
			Assert.True( Until( () => Harness.Look().Contains( "Slot 0/Label: Guest" ) ) );
			Harness.Do( "drag Puddlepup \"Slot 1\"", "drag Sproutling \"Slot 2\"" );
			Assert.True( Start() );
			// The guest dragged onto Slot 0, so the first slingshot belongs to the remote player
			// and the host's own click must not fire.
			Assert.IsType<RemotePlayerController>( Current().GetMonster().GetPlayer().GetController() );
			Aim( 4f, 0f );
			Harness.Do( "press", "release" );
			// Sent on behalf of the guest's monster but from the host, so it is rejected as a
			// shooter mismatch.
			_game.SendShot( new ShotData( 0, Vector3.right ) { game = _game, monster = Current().GetMonster() } );
			// The shooter's turn belongs to Embercub, so a shot for team 2's Pebblit is rejected
			// as a monster mismatch.
			_game.SendShot( new ShotData( 0, Vector3.left ) { game = _game, monster = _game.combatTeams[ 1 ].GetMonsters()[ 0 ] } );
			Harness.Do( "wait 0.5" );
			string log = Harness.log.ToString();
			Assert.Contains( "Shooter mismatch!Guest Local Host", log );
			Assert.Contains( "Monster mismatch!Pebblit Embercub", log );
			// Splitting on the phrase gives one more piece than it has occurrences: two requests
			// split the log into three pieces.
			Assert.Equal( 2, log.Split( "Shot requested" ).Length - 1 );
			Assert.DoesNotContain( "Added shot", log );
			Assert.True( peer.WaitFor( "Press T to chat", 10f ) );
			peer.Send( "key Escape" );
			Assert.True( peer.WaitFor( "Popup/Title: Abandon Game?", 10f ) );
			peer.Send( "click Yes" );
			// When the guest abandons mid-turn, its turn passes to the host, whose next click is
			// then the match's first accepted shot.
			Assert.True( Until( () => _game.chatLog.textLabel.text.Contains( "relinquished to Local Host!" ) ) );
			Assert.True( peer.WaitFor( "Title Screen/Heading", 10f ) );
			Aim( 4f, 0f );
			Harness.Do( "press", "release", "wait 0.1" );
			Assert.Contains( "Added shot #1", Harness.log.ToString() );
		}
	}

	[Fact]
	public void GameChatReachesEveryoneAndCountsUnreadLinesWhileClosed() {
		using( Harness.Peer peer = Guest() ) {
			Harness.FillWithAI( "Pebblit" );
			Harness.Do( "click \"Start Button\"", "wait 0.1" );
			_game = (Game)UnityEngine.Object.FindObjectOfType( typeof( Game ) );
			Assert.True( peer.WaitFor( "Press T to chat", 10f ) );
			peer.Send( "key T", "type hi", "key T", "type there" );
			// The host's chat window is closed, so each incoming line raises the unread counter:
			// two lines make "2".
			Assert.True( Until( () => _game.chatBubbleText.text == "2" ) );
			Assert.True( _game.chatBubble.activeSelf );
			Assert.EndsWith( "[FF0000]Guest[-]: hi\n[FF0000]Guest[-]: there", _game.chatLog.textLabel.text );
			Harness.Do( "key T", "type yo" );
			Assert.True( _game.chatWindow.gameObject.activeSelf );
			// Opening the chat to type resets the unread count and hides the bubble.
			Assert.Equal( 0, _game.chatCount );
			Assert.False( _game.chatBubble.activeSelf );
			Assert.True( peer.WaitFor( "[FF0000]Local Host[-]: yo", 10f ) );
			System.Collections.Hashtable alert = new System.Collections.Hashtable();
			alert[ "reason" ] = "seeds differ";
			// The reason travels in the command's table and reappears at the end of the server
			// warning on the peer.
			NetworkManager.GetInstance().SendCommand( "AlertDesync", alert );
			Assert.True( peer.WaitFor( "(SERVER) [-]: Warning! Local Host is desynchronized!: seeds differ", 10f ) );
		}
	}

	[Fact]
	public void AHardAIUsesItsBestAbilityAndAimsAtABubbleOfItsElement() {
		Harness.Host();
		SeatAI( string.Empty, "Embercub" );
		Assert.True( Start() );
		CombatMonster pebblit = _game.combatTeams[ 1 ].GetMonsters()[ 0 ];
		// These resources are what leads the Hard AI to choose Rock Slide, as the assertion below
		// checks.
		pebblit.AddResource( 2, GameData.elements[ 0 ] );
		pebblit.AddResource( 1, GameData.elements[ 2 ] );
		BaseController ai = null;
		// The controller is read inside the condition, so ai holds the one that reported a ready
		// shot.
		Assert.True( Harness.RunUntil( () => Ready() && Current().GetMonster() == pebblit && ( ai = pebblit.GetPlayer().GetController() ).IsShotReady(), 60f ) );
		Assert.IsType<AIController>( ai );
		Assert.Equal( "Rock Slide", Current().GetCurrentAbility().abilityName );
		Vector3 aim = ai.GetShotDirection();
		Assert.True( Current().IsShotValid( aim.normalized ) );
		Bubble primed = Current().GetPrimedBubble();
		// The aim passes within 0.1 degrees of a bubble of the primed element, meaning the AI
		// aimed straight at it.
		Assert.Contains( _game.field.GetBubbles(), bubble => bubble.GetElement() == primed.GetElement() && Vector3.Angle( bubble.transform.position - Current().transform.position, aim ) < 0.1f );
		Assert.True( Harness.RunUntil( () => GameLog().Contains( "[E03020]Pebblit[-] uses [E03020]Rock Slide[-]!" ), 2f ) );
	}

	[Fact]
	public void AnAbilityIsEquippedOnlyWhenPaidForAndSpendsItsCosts() {
		StartMatch();
		CombatMonster cub = Current().GetMonster();
		Assert.Contains( "Ability 2: [E03020]Fireball[-] [E03020]3 Fire[-]", Harness.Look() );
		Assert.Equal( 8f, Current().GetAimRange() );
		Harness.Do( "click \"Ability 2\"" );
		Assert.EndsWith( "Not enough resources for [E03020]Fireball[-]!", GameLog() );
		// Exactly the three Fire the ability label asks for; the primed bubble then turns into a
		// Fire Bomb.
		cub.AddResource( 3, GameData.elements[ 0 ] );
		Harness.Do( "click \"Ability 2\"" );
		Assert.Equal( "Fire", Current().GetPrimedBubble().GetElement().elementName );
		Assert.Equal( "Bomb", Current().GetPrimedBubble().GetData().name );
		Shoot();
		Assert.True( Harness.RunUntil( () => GameLog().Contains( "[E03020]Embercub[-] uses [E03020]Fireball[-]!" ), 2f ) );
		// Three were added and three spent when the shot was used, leaving none.
		Assert.Equal( 0, cub.GetResourceCount( "Fire" ) );
	}

	[Fact]
	public void SeveralShotsOnceMoreAndActivatedEventsRunInTurn() {
		StartMatch();
		CombatMonster pup = _game.combatTeams[ 0 ].GetMonsters()[ 1 ];
		CombatMonster sprout = _game.combatTeams[ 0 ].GetMonsters()[ 2 ];
		pup.AddResource( 9, GameData.elements[ 1 ] );
		sprout.AddResource( 9, GameData.elements[ 2 ] );
		Shoot();
		Shoot( "Ability 2" );
		Assert.True( Harness.RunUntil( () => Harness.Look().Contains( "Shot Text: 1 shot(s) left." ), 10f ) );
		Shoot();
		// After the extra shot is used up, the shot counter disappears almost at once, within 0.2
		// seconds.
		Assert.True( Harness.RunUntil( () => !Harness.Look().Contains( "Shot Text:" ), 0.2f ) );
		Shoot( "Ability 2" );
		Assert.True( Harness.RunUntil( () => GameLog().Contains( "is granted a [FFFF00]Once More![-]" ), 10f ) );
		// Thorn Trap's Take Root grants Regrowth once its bubble has flown.
		Shoot( "Ability 3" );
		Assert.True( Harness.RunUntil( () => _game.firedBubbles > 0, 2f ) );
		// Checked while the bubble is still in flight: the buff is only granted after it has
		// flown.
		Assert.DoesNotContain( sprout._buffs, buff => buff.buffName == "Regrowth" );
		Assert.True( Harness.RunUntil( () => sprout._buffs.Exists( buff => buff.buffName == "Regrowth" ), 10f ) );
		// Next round Rain Dance only activates: no bubble, any aim.
		Shoot();
		Assert.True( Harness.RunUntil( () => Ready() && Current().GetMonster() == pup, 60f ) );
		Harness.Do( "click \"Ability 3\"" );
		// Rain Dance primes no bubble, so the click that follows activates it wherever the mouse
		// points.
		Assert.Null( Current().GetPrimedBubble() );
		Harness.Do( "press", "release" );
		Assert.True( Harness.RunUntil( () => GameLog().Contains( "[3070E0]Puddlepup[-] healed 4 HP!" ), 10f ) );
	}

	[Fact]
	public void EscapeAsksTheHostToReturnToTheLobbyAndROnlyRestartsOffline() {
		StartMatch();
		// R restarts only offline, so in a hosted match it does nothing and Escape opens the
		// popup.
		Harness.Do( "key R", "key Escape" );
		Assert.Contains( "Popup/Title: Return To Lobby?", Harness.Look() );
		Harness.Do( "click No", "wait 0.1" );
		Assert.False( PopupSystem.GetInstance().IsShowingPopup() );
		// A Unity object converts to false once destroyed, so this shows the match is still
		// running.
		Assert.True( _game );
		Harness.Do( "key Escape", "click Yes", "wait 0.1" );
		Assert.Equal( "Lobby", Application.loadedLevelName );

		// With the port taken the Title cannot host and stays; a lobby started on its own plays offline.
		Harness.Load( "Title" );
		// Holding the game's port makes the Title's Host fail.
		TcpListener port = new TcpListener( IPAddress.Any, 27015 );
		port.Start();
		try {
			Harness.Do( "click Host", "wait 1" );
			Assert.Contains( "Popup/Title: Failed to start server!", Harness.Look() );
			Assert.Equal( "Title", Application.loadedLevelName );
			Harness.Load( "Lobby" );
			// OK dismisses the popup that the Lobby shows when loaded on its own.
			Harness.Do( "wait 1", "click OK" );
			Harness.FillWithAI( "Embercub" );
			Harness.Do( "click \"Start Button\"", "wait 1" );
			Game offline = (Game)UnityEngine.Object.FindObjectOfType( typeof( Game ) );
			Harness.Do( "key R" );
			// R destroyed the running Game and loaded a new one.
			Assert.False( offline );
			Assert.True( UnityEngine.Object.FindObjectOfType( typeof( Game ) ) );
		} finally {
			port.Stop();
		}
	}

	[Fact]
	public void PressingAndReleasingOverAMonsterOpensTheMonsterpediaWhichBlocksTheScreen() {
		_game = Harness.StartAIMatch();
		// The camera rests on its default node from half a second after "FIGHT!" to the first turn.
		Assert.True( Harness.RunUntil( () => GameLog().Contains( "FIGHT!" ), 10f ) );
		// Waits until the camera rests, so the slingshots' projected pixels line up with where
		// they are drawn.
		Harness.Do( "wait 0.8" );
		// Team 2's first slingshot (Pebblit) is clicked first; the open Monsterpedia then blocks
		// the click on team 1's Embercub and each Escape, so no popup appears.
		foreach( int team in new int[] { 1, 0 } ) {
			Vector3 pixel = Camera.main.WorldToScreenPoint( _game.combatTeams[ team ].slingshots[ 0 ].transform.position );
			Harness.Do( "mouse " + pixel.x + " " + pixel.y, "press", "release", "key Escape" );
		}
		string look = Harness.Look();
		Assert.Contains( "Monsterpedia(Clone)/Root/Name: [E03020]Pebblit[-]", look );
		Assert.Contains( "Root/HP: 24 HP", look );
		Assert.DoesNotContain( "Popup", look );
		Harness.Do( "click Close" );
		Assert.False( Monsterpedia.GetInstance().IsOpen() );
		Harness.Do( "key F1" );
		// F1 reopens the Monsterpedia on the monster it showed last.
		Assert.Contains( "Root/Name: [E03020]Pebblit[-]", Harness.Look() );
	}
}
