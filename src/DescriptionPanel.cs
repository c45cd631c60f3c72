using UnityEngine;

/// <summary>
/// Names the monster under the mouse, with its HP.
/// </summary>
public class DescriptionPanel : MonoBehaviour {
	public UILabel label;
	
	protected Game _game;
	
	public void Initialize( Game game ) {
		_game = game;
		Hide();
	}
	
	public void Hide() {
		label.text = string.Empty;
	}
	
	void Update() {
		if( _game.mousedOverMonster != null ) {
			label.text = _game.mousedOverMonster.GetEncodedName() + " " + _game.mousedOverMonster.HP + "/" + _game.mousedOverMonster.maxHP + " HP";
		} else {
			Hide();
		}
	}
}
