// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Monsterpedia : MonoBehaviour {
	public static Monsterpedia GetInstance() { return null; }
	public void Show( MonsterData monster ) {}
	public void Open() {}
	public void Close() {}
	public bool IsOpen() { return false; }
}
