using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An effect on the monster that uses an ability or carries a buff: a health change and/or a buff.
/// </summary>
public class ActivatedEvent : MonoBehaviour {
	/// <summary>
	/// Added to the user's health markers; negative is damage.
	/// </summary>
	public float healthChange;
	/// <summary>
	/// The element of the health change, for the user's damage modifiers; null leaves it unscaled.
	/// </summary>
	public Element element;
	public Buff buff;

	public IEnumerator Execute( CombatMonster user ) {
		if( healthChange != 0 ) {
			user.AddHealthMarker( healthChange, element );
		}
		if( buff != null ) {
			Buff new_buff = user.AddBuff( buff );
			yield return user.GetGame().StartCoroutine( new_buff.AnimateAddBuff() );
		}
	}
}
