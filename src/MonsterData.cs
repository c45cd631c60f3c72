using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A kind of monster: its name, maximum HP, element, look and ability prefabs.
/// </summary>
public class MonsterData : MonoBehaviour {
	public string monsterName;
	public int HP;
	public Element element;
	public bool isBaseForm;
	public GameObject spritePrefab;
	public tk2dSprite mainSprite;
	public List< Ability > abilities = new List< Ability >();

	/// <summary>
	/// Puts a copy of each ability prefab on its own child of the monster and returns the copies
	/// in the order of abilities, so an index here is a shot's ability number.
	/// </summary>
	public List< Ability > AttachAbilities( GameObject monster ) {
		List< Ability > attached = new List< Ability >();
		foreach( Ability ability in abilities ) {
			GameObject ability_object = (GameObject)Instantiate( ability.gameObject );
			ability_object.transform.parent = monster.transform;
			Util.InitializeTransform( ability_object );
			attached.Add( ability_object.GetComponent< Ability >() );
		}
		return attached;
	}

	/// <summary>
	/// The name without spaces; the lobby names the monster's button with it.
	/// </summary>
	public string GetIdText() {
		return monsterName.Replace( " ", string.Empty );
	}

	public string GetEncodedName() {
		return "[" + Util.ColorToHex( element.color, false ) + "]" + monsterName + "[-]";
	}
}
