using UnityEngine;

/// <summary>
/// Moves this object to where the mouse ray meets the z=0 plane.
/// </summary>
public class Cursor : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		float distance = 0;
		Plane plane = new Plane(new Vector3(0,0,-1), Vector3.zero);
		// If the ray misses the plane, distance stays 0 and the object sits at the ray origin.
		plane.Raycast(ray, out distance);
		transform.position = ray.origin + ray.direction * distance;
	}
}
