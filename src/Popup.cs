using UnityEngine;

/// <summary>
/// A popup window with a title, a text and buttons, built by chained calls.
/// </summary>
public class Popup : MonoBehaviour {
	public delegate void ButtonCallback( PopupButton button );
	
	public UILabel titleLabel;
	public UILabel textLabel;
	public UIGrid buttonGrid;
	/// <summary>
	/// Inactive child of the grid that each button is copied from.
	/// </summary>
	public PopupButton buttonTemplate;
	
	public Popup SetTitle( string title ) {
		titleLabel.text = title;
		return this;
	}
	
	public Popup SetText( string text ) {
		textLabel.text = text;
		return this;
	}
	
	/// <summary>
	/// A button named and labelled after its label; a click calls the callback, if any, and closes
	/// the popup.
	/// </summary>
	public Popup AddButton( string label , ButtonCallback callback = null ) {
		GameObject button = Util.CreateChild( buttonTemplate.gameObject , buttonGrid.gameObject );
		button.name = label;
		button.SetActive( true );
		button.GetComponent< PopupButton >().Initialize( this , label , callback );
		buttonGrid.Reposition();
		return this;
	}
	
	public void Close() {
		gameObject.SetActive( false );
		Destroy( gameObject );
	}
}
