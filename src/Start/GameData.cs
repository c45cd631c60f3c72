/*
 * Builds the game's data once as an asset and stores it in static fields that other code reads.
 * Add hands Make to Engine.Asset. Make creates the elements and their damage tables, the bubble
 * types with their event chains, the buffs, four monsters and one condition marker, and returns
 * null, so only the fields carry its results. Each small helper creates one object through
 * Build.Add, sets its fields and returns it, and wrappers such as Granting or Several change an
 * ability and return it so calls nest. Order matters: elements come before monsters, and
 * baseBubbleType must be set before Shot and the Seed and Thorn events read it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game data in its plainest working form: three elements, four base-form monsters with their
/// abilities and buffs, the bubble types those abilities fire, and a condition marker.
/// </summary>
public static class GameData {
	/// <summary>
	/// These fields are assigned only in Make and stay null until it runs.
	/// </summary>
	public static List<Element> elements;
	public static List<MonsterData> monsters;
	public static BubbleType baseBubbleType;
	public static BubbleType suddenDeathBubbleType;
	public static List<ConditionMarkerDefinition> conditionMarkers;

	public static void Add() {
		Engine.Asset( Make );
	}

	static GameObject Make() {
		Element fire = Element( "Fire", "E03020", "FF7050", "FF4020" );
		Element water = Element( "Water", "3070E0", "70A0FF", "4080FF" );
		Element leaf = Element( "Leaf", "30B040", "70E080", "40C050" );
		// Each Weak call appends two entries to the element's parallel lists. Fire gets water with
		// 2 at index 0 and leaf with 0.5 at index 1.
		Weak( fire, water, 2f, leaf, 0.5f );
		Weak( water, leaf, 2f, fire, 0.5f );
		// Water gets a third pair, itself with -0.5, at index 2. Both lists are appended together
		// so they stay the same length.
		water.attackingElements.Add( water );
		water.damageModifiers.Add( -0.5f );
		Weak( leaf, fire, 2f, water, 0.5f );
		elements = new List<Element> { fire, water, leaf };

		// Type gives only a plain BubbleType its default absorb events. The sudden-death
		// SpecialBubble gets none there, so its single absorb event, giving no resource and 2
		// damage, is added by hand below.
		baseBubbleType = Type<BubbleType>( "Bubble", false, Matches(), Orphans() );
		suddenDeathBubbleType = Type<SpecialBubble>( "Sudden Death", false );
		suddenDeathBubbleType.absorbEvents.Add( Absorb( 0, 2f ) );

		// Event runs the lambda at once, so these components land on the event's object in the
		// order written: tiles within radius 1 that hold an occupant, then the effect, the sound
		// and the drop.
		BubbleType bomb = Type<BubbleType>( "Bomb", false, Event( "Blast", BubbleEvent.BubbleList.AllTiles, go => {
			go.AddComponent<BF_IsWithinRadius>().radius = 1;
			go.AddComponent<BF_HasOccupant>();
			go.AddComponent<BA_SpawnPrefab>().prefab = Prefabs.Effect( "Blast Effect" );
			go.AddComponent<BA_PlaySound>().sound = Build.Clip( "Blast" );
			go.AddComponent<BA_Drop>();
		} ), Orphans() );
		BubbleType paint = Type<BubbleType>( "Paint", false, Event( "Paint Neighbors", BubbleEvent.BubbleList.AllTiles, go => {
			go.AddComponent<BF_IsNeighbor>();
			go.AddComponent<BF_HasOccupant>();
			go.AddComponent<BA_SetElement>().inheritFromFiredBubble = true;
		} ), Matches(), Orphans() );
		BubbleType column = Type<BubbleType>( "Column", false, Event( "Clear Column", BubbleEvent.BubbleList.AllTiles, go => {
			go.AddComponent<BF_CoordinateMatches>().checkX = true;
			go.AddComponent<BF_HasOccupant>();
			go.AddComponent<BA_Drop>();
		} ), Orphans() );
		BubbleType seed = Type<BubbleType>( "Seed", false, Event( "Grow", BubbleEvent.BubbleList.AllTiles, go => {
			go.AddComponent<BF_IsNeighbor>();
			// Negating the occupant filter picks empty neighbours, which are then filled with base
			// bubbles of the fired bubble's element.
			go.AddComponent<BF_HasOccupant>().negate = true;
			BA_FillEmpty fill = go.AddComponent<BA_FillEmpty>();
			fill.bubbleType = baseBubbleType;
			fill.inheritFromFiredBubble = true;
		} ), Matches(), Orphans() );
		// The marker starts from Effect's one-second self-removal, and its lifeTime is then
		// replaced with -1.
		TemporaryFieldEntity marker = Prefabs.Effect( "Thorn Marker" ).AddComponent<TemporaryFieldEntity>();
		marker.GetComponent<ParticleSystemDestroyer>().lifeTime = -1f;
		// This Drop Matches event is made before thorn so the Spring event can refer to it through
		// BA_RunEvent. It is not one of thorn's own bubbleEvents.
		BubbleEvent spring = Matches();
		BubbleType thorn = Type<BubbleType>( "Thorn", true, Event( "Plant", BubbleEvent.BubbleList.Self, go => {
			go.AddComponent<BA_SpawnTemporaryPrefab>().prefab = marker.gameObject;
		} ), Event( "Spring", BubbleEvent.BubbleList.Self, go => {
			// If charge starts at 0, one add makes it 1, which meets the check of at least 1. The
			// pause, the retyping to the base bubble and the match drop then follow.
			BA_ModifyVariable count = go.AddComponent<BA_ModifyVariable>();
			count.variableName = "charge";
			count.amount = 1;
			count.operation = BuffOperator.Add;
			BA_HaltUnless check = go.AddComponent<BA_HaltUnless>();
			check.variableName = "charge";
			check.requiredValue = 1;
			check.operation = BuffRequirementOperator.GreaterOrEqual;
			go.AddComponent<BA_Pause>().time = 0.25f;
			go.AddComponent<BA_SetType>().bubbleType = baseBubbleType;
			go.AddComponent<BA_RunEvent>().bubbleEvent = spring;
		} ), Event( "Tint", BubbleEvent.BubbleList.Other, go => {
			go.AddComponent<BA_HaltOnEmpty>();
			go.AddComponent<BA_SetElement>().inheritFromFiredBubble = true;
		} ), Orphans() );
		thorn.modelPrefab.GetComponent<BubbleSprite>().orientToMovement = true;
		// A geode keeps its type on the field and joins a match of any element.
		BubbleType geode = Type<BubbleType>( "Geode", true, Matches(), Orphans() );
		geode.modelPrefab.AddComponent<SpecialBlockElement>();

		// Buff adds the amount under the given tag with BuffOperator.Add. For example, Keen Eye
		// adds 3 to aim_range.
		Buff keen_eye = Buff( "Keen Eye", "aim_range", 3f );
		Buff stone_skin = Buff( "Stone Skin", "absorb_precedence", 1f );
		Buff soaked = Buff( "Soaked", "aim_sway", 10f );
		// Soaked has a life of 1 counted at EndTurn.
		soaked.durationCondition = BuffCondition.EndTurn;
		soaked.life = 1;
		// Regrowth has no tag and is not calculated. It lasts 2 lives counted at StartTurn and
		// runs Regrow, a health change of 1, at EndTeamTurn.
		Buff regrowth = Buff( "Regrowth", string.Empty, 0f );
		regrowth.isCalculatedBuff = false;
		regrowth.durationCondition = BuffCondition.StartTurn;
		regrowth.life = 2;
		regrowth.activationCondition = BuffCondition.EndTeamTurn;
		regrowth.activatedEvents.Add( Activated( "Regrow", 1f, null ) );

		// Every monster's first ability is a cost-free Shot of the base bubble. Index 0, Embercub,
		// is the monster Monsterpedia.Open falls back to through Globals.monsters, which holds
		// this same list.
		monsters = new List<MonsterData> {
			Monster( "Embercub", fire, 20, Ability( "Ember", Shot() ), Ability( "Fireball", Define( bomb, fire ), Cost( fire, 3 ) ), Passive( "Keen Eye", keen_eye ) ),
			Monster( "Puddlepup", water, 22, Ability( "Splash", Shot() ), Several( Ability( "Tidal Paint", Define( paint, null ), Cost( water, 2 ) ), 2 ),
				Activating( Ability( "Rain Dance", null, Cost( water, 3 ) ), false, Activated( "Rain", 4f, null ) ) ),
			Monster( "Sproutling", leaf, 18, Ability( "Seed Shot", Shot() ), OneMore( Ability( "Overgrowth", Define( seed, null ), Cost( leaf, 2 ) ) ),
				Activating( Ability( "Thorn Trap", Define( thorn, leaf ), Cost( leaf, 3 ) ), true, Activated( "Take Root", 0f, regrowth ) ) ),
			Monster( "Pebblit", fire, 24, Ability( "Pebble", Shot() ), Ability( "Rock Slide", Define( column, null ), Cost( fire, 2 ), Cost( leaf, 1 ) ),
				Granting( Ability( "Geode", Define( geode, null ), Cost( leaf, 2 ) ), stone_skin ) )
		};

		// The marker is keyed by the water element's name. It costs 4 and carries the soaked buff.
		ConditionMarkerDefinition soaking = new ConditionMarkerDefinition();
		soaking.key = water.elementName;
		soaking.cost = 4;
		soaking.buff = soaked;
		conditionMarkers = new List<ConditionMarkerDefinition> { soaking };
		return null;
	}

	static Element Element( string name, string color, string bold, string bubble ) {
		Element element = Build.Add<Element>( name );
		element.elementName = name;
		element.color = Build.Hex( color );
		element.boldColor = Build.Hex( bold );
		element.bubbleColor = Build.Hex( bubble );
		// The lists start empty so Weak and the water entry can append to them.
		element.attackingElements = new List<Element>();
		element.damageModifiers = new List<float>();
		return element;
	}

	static void Weak( Element element, Element strong, float strong_modifier, Element weak, float weak_modifier ) {
		element.attackingElements.Add( strong );
		element.damageModifiers.Add( strong_modifier );
		element.attackingElements.Add( weak );
		element.damageModifiers.Add( weak_modifier );
	}

	/// <summary>
	/// The parts callback runs immediately on the new event's object, so the components exist
	/// before the event is returned.
	/// </summary>
	static BubbleEvent Event( string name, BubbleEvent.BubbleList list, System.Action<GameObject> parts ) {
		BubbleEvent bubble_event = Build.Add<BubbleEvent>( name );
		bubble_event.list = list;
		parts( bubble_event.gameObject );
		return bubble_event;
	}

	/// <summary>
	/// Each call builds a new event object. The only event shared between lists is the spring
	/// variable in Make.
	/// </summary>
	static BubbleEvent Matches() {
		return Event( "Drop Matches", BubbleEvent.BubbleList.Matches, go => go.AddComponent<BA_Drop>() );
	}

	static BubbleEvent Orphans() {
		return Event( "Drop Orphans", BubbleEvent.BubbleList.Orphans, go => go.AddComponent<BA_Drop>() );
	}

	static AbsorbEvent Absorb( int resources, float damage ) {
		AbsorbEvent absorb = Build.Add<AbsorbEvent>( "Absorb" );
		absorb.resources = resources;
		absorb.damage = damage;
		return absorb;
	}

	/// <summary>
	/// A bubble type: absorbed it gives a resource of its element, a direct hit does 3 damage.
	/// </summary>
	static T Type<T>( string name, bool persist, params BubbleEvent[] events ) where T : BubbleType {
		T type = Build.Add<T>( name );
		type.persist = persist;
		// Clip names come from the type name; for example, "Bomb" gets "Bomb Fire", "Bomb Bounce"
		// and "Bomb Connect".
		type.fireSound = Build.Clip( name + " Fire" );
		type.bounceSound = Build.Clip( name + " Bounce" );
		type.connectSound = Build.Clip( name + " Connect" );
		type.bubbleEvents = new List<BubbleEvent>( events );
		type.absorbEvents = new List<AbsorbEvent>();
		type.directAbsorbEvents = new List<AbsorbEvent>();
		// The exact type comparison leaves out subclasses such as SpecialBubble.
		if( typeof( T ) == typeof( BubbleType ) ) {
			type.absorbEvents.Add( Absorb( 1, 0f ) );
			type.directAbsorbEvents.Add( Absorb( 0, 3f ) );
		}
		// Each type gets its own model object carrying a BubbleSprite and a Renderer. Thorn and
		// Geode then change these models.
		type.modelPrefab = Build.Add<BubbleSprite>( name + " Model" ).gameObject;
		type.modelPrefab.AddComponent<Renderer>();
		return type;
	}

	static AbilityBubbleDefinition Define( BubbleType type, Element preset ) {
		AbilityBubbleDefinition definition = new AbilityBubbleDefinition();
		definition.prefab = type;
		// A null preset, as every Shot passes, leaves presetElement null.
		definition.presetElement = preset;
		return definition;
	}

	static AbilityCost Cost( Element element, int cost ) {
		AbilityCost ability_cost = new AbilityCost();
		ability_cost.element = element;
		ability_cost.cost = cost;
		return ability_cost;
	}

	static AbilityBubbleDefinition Shot() {
		return Define( baseBubbleType, null );
	}

	/// <summary>
	/// An ability that fires the definition's bubble, or only activates without one.
	/// </summary>
	static Ability Ability( string name, AbilityBubbleDefinition definition, params AbilityCost[] costs ) {
		Ability ability = Build.Add<Ability>( name );
		ability.abilityName = name;
		ability.costs = new List<AbilityCost>( costs );
		ability.activatedEvents = new List<ActivatedEvent>();
		ability.bubbleDefinitions = new List<AbilityBubbleDefinition>();
		// A null definition yields an ability with no bubble definitions, as Passive and Rain
		// Dance use.
		if( definition != null ) {
			ability.bubbleDefinitions.Add( definition );
		}
		return ability;
	}

	static Ability Passive( string name, Buff buff ) {
		Ability ability = Granting( Ability( name, null ), buff );
		// Monsterpedia.Show marks abilities with this flag as "(Passive)".
		ability.isPassive = true;
		return ability;
	}

	static Ability Granting( Ability ability, Buff buff ) {
		ability.grantedBuff = buff;
		return ability;
	}

	static Ability Several( Ability ability, int activations ) {
		ability.numberOfActivations = activations;
		return ability;
	}

	static Ability OneMore( Ability ability ) {
		ability.grantsOneMore = true;
		return ability;
	}

	/// <summary>
	/// An ability with an activated event, run after the shot or before it.
	/// </summary>
	static Ability Activating( Ability ability, bool after_shot, ActivatedEvent activated ) {
		ability.activateAfterShot = after_shot;
		ability.activatedEvents.Add( activated );
		return ability;
	}

	/// <summary>
	/// Rain passes a null buff, and Regrow does too, inside the regrowth buff's own events.
	/// </summary>
	static ActivatedEvent Activated( string name, float health, Buff buff ) {
		ActivatedEvent activated = Build.Add<ActivatedEvent>( name );
		activated.healthChange = health;
		activated.buff = buff;
		return activated;
	}

	static Buff Buff( string name, string tags, float amount ) {
		Buff buff = Build.Add<Buff>( name );
		buff.buffName = name;
		// Every buff starts as a calculated Add with no activated events. Callers then override
		// these where needed.
		buff.isCalculatedBuff = true;
		buff.tags = tags;
		buff.operation = BuffOperator.Add;
		buff.amount = amount;
		buff.activatedEvents = new List<ActivatedEvent>();
		return buff;
	}

	static MonsterData Monster( string name, Element element, int hp, params Ability[] abilities ) {
		MonsterData monster = Build.Add<MonsterData>( name );
		monster.monsterName = name;
		monster.element = element;
		monster.HP = hp;
		monster.isBaseForm = true;
		// Each monster gets its own sprite object with a new, empty sprite collection.
		tk2dSprite sprite = Build.Add<tk2dSprite>( name + " Sprite" );
		sprite.Collection = new tk2dSpriteCollectionData();
		monster.spritePrefab = sprite.gameObject;
		monster.mainSprite = sprite;
		monster.abilities = new List<Ability>( abilities );
		return monster;
	}
}
