using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lists the abilities of the monster on its turn, with the resources each still lacks, and lets
/// the local player equip one until the first shot locks it in.
/// </summary>
public class AbilitySelector : MonoBehaviour {
	public enum AbilitySelectorMode { AttackSelect }
	
	public GameObject root;
	public UIGrid grid;
	/// <summary>
	/// Inactive button with a UILabel, copied into the grid for each ability.
	/// </summary>
	public GameObject buttonTemplate;
	public GameObject cancelButton;
	public UILabel shotText;
	
	protected Game _game;
	protected AbilitySelectorMode _mode;
	protected CombatMonster _monster;
	protected List< GameObject > _buttons = new List< GameObject >();
	
	public void Initialize( Game game ) {
		_game = game;
		buttonTemplate.SetActive( false );
		Hide();
	}
	
	public void ShowAbilities( CombatMonster monster ) {
		_monster = monster;
		
		foreach( GameObject old_button in _buttons ) {
			old_button.SetActive( false );
			Destroy( old_button );
		}
		_buttons.Clear();
		
		List< Ability > abilities = monster.GetAbilities();
		for( int i = 0; i < abilities.Count; i++ ) {
			GameObject button = Util.CreateChild( buttonTemplate , grid.gameObject );
			button.name = "Ability " + ( i + 1 );
			button.SetActive( true );
			
			UIButtonMessage message = button.AddComponent< UIButtonMessage >();
			message.target = gameObject;
			message.functionName = "OnAbilityClicked";
			
			string text = abilities[ i ].GetEncodedName();
			if( abilities[ i ].isPassive ) {
				text += " (Passive)";
			} else {
				text += " " + monster.GetRequiredResourcesText( abilities[ i ] );
			}
			button.GetComponent< UILabel >().text = text.Trim();
			
			_buttons.Add( button );
		}
		grid.Reposition();
		
		shotText.text = string.Empty;
	}
	
	public void SetMode( AbilitySelectorMode mode ) {
		_mode = mode;
	}
	
	public void Show() {
		root.SetActive( true );
	}
	
	/// <summary>
	/// Hides the list; a shot fired also clears the count of shots left.
	/// </summary>
	public void Hide() {
		root.SetActive( false );
		shotText.text = string.Empty;
	}
	
	public void AllowCancel( bool allow ) {
		cancelButton.SetActive( allow );
	}
	
	/// <summary>
	/// From an ability button: equips its ability on the local player's turn, before the lock.
	/// EquipAbility itself refuses an ability that cannot be paid for.
	/// </summary>
	public void OnAbilityClicked( GameObject button ) {
		Slingshot slingshot = _game.GetCurrentTeam().GetCurrentSlingshot();
		
		if( _game.IsLocalPlayerTurn() && !slingshot.IsAbilityLocked() ) {
			slingshot.EquipAbility( _monster.GetAbilities()[ _buttons.IndexOf( button ) ] );
		}
	}
	
	public void OnCancelClicked() {
		if( cancelButton.activeSelf ) {
			OnAbilityClicked( _buttons[ 0 ] );
		}
	}
}
