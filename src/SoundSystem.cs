/*
 * Keeps a single persistent SoundSystem. GetInstance finds an existing one or instantiates the
 * prefab, then initializes it, while Awake and Start destroy any other copy. PlaySound runs one
 * coroutine per call, which stops any tracked source of the same clip, plays a new non-3D source,
 * and deletes it once the clip has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundSystem : MonoBehaviour {
	protected	static		SoundSystem					_instance;
	protected Dictionary<AudioClip,AudioSource> _playingSounds;

	public	bool									musicMuted;

	public static SoundSystem GetInstance() {
		if(_instance == null) {
			_instance = FindObjectOfType(typeof(SoundSystem)) as SoundSystem;
			if(_instance == null) {
				GameObject prefab = Instantiate(Resources.Load("Sound System")) as GameObject;
				_instance = prefab.GetComponent<SoundSystem>();
			}
			_instance.Initialize();
		}

		return _instance;
	}

	public void Start() {
		if(this != GetInstance()) {
			DestroyImmediate(gameObject);
			return;
		}
	}

	public void Initialize() {
		//  Set up audio settings.
		Debug.Log("Initializing Sound System");
		AudioListener.volume = 0.5f;

		_playingSounds = new Dictionary<AudioClip, AudioSource>();

		//  Put ourselves on both maps to stop music from dying.
		DontDestroyOnLoad(gameObject);
	}

	void Awake() {
		if(this != GetInstance()) {
			DestroyImmediate(gameObject);
			return;
		}
	}

	public void PlaySound(AudioClip clip) {
		if(clip != null)
			StartCoroutine(_PlaySound(clip));
	}

	protected IEnumerator _PlaySound(AudioClip clip) {
		if(_playingSounds.ContainsKey(clip)) {
			_playingSounds[clip].Stop();
		}

		GameObject new_object = new GameObject("Sound " + clip.name);
		DontDestroyOnLoad(new_object);
		AudioSource source = new_object.AddComponent<AudioSource>();
		_playingSounds[clip] = source;

		source.clip = clip;
		source.panLevel = 0f; //  Disable 3D mode
		source.dopplerLevel = 0f; //  Remove doppler
		source.Play();

		// Real time is used, so changing the time scale does not stretch the wait.
		float end_time = Time.realtimeSinceStartup + clip.length;
		while(Time.realtimeSinceStartup < end_time) {
			yield return 0;
		}

		// If a later call for this clip replaced the entry, the entry is left alone so the newer
		// source stays tracked.
		if(_playingSounds[clip] == source) {
			_playingSounds.Remove(clip);
		}
		
		Destroy(new_object);
	}
}
