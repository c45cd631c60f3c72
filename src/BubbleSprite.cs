// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BubbleSprite : MonoBehaviour {
	public bool orientToMovement;
	public void Initialize( Bubble bubble ) {}
	public void SetElement( Element element ) {}
}
