/*
 * Builds shared prefab assets and registers the ones scripts load by name. Add first builds the
 * generic effect and bubble prefabs and keeps them in static fields for Levels and CombatMonster.
 * It then passes each other builder to Engine.Asset and registers the result under a Resources
 * path. These paths must match the strings given to Resources.Load, such as "Monsterpedia" in
 * Monsterpedia.GetInstance and "Player List" in Levels. Globals takes GameData's element and
 * monster lists when it runs, so those must be filled by then.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The prefabs that Resources.Load returns and those the game data points at, built as assets.
/// </summary>
public static class Prefabs {
	public const int BUILD_NUMBER = 1;

	public static GameObject bubble;
	public static GameObject effect;

	public static void Add() {
		// The effect is assigned first because CombatMonster's builder and the Game level point at
		// it.
		effect = Engine.Asset( () => Effect( "Effect" ) );
		bubble = Engine.Asset( Bubble );
		Engine.AddResource( "Prefabs/Network Manager", Engine.Asset( NetworkManager ) );
		Engine.AddResource( "Prefabs/Main Server", Engine.Asset( () => Build.Add<MainServer>( "Main Server" ).gameObject ) );
		Engine.AddResource( "Sound System", Engine.Asset( () => Build.Add<SoundSystem>( "Sound System" ).gameObject ) );
		Engine.AddResource( "Player List", Engine.Asset( PlayerList ) );
		Engine.AddResource( "Combat Monster", Engine.Asset( CombatMonster ) );
		Engine.AddResource( "Floating Text", Engine.Asset( () => FloatingText( "Floating Text", 0f ) ) );
		Engine.AddResource( "Falling Text", Engine.Asset( () => FloatingText( "Falling Text", 6f ) ) );
		Engine.AddResource( "Monsterpedia", Engine.Asset( Monsterpedia ) );
		Engine.AddResource( "Popup System", Engine.Asset( PopupSystem ) );
		Engine.AddResource( "Globals", Engine.Asset( Globals ) );
	}

	/// <summary>
	/// An effect with a particle system that removes itself after a second.
	/// </summary>
	public static GameObject Effect( string name ) {
		// GameData reuses this builder for the Blast Effect and the Thorn Marker, and the Thorn
		// Marker then changes its lifeTime.
		GameObject effect = Build.Node( name );
		Build.Add<ParticleSystem>( "Particles", effect );
		effect.AddComponent<ParticleSystemDestroyer>().lifeTime = 1f;
		return effect;
	}

	static GameObject Bubble() {
		GameObject root = Build.Node( "Bubble" );
		// A radius of 0.5 gives a diameter of 1, matching the field's bubbleHeight of 1.
		root.AddComponent<SphereCollider>().radius = 0.5f;
		Bubble bubble = root.AddComponent<Bubble>();
		bubble.transformContainer = Build.Node( "Transform", root );
		return root;
	}

	static GameObject NetworkManager() {
		GameObject root = Build.Node( "Network Manager" );
		root.AddComponent<NetworkManager>();
		// The view ID is fixed at 1 for the single network manager.
		root.AddComponent<NetworkView>().viewID = new NetworkViewID { id = 1 };
		return root;
	}

	static GameObject PlayerList() {
		PlayerList list = Build.Add<PlayerList>( "Player List" );
		list.root = Build.Node( "Players", list.gameObject );
		list.gameName = Build.Label( "Game Name", list.root, "", 0f, 200f );
		list.passwordText = Build.Label( "Password", list.root, "", 0f, 170f );
		list.playerList = Build.Add<UIGrid>( "Grid", list.root, 0f, 120f );
		list.playerList.arrangement = UIGrid.Arrangement.Vertical;
		list.playerList.cellHeight = 40f;
		PlayerListEntry entry = Build.Add<PlayerListEntry>( "Player List Entry", list.playerList.gameObject );
		entry.playerNameText = Build.Label( "Name", entry.gameObject );
		entry.background = entry.gameObject.AddComponent<UISlicedSprite>();
		// The kick button sends OnKickPressed to the entry itself. The three colours below are for
		// other players, the local player and the host.
		entry.kickButton = Build.Button( "Kick", entry.gameObject, entry.gameObject, "OnKickPressed", "Kick", 200f );
		entry.otherColor = Build.Hex( "808080" );
		entry.selfColor = Build.Hex( "00A000" );
		entry.hostColor = Build.Hex( "C0A000" );
		list.playerListEntryTemplate = entry;
		return list.gameObject;
	}

	static GameObject CombatMonster() {
		CombatMonster monster = Build.Add<CombatMonster>( "Combat Monster" );
		GameObject root = monster.gameObject;
		root.layer = LayerMask.NameToLayer( "Monsters" );
		// The stat labels step down by 0.3 from the stats container at (-1.5, 1.5), and the health
		// bar and resources follow below them.
		root.AddComponent<BoxCollider>().size = new Vector3( 2f, 2f, 1f );
		monster.characterContainer = Build.Node( "Character", root );
		monster.effectContainer = Build.Node( "Effects", monster.characterContainer );
		monster.modelContainer = Build.Node( "Model", monster.characterContainer );
		monster.statContainer = Build.Node( "Stats", root, -1.5f, 1.5f );
		monster.nameLabel = Build.Label( "Name", monster.statContainer );
		monster.ownerLabel = Build.Label( "Owner", monster.statContainer, "", 0f, -0.3f );
		monster.hpLabel = Build.Label( "HP", monster.statContainer, "", 0f, -0.6f );
		monster.healthBarFill = Build.Node( "Health Bar Fill", monster.statContainer, 0f, -0.8f );
		monster.resourceDisplay = Build.Add<ResourceDisplay>( "Resources", monster.statContainer, 0f, -1f );
		monster.resourceDisplay.label = Build.Label( "Counts", monster.resourceDisplay.gameObject );
		monster.deathPrefab = effect;
		return root;
	}

	/// <summary>
	/// Both texts rise at 1 unit per second and last 1 second. Floating Text has gravity 0 and
	/// Falling Text has gravity 6.
	/// </summary>
	static GameObject FloatingText( string name, float gravity ) {
		FloatingText text = Build.Add<FloatingText>( name );
		text.label = Build.Label( "Text", text.gameObject );
		text.lifeTime = 1f;
		text.gravity = gravity;
		text.velocity = new Vector3( 0f, 1f, 0f );
		return text.gameObject;
	}

	static GameObject Monsterpedia() {
		Monsterpedia pedia = Build.Add<Monsterpedia>( "Monsterpedia" );
		pedia.root = Build.Node( "Root", pedia.gameObject );
		pedia.nameLabel = Build.Label( "Name", pedia.root, "", 0f, 200f );
		pedia.elementLabel = Build.Label( "Element", pedia.root, "", 0f, 170f );
		pedia.hpLabel = Build.Label( "HP", pedia.root, "", 0f, 140f );
		pedia.abilitiesLabel = Build.Label( "Abilities", pedia.root, "", 0f, 100f );
		// The Close button sends "Close" to the pedia object, and Monsterpedia.Close hides its
		// root.
		Build.Button( "Close", pedia.root, pedia.gameObject, "Close", "Close", 0f, -200f );
		return pedia.gameObject;
	}

	static GameObject PopupSystem() {
		PopupSystem popups = Build.Add<PopupSystem>( "Popup System" );
		Popup popup = Build.Add<Popup>( "Popup", popups.gameObject );
		popup.titleLabel = Build.Label( "Title", popup.gameObject, "", 0f, 60f );
		popup.textLabel = Build.Label( "Text", popup.gameObject, "", 0f, 20f );
		popup.buttonGrid = Build.Add<UIGrid>( "Buttons", popup.gameObject, 0f, -40f );
		popup.buttonTemplate = Build.Label( "Button", popup.buttonGrid.gameObject ).gameObject.AddComponent<PopupButton>();
		popup.buttonTemplate.gameObject.AddComponent<BoxCollider>();
		// The popup button template is made inactive, so the template itself never shows.
		popup.buttonTemplate.gameObject.SetActive( false );
		popups.popupTemplate = popup;
		return popups.gameObject;
	}

	static GameObject Globals() {
		Globals globals = Build.Add<Globals>( "Globals" );
		GameObject root = globals.gameObject;
		globals.buildNumber = BUILD_NUMBER;
		globals.buildTime = "2026-12-14";
		globals.debugFeatures = new Globals.DebugFeatures();
		globals.acceptSound = Build.Clip( "Accept" );
		globals.cancelSound = Build.Clip( "Cancel" );
		globals.errorSound = Build.Clip( "Error" );
		globals.dragDownSound = Build.Clip( "Drag Down" );
		globals.dragReleaseSound = Build.Clip( "Drag Release" );
		globals.dragStartSound = Build.Clip( "Drag Start" );
		globals.buttonPressSound = Build.Clip( "Button Press" );
		globals.chatSound = Build.Clip( "Chat" );
		globals.onColor = Build.Hex( "00C000" );
		globals.offColor = Build.Hex( "C00000" );
		// Button returns the mute button's object, and a sliced sprite added to it becomes the
		// stored background.
		globals.muteButtonBackground = Build.Button( "Mute Button", root, root, "ToggleMute", "Music", 560f, 330f ).AddComponent<UISlicedSprite>();
		Build.Button( "Contact Button", root, root, "ShowContact", "Contact", 560f, 300f );
		globals.buildLabel = Build.Label( "Build Label", root, "", -560f, -340f );
		globals.teams = new List<TeamData>();
		// Globals holds the same list objects as GameData, not copies.
		globals.elements = GameData.elements;
		globals.monsters = GameData.monsters;
		return root;
	}
}
