// Stand-in for the 2D Toolkit (tk2d) sprite library: a sprite and its collection, blank
// placeholders that draw nothing.
using UnityEngine;

public class tk2dSpriteCollectionData : Object {}

public class tk2dSprite : MonoBehaviour {
	public tk2dSpriteCollectionData Collection;
	public int spriteId;
	public Color color = Color.white;
}
