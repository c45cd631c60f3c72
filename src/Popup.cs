// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Popup : MonoBehaviour {
	public delegate void ButtonCallback( PopupButton button );
	public Popup SetTitle( string title ) { return this; }
	public Popup SetText( string text ) { return this; }
	public Popup AddButton( string label, ButtonCallback callback = null ) { return this; }
}
