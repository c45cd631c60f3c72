using UnityEngine;

/// <summary>
/// One entry of an ability's price: cost resources of an element.
/// </summary>
[System.Serializable]
public class AbilityCost {
	public Element element;
	public int cost;
}
