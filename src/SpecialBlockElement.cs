using UnityEngine;

/* Used to denote a block type that has special matching behavior when contacted by an element action.
 * Derived classes may choose to adjust how the matching currently works in certain ways.
 */
public class SpecialBlockElement : MonoBehaviour {
	/// <summary>
	/// Base behavior matches every element; derived types narrow it.
	/// </summary>
	public virtual bool Matches(Element other) {
		return true;
	}
}
