using UnityEngine;

/// <summary>
/// Builds and shows the popups: one persistent object whose children are the open popups.
/// </summary>
public class PopupSystem : MonoBehaviour {
	protected static PopupSystem _instance;
	
	/// <summary>
	/// Inactive child that each popup is copied from.
	/// </summary>
	public Popup popupTemplate;
	
	public static PopupSystem GetInstance() {
		if( _instance == null ) {
			_instance = FindObjectOfType( typeof( PopupSystem ) ) as PopupSystem;
			if( _instance == null ) {
				_instance = ( Instantiate( Resources.Load( "Popup System" ) ) as GameObject ).GetComponent< PopupSystem >();
			}
			_instance.Initialize();
		}
		
		return _instance;
	}
	
	public void Start() {
		if( this != GetInstance() ) {
			DestroyImmediate( gameObject );
			return;
		}
	}
	
	public void Initialize() {
		popupTemplate.gameObject.SetActive( false );
		DontDestroyOnLoad( gameObject );
	}
	
	/// <summary>
	/// A new popup, hidden until ShowPopup.
	/// </summary>
	public Popup CreatePopup() {
		return Util.CreateChild( popupTemplate.gameObject , gameObject ).GetComponent< Popup >();
	}
	
	public void ShowPopup( Popup popup ) {
		popup.gameObject.SetActive( true );
	}
	
	public void ShowBasicPopup( string title , string text ) {
		ShowPopup( CreatePopup().SetTitle( title ).SetText( text ).AddButton( "OK" ) );
	}
	
	public bool IsShowingPopup() {
		return GetComponentsInChildren< Popup >().Length > 0;
	}
}
