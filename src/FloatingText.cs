// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FloatingText : MonoBehaviour {
	public Vector3 velocity;
	public void Initialize( string text ) {}
}
