/*
 * Lets a particle effect die out: after lifeTime seconds, or when Deactivate is called, child
 * systems stop emitting and the object waits until their particles are gone. It then sends
 * MarkAsComplete upwards and destroys itself. A negative lifeTime disables the timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
	
public class ParticleSystemDestroyer : MonoBehaviour {
	protected List<ParticleSystem> _particles;
	protected float _startTime;
	public float lifeTime;
	protected bool _activated;
	
	void Start () {
		_particles = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>(true));
		_startTime = Time.time;
		_activated = true;
	}
	
	void LateUpdate () {
		if (_activated && lifeTime >= 0 && Time.time > _startTime + lifeTime) {
			Deactivate();
		}
	}
	
	public void Deactivate() {
		if (_activated) {
			_activated = false;
			StartCoroutine(_DeactivateAndDestroy());
		}
	}
	
	protected IEnumerator _DeactivateAndDestroy() {
		foreach (ParticleSystem particle in _particles) {
			particle.enableEmission = false;
		}
			
		// Only the last system is checked each frame and dropped once empty, so at most one system
		// is removed per frame.
		while (_particles.Count > 0)
		{
			if (_particles[_particles.Count - 1].particleCount == 0)
			{
				_particles.RemoveAt(_particles.Count - 1);
			}
			yield return 0;
		}
		
		SendMessageUpwards("MarkAsComplete", SendMessageOptions.DontRequireReceiver);
		Destroy(gameObject);
	}
	
	/// <summary>
	/// An object that already has the component is left unchanged, including its lifeTime.
	/// </summary>
	public static void DeactivateAfter(GameObject target, float time) {
		if(target.GetComponent<ParticleSystemDestroyer>() == null) {
			ParticleSystemDestroyer script = target.AddComponent<ParticleSystemDestroyer>();
			script.lifeTime = time;
		}
	}
}
