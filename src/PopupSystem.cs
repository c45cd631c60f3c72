// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupSystem : MonoBehaviour {
	public static PopupSystem GetInstance() { return null; }
	public Popup CreatePopup() { return null; }
	public void ShowPopup( Popup popup ) {}
	public void ShowBasicPopup( string title, string text ) {}
	public bool IsShowingPopup() { return false; }
}
