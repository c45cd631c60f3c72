using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A bubble and monster element: its colours, and how much damage it takes from each attacking
/// element.
/// </summary>
public class Element : MonoBehaviour {
	public string elementName;
	public Color color;
	public Color boldColor;
	public Color bubbleColor;

	/// <summary>
	/// Parallel to damageModifiers: attackingElements[i] deals damage times damageModifiers[i].
	/// </summary>
	public List< Element > attackingElements = new List< Element >();
	public List< float > damageModifiers = new List< float >();

	/// <summary>
	/// Above 1 is a weakness, between 0 and 1 a resistance, below 0 heals; 1 when the attacker is
	/// not listed.
	/// </summary>
	public float GetIncomingDamageModifier( Element attacker ) {
		int index = attackingElements.IndexOf( attacker );
		if( index < 0 ) {
			return 1f;
		}
		return damageModifiers[ index ];
	}
}
