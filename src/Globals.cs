/*
 * A singleton that persists across scenes and holds shared data and settings: monsters, teams,
 * elements, colors, sounds and debug switches. GetInstance finds a Globals in the scene or
 * instantiates the "Globals" resource. It then calls Initialize once, which keeps the object
 * across loads, creates other singletons, loads the music-mute preference and starts metrics.
 * Start destroys any extra Globals a later scene brings. The class also handles the mute toggle,
 * screen-block checks and the F1 shortcut.
 */
using UnityEngine;
using System.Collections.Generic;

public class Globals : MonoBehaviour
{
	protected static Globals _instance;
	
	public List<MonsterData> monsters;

	public int buildNumber;
	public string buildTime = string.Empty;

	public bool debug;

	// Options:
	[System.Serializable]
	public class DebugFeatures
	{
		public bool freePowers;
		public bool ai;
		/// <summary>
		/// Defaults to 100.
		/// </summary>
		public float aiSkillOverride = 100.0f;
	}

	public DebugFeatures debugFeatures;

	// Colors:
	public Color mainUIColor;
	public Color errorColor;
	public Color grayColor;

	// Audio clips:
	public AudioClip acceptSound;
	public AudioClip cancelSound;
	public AudioClip errorSound;

	public AudioClip dragDownSound;
	public AudioClip dragReleaseSound;
	public AudioClip dragStartSound;
	public AudioClip buttonPressSound;
	public AudioClip chatSound;

	// Music Mute button:
	public UISlicedSprite muteButtonBackground;

	public Color onColor;
	public Color offColor;

	// Teams
	public List<TeamData> teams;

	// Debug helpers:
	public GameObject debugLocationPrefab;

	// Build label:
	public UILabel buildLabel;

	// Evolution ability:
	public Ability evolutionAbilityPrefab;

	// Elements:
	public List<Element> elements;
	
	public static Globals GetInstance()
	{
		if (_instance == null)
		{
			// The result is cached, so lookup and Initialize happen only on the first call.
			_instance = Object.FindObjectOfType(typeof(Globals)) as Globals;

			if (!_instance)
			{
				_instance = (Object.Instantiate(Resources.Load("Globals")) as GameObject).GetComponent<Globals>();
			}

			_instance.Initialize();

			return _instance;
		}
		else
			return _instance;
	}

	public void Initialize()
	{
		Debug.Log("Initialized Globals.");

		// The [RRGGBB]...[-] tags color single letters in the label.
		buildLabel.text = "[FF0000]P[-]uzzle [00FF00]M[-]onsters Build #" + GetInstance().buildNumber + " (" + GetInstance().buildTime + ")";

		DontDestroyOnLoad (gameObject);

		SoundSystem.GetInstance();

		// A missing preference reads as 0, so music starts unmuted.
		SoundSystem.GetInstance().musicMuted = PlayerPrefs.GetInt( "music_muted" ) == 1;

		MainServer.GetInstance();
		
		Monsterpedia.GetInstance();
		
		UpdateMuteButton();

		Debug.Log( "Initializing metrics." );
		
		Playtomic.Initialize( 0, "YOUR_PLAYTOMIC_GUID", "YOUR_PLAYTOMIC_API_KEY" );

		Playtomic.Log.View();
	}

	public void Start ()
	{
		// A second Globals loaded with a scene is not the cached instance and removes itself at
		// once.
		if( GetInstance() != this )
		{
			DestroyImmediate( gameObject );
			return;
		}
	}

	public void ShowContact()
	{
		Playtomic.Log.CustomMetric("Clicked", "Twitter Button");

		Application.OpenURL( "http://www.twitter.com/exampledev" );
	}

	public void ToggleMute()
	{
		SoundSystem.GetInstance().musicMuted = !SoundSystem.GetInstance().musicMuted;

		// Stored as 1 or 0 and read back in Initialize.
		PlayerPrefs.SetInt( "music_muted", SoundSystem.GetInstance().musicMuted ? 1 : 0 );

		UpdateMuteButton();
	}

	public void UpdateMuteButton()
	{
		if( SoundSystem.GetInstance().musicMuted == true )
		{
			muteButtonBackground.color = offColor;
		}
		else
		{
			muteButtonBackground.color = onColor;
		}
	}

	/// <summary>
	/// True while a popup or the Monsterpedia is open.
	/// </summary>
	public bool IsScreenBlocked()
	{
		if( PopupSystem.GetInstance().IsShowingPopup() )
		{
			return true;
		}

		if( Monsterpedia.GetInstance().IsOpen() )
		{
			return true;
		}

		return false;
	}

	public void Update()
	{
		// F1 is ignored in the UpdateCheck and Splash scenes.
		if( Application.loadedLevelName == "UpdateCheck" )
		{
			return;
		}

		if( Application.loadedLevelName == "Splash" )
		{
			return;
		}

		if( Input.GetKeyDown( KeyCode.F1  ) )
		{
			Monsterpedia.GetInstance().Open();
			return;
		}
	}
}
