using UnityEngine;

/// <summary>
/// The big message text of the game screen; the game hides it when it starts.
/// </summary>
public class ShowMessageText : MonoBehaviour {
}
