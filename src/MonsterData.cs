// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonsterData : MonoBehaviour {
	public string monsterName;
	public int HP;
	public Element element;
	public bool isBaseForm;
	public GameObject spritePrefab;
	public tk2dSprite mainSprite;
	public List<Ability> abilities;
	public List<Ability> AttachAbilities( GameObject monster ) { return null; }
	public string GetIdText() { return null; }
	public string GetEncodedName() { return null; }
}
