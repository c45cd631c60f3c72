// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceDisplay : MonoBehaviour {
	public void Clear() {}
	public void AddDisplayCost( Element element, int count ) {}
	public void UpdatePositions() {}
}
