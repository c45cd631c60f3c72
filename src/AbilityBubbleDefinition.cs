using UnityEngine;

/// <summary>
/// A bubble an ability fires: its type, and an element that replaces the team's current one when
/// it is set.
/// </summary>
[System.Serializable]
public class AbilityBubbleDefinition {
	public BubbleType prefab;
	public Element presetElement;
}
