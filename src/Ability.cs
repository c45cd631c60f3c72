using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Something a monster can do on its turn: fire bubbles and/or run activated events, for a price.
/// </summary>
public class Ability : MonoBehaviour {
	public string abilityName;
	public List< AbilityCost > costs = new List< AbilityCost >();
	/// <summary>
	/// A passive ability is never used; it only grants its buff.
	/// </summary>
	public bool isPassive;
	public Buff grantedBuff;
	/// <summary>
	/// Shots per use.
	/// </summary>
	public int numberOfActivations = 1;
	public bool grantsOneMore;
	public bool activateAfterShot;
	public List< ActivatedEvent > activatedEvents = new List< ActivatedEvent >();
	public List< AbilityBubbleDefinition > bubbleDefinitions = new List< AbilityBubbleDefinition >();
	/// <summary>
	/// Comma list of tags added to the calculated values' tags, e.g. "shot, heavy".
	/// </summary>
	public string contextTags = string.Empty;

	public static string GetCostText( Element element, string amount ) {
		return "[" + Util.ColorToHex( element.color, false ) + "]" + amount + " " + element.elementName + "[-]";
	}

	/// <summary>
	/// The name in the colour of the first cost's element; plain when the ability is free.
	/// </summary>
	public string GetEncodedName() {
		if( costs.Count == 0 ) {
			return abilityName;
		}
		return "[" + Util.ColorToHex( costs[ 0 ].element.color, false ) + "]" + abilityName + "[-]";
	}

	public bool IsActivateOnly() {
		return bubbleDefinitions.Count == 0;
	}
}
