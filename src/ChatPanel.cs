using UnityEngine;

/// <summary>
/// The game's chat window; the game opens and closes it by its object's active state.
/// </summary>
public class ChatPanel : MonoBehaviour {
}
