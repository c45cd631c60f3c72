using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The root of a bubble's model: shows the bubble's element.
/// </summary>
public class BubbleSprite : MonoBehaviour {
	/// <summary>
	/// Turns the model to face the way the bubble flies.
	/// </summary>
	public bool orientToMovement;

	protected Bubble _bubble;

	public void Initialize( Bubble bubble ) {
		_bubble = bubble;
	}

	/// <summary>
	/// Tints the model's material with the element's bubble colour; no element leaves it as it is.
	/// </summary>
	public void SetElement( Element element ) {
		if( element != null && renderer != null ) {
			renderer.material.color = element.bubbleColor;
		}
	}
}
