using UnityEngine;

/// <summary>
/// A popup's button: a click calls its callback with itself, then closes the popup.
/// </summary>
public class PopupButton : MonoBehaviour {
	protected Popup _popup;
	protected Popup.ButtonCallback _callback;
	
	public void Initialize( Popup popup , string label , Popup.ButtonCallback callback ) {
		_popup = popup;
		_callback = callback;
		GetComponent< UILabel >().text = label;
	}
	
	void OnClick() {
		if( _callback != null ) {
			_callback( this );
		}
		
		_popup.Close();
	}
}
