// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShotData {
	public Game game;
	public CombatMonster monster;
	public int abilityNumber;
	public Vector3 velocity;
	public ShotData( int ability_number, Vector3 velocity ) {}
	public string Serialize() { return null; }
	public void Deserialize( string text ) {}
}
