// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Ability : MonoBehaviour {
	public string abilityName;
	public List<AbilityCost> costs;
	public bool isPassive;
	public Buff grantedBuff;
	public int numberOfActivations = 1;
	public bool grantsOneMore;
	public bool activateAfterShot;
	public List<ActivatedEvent> activatedEvents;
	public List<AbilityBubbleDefinition> bubbleDefinitions;
	public string contextTags = string.Empty;
	public static string GetCostText( Element element, string amount ) { return null; }
	public string GetEncodedName() { return null; }
	public bool IsActivateOnly() { return false; }
}
