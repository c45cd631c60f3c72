// Stand-in for the Unity 4 engine (headless): time, screen, camera, rendering and audio (which
// draw and play nothing), particles, saved settings, the log, resources, levels and input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public class YieldInstruction {}

	public sealed class Coroutine : YieldInstruction {
		internal System.Collections.IEnumerator _routine;
		internal MonoBehaviour _owner;
		internal bool _done;
		internal object _waitingOn;
		internal double _resumeTime;
		internal long _resumeFrame;
		internal List<Coroutine> _waiters = new List<Coroutine>();
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float _seconds;

		public WaitForSeconds( float seconds ) {
			_seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction {}

	public static class Time {
		public static float time { get { return (float)Engine._time; } }
		/// <summary>
		/// Both are the fixed FRAME_TIME here, whereas in Unity deltaTime is the measured length of
		/// each real frame.
		/// </summary>
		public static float deltaTime { get { return Engine.FRAME_TIME; } }
		public static float fixedDeltaTime { get { return Engine.FRAME_TIME; } }
		public static int frameCount { get { return (int)Engine._frame; } }
		public static float realtimeSinceStartup { get { return (float)Engine._clock.Elapsed.TotalSeconds; } }
	}

	public static class Screen {
		/// <summary>
		/// A fixed 1280 by 720 here, where Unity reports the real window or display size;
		/// Camera.aspect and the screen mapping below rest on these values.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public enum TransparencySortMode { Default, Perspective, Orthographic }

	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public TransparencySortMode transparencySortMode;

		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>
		/// The first enabled camera tagged "MainCamera".
		/// </summary>
		public static Camera main {
			get {
				foreach( GameObject go in Engine.SceneObjects() ) {
					if( go.tag == "MainCamera" && go.activeInHierarchy ) {
						Camera cam = go.GetComponent<Camera>();
						if( cam != null && cam.enabled ) {
							return cam;
						}
					}
				}
				return null;
			}
		}

		float TanHalf() {
			return (float)Math.Tan( fieldOfView * Mathf.Deg2Rad / 2 );
		}

		/// <summary>
		/// A perspective ray through a pixel (0,0 is the bottom left).
		/// </summary>
		public Ray ScreenPointToRay( Vector3 pos ) {
			float nx = 2f * pos.x / Screen.width - 1f, ny = 2f * pos.y / Screen.height - 1f;
			Vector3 local = new Vector3( nx * TanHalf() * aspect, ny * TanHalf(), 1f );
			Vector3 direction = ( transform.rotation * local ).normalized;
			return new Ray( transform.position + direction * nearClipPlane, direction );
		}

		/// <summary>
		/// The pixel where a world point shows, with its depth in z.
		/// </summary>
		public Vector3 WorldToScreenPoint( Vector3 position ) {
			Vector3 local = Quaternion.Inverse( transform.rotation ) * ( position - transform.position );
			float x = ( local.x / ( local.z * TanHalf() * aspect ) + 1f ) / 2f * Screen.width;
			float y = ( local.y / ( local.z * TanHalf() ) + 1f ) / 2f * Screen.height;
			return new Vector3( x, y, local.z );
		}
	}

	public class Material : Object {
		public int renderQueue = 2000;
		public Dictionary<string, Color> _colors = new Dictionary<string, Color>();

		public Material() {}

		public Material( Material source ) {
			name = source.name;
			renderQueue = source.renderQueue;
			_colors = new Dictionary<string, Color>( source._colors );
		}

		public Color color { get { return GetColor( "_Color" ); } set { SetColor( "_Color", value ); } }

		public Color GetColor( string property ) {
			Color c;
			return _colors.TryGetValue( property, out c ) ? c : Color.white;
		}

		public void SetColor( string property, Color c ) {
			_colors[ property ] = c;
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		[NonSerialized] Material _material;

		/// <summary>
		/// This renderer's own copy of its shared material, made on first use.
		/// </summary>
		public Material material {
			get {
				if( _material == null ) {
					_material = sharedMaterial != null ? new Material( sharedMaterial ) : new Material();
				}
				return _material;
			}
			set { _material = value; }
		}
	}

	public class AudioClip : Object {
		[NonSerialized] float _length;

		public float length { get { return _length; } }

		public static AudioClip Create( string name, int length_samples, int channels, int frequency, bool _3D, bool stream ) {
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip._length = (float)length_samples / frequency;
			return clip;
		}
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;
		public bool mute;
		public float volume = 1f;
		public float panLevel = 1f;
		public float dopplerLevel = 1f;
		[NonSerialized] bool _playing;

		public bool isPlaying { get { return _playing; } }

		/// <summary>
		/// Nothing is played: isPlaying stays true from Play until Stop, even for a clip that does
		/// not loop, whereas in Unity it turns false when such a clip ends.
		/// </summary>
		public void Play() {
			_playing = clip != null;
		}

		public void Stop() {
			_playing = false;
		}
	}

	public static class AudioListener {
		public static float volume = 1f;
	}

	/// <summary>
	/// Emits nothing: it never holds a particle.
	/// </summary>
	public class ParticleSystem : Component {
		public bool enableEmission = true;
		public int particleCount { get { return 0; } }
	}

	/// <summary>
	/// Integer settings kept in a text file, written at once on every change.
	/// </summary>
	public static class PlayerPrefs {
		static Dictionary<string, int> _values;

		static Dictionary<string, int> Values() {
			if( _values == null ) {
				_values = new Dictionary<string, int>();
				if( File.Exists( Engine.prefsPath ) ) {
					foreach( string line in File.ReadAllLines( Engine.prefsPath ) ) {
						int split = line.LastIndexOf( '=' );
						int value;
						if( split > 0 && int.TryParse( line.Substring( split + 1 ), NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) ) {
							_values[ line.Substring( 0, split ) ] = value;
						}
					}
				}
			}
			return _values;
		}

		internal static void Reload() {
			_values = null;
		}

		public static int GetInt( string key, int default_value = 0 ) {
			int value;
			return Values().TryGetValue( key, out value ) ? value : default_value;
		}

		/// <summary>
		/// Unity keeps settings in the platform's own store and writes them at quit or on
		/// PlayerPrefs.Save; this stub rewrites the whole file on every call.
		/// </summary>
		public static void SetInt( string key, int value ) {
			Values()[ key ] = value;
			List<string> lines = new List<string>();
			foreach( KeyValuePair<string, int> pair in _values ) {
				lines.Add( pair.Key + "=" + pair.Value.ToString( CultureInfo.InvariantCulture ) );
			}
			Directory.CreateDirectory( Path.GetDirectoryName( Path.GetFullPath( Engine.prefsPath ) ) );
			File.WriteAllLines( Engine.prefsPath, lines );
		}
	}

	/// <summary>
	/// The log goes to standard error, so that standard output stays the console's.
	/// </summary>
	public static class Debug {
		public static void Log( object message ) {
			Console.Error.WriteLine( message );
		}

		public static void LogError( object message ) {
			Console.Error.WriteLine( "ERROR: " + message );
		}
	}

	public static class Resources {
		public static Object Load( string path ) {
			Object asset;
			return Engine._resources.TryGetValue( path, out asset ) ? asset : null;
		}
	}

	public static class Application {
		public static int loadedLevel { get { return Engine._levelNames.IndexOf( Engine._loadedLevel ); } }
		public static string loadedLevelName { get { return Engine._loadedLevel; } }

		/// <summary>
		/// Loads the level at the end of the frame.
		/// </summary>
		public static void LoadLevel( string name ) {
			Engine._pendingLevel = name;
		}

		public static void LoadLevel( int index ) {
			Engine._pendingLevel = Engine._levelNames[ index ];
		}

		/// <summary>
		/// Prints the URL to standard output instead of opening it in a browser as Unity does.
		/// </summary>
		public static void OpenURL( string url ) {
			Console.Out.WriteLine( "Opening URL: " + url );
		}
	}

	public enum KeyCode {
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Mouse0 = 323, Mouse1, Mouse2
	}

	/// <summary>
	/// Keys and mouse buttons as the host (the console or a test) sets them: a press is down for
	/// one frame and held until released.
	/// </summary>
	public static class Input {
		internal static HashSet<KeyCode> _held = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> _down = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> _up = new HashSet<KeyCode>();
		public static Vector3 mousePosition;

		public static bool GetKey( KeyCode key ) { return _held.Contains( key ); }
		public static bool GetKeyDown( KeyCode key ) { return _down.Contains( key ); }
		public static bool GetKeyUp( KeyCode key ) { return _up.Contains( key ); }
		/// <summary>
		/// An unknown name gives KeyCode.None and so false here, while Unity throws an
		/// ArgumentException for it.
		/// </summary>
		public static bool GetKeyDown( string name ) { return GetKeyDown( KeyFromName( name ) ); }
		public static bool GetMouseButton( int button ) { return GetKey( KeyCode.Mouse0 + button ); }
		public static bool GetMouseButtonDown( int button ) { return GetKeyDown( KeyCode.Mouse0 + button ); }
		public static bool GetMouseButtonUp( int button ) { return GetKeyUp( KeyCode.Mouse0 + button ); }

		internal static KeyCode KeyFromName( string name ) {
			KeyCode key;
			if( name.Length == 1 && char.IsDigit( name[ 0 ] ) ) {
				return KeyCode.Alpha0 + ( name[ 0 ] - '0' );
			}
			return Enum.TryParse( name.Replace( " ", string.Empty ), true, out key ) ? key : KeyCode.None;
		}
	}
}
