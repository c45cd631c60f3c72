using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A shot as it travels the network: who fires (team and slot), which ability, which direction.
/// </summary>
public class ShotData {
	public Game game;
	public CombatMonster monster;
	public int abilityNumber;
	/// <summary>
	/// The unit direction of the shot.
	/// </summary>
	public Vector3 velocity;

	public ShotData( int ability_number, Vector3 velocity ) {
		abilityNumber = ability_number;
		this.velocity = velocity;
	}

	/// <summary>
	/// "team,slot,ability,x,y,z", culture-invariant.
	/// </summary>
	public string Serialize() {
		return monster.GetTeam().GetIndex() + "," + monster.GetIndex() + "," + abilityNumber + "," +
			velocity.x.ToString( "R", CultureInfo.InvariantCulture ) + "," +
			velocity.y.ToString( "R", CultureInfo.InvariantCulture ) + "," +
			velocity.z.ToString( "R", CultureInfo.InvariantCulture );
	}

	/// <summary>
	/// Reads Serialize's text back; game must be set first, to find the monster.
	/// </summary>
	public void Deserialize( string text ) {
		string[] parts = text.Split( ',' );
		int team = int.Parse( parts[ 0 ], CultureInfo.InvariantCulture );
		int slot = int.Parse( parts[ 1 ], CultureInfo.InvariantCulture );
		abilityNumber = int.Parse( parts[ 2 ], CultureInfo.InvariantCulture );
		velocity = new Vector3( float.Parse( parts[ 3 ], CultureInfo.InvariantCulture ), float.Parse( parts[ 4 ], CultureInfo.InvariantCulture ), float.Parse( parts[ 5 ], CultureInfo.InvariantCulture ) );
		monster = game.combatTeams[ team ].slingshots[ slot ].GetMonster();
	}
}
