// Stand-in for the NGUI interface library: the widgets, the input and the helpers that the scripts
// call, written from those calls. Nothing is drawn; the console reads the labels and sends the
// clicks, drags and typed text (see UnityEngine/Console.cs).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public Color color = Color.white;

	public float alpha {
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UILabel : UIWidget {
	public string text = string.Empty;
}

public class UISlicedSprite : UIWidget {}

public class UIPanel : MonoBehaviour {}

/// <summary>
/// Shows a tk2d sprite as a widget.
/// </summary>
public class UITK2DSprite : UIWidget {
	public tk2dSpriteCollectionData collection;
	public int spriteId;

	public void SwitchCollectionAndSprite( tk2dSpriteCollectionData new_collection, int new_sprite_id ) {
		collection = new_collection;
		spriteId = new_sprite_id;
	}

	public void MakePixelPerfect() {
		transform.localScale = Vector3.one;
	}
}

/// <summary>
/// Passes the events it gets on to a target; onScroll says whether scrolling is passed.
/// </summary>
public class UIForwardEvents : MonoBehaviour {
	public GameObject target;
	public bool onScroll;
}

/// <summary>
/// A text field. While it is selected it has the keyboard (UICamera.inputHasFocus); its submit
/// sends functionName, with the text, to eventReceiver (or its own object) and deselects it.
/// </summary>
public class UIInput : MonoBehaviour {
	public string text = string.Empty;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	protected bool _selected;
	protected static List<UIInput> _inputs = new List<UIInput>();

	public bool selected {
		get { return _selected; }
		set {
			if( value ) {
				foreach( UIInput other in _inputs.ToArray() ) {
					if( other ) {
						other._selected = false;
					}
				}
				_inputs.RemoveAll( input => !input );
				_inputs.Add( this );
			}
			_selected = value;
		}
	}

	internal static bool HasFocus() {
		foreach( UIInput input in _inputs ) {
			if( input && input._selected && input.gameObject.activeInHierarchy ) {
				return true;
			}
		}
		return false;
	}

	void OnPress( bool pressed ) {
		if( pressed ) {
			selected = true;
		}
	}

	public void Submit() {
		GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
		receiver.SendMessage( functionName, text, SendMessageOptions.DontRequireReceiver );
		selected = false;
	}
}

/// <summary>
/// Lays out its active children in cells, in child order, maxPerLine to a line (0: one line).
/// </summary>
public class UIGrid : MonoBehaviour {
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	public void Reposition() {
		int index = 0;
		for( int i = 0; i < transform.childCount; i++ ) {
			Transform child = transform.GetChild( i );
			if( !child.gameObject.activeSelf ) {
				continue;
			}
			int along = maxPerLine > 0 ? index % maxPerLine : index;
			int across = maxPerLine > 0 ? index / maxPerLine : 0;
			if( arrangement == Arrangement.Horizontal ) {
				child.localPosition = new Vector3( along * cellWidth, -across * cellHeight, child.localPosition.z );
			} else {
				child.localPosition = new Vector3( across * cellWidth, -along * cellHeight, child.localPosition.z );
			}
			index++;
		}
	}
}

/// <summary>
/// Sends functionName, with its own object, to target (or its own object) when clicked.
/// </summary>
public class UIButtonMessage : MonoBehaviour {
	public GameObject target;
	public string functionName;

	void OnClick() {
		GameObject receiver = target != null ? target : gameObject;
		receiver.SendMessage( functionName, gameObject, SendMessageOptions.DontRequireReceiver );
	}
}

/// <summary>
/// The event state of the interface: what the pointer is over, the touch and the camera.
/// </summary>
public class UICamera : MonoBehaviour {
	public class MouseOrTouch {
		public Vector2 pos;
	}

	public static GameObject hoveredObject;
	public static MouseOrTouch currentTouch = new MouseOrTouch();

	public static Camera currentCamera { get { return Camera.main; } }
	public static bool inputHasFocus { get { return UIInput.HasFocus(); } }
}

public static class NGUITools {
	/// <summary>
	/// Removes the colour markup: [RRGGBB] and [-].
	/// </summary>
	public static string StripSymbols( string text ) {
		StringBuilder result = new StringBuilder();
		for( int i = 0; i < text.Length; i++ ) {
			if( text[ i ] == '[' ) {
				if( i + 2 < text.Length && text[ i + 1 ] == '-' && text[ i + 2 ] == ']' ) {
					i += 2;
					continue;
				}
				if( i + 7 < text.Length && text[ i + 7 ] == ']' && IsHex( text.Substring( i + 1, 6 ) ) ) {
					i += 7;
					continue;
				}
			}
			result.Append( text[ i ] );
		}
		return result.ToString();
	}

	static bool IsHex( string text ) {
		foreach( char c in text ) {
			if( !System.Uri.IsHexDigit( c ) ) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The colour as RRGGBB.
	/// </summary>
	public static string EncodeColor( Color c ) {
		return Byte( c.r ).ToString( "X2" ) + Byte( c.g ).ToString( "X2" ) + Byte( c.b ).ToString( "X2" );
	}

	static int Byte( float f ) {
		return Mathf.Clamp( Mathf.RoundToInt( f * 255f ), 0, 255 );
	}

	/// <summary>
	/// The colour written as RRGGBB at offset.
	/// </summary>
	public static Color ParseColor( string text, int offset ) {
		int value = System.Convert.ToInt32( text.Substring( offset, 6 ), 16 );
		return new Color( ( ( value >> 16 ) & 0xFF ) / 255f, ( ( value >> 8 ) & 0xFF ) / 255f, ( value & 0xFF ) / 255f );
	}
}
