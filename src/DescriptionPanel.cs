// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DescriptionPanel : MonoBehaviour {
	public void Initialize( Game game ) {}
	public void Hide() {}
}
