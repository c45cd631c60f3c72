// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Buff : MonoBehaviour {
	public string buffName;
	public BuffCondition durationCondition;
	public BuffCondition activationCondition;
	public bool isCalculatedBuff;
	public void Initialize( CombatMonster monster ) {}
	public IEnumerator DecrementLife() { yield break; }
	public IEnumerator ActivateEvents() { yield break; }
	public IEnumerator AnimateAddBuff() { yield break; }
	public bool DoesApply( Dictionary<string, bool> tags, Dictionary<string, float> values ) { return false; }
	public float Calculate( float value ) { return value; }
}
