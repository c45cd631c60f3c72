using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A log shown in one label, keeping only its newest lines.
/// </summary>
public class UIScrollableTextList : MonoBehaviour {
	public UILabel textLabel;
	public int maxLines = 12;
	
	protected List< string > _lines = new List< string >();
	
	public void Add( string line ) {
		_lines.Add( line );
		
		if( _lines.Count > maxLines ) {
			_lines.RemoveAt( 0 );
		}
		
		textLabel.text = string.Join( "\n", _lines.ToArray() );
	}
}
