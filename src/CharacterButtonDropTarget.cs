/*
 * Lets any UI object accept dropped CharacterButtons through a delegate that returns whether the
 * drop was handled.
 */
using UnityEngine;

public class CharacterButtonDropTarget : MonoBehaviour
{
	public delegate bool DroppedHandler( CharacterButton button );

	public DroppedHandler onDropped;
}
