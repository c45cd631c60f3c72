// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SharedRandom {
	public static SharedRandom GetInstance() { return null; }
	public void SetSeed( int seed ) {}
	public int GetSeed() { return 0; }
	public float Range( float min, float max ) { return min; }
	public int Range( int min, int max ) { return min; }
}
