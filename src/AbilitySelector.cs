// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AbilitySelector : MonoBehaviour {
	public enum AbilitySelectorMode { AttackSelect }
	public UILabel shotText;
	public void Initialize( Game game ) {}
	public void ShowAbilities( CombatMonster monster ) {}
	public void SetMode( AbilitySelectorMode mode ) {}
	public void Show() {}
	public void Hide() {}
	public void AllowCancel( bool allow ) {}
}
