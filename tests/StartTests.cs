/*
 * Loads levels through Harness and checks the outcome through Harness.Look, the Harness log, the
 * Engine clock and the objects found in the scene. The long test lets six AI players finish a
 * whole match, watching every log change for turn order, camera nodes and music. The others check
 * the splash timing, the saved mute setting and sound sources, mouse-to-tile picking, delayed
 * destruction of effects, and reloading a level.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// The start's jobs: the splash, a whole AI match from the lobby, music, sound and settings, and
/// the small components.
/// </summary>
public class StartTests {
	[Fact]
	public void SplashFadesItsTextsThenShowsTheTitle() {
		Harness.Load( "Splash" );
		Splash splash = (Splash)Object.FindObjectOfType( typeof( Splash ) );
		// After 2 seconds the author text is fully shown and the second text hidden; at 5 seconds
		// they have swapped; at 7.5 seconds Title has loaded.
		Harness.Do( "wait 2" );
		Assert.Equal( new[] { 1f, 0f }, new[] { splash.authorText.alpha, splash.wipText.alpha } );
		Harness.Do( "wait 3" );
		Assert.Equal( new[] { 0f, 1f }, new[] { splash.authorText.alpha, splash.wipText.alpha } );
		Harness.Do( "wait 2.5" );
		Assert.Equal( "Title", Application.loadedLevelName );
		Assert.Matches( "Loaded Splash(.|\n)*Finished Splash", Harness.log.ToString() );
	}

	[Fact]
	public void AClickSkipsTheSplash() {
		Harness.Load( "Splash" );
		// One mouse press and release are enough to end the splash at once.
		Harness.Do( "press", "release" );
		Assert.Equal( "Title", Application.loadedLevelName );
		Assert.Contains( "Skipped Splash Screen", Harness.log.ToString() );
	}

	/// <summary>
	/// Maps a seat 0 to 5 onto a team and slot: seat 4 is team 1, slot 1.
	/// </summary>
	static CombatMonster Monster( Game game, int i ) {
		return game.combatTeams[ i / 3 ].slingshots[ i % 3 ].GetMonster();
	}

	/// <summary>
	/// Sudden death comes early and escalates every round; the host's seed is checked, then fixed.
	/// </summary>
	[Fact]
	public void SixAIPlayersPlayAMatchToItsEnd() {
		Harness.Host();
		Harness.FillWithAI( "Embercub", "Puddlepup", "Sproutling", "Pebblit" );
		Harness.Do( "click \"Start Button\"" );
		Game game = null;
		// Polls until the Game exists, assigning it inside the condition so the test can use it
		// afterwards.
		Harness.RunUntil( () => ( game = (Game)Object.FindObjectOfType( typeof( Game ) ) ) != null, 5f );
		// Sudden death starts after 3 turns and rises by 1 each time, and the log keeps every line
		// so the whole match can be checked.
		game.suddenDeathStart = 3;
		game.suddenDeathAnteUp = 1;
		game.gameLog.maxLines = 100000;
		Engine.Step();
		// The seed the host wrote into its log as "seed":N must match SharedRandom's; it is then
		// set to 7 before the match goes on.
		Assert.Equal( Regex.Match( Harness.log.ToString(), "\"seed\":(\\d+)" ).Groups[ 1 ].Value, SharedRandom.GetInstance().GetSeed().ToString() );
		SharedRandom.GetInstance().SetSeed( 7 );
		Engine.Step();
		Assert.Equal( game.field.filledColumns * game.field.levelHeight, game.field.GetBubbles().Count() );
		Assert.Equal( "Red Blue", game.combatTeams[ 0 ].teamName + " " + game.combatTeams[ 1 ].teamName );
		// The six seats take the four names in turn, so the fifth and sixth repeat Embercub and
		// Puddlepup.
		Assert.Equal( new[] { "Embercub", "Puddlepup", "Sproutling", "Pebblit", "Embercub", "Puddlepup" }, Enumerable.Range( 0, 6 ).Select( i => Monster( game, i ).GetData().monsterName ) );
		Assert.All( Enumerable.Range( 0, 6 ), i => Assert.IsType<AIController>( Monster( game, i ).GetPlayer().GetController() ) );

		// Each turn goes to the next living monster, Red's in order and then Blue's.
		HashSet<string> nodes = new HashSet<string>();
		List<string> music = new List<string>();
		AudioSource audio = game.GetComponent<AudioSource>();
		// last starts at 5 so that the first turn, seat 0, is what follows it; seen marks how much
		// log text was already read.
		int seen = 0, last = 5;
		Assert.True( Harness.RunUntil( () => {
			string node = game.gameCamera.GetNodeName(), text = game.gameLog.textLabel.text;
			if( node != null && game.gameCamera.transform.position == game.gameCamera.GetCameraNode( node ).transform.position ) {
				nodes.Add( node );
			}
			if( audio.clip != null && music.LastOrDefault() != audio.clip.name ) {
				music.Add( audio.clip.name );
			}
			string added = text.Substring( seen );
			// Only newly added text is read; a line ending in "'s turn!" that does not contain
			// "Team" marks a monster's turn.
			if( added.EndsWith( "'s turn!" ) && !added.Contains( "Team" ) ) {
				int k = game.GetCurrentTeam().GetIndex() * 3 + game.GetCurrentTeam().GetCurrentSlingshot().GetMonster().GetIndex();
				// Every seat skipped between the previous turn and this one must be dead: with
				// last 1 and k 4, seats 2 and 3. When k equals last nothing is checked.
				for( int i = ( last + 1 ) % 6; k != last && i != k; i = ( i + 1 ) % 6 ) {
					Assert.True( Monster( game, i ).IsDead() );
				}
				Assert.False( Monster( game, k ).IsDead() );
				last = k;
			}
			seen = text.Length;
			return text.EndsWith( "has won the match![-]" ) || text.EndsWith( "Draw!" );
		}, 1200f ) );

		// Drops the color markup so the lines can be compared as plain text.
		string[] lines = game.gameLog.textLabel.text.Split( '\n' ).Select( l => NGUITools.StripSymbols( l ) ).ToArray();
		Assert.Equal( new[] { "Get ready...", "FIGHT!" }, lines.Take( 2 ) );
		// With start 3 and ante-up 1: three countdown lines, the start, a 1 HP penalty, one turn
		// of warning and then 2 HP, and the first damage line after that must read 2.
		Assert.Equal( new[] { "3 turn(s) until Sudden Death!", "2 turn(s) until Sudden Death!", "1 turn(s) until Sudden Death!", "The game has entered Sudden Death!!",
			"Sudden Death penalty is now 1HP!", "1 turn(s) until Sudden Death escalates!", "Sudden Death penalty is now 2HP!" }, lines.Where( l => l.Contains( "Sudden Death" ) ).Take( 7 ) );
		Assert.EndsWith( "took 2 damage!", lines.SkipWhile( l => l != "Sudden Death penalty is now 2HP!" ).First( l => l.Contains( " took " ) ) );
		// Each increase logs one penalty line, so their count equals the final sudden-death
		// damage.
		Assert.Equal( lines.Count( l => l.Contains( "penalty is now" ) ), game.GetSuddenDeathDamage() );

		// Every defeat is shown close up; the first team with a living monster wins.
		int[] dead = Enumerable.Range( 0, 6 ).Where( i => Monster( game, i ).IsDead() ).ToArray();
		Assert.Equal( dead.Length, lines.Count( l => l.EndsWith( "has been defeated!" ) ) );
		// Camera node names number teams and monsters from 1, so seat 4 is "Team 2 Monster 2".
		Assert.All( dead, i => Assert.Contains( "Team " + ( i / 3 + 1 ) + " Monster " + ( i % 3 + 1 ), nodes ) );
		CombatTeam winner = game.combatTeams.FirstOrDefault( t => t.slingshots.Any( s => !s.GetMonster().IsDead() ) );
		Assert.EndsWith( winner == null ? "Draw!" : winner.GetEncodedName() + " has won the match![-]", game.gameLog.textLabel.text );
		// Trailing spaces and the digits 1 and 2 are trimmed, so numbered variants of a track
		// count as one name.
		Assert.Equal( new[] { "Intro Music", "Battle Music", "Match End Music" }, music.Select( m => m.TrimEnd( ' ', '1', '2' ) ) );
	}

	[Fact]
	public void MuteIsRememberedAndEachSoundPlaysOnItsOwnSource() {
		Game game = Harness.StartAIMatch();
		Globals globals = Globals.GetInstance();
		// The mute setting is saved between runs, so the test first makes sure the music is on.
		if( SoundSystem.GetInstance().musicMuted ) {
			Harness.Do( "click \"Mute Button\"" );
		}
		Harness.Do( "wait 0.1" );
		Assert.Equal( new[] { false, true }, new[] { game.GetComponent<AudioSource>().mute, globals.muteButtonBackground.color == globals.onColor } );
		Harness.Do( "click \"Mute Button\"", "wait 0.1" );
		Assert.Equal( new[] { true, true }, new[] { game.GetComponent<AudioSource>().mute, globals.muteButtonBackground.color == globals.offColor } );
		Assert.Contains( "Build #" + globals.buildNumber + " (" + globals.buildTime + ")", Harness.Look() );

		// Lets real time pass, which realtimeSinceStartup follows, unlike the simulated time that
		// a wait advances.
		System.Threading.Thread.Sleep( 150 );
		Harness.Do( "wait 0.02", "click \"Chat Button\"", "click \"Chat Button\"", "click \"Chat Button\"" );
		// After three clicks, the first accept source has stopped, while a second accept source
		// and the cancel source are playing.
		Assert.Equal( new[] { false, true, true }, new[] { "Sound Accept", "Sound Accept#2", "Sound Cancel" }.Select( n => Engine.Find( n ).GetComponent<AudioSource>().isPlaying ) );

		// A new start reads the saved setting.
		Harness.Load( "Splash" );
		Engine.Step();
		// The new start reads the saved muted setting; the click after it turns the music on again
		// and saves that.
		Assert.True( SoundSystem.GetInstance().musicMuted && Globals.GetInstance().muteButtonBackground.color == globals.offColor );
		Harness.Do( "click \"Mute Button\"" );

		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		// The stub's OpenURL prints to standard output, so that output is captured for the one
		// click and then put back.
		Console.SetOut( output );
		Harness.Do( "click \"Contact Button\"" );
		Console.SetOut( console );
		Assert.Contains( "Opening URL: http://www.twitter.com/exampledev", output.ToString() );
		Assert.Contains( "Clicked (Twitter Button)", Harness.log.ToString() );
	}

	[Fact]
	public void SmallComponentsFollowTheMouseStretchAndTidyUp() {
		Game game = Harness.StartAIMatch();
		// The blocker is scaled to the 1280 by 720 screen.
		Assert.Equal( new Vector3( Screen.width, Screen.height, 1f ), game.gameCamera.blocker.transform.localScale );
		Harness.Do( "wait 5" );
		Vector3 middle = Camera.main.WorldToScreenPoint( game.field.GetTile( 7, 4 ).GetPosition() );
		// G logs the tile under the mouse with a flag: over tile (7,4) it is True, and near the
		// corner it is False.
		Harness.Do( "mouse " + middle.x + " " + middle.y, "wait 0.02", "key G", "mouse 2 2", "wait 0.02", "key G" );
		Assert.Contains( "(7,4) True", Harness.log.ToString() );
		Assert.EndsWith( "False", Harness.log.ToString().Split( '\n' ).Last( l => l.StartsWith( "(" ) ) );
		Assert.Equal( 0f, game.cursor.transform.position.z, 3 );

		GameObject effect = (GameObject)Object.Instantiate( game.fireEffectPrefab );
		ParticleSystemDestroyer.DeactivateAfter( effect, 0f );
		Engine.Run( 0.1f );
		// A destroyed object compares equal to null in Unity, so this shows the effect still
		// exists after 0.1 seconds and is gone after 1.1.
		Assert.True( effect != null );
		Engine.Run( 1f );
		Assert.True( effect == null );

		Harness.Load( "Test" );
		GameObject test = GameObject.Find( "Test" );
		Engine.Step();
		Assert.Contains( NGUITools.StripSymbols( Monsterpedia.GetInstance().nameLabel.text ), Globals.GetInstance().monsters.Select( m => m.monsterName ) );
		// R reloads the current level: the old Test object is destroyed and a new one is found in
		// its place.
		Harness.Do( "key R" );
		Assert.True( test == null && GameObject.Find( "Test" ) != null && Application.loadedLevelName == "Test" );
	}
}
