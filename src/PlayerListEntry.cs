/*
 * One row of the player list: shows the account id, colors the row for self, another player or the
 * host, and shows a kick button only on the host and only for other players.
 */
using UnityEngine;

public class PlayerListEntry : MonoBehaviour {
	public UILabel playerNameText;
	protected string _playerAccount;
	public UISlicedSprite background;
	public GameObject kickButton;
	
	public Color otherColor;
	public Color selfColor;
	public Color hostColor;

	// Use this for initialization
	public void Initialize (string player) {
	    _playerAccount = player;
		playerNameText.text = _playerAccount;
		kickButton.SetActive(false);
		
		if(player != NetworkManager.GetInstance().GetLocalID()) {
			if(NetworkManager.GetInstance().IsHost()) {
				kickButton.SetActive(true);
			}

			background.color = otherColor;
		} else {
			background.color = selfColor;
		}
		
		// Checked last, so the host color overrides the self or other color.
		if(player == NetworkManager.GetInstance().GetHostID()) {
			background.color = hostColor;
		}
	}

	public void OnKickPressed() {
		if(NetworkManager.GetInstance().IsHost()) {
			SoundSystem.GetInstance().PlaySound(Globals.GetInstance().acceptSound);
		    NetworkManager.GetInstance().KickPlayer(_playerAccount);	
		}
	}
	
	public string GetAccountName() {
		return _playerAccount;
	}
}
