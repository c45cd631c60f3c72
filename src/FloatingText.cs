using UnityEngine;

/// <summary>
/// Text that drifts away from where it appears, fades over its life and then removes itself.
/// </summary>
public class FloatingText : MonoBehaviour {
	public Vector3 velocity;
	public UILabel label;
	public float lifeTime = 1f;
	/// <summary>
	/// Pull on the velocity per second; 0 for text that floats.
	/// </summary>
	public float gravity = 0f;
	
	protected float _age;
	
	public void Initialize( string text ) {
		label.text = text;
	}
	
	void Update() {
		_age += Time.deltaTime;
		velocity.y -= gravity * Time.deltaTime;
		transform.position += velocity * Time.deltaTime;
		label.alpha = 1f - Mathf.Clamp01( _age / lifeTime );
		
		if( _age >= lifeTime ) {
			Destroy( gameObject );
		}
	}
}
