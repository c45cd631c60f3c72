using UnityEngine;

/// <summary>
/// Small makers for the objects the levels and prefabs are built from.
/// </summary>
public static class Build {
	public static GameObject Node( string name, GameObject parent = null, float x = 0f, float y = 0f, float z = 0f ) {
		GameObject node = new GameObject( name );
		if( parent != null ) {
			node.transform.parent = parent.transform;
		}
		node.transform.localPosition = new Vector3( x, y, z );
		node.layer = parent != null ? parent.layer : 0;
		return node;
	}

	public static T Add<T>( string name, GameObject parent = null, float x = 0f, float y = 0f, float z = 0f ) where T : Component {
		return Node( name, parent, x, y, z ).AddComponent<T>();
	}

	public static UILabel Label( string name, GameObject parent, string text = "", float x = 0f, float y = 0f ) {
		UILabel label = Add<UILabel>( name, parent, x, y );
		label.text = text;
		return label;
	}

	/// <summary>
	/// A button that sends function to target when clicked, with a caption.
	/// </summary>
	public static GameObject Button( string name, GameObject parent, GameObject target, string function, string caption, float x = 0f, float y = 0f ) {
		GameObject button = Node( name, parent, x, y );
		button.AddComponent<BoxCollider>();
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = function;
		Label( "Label", button, caption );
		return button;
	}

	public static UIInput Input( string name, GameObject parent, GameObject receiver, string function, float x = 0f, float y = 0f ) {
		UIInput input = Add<UIInput>( name, parent, x, y );
		input.eventReceiver = receiver;
		input.functionName = function;
		input.gameObject.AddComponent<BoxCollider>();
		return input;
	}

	public static UIScrollableTextList TextList( string name, GameObject parent, float x = 0f, float y = 0f ) {
		UIScrollableTextList list = Add<UIScrollableTextList>( name, parent, x, y );
		list.textLabel = Label( "Text", list.gameObject );
		return list;
	}

	/// <summary>
	/// A silent clip of a tenth of a second.
	/// </summary>
	public static AudioClip Clip( string name ) {
		return AudioClip.Create( name, 4410, 1, 44100, false, false );
	}

	public static Color Hex( string rrggbb ) {
		return NGUITools.ParseColor( rrggbb, 0 );
	}

	/// <summary>
	/// A camera tagged as the main one.
	/// </summary>
	public static Camera MainCamera( float z = -20f ) {
		Camera camera = Add<Camera>( "Main Camera", null, 0f, 0f, z );
		camera.gameObject.tag = "MainCamera";
		return camera;
	}
}
