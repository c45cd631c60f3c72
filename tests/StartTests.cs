using UnityEngine;
using Xunit;

/// <summary>
/// The start's own jobs: the splash, and a whole match of AI players from the lobby.
/// </summary>
public class StartTests {
	[Fact]
	public void SplashFadesItsTextsThenShowsTheTitle() {
		Harness.Load( "Splash" );
		Assert.Contains( "Splash/Author Text: ", Harness.Look() );
		Harness.Do( "wait 7.5" );
		Assert.Equal( "Title", Application.loadedLevelName );
		Assert.Contains( "Finished Splash Screen", Harness.log.ToString() );
	}

	[Fact]
	public void AClickSkipsTheSplash() {
		Harness.Load( "Splash" );
		Harness.Do( "press", "release" );
		Assert.Equal( "Title", Application.loadedLevelName );
		Assert.Contains( "Skipped Splash Screen", Harness.log.ToString() );
	}

	[Fact]
	public void SixAIPlayersPlayAMatchToItsEnd() {
		Game game = Harness.StartAIMatch();
		Assert.True( Harness.RunUntil( () => game.gameLog.textLabel.text.Contains( "has won the match!" ) || game.gameLog.textLabel.text.Contains( "Draw!" ), 1200f ) );
	}
}
