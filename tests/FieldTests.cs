using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A match of local players (team 1 Embercub, Puddlepup, Sproutling; team 2 Pebblit, Pebblit,
/// Puddlepup), whose shots are sent as the slingshots send them.
/// </summary>
static class Play {
	public static Game Start() {
		Harness.Host();
		string[] monsters = { "Embercub", "Puddlepup", "Sproutling", "Pebblit", "Pebblit", "Puddlepup" };
		for( int i = 0; i < 6; i++ ) {
			Harness.Do( "drag " + monsters[ i ] + " \"Slot " + ( i % 3 ) + ( i < 3 ? "\"" : "#2\"" ) );
		}
		Harness.Do( "click \"Start Button\"" );
		Game game = (Game)UnityEngine.Object.FindObjectOfType( typeof( Game ) );
		game.gameLog.maxLines = 500;
		Assert.True( Harness.RunUntil( () => Waiting( game ), 30f ) );
		return game;
	}

	/// <summary>
	/// A slingshot waits for its shot and nothing is moving.
	/// </summary>
	static bool Waiting( Game game ) {
		return Shooter( game ) != null && Shooter( game ).GetPrimedBubble() != null && game.shots.Count == 0 && game.firedBubbles == 0 && game.fallingBubbles == 0 && game.runningCoroutines == 0;
	}

	public static Slingshot Shooter( Game game ) {
		return game.GetCurrentTeam() == null ? null : game.GetCurrentTeam().GetCurrentSlingshot();
	}

	/// <summary>
	/// Fires, calling watch every frame, until the next shot is awaited.
	/// </summary>
	public static void Fire( Game game, int ability, Vector3 direction, Action watch = null ) {
		Slingshot slingshot = Shooter( game );
		ShotData shot = new ShotData( ability, direction.normalized );
		shot.game = game;
		shot.monster = slingshot.GetMonster();
		game.SendShot( shot );
		Assert.True( Harness.RunUntil( () => slingshot.GetPrimedBubble() == null, 5f ) );
		Assert.True( Harness.RunUntil( () => { watch?.Invoke(); return Waiting( game ); }, 60f ) );
	}

	public static Bubble Flying() {
		FiredBubble fired = (FiredBubble)UnityEngine.Object.FindObjectOfType( typeof( FiredBubble ) );
		return fired == null ? null : fired.GetComponent<Bubble>();
	}

	/// <summary>
	/// Empties the field, then fills the middle column with the element, as the field fills itself.
	/// </summary>
	public static void Column( Game game, Element element ) {
		foreach( Bubble bubble in game.field.GetBubbles() ) {
			bubble.RemoveFromField();
			UnityEngine.Object.Destroy( bubble.gameObject );
		}
		for( int y = 0; element != null && y < 9; y++ ) {
			Place( game, 7, y, element );
		}
	}

	public static Bubble Place( Game game, int x, int y, Element element ) {
		Bubble bubble = ( (GameObject)UnityEngine.Object.Instantiate( game.baseBubblePrefab ) ).GetComponent<Bubble>();
		bubble.Initialize( game.field, game.baseBubbleType );
		bubble.SetElement( element );
		bubble.PlaceOnTile( game.field.GetTile( x, y ), true );
		return bubble;
	}

	public static Element Element( int index ) {
		return Globals.GetInstance().elements[ index ];
	}

	/// <summary>
	/// An element other than the shooter's next bubble's.
	/// </summary>
	public static Element Other( Game game ) {
		return Globals.GetInstance().elements.First( e => e != Shooter( game ).GetPrimedBubble().GetElement() );
	}
}

public class FieldTests {
	class Refuses : SpecialBlockElement {
		public override bool Matches( Element other ) {
			return false;
		}
	}

	[Fact]
	public void AShotBouncesSticksAndItsMatchThenOrphansFallIntoTheShootersAbsorber() {
		Game game = Play.Start();
		Element element = Play.Shooter( game ).GetPrimedBubble().GetElement();
		Play.Column( game, Play.Other( game ) );
		Play.Place( game, 6, 5, element );
		Play.Place( game, 6, 6, element );
		Play.Place( game, 5, 5, Globals.GetInstance().elements.Last( e => e != element ) );
		List<CombatMonster> team = game.combatTeams[ 0 ].GetMonsters();
		Bubble shot = null;
		float top = 0f;
		int falling = 0, markers = 0;
		Play.Fire( game, 0, new Vector3( 1f, 0.6f, 0f ), () => {
			shot = Play.Flying() ?? shot;
			top = Mathf.Max( top, shot == null ? 0f : shot.transform.position.y );
			falling = Math.Max( falling, game.fallingBubbles );
			markers = Math.Max( markers, team.Sum( m => m.GetMarkerCount( element.elementName ) ) );
		} );
		// It rose to the top border, came down onto the pair, and the three fell, then the orphan.
		Assert.True( top > 4.3f );
		Assert.True( shot.absorbed );
		Assert.Equal( 4, falling );
		Assert.Equal( 9, game.field.GetBubbles().Count() );
		Assert.True( markers >= 3 );
		Assert.Contains( "collected some resources!", game.gameLog.textLabel.text );
		Assert.True( team.Sum( m => m.GetResourceCount( element.elementName ) ) >= 3 );
		Assert.Equal( 0, team.Sum( m => m.GetMarkerCount( element.elementName ) ) );
	}

	[Fact]
	public void AbsorbersTakeAShotThatReachesThemAndABubbleStuckInTheirColumns() {
		Game game = Play.Start();
		Play.Column( game, null );
		CombatMonster pebblit = game.combatTeams[ 1 ].GetMonsters()[ 0 ];
		Bubble shot = null;
		float damage = 0f;
		Play.Fire( game, 0, Vector3.right, () => {
			shot = Play.Flying() ?? shot;
			damage = Mathf.Min( damage, pebblit.GetHealthMarkerCount() );
		} );
		Assert.True( shot.absorbed && damage < 0f && pebblit.HP < 24 );
		Assert.Contains( "Pebblit[-] took " + ( 24 - pebblit.HP ) + " damage!", game.gameLog.textLabel.text );

		// Stuck in column 1, inside the shooter's own absorber: its own side takes it.
		Play.Place( game, 2, 4, Play.Element( 0 ) );
		List<CombatMonster> team = game.combatTeams[ 0 ].GetMonsters();
		bool hurt = false;
		Play.Fire( game, 0, game.field.GetTile( 2, 4 ).GetPosition() - Play.Shooter( game ).transform.position, () => {
			shot = Play.Flying() ?? shot;
			hurt |= team.Any( m => m.GetHealthMarkerCount() != 0f );
		} );
		Assert.True( shot.absorbed && hurt );
		Assert.Same( game.suddenDeathBubbleType, shot.GetData() );
		Assert.Single( game.field.GetBubbles() );
	}

	[Fact]
	public void MatchesAndOrphansFollowTheGrid() {
		Game game = Play.Start();
		Element fire = Play.Element( 0 ), water = Play.Element( 1 ), leaf = Play.Element( 2 );
		Play.Column( game, water );
		Bubble[] three = { Play.Place( game, 6, 0, fire ), Play.Place( game, 6, 1, fire ), Play.Place( game, 5, 1, fire ) };
		Assert.True( new HashSet<Bubble>( game.field.GetMatches( three[ 1 ], 3 ) ).SetEquals( three ) );
		Bubble two = Play.Place( game, 6, 5, leaf );
		Play.Place( game, 6, 6, leaf );
		Assert.Empty( game.field.GetMatches( two, 3 ) );
		Bubble special = Play.Place( game, 5, 6, fire );
		special.GetModel().AddComponent<Refuses>();
		Assert.Empty( game.field.GetMatches( two, 3 ) );
		special.SetElement( fire ); // a new model, without the refusing block
		special.GetModel().AddComponent<SpecialBlockElement>();
		Assert.Equal( 3, game.field.GetMatches( two, 3 ).Count() );

		// Cut the fire group from the column: only the bubble hanging from it is orphaned.
		Assert.Empty( game.field.GetOrphanedBubbles() );
		game.field.GetTile( 6, 0 ).RemoveOccupant();
		game.field.GetTile( 6, 1 ).RemoveOccupant();
		Assert.Equal( new[] { three[ 2 ] }, game.field.GetOrphanedBubbles() );
	}

	[Fact]
	public void TheAbilitiesBubbleTypesDoTheirWork() {
		Game game = Play.Start();
		Func<int, int> count = x => game.field.GetBubbles().Count( b => x < 0 || b.GetTile().GetGridPosition().x == x );
		Action give = () => { foreach( Element e in Globals.GetInstance().elements ) Play.Shooter( game ).GetMonster().AddResource( 9, e ); };

		// Fireball: the bomb and its two neighbours in the column are blown off, with a blast.
		give();
		Play.Column( game, Play.Other( game ) );
		bool blast = false;
		Play.Fire( game, 1, Vector3.right, () => blast |= Engine.Find( "Blast Effect(Clone)" ) != null && Engine.Find( "Sound Blast" ) != null );
		Assert.True( blast );
		Assert.Equal( 7, count( -1 ) );

		// Tidal Paint: the two bubbles it touches take its element and fall with it; twice.
		give();
		for( int shot = 0; shot < 2; shot++ ) {
			Play.Column( game, Play.Other( game ) );
			Play.Fire( game, 1, Vector3.right );
			Assert.Equal( 7, count( -1 ) );
		}

		// Overgrowth: the seed fills its four empty neighbours, and the five match and fall.
		give();
		Play.Column( game, Play.Other( game ) );
		int falling = 0;
		Play.Fire( game, 1, Vector3.right, () => falling = Math.Max( falling, game.fallingBubbles ) );
		Assert.Equal( 5, falling );
		Assert.Equal( 9, count( -1 ) );

		// Once more, Thorn Trap: a marker is planted, the thorn turns into a plain bubble and the
		// bubble it hit takes its element.
		Element leaf = Play.Element( 2 );
		Play.Column( game, Play.Element( 0 ) );
		Play.Fire( game, 2, Vector3.right );
		Bubble thorn = game.field.GetTile( 6, 1 ).GetOccupant();
		Assert.Same( game.baseBubbleType, thorn.GetData() );
		Assert.Single( game.field.GetBubbles(), b => b.GetElement() == leaf && b != thorn );
		Assert.Contains( "Variable: charge is now 1", Harness.log.ToString() );
		TemporaryFieldEntity marker = Assert.Single( game.temporaryEntities );
		Assert.True( marker.IsOwner( game.combatTeams[ 0 ].GetMonsters()[ 2 ] ) );
		// Its Tint, run with no bubble hit, has no target and ends.
		BubbleEvent tint = game.combatTeams[ 0 ].GetMonsters()[ 2 ].GetAbilities()[ 2 ].bubbleDefinitions[ 0 ].prefab.bubbleEvents.Single( e => e.list == BubbleEvent.BubbleList.Other );
		game.StartCoroutine( tint.Execute( thorn, null ) );
		Assert.Equal( 0, game.runningCoroutines );

		// Rock Slide: the whole column it sticks in falls.
		give();
		Play.Column( game, Play.Element( 0 ) );
		Play.Place( game, 8, 0, leaf );
		Play.Place( game, 8, 1, leaf );
		Play.Fire( game, 1, Vector3.left );
		Assert.Equal( 0, count( 8 ) );
		Assert.Equal( 9, count( -1 ) );

		// Geode: it stays a geode on the field and joins the next shot's pair whatever their element.
		give();
		Play.Column( game, Play.Other( game ) );
		Play.Fire( game, 2, Vector3.left );
		Bubble geode = game.field.GetBubbles().Single( b => b.GetTile().GetGridPosition().x == 8 );
		Assert.NotNull( geode.GetModel().GetComponent<SpecialBlockElement>() );
		Element element = Play.Shooter( game ).GetPrimedBubble().GetElement();
		foreach( Bubble bubble in game.field.GetBubbles() ) {
			bubble.SetElement( Play.Other( game ) );
		}
		Play.Fire( game, 0, Play.Place( game, 9, geode.GetTile().GetGridPosition().y, element ).transform.position - Play.Shooter( game ).transform.position );
		Assert.True( geode == null );

		// The thorn marker goes at its owner's next turn.
		Play.Fire( game, 0, Vector3.right );
		Assert.True( marker != null );
		Play.Fire( game, 0, Vector3.right );
		Assert.True( marker == null );
		Assert.Empty( game.temporaryEntities );
	}
}
