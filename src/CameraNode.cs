using UnityEngine;

/// <summary>
/// A named camera preset: the camera takes this object's position and rotation and this field of
/// view.
/// </summary>
public class CameraNode : MonoBehaviour {
	public float fov = 60f;
}
