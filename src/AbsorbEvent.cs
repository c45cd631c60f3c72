using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// What an absorbed bubble gives the monster it reaches, recorded as markers in the bubble's
/// element: resources and/or damage.
/// </summary>
public class AbsorbEvent : MonoBehaviour {
	public int resources;
	public float damage;

	public void Execute( Bubble bubble, CombatMonster target ) {
		if( resources > 0 ) {
			target.AddResourceMarker( resources, bubble.GetElement() );
		}
		if( damage > 0 ) {
			target.AddHealthMarker( -damage, bubble.GetElement() );
		}
	}
}
