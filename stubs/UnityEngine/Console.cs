// Stand-in for the Unity 4 engine (headless): the console, which stands in for the screen, the
// mouse and the keyboard. Typed commands, one a line, drive the game; standard output is its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace UnityEngine {
	public static partial class Engine {
		const string HELP = @"Commands:
  help                 this list
  wait [SECONDS]       let the game run (1 second if none is given)
  look                 print the text of every label on screen, with its object's path
  click NAME           click an interface object
  drag NAME TARGET     drag an interface object onto another
  key KEYCODE          press and release a key (Escape, T, Tab, F1, R, G...)
  type TEXT            type into the selected text input and submit it
  mouse X Y            move the mouse to a screen pixel (the screen is 1280x720, 0 0 bottom left)
  press, release [KEY] press or release the left mouse button, or a key (to hold it down)
  quit                 leave
NAME is an object's name or a path Parent/Child; NAME#2 takes the second match; quote names with spaces.";

		/// <summary>
		/// Reads commands until the input ends or says quit. While peers are connected the game
		/// keeps running in real time between commands.
		/// </summary>
		public static void RunConsole( TextReader input, TextWriter output ) {
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread( () => {
				string line;
				while( ( line = input.ReadLine() ) != null ) {
					lines.Add( line );
				}
				lines.CompleteAdding();
			} );
			reader.IsBackground = true;
			reader.Start();
			while( true ) {
				string line;
				if( lines.TryTake( out line, Network.IsActive() ? 0 : 50 ) ) {
					if( !Execute( line, output ) ) {
						return;
					}
				} else if( lines.IsCompleted ) {
					return;
				} else if( Network.IsActive() ) {
					PacedStep();
				}
			}
		}

		/// <summary>
		/// Runs one console command; false when it asks to quit.
		/// </summary>
		public static bool Execute( string line, TextWriter output ) {
			List<string> words = Split( line );
			if( words.Count == 0 ) {
				return true;
			}
			string rest = line.Trim().Substring( words[ 0 ].Length ).Trim();
			float x, y;
			switch( words[ 0 ].ToLowerInvariant() ) {
				case "help":
					output.WriteLine( HELP );
					break;
				case "quit":
				case "exit":
					return false;
				case "wait":
					Run( words.Count > 1 && float.TryParse( words[ 1 ], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x ) ? x : 1f );
					break;
				case "look":
					Look( output );
					break;
				case "click":
					if( words.Count < 2 ) {
						output.WriteLine( "Usage: click NAME" );
					} else {
						Click( Require( words[ 1 ], output ) );
					}
					break;
				case "drag":
					if( words.Count < 3 ) {
						output.WriteLine( "Usage: drag NAME TARGET" );
					} else {
						Drag( Require( words[ 1 ], output ), Require( words[ 2 ], output ) );
					}
					break;
				case "key":
					KeyCode key = words.Count > 1 ? Input.KeyFromName( words[ 1 ] ) : KeyCode.None;
					if( key == KeyCode.None ) {
						output.WriteLine( "Unknown key: " + rest );
					} else {
						Tap( key );
					}
					break;
				case "type":
					if( !Type( rest ) ) {
						output.WriteLine( "No text input is selected." );
					}
					break;
				case "mouse":
					if( words.Count < 3 || !float.TryParse( words[ 1 ], out x ) || !float.TryParse( words[ 2 ], out y ) ) {
						output.WriteLine( "Usage: mouse X Y" );
					} else {
						SetMouse( x, y );
						PacedStep();
					}
					break;
				case "press":
					PressKey( words.Count > 1 ? Input.KeyFromName( words[ 1 ] ) : KeyCode.Mouse0 );
					PacedStep();
					break;
				case "release":
					ReleaseKey( words.Count > 1 ? Input.KeyFromName( words[ 1 ] ) : KeyCode.Mouse0 );
					PacedStep();
					break;
				default:
					output.WriteLine( "Unknown command: " + words[ 0 ] + " (try help)" );
					break;
			}
			output.Flush();
			return true;
		}

		static List<string> Split( string line ) {
			List<string> words = new List<string>();
			StringBuilder word = null;
			bool quoted = false;
			foreach( char c in line ) {
				if( c == '"' ) {
					quoted = !quoted;
					word = word ?? new StringBuilder();
				} else if( char.IsWhiteSpace( c ) && !quoted ) {
					if( word != null ) {
						words.Add( word.ToString() );
						word = null;
					}
				} else {
					word = ( word ?? new StringBuilder() ).Append( c );
				}
			}
			if( word != null ) {
				words.Add( word.ToString() );
			}
			return words;
		}

		static GameObject Require( string name, TextWriter output ) {
			GameObject go = Find( name );
			if( go == null ) {
				output.WriteLine( "Nothing on screen is called " + name );
			}
			return go;
		}

		/// <summary>
		/// The active scene object called NAME, or at the end of the path Parent/Child; NAME#n takes
		/// the n-th match in scene order.
		/// </summary>
		public static GameObject Find( string name ) {
			int index = 1;
			int hash = name.LastIndexOf( '#' );
			if( hash > 0 && int.TryParse( name.Substring( hash + 1 ), out index ) ) {
				name = name.Substring( 0, hash );
			} else {
				index = 1;
			}
			foreach( GameObject go in SceneObjects() ) {
				if( go.activeInHierarchy && MatchesPath( go, name ) && --index == 0 ) {
					return go;
				}
			}
			return null;
		}

		internal static bool MatchesPath( GameObject go, string path ) {
			string[] parts = path.Split( '/' );
			Transform t = go.transform;
			for( int i = parts.Length - 1; i >= 0; i-- ) {
				if( t == null || t.gameObject.name != parts[ i ] ) {
					return false;
				}
				t = t.parent;
			}
			return true;
		}

		static string PathOf( GameObject go ) {
			string path = go.name;
			for( Transform t = go.transform.parent; t != null; t = t.parent ) {
				path = t.gameObject.name + "/" + path;
			}
			return path;
		}

		/// <summary>
		/// Prints every active label's text with its object's path.
		/// </summary>
		public static void Look( TextWriter output ) {
			foreach( GameObject go in SceneObjects() ) {
				if( !go.activeInHierarchy ) {
					continue;
				}
				foreach( UILabel label in go.GetComponents<UILabel>() ) {
					if( label.enabled && !string.IsNullOrEmpty( label.text ) ) {
						output.WriteLine( PathOf( go ) + ": " + label.text );
					}
				}
			}
		}

		/// <summary>
		/// An interface click: press, release and OnClick on the object, hovered meanwhile.
		/// </summary>
		public static void Click( GameObject go ) {
			if( go == null ) {
				return;
			}
			UICamera.hoveredObject = go;
			Send( go, "OnPress", true );
			Send( go, "OnPress", false );
			if( go ) {
				Send( go, "OnClick", null );
			}
			UICamera.hoveredObject = null;
			PacedStep();
		}

		/// <summary>
		/// Presses on the object, drags it while hovering the target, and releases it there.
		/// </summary>
		public static void Drag( GameObject go, GameObject target ) {
			if( go == null || target == null ) {
				return;
			}
			UICamera.hoveredObject = go;
			UICamera.currentTouch.pos = Input.mousePosition;
			Send( go, "OnPress", true );
			PacedStep();
			UICamera.hoveredObject = target;
			Camera cam = UICamera.currentCamera;
			if( cam != null ) {
				UICamera.currentTouch.pos = cam.WorldToScreenPoint( target.transform.position );
			}
			Send( go, "OnDrag", new Vector2( 1, 1 ) );
			PacedStep();
			UICamera.hoveredObject = target;
			Send( go, "OnPress", false );
			UICamera.hoveredObject = null;
			PacedStep();
		}

		/// <summary>
		/// A key pressed for one frame and released the next.
		/// </summary>
		public static void Tap( KeyCode key ) {
			PressKey( key );
			PacedStep();
			ReleaseKey( key );
			PacedStep();
		}

		/// <summary>
		/// Types the text into the selected input and submits it.
		/// </summary>
		public static bool Type( string text ) {
			foreach( GameObject go in SceneObjects() ) {
				UIInput field = go.GetComponent<UIInput>();
				if( field != null && field.selected && go.activeInHierarchy ) {
					field.text = text;
					field.Submit();
					PacedStep();
					return true;
				}
			}
			return false;
		}
	}
}
