// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class Util {
	public static void InitializeTransform( GameObject go ) {}
	public static void SetLayerRecursively( GameObject go, int layer ) {}
	public static string ColorToHex( Color color, bool alpha ) { return null; }
	public static GameObject CreateChild( GameObject template, GameObject parent ) { return null; }
	public static void ScaleCollider( Collider collider, float factor ) {}
}
