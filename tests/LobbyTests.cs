/*
 * Drives a hosted lobby with Harness commands (click, drag, key, type, wait) and checks the result
 * in two ways: by searching the text Harness.Look returns, where an object path is paired with its
 * text as in "Slot 0/Label: Slot Free!", and by reading fields of the Lobby, its log and the popup
 * system.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The lobby as host: its slots and start rules, its chat and log, and leaving it.
/// </summary>
public class LobbyTests {
	/// <summary>
	/// A plain substring test, so a fragment such as "Add 5 more" matches the whole start message.
	/// </summary>
	static bool Shows( string text ) {
		return Harness.Look().Contains( text );
	}

	[Fact]
	public void TheHostFillsTheSlotsAndStartsTheGameWithThoseTeams() {
		Lobby lobby = Harness.Host();
		Assert.True( Shows( "Game Start Text: Add 6 more monster(s) to start!" ) );
		Harness.Do( "click Puddlepup" );
		Assert.True( Shows( "Monsterpedia(Clone)/Root/Name: [3070E0]Puddlepup[-]" ) && Shows( "Root/HP: 22 HP" ) );
		Harness.Do( "click Close", "drag Embercub \"Slot 0\"" );
		Assert.True( Shows( "Slot 0/Label: Local Host" ) && Shows( "Add 5 more" ) );
		// Dragging the placed character button out of its slot onto the log frees the slot, and
		// the count goes back from 5 to 6.
		Harness.Do( "drag \"Slot 0/Button/Character Button(Clone)\" \"Lobby Log\"" );
		Assert.True( Shows( "Slot 0/Label: Slot Free!" ) && Shows( "Add 6 more" ) );
		// Each click on a free slot moves its type one step, Easy, Normal and then Hard AI; a
		// fourth click returns it to a free player slot, as checked further down.
		foreach( string type in new string[] { "Easy AI", "Normal AI", "Hard AI" } ) {
			Harness.Do( "click \"Slot 1\"" );
			Assert.True( Shows( "Slot 1/Label: [FFFF00]" + type ) );
		}
		Harness.Do( "drag Embercub \"Slot 0\"", "drag Puddlepup \"Slot 1\"", "drag Sproutling \"Slot 2\"" );
		for( int i = 0; i < 3; i++ ) {
			// "Slot i#2" names the second object called "Slot i"; the seating checked at the end
			// shows these three Pebblits land on Blue.
			Harness.Do( "drag Pebblit \"Slot " + i + "#2\"" );
		}
		Assert.True( lobby.startGameButton.activeSelf );

		// Cycling a filled slot back to "player" clears it: the start is refused again.
		Harness.Do( "click \"Slot 1\"" );
		Assert.True( Shows( "Slot 1/Label: Slot Free!" ) && Shows( "Add 1 more" ) );
		Assert.False( lobby.startGameButton.activeSelf );
		// Called directly because the button is hidden, to reach the lobby's own refusal and its
		// log line.
		lobby.OnStartGamePressed();
		Harness.Do( "wait 0.1" );
		Assert.EndsWith( "Not enough players to start game![-]", lobby.log.textLabel.text );
		Assert.Equal( "Lobby", Application.loadedLevelName );

		// Three clicks bring Slot 1 back round to Hard AI, so the Puddlepup dragged there is owned
		// by the AI whose name shows skill level 100.
		Harness.Do( "click \"Slot 1\"", "click \"Slot 1\"", "click \"Slot 1\"", "drag Puddlepup \"Slot 1\"", "click \"Start Button\"", "wait 0.5" );
		Game game = (Game)Object.FindObjectOfType( typeof( Game ) );
		string seats = string.Empty;
		// Builds one "team monster owner;" entry per monster, team by team, in each team's own
		// monster order.
		foreach( CombatTeam team in game.combatTeams ) {
			foreach( CombatMonster monster in team.GetMonsters() ) {
				seats += team.teamName + " " + monster.GetStrippedName() + " " + monster.GetPlayer().GetData().playerName + ";";
			}
		}
		Assert.Equal( "Red Embercub Local Host;Red Puddlepup [FFFF00]AI (Skill Level: 100)[-];Red Sproutling Local Host;" +
			"Blue Pebblit Local Host;Blue Pebblit Local Host;Blue Pebblit Local Host;", seats );
	}

	[Fact]
	public void TheChatSendsTrimmedTextButNothingEmptyAndServerLinesAreLogged() {
		Lobby lobby = Harness.Host();
		Assert.Contains( "[009900](SERVER) [-]: Successfully registered to Master Server.", lobby.log.textLabel.text );
		Harness.Do( "key T" );
		Assert.True( lobby.chatInput.selected );
		// The second T sends "hello" and leaves the input; the markup-only text typed afterwards
		// adds no line, since the log still ends with hello.
		Harness.Do( "type hello", "key T", "type [FF0000][-]", "wait 0.1" );
		Assert.EndsWith( "\n[FF0000]Local Host[-]: [000000]hello[-]", lobby.log.textLabel.text );
		Assert.False( lobby.chatInput.selected );
	}

	[Fact]
	public void EscapeAsksBeforeLeavingTheLobbyForTheTitle() {
		Harness.Host();
		// Escape opens a confirmation: No closes it and stays in the lobby, while Yes loads Title
		// and ends the connection.
		Harness.Do( "key Escape" );
		Assert.True( Shows( "Popup/Title: Leave Game?" ) );
		Harness.Do( "click No" );
		Assert.False( PopupSystem.GetInstance().IsShowingPopup() );
		Assert.Equal( "Lobby", Application.loadedLevelName );
		Harness.Do( "key Escape", "click Yes", "wait 0.1" );
		Assert.Equal( "Title", Application.loadedLevelName );
		Assert.False( NetworkManager.GetInstance().IsConnected() );
	}
}
