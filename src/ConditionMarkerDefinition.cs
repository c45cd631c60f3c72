/*
 * Serializable record pairing a key and cost with a Buff.
 */
using UnityEngine;

[System.Serializable]
public class ConditionMarkerDefinition
{
	public string key;
	public Buff buff;
	public int cost;
}
