using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A kind of bubble: its size, look, sounds, the events it runs when it sticks and what it gives
/// when it is absorbed.
/// </summary>
public class BubbleType : MonoBehaviour {
	/// <summary>
	/// Scales the bubble's sphere collider.
	/// </summary>
	public float radius = 1f;
	/// <summary>
	/// Keeps the type after its events instead of turning into the base type.
	/// </summary>
	public bool persist;
	public AudioClip fireSound;
	public AudioClip bounceSound;
	public AudioClip connectSound;
	public List< BubbleEvent > bubbleEvents = new List< BubbleEvent >();
	public List< AbsorbEvent > absorbEvents = new List< AbsorbEvent >();
	/// <summary>
	/// Used instead of absorbEvents on a direct hit, when there are any.
	/// </summary>
	public List< AbsorbEvent > directAbsorbEvents = new List< AbsorbEvent >();
	/// <summary>
	/// The model; its root carries a BubbleSprite.
	/// </summary>
	public GameObject modelPrefab;

	public GameObject GetModelPrefab( Element element ) {
		return modelPrefab;
	}
}
