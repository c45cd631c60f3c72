using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class Util {
	/// <summary>
	/// Resets the local position, rotation and scale.
	/// </summary>
	public static void InitializeTransform( GameObject go ) {
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
	}

	public static void SetLayerRecursively( GameObject go, int layer ) {
		go.layer = layer;
		for( int i = 0; i < go.transform.childCount; i++ ) {
			SetLayerRecursively( go.transform.GetChild( i ).gameObject, layer );
		}
	}

	/// <summary>
	/// "RRGGBB", or "RRGGBBAA" with alpha, for the [RRGGBB] markup.
	/// </summary>
	public static string ColorToHex( Color color, bool alpha ) {
		string hex = ToByte( color.r ).ToString( "X2" ) + ToByte( color.g ).ToString( "X2" ) + ToByte( color.b ).ToString( "X2" );
		if( alpha ) {
			hex += ToByte( color.a ).ToString( "X2" );
		}
		return hex;
	}

	static int ToByte( float channel ) {
		return Mathf.Clamp( Mathf.RoundToInt( channel * 255f ), 0, 255 );
	}

	/// <summary>
	/// A copy of the template under parent, with the template's name and local transform. It is
	/// as active as the template.
	/// </summary>
	public static GameObject CreateChild( GameObject template, GameObject parent ) {
		GameObject child = (GameObject)Object.Instantiate( template );
		child.name = template.name;
		child.transform.parent = parent.transform;
		child.transform.localPosition = template.transform.localPosition;
		child.transform.localRotation = template.transform.localRotation;
		child.transform.localScale = template.transform.localScale;
		return child;
	}

	/// <summary>
	/// Multiplies a sphere's radius or a box's size by factor.
	/// </summary>
	public static void ScaleCollider( Collider collider, float factor ) {
		if( collider is SphereCollider ) {
			( (SphereCollider)collider ).radius *= factor;
		} else if( collider is BoxCollider ) {
			( (BoxCollider)collider ).size *= factor;
		}
	}
}
