/*
 * Checks the combat rules on a match set up by Play.Start: health and resource markers turning
 * into HP, resources and buffs when a team flushes them, the limits and all-or-nothing spending of
 * resources, the order, replacement and lifetime of buffs, and turn results and shots read back
 * from their serialized text. The asserts show team 0 holding Embercub, Puddlepup and Sproutling
 * and team 1 holding Pebblit, Pebblit and Puddlepup, picked by slot index.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiniJSON;
using UnityEngine;
using Xunit;

public class RuleTests {
	[Fact]
	public void FlushMarkersAppliesDamageByElementResourcesAndConditionBuffs() {
		Game game = Play.Start();
		Element fire = Play.Element( 0 ), water = Play.Element( 1 ), leaf = Play.Element( 2 );
		List<CombatMonster> one = game.combatTeams[ 0 ].GetMonsters(), two = game.combatTeams[ 1 ].GetMonsters();
		one[ 0 ].AddHealthMarker( -3f, water );
		one[ 1 ].HP = 10;
		one[ 1 ].AddHealthMarker( -3f, water );
		one[ 2 ].AddHealthMarker( -3f, water );
		two[ 0 ].AddHealthMarker( -30f, fire );
		two[ 1 ].AddHealthMarker( -1.5f, leaf );
		two[ 2 ].AddHealthMarker( 5f, null );
		// Puddlepup made immune to fire takes none of it.
		int fire_index = water.attackingElements.IndexOf( fire );
		// The modifier is put back to 0.5 before any flush, yet this hit still does nothing, so
		// the element's modifier must already be applied when the marker is added.
		water.damageModifiers[ fire_index ] = 0f;
		one[ 1 ].AddHealthMarker( -3f, fire );
		water.damageModifiers[ fire_index ] = 0.5f;
		string look = Harness.Look();
		Assert.Contains( "Weakness!", look );
		Assert.Contains( "Absorbed!", look );
		Assert.Contains( "Resist!", look );
		// Pebblit's neutral hit shows no text, not a blank one.
		for( int i = 1; Engine.Find( "Floating Text(Clone)#" + i ) != null; i++ ) {
			Assert.NotEmpty( Engine.Find( "Floating Text(Clone)#" + i ).GetComponent<FloatingText>().label.text );
		}

		// Embercub gets 8 Water and then 4 more as markers; on the flush 12 is held to 9.
		// Sproutling's 3 markers stay 3.
		one[ 0 ].AddResource( 8, water );
		one[ 0 ].AddResourceMarker( 4, water );
		one[ 2 ].AddResourceMarker( 3, water );
		foreach( CombatTeam team in game.combatTeams ) {
			// FlushMarkers is a coroutine, so it is started on the game and the five-second wait
			// lets every team's flush finish.
			game.StartCoroutine( team.FlushMarkers() );
		}
		Harness.Do( "wait 5" );
		// 6 damage (x2), 1.5 healed (x-0.5) and 1.5 damage (x0.5) rounded to 1, 30 down to 0 HP,
		// 0.75 damage rounded to none, 5 healed up to the maximum.
		Assert.Equal( new[] { 14, 11, 17, 0, 24, 22 }, one.Concat( two ).Select( m => m.HP ) );
		string log = game.gameLog.textLabel.text;
		Assert.Contains( "Embercub[-] took 6 damage!", log );
		Assert.Contains( "Puddlepup[-] healed 1 HP!", log );
		Assert.Contains( "Sproutling[-] took 1 damage!", log );
		Assert.Contains( "Pebblit[-] has been defeated!", log );
		Assert.Empty( two[ 0 ]._buffs );

		// Four water markers make Embercub Soaked (aim sway +10), three don't; resources stop at 9.
		Assert.Equal( 9, one[ 0 ].GetResourceCount( "Water" ) );
		Assert.Equal( 3, one[ 2 ].GetResourceCount( "Water" ) );
		// With Soaked on, a base aim sway of 0 comes out as 10.
		Assert.Equal( 10f, one[ 0 ].CalculateValue( 0f, "aim_sway" ) );
		Assert.DoesNotContain( one[ 2 ]._buffs, b => b.buffName == "Soaked" );
		Assert.All( one.Concat( two ), m => Assert.Empty( m.GetMarkerKeys() ) );
	}

	[Fact]
	public void ResourcesStayWithin0To9AndAreSpentAllOrNothing() {
		Game game = Play.Start();
		CombatMonster pebblit = game.combatTeams[ 1 ].GetMonsters()[ 0 ];
		Ability rock_slide = pebblit.GetAbilities()[ 1 ];
		// Fire 10 is held to 9; Leaf 2 minus 5 stops at 0. Rock Slide then cannot be paid and
		// takes nothing.
		pebblit.AddResource( 10, Play.Element( 0 ) );
		pebblit.AddResource( 2, Play.Element( 2 ) );
		pebblit.AddResource( -5, Play.Element( 2 ) );
		pebblit.SpendForAbility( rock_slide );
		Assert.Equal( 9, pebblit.GetResourceCount( "Fire" ) );
		Assert.Equal( 0, pebblit.GetResourceCount( "Leaf" ) );
		pebblit.AddResource( 1, Play.Element( 2 ) );
		// With 1 Leaf the spend goes through: Fire 9 drops to 7 and Leaf 1 to 0, so Rock Slide
		// costs 2 Fire and 1 Leaf.
		pebblit.SpendForAbility( rock_slide );
		Assert.Equal( 7, pebblit.GetResourceCount( "Fire" ) );
		Assert.Equal( 0, pebblit.GetResourceCount( "Leaf" ) );
	}

	[Fact]
	public void BuffsApplyInOrderReplaceTheirNamesakeAndEndAfterTheirLife() {
		Game game = Play.Start();
		CombatMonster embercub = game.combatTeams[ 0 ].GetMonsters()[ 0 ], sproutling = game.combatTeams[ 0 ].GetMonsters()[ 2 ];
		Assert.Equal( 8f, Play.Shooter( game ).GetAimRange() );
		game.combatTeams[ 1 ].RefreshAbsorbTargets();
		Assert.Equal( new[] { "Pebblit", "Pebblit" }, game.combatTeams[ 1 ].GetAbsorbTargets().Select( m => m.GetData().monsterName ) );

		Buff half = new GameObject( "Half" ).AddComponent<Buff>();
		half.buffName = "Half";
		half.isCalculatedBuff = true;
		half.tags = "Aim_Range , shot";
		half.operation = BuffOperator.Divide;
		half.amount = 2f;
		embercub.AddBuff( half );
		// The same buff added twice still counts once: 5 plus Keen Eye's 3 is 8, halved once to 4.
		embercub.AddBuff( half );
		// Keen Eye's +3, then the halving; tags are trimmed and lowercased.
		Assert.Equal( 4f, embercub.CalculateValue( 5f, "aim_range" ) );
		Assert.Equal( 3f, embercub.CalculateValue( 6f, " SHOT" ) );
		Assert.Equal( 6f, embercub.CalculateValue( 6f, "aim_sway" ) );
		// A requirement on "charge" that is not met turns the halving off, and adding the buff
		// again still leaves a single "Half".
		half.requirements.Add( new Buff.BuffRequirement { key = "charge", operation = BuffRequirementOperator.GreaterThan } );
		embercub.AddBuff( half );
		Assert.Equal( 6f, embercub.CalculateValue( 6f, "shot" ) );
		Assert.Single( embercub._buffs, b => b.buffName == "Half" );

		// Regrowth: counts down at Sproutling's turn starts, heals it at its team's turn ends.
		Buff regrowth = sproutling.GetAbilities()[ 2 ].activatedEvents[ 0 ].buff;
		sproutling.AddBuff( regrowth );
		sproutling.AddBuff( regrowth );
		// Adding Regrowth twice must leave exactly one handler on the team's turn-end event.
		Assert.Single( game.combatTeams[ 0 ].onTurnEnd.GetInvocationList() );
		// Regrowth is still present after each of the first seven shots and gone after the eighth,
		// and its turn-end handler is removed with it.
		for( int shot = 0; shot < 8; shot++ ) {
			Play.Fire( game, 0, game.GetCurrentTeam().GetFireDirection() );
			Assert.Equal( shot < 7, sproutling._buffs.Any( b => b.buffName == "Regrowth" ) );
		}
		Assert.Contains( "Sproutling[-] healed 1 HP!", game.gameLog.textLabel.text );
		Assert.Null( game.combatTeams[ 0 ].onTurnEnd );
	}

	[Fact]
	public void TurnResultsAndShotsComeBackFromTheirText() {
		Game game = Play.Start();
		CombatMonster puddlepup = game.combatTeams[ 1 ].GetMonsters()[ 2 ];
		puddlepup.AddMarker( 3, "Water" );
		puddlepup.AddHealthMarker( -2.5f, null );
		string text = Json.Serialize( TurnResults.CreateFromGame( game ).data );
		// The next shared random value is read ahead; applying the results must restore the random
		// state, so the same value comes again.
		float next = SharedRandom.GetInstance().Range( 0f, 1f );
		puddlepup.ClearMarkers();
		// A round trip through JSON text restores the markers that were cleared after the results
		// were taken.
		TurnResults.CreateFromTable( game, new Hashtable( (Dictionary<string, object>)Json.Deserialize( text ) ) ).ApplyToGame( game );
		Assert.Equal( next, SharedRandom.GetInstance().Range( 0f, 1f ) );
		Assert.Equal( 3, puddlepup.GetMarkerCount( "Water" ) );
		Assert.Equal( -2.5f, puddlepup.GetHealthMarkerCount() );

		CultureInfo culture = CultureInfo.CurrentCulture;
		// Under de-DE the decimal separator is a comma, so the velocity survives only if ShotData
		// writes and reads numbers independently of the current culture.
		CultureInfo.CurrentCulture = new CultureInfo( "de-DE" );
		try {
			ShotData shot = new ShotData( 1, new Vector3( 0.6f, -0.8f, 0.1f ) );
			shot.monster = puddlepup;
			ShotData back = new ShotData( 0, Vector3.zero );
			back.game = game;
			back.Deserialize( shot.Serialize() );
			Assert.Same( puddlepup, back.monster );
			Assert.Equal( 1, back.abilityNumber );
			Assert.Equal( new[] { 0.6f, -0.8f, 0.1f }, new[] { back.velocity.x, back.velocity.y, back.velocity.z } );
		} finally {
			// Restores the culture so that other tests see the one they started with.
			CultureInfo.CurrentCulture = culture;
		}
	}
}
