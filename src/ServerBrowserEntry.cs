/*
 * Shows one hosted game as a server browser row, and clicking the row passes the stored HostData
 * to title.StartJoin.
 */
using UnityEngine;

public class ServerBrowserEntry : MonoBehaviour {
	public	TitleScreen				title;
	protected HostData _data;
	public	UILabel					gameName;
	public	UILabel					playerCount;
	
	public void Initialize(HostData data) {
		_data = data;
		gameName.text = data.gameName;
		if(data.passwordProtected) {
			// The bracketed codes tint only this suffix yellow within the label.
			gameName.text += " [FFFF00](Password protected)[-]";
		}
		playerCount.text = data.connectedPlayers + "/" + data.playerLimit;
	}

	void OnClick() {
		title.StartJoin(_data);
	}
}
