using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using UnityEngine;
using Xunit;

/// <summary>
/// Networked play: the Title's game list and refused joins, the lobby and a match on both sides
/// (the other side is a second process of the start), and the main server.
/// </summary>
public class NetworkTests {
	/// <summary>
	/// Runs frames (in real time while connected) until the condition holds; false if the real
	/// time runs out first.
	/// </summary>
	static bool Until( Func<bool> condition, float seconds = 10f ) {
		Stopwatch clock = Stopwatch.StartNew();
		while( !condition() ) {
			if( clock.Elapsed.TotalSeconds > seconds ) {
				return false;
			}
			Engine.Run( 0.1f );
			System.Threading.Thread.Sleep( 50 );
		}
		return true;
	}

	/// <summary>
	/// Until the peer's screen has shown the text since its output was that long.
	/// </summary>
	static bool Shows( Harness.Peer peer, string text, int since = 0 ) {
		return Until( () => {
			peer.Send( "look" );
			return peer.Output().Substring( since ).Contains( text );
		} );
	}

	static bool Logged( string text ) {
		return Until( () => Harness.log.ToString().Contains( text ) );
	}

	[Fact]
	public void AClientFindsTheHostedGameIsRefusedThenSharesTheLobbyLeavesAndIsKicked() {
		using( Harness.Peer host = new Harness.Peer() ) {
			host.Send( "press", "release", "click \"Name Input\"", "type Hank", "click \"Password Input\"", "type secret", "click Host", "wait 1", "click \"Slot 0\"", "drag Embercub \"Slot 0\"" );
			Harness.Load( "Title" );
			Assert.True( Shows( host, "Add 5 more monster(s) to start!" ) );
			Harness.Do( "click Refresh", "wait 0.1" );
			Assert.Contains( "Server 1/Game Name: Hank's Game [FFFF00](Password protected)[-]", Harness.Look() );
			Assert.Contains( "Server 1/Players: 1/5", Harness.Look() );

			// Refused: no password; then another build; then the host's name.
			Harness.Do( "click \"Server 1\"" );
			Assert.True( Until( () => Harness.Look().Contains( "Popup/Title: Failed to connect!" ) ) );
			Assert.Contains( "Popup/Text: Invalid password.", Harness.Look() );
			Harness.Do( "click OK", "click \"Password Input\"", "type secret" );
			Globals.GetInstance().buildNumber++;
			Harness.Do( "click Join" );
			Assert.True( Logged( "You are running a different version than the host." ) );
			Globals.GetInstance().buildNumber--;
			Harness.Do( "wait 0.5", "click \"Name Input\"", "type Hank", "click \"Server 1\"" );
			Assert.True( Logged( "You may only log into your account from one location." ) );

			Harness.Do( "wait 0.5", "click \"Name Input\"", "type Bob", "click \"Server 1\"" );
			Assert.True( Until( () => Harness.Look().Contains( "Slot 0/Button/Character Button(Clone)/Name: [E03020]Embercub[-]" ) ) );
			Assert.Contains( "Slot 0/Label: [FFFF00]Easy AI[-]", Harness.Look() );

			// Slot changes and chat from either side show on both.
			Harness.Do( "drag Puddlepup \"Slot 0#2\"", "key T", "type hi host" );
			host.Send( "drag Sproutling \"Slot 1\"", "key T", "type hi Bob" );
			Assert.True( Shows( host, "[FF0000]Bob[-]: [000000]hi host[-]" ) );
			Assert.Contains( "Slot 0/Label: Bob", host.Output() );
			Assert.True( Until( () => Harness.Look().Contains( "[FF0000]Hank[-]: [000000]hi Bob[-]" ) ) );
			Assert.Contains( "Slot 1/Button/Character Button(Clone)/Name: [30B040]Sproutling[-]", Harness.Look() );
			Assert.Contains( "Slot 1/Label: Hank", Harness.Look() );

			string players = Harness.Do( "press Tab", "look", "release Tab" );
			Assert.Contains( "Players/Game Name: Hank's Game", players );
			Assert.Contains( "Player List Entry 0/Name: Hank", players );
			Assert.Contains( "Players/Password: Game Password: secret", players );
			Assert.Contains( "Player List Entry 1/Name: Bob", players );

			// A leaver's monster leaves its slot on the host.
			int mark = host.Output().Length;
			Harness.Do( "key Escape", "click Yes" );
			Assert.True( Until( () => Application.loadedLevelName == "Title" ) );
			Assert.True( Shows( host, "Add 4 more monster(s) to start!", mark ) );
			Assert.Contains( "Bob has left the game!", host.Output() );

			Harness.Do( "click \"Password Input\"", "type secret", "click Join" );
			Assert.True( Until( () => Application.loadedLevelName == "Lobby" ) );
			host.Send( "press Tab", "click Kick", "release Tab" );
			Assert.True( Logged( "You were kicked from the game." ) );
			Assert.True( Until( () => Application.loadedLevelName == "Title" ) );
		}
	}

	[Fact]
	public void BothSidesPlayTheMatchAndSeeEachOthersShotsAndChat() {
		Lobby lobby = Harness.Host();
		using( Harness.Peer client = new Harness.Peer() ) {
			client.Send( "press", "release", "click \"Name Input\"", "type Bob", "click Join" );
			Assert.True( Shows( client, "Slots/Slot 2/Label: Slot Free!" ) );
			// Bob has team 1's first and last monsters, the host team 2's first, AI the rest.
			client.Send( "drag Puddlepup \"Slot 0\"", "drag Pebblit \"Slot 2\"" );
			Harness.Do( "drag Embercub \"Slot 0#2\"" );
			foreach( string slot in new string[] { "\"Slot 1\"", "\"Slot 1#2\"", "\"Slot 2#2\"" } ) {
				Harness.Do( "click " + slot, "drag Sproutling " + slot );
			}
			Assert.True( Until( () => lobby.IsGameValid() ) );
			Harness.Do( "click \"Start Button\"" );
			Assert.True( Shows( client, "UI/Game Log/Text: Get ready..." ) );
			Game game = (Game)UnityEngine.Object.FindObjectOfType( typeof( Game ) );
			client.Send( "key T", "type hi host" );
			Harness.Do( "key T", "type hi Bob" );

			List<Slingshot> team_1 = game.combatTeams[ 0 ].slingshots;
			Func<Slingshot> turn = () => game.GetCurrentTeam()?.GetCurrentSlingshot();
			Assert.True( Until( () => turn() == team_1[ 0 ], 15f ) );
			Assert.True( Shows( client, "[3070E0]Puddlepup[-]'s turn!" ) );
			// Bob's shot is played on the host; the AI's shot and the host's turn results reach Bob.
			Assert.True( Until( () => {
				client.Send( "mouse 1000 400", "press", "release" );
				return Until( () => turn() != team_1[ 0 ], 2f );
			} ) );
			Assert.True( Until( () => team_1[ 2 ].IsAcceptingInput() ) );
			Assert.True( Shows( client, "[E03020]Pebblit[-]'s turn!" ) );
			Assert.Contains( "[FF0000]Bob[-]: hi host", game.chatLog.textLabel.text );
			Assert.Contains( "[FF0000]Local Host[-]: hi Bob", client.Output() );
		}
	}

	[Fact]
	public void MainServerRequestsGetTheStandInServersReply() {
		Harness.Load( "Title" );
		bool failed = false;
		MainServer.GetInstance().SendRequest( "echo", new Hashtable() ).AddCallback( command => failed = command.response == null );
		Assert.True( Logged( "Could not parse response: " ) );
		Assert.True( failed );

		HttpListener server = MainServerStandIn.Start( 80 );
		try {
			ServerCommand request = MainServer.GetInstance().SendRequest( "echo", new Hashtable { { "n", 5 } } );
			object reply = null, late = null;
			request.AddCallback( command => reply = command.response );
			Assert.True( Until( () => reply != null ) );
			Assert.Equal( 5L, ( (Dictionary<string, object>)reply )[ "n" ] );
			request.AddCallback( command => late = command.response );
			Assert.Same( reply, late );
		} finally {
			server.Stop();
		}
	}
}
