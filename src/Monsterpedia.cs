/*
 * Keeps one encyclopedia window alive across scenes. GetInstance finds a Monsterpedia in the scene
 * or instantiates the "Monsterpedia" resource, then Initialize hides its root and marks it to
 * survive loads. Show fills the four labels from a MonsterData and reveals the root. Open reuses
 * the last monster shown, while Close and IsOpen work only on the root's active state.
 */
using UnityEngine;

/// <summary>
/// The monster encyclopedia: one persistent window showing a monster's name, element, HP and
/// abilities with their costs.
/// </summary>
public class Monsterpedia : MonoBehaviour {
	protected static Monsterpedia _instance;
	
	public GameObject root;
	public UILabel nameLabel;
	public UILabel elementLabel;
	public UILabel hpLabel;
	public UILabel abilitiesLabel;
	
	protected MonsterData _monster;
	
	public static Monsterpedia GetInstance() {
		if( _instance == null ) {
			_instance = FindObjectOfType( typeof( Monsterpedia ) ) as Monsterpedia;
			if( _instance == null ) {
				_instance = ( Instantiate( Resources.Load( "Monsterpedia" ) ) as GameObject ).GetComponent< Monsterpedia >();
			}
			_instance.Initialize();
		}
		
		return _instance;
	}
	
	public void Start() {
		// Any copy other than the cached instance destroys itself, so scenes that carry their own
		// copy still leave one window.
		if( this != GetInstance() ) {
			DestroyImmediate( gameObject );
			return;
		}
	}
	
	public void Initialize() {
		root.SetActive( false );
		DontDestroyOnLoad( gameObject );
	}
	
	public void Show( MonsterData monster ) {
		_monster = monster;
		
		nameLabel.text = monster.GetEncodedName();
		// The element name is wrapped in a colour tag built from the element's colour and closed
		// by "[-]".
		elementLabel.text = "[" + Util.ColorToHex( monster.element.color , false ) + "]" + monster.element.elementName + "[-]";
		hpLabel.text = monster.HP + " HP";
		
		string abilities_text = string.Empty;
		foreach( Ability ability in monster.abilities ) {
			abilities_text += ability.GetEncodedName();
			if( ability.isPassive ) {
				abilities_text += " (Passive)";
			}
			foreach( AbilityCost cost in ability.costs ) {
				// The cost amount is turned into a string before Ability.GetCostText formats it.
				abilities_text += " " + Ability.GetCostText( cost.element , cost.cost + string.Empty );
			}
			abilities_text += "\n";
		}
		// Trim drops the newline after the last ability. With no abilities the label is left
		// empty.
		abilitiesLabel.text = abilities_text.Trim();
		
		root.SetActive( true );
	}
	
	/// <summary>
	/// Shows the monster shown last, or the first monster.
	/// </summary>
	public void Open() {
		Show( _monster != null ? _monster : Globals.GetInstance().monsters[ 0 ] );
	}
	
	public void Close() {
		root.SetActive( false );
	}
	
	public bool IsOpen() {
		return root.activeSelf;
	}
}
