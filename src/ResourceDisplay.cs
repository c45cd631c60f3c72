using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A monster's resources, each count in its element's colour.
/// </summary>
public class ResourceDisplay : MonoBehaviour {
	public UILabel label;
	
	protected List< Element > _elements = new List< Element >();
	protected Dictionary< Element , int > _counts = new Dictionary< Element , int >();
	
	public void Clear() {
		_elements.Clear();
		_counts.Clear();
		label.text = string.Empty;
	}
	
	/// <summary>
	/// Sets the element's count, replacing the one shown before.
	/// </summary>
	public void AddDisplayCost( Element element , int count ) {
		if( !_counts.ContainsKey( element ) ) {
			_elements.Add( element );
		}
		
		_counts[ element ] = count;
	}
	
	public void UpdatePositions() {
		string text = string.Empty;
		
		foreach( Element element in _elements ) {
			text += "[" + Util.ColorToHex( element.color , false ) + "]" + _counts[ element ] + "[-] ";
		}
		
		label.text = text.Trim();
	}
}
