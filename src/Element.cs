// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Element : MonoBehaviour {
	public string elementName;
	public Color color;
	public Color boldColor;
	public Color bubbleColor;
	public float GetIncomingDamageModifier( Element attacker ) { return 1f; }
}
