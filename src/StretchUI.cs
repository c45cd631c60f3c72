/*
 * Scales this object to the screen's pixel width and height, reapplying only when either one
 * changes.
 */
using UnityEngine;

public class StretchUI : MonoBehaviour {
	protected Vector3 _screenSize;

	void Update() {
		if(_screenSize.x != Screen.width || _screenSize.y != Screen.height) {
			_screenSize.x = Screen.width;
			_screenSize.y = Screen.height;
			_screenSize.z = 1f;
			transform.localScale = _screenSize;
		}
	}
}
