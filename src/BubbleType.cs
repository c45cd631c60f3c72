// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BubbleType : MonoBehaviour {
	public float radius = 1f;
	public bool persist;
	public AudioClip fireSound;
	public AudioClip bounceSound;
	public AudioClip connectSound;
	public List<BubbleEvent> bubbleEvents;
	public List<AbsorbEvent> absorbEvents;
	public List<AbsorbEvent> directAbsorbEvents;
	public GameObject GetModelPrefab( Element element ) { return null; }
}
