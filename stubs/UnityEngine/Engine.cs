// Stand-in for the Unity 4 engine (headless): the host side. Not Unity API: the start, the console
// and the tests drive the engine through this class. It keeps the scene, runs frames (messages,
// coroutines, physics), copies objects, destroys them and loads levels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine {
	public static partial class Engine {
		public const float FRAME_TIME = 0.02f;
		internal static double _time;
		internal static long _frame;
		internal static Stopwatch _clock = Stopwatch.StartNew();
		internal static Dictionary<string, Object> _resources = new Dictionary<string, Object>();
		internal static Dictionary<string, Action> _levels = new Dictionary<string, Action>();
		internal static List<string> _levelNames = new List<string>();
		internal static string _loadedLevel = string.Empty;
		internal static string _pendingLevel;

		/// <summary>
		/// Where PlayerPrefs keeps its file.
		/// </summary>
		public static string prefsPath = System.IO.Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create ), "unity-stand-in", "PlayerPrefs.txt" );

		static List<GameObject> _scene = new List<GameObject>();
		static long _nextOrder;
		static List<Coroutine> _coroutines = new List<Coroutine>();
		static List<(Object, double)> _doomed = new List<(Object, double)>();
		static List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
		static int _holdAwake;
		static bool _buildingAsset;
		static HashSet<KeyCode> _pressNext = new HashSet<KeyCode>(), _releaseNext = new HashSet<KeyCode>();

		public static void AddLevel( string name, Action build ) {
			if( !_levels.ContainsKey( name ) ) {
				_levelNames.Add( name );
			}
			_levels[ name ] = build;
		}

		public static void AddResource( string path, Object asset ) {
			_resources[ path ] = asset;
		}

		/// <summary>
		/// Builds an asset (a prefab, a piece of game data): it is kept out of the scene and gets no
		/// messages; Instantiate makes scene copies of it.
		/// </summary>
		public static T Asset<T>( Func<T> build ) where T : Object {
			bool was_building = _buildingAsset;
			_buildingAsset = true;
			try {
				return build();
			} finally {
				_buildingAsset = was_building;
			}
		}

		/// <summary>
		/// Destroys the scene and every engine state, for a fresh start; levels and resources stay.
		/// </summary>
		public static void Reset() {
			foreach( GameObject go in _scene.ToArray() ) {
				if( go.transform.parent == null ) {
					DestroyNow( go );
				}
			}
			_scene.Clear();
			_coroutines.Clear();
			_doomed.Clear();
			_pendingAwake.Clear();
			_holdAwake = 0;
			_pendingLevel = null;
			_loadedLevel = string.Empty;
			_time = 0;
			_frame = 0;
			Input._held.Clear();
			Input._down.Clear();
			Input._up.Clear();
			_pressNext.Clear();
			_releaseNext.Clear();
			Input.mousePosition = Vector3.zero;
			Random._generator = new System.Random( 0 );
			PlayerPrefs.Reload();
			Physics.Reset();
			Network.Shutdown();
		}

		internal static void Register( GameObject go ) {
			go._order = _nextOrder++;
			if( _buildingAsset ) {
				go._isAsset = true;
			} else {
				_scene.Add( go );
			}
		}

		/// <summary>
		/// Every live scene object, in the order they were made.
		/// </summary>
		internal static List<GameObject> SceneObjects() {
			_scene.RemoveAll( go => go._destroyed );
			return new List<GameObject>( _scene );
		}

		/* Input, as the console or a test gives it: each takes effect on the next frame. */

		public static void PressKey( KeyCode key ) {
			_pressNext.Add( key );
		}

		public static void ReleaseKey( KeyCode key ) {
			_releaseNext.Add( key );
		}

		public static void SetMouse( float x, float y ) {
			Input.mousePosition = new Vector3( x, y, 0 );
		}

		/* Frames */

		/// <summary>
		/// Runs one frame: network, Start, FixedUpdate with triggers, Update with coroutines,
		/// LateUpdate, then destruction and level loading at its end.
		/// </summary>
		public static void Step() {
			_frame++;
			_time += FRAME_TIME;
			Input._down.Clear();
			Input._up.Clear();
			foreach( KeyCode key in _pressNext ) {
				Input._down.Add( key );
				Input._held.Add( key );
			}
			foreach( KeyCode key in _releaseNext ) {
				Input._up.Add( key );
				Input._held.Remove( key );
			}
			_pressNext.Clear();
			_releaseNext.Clear();

			Network.Poll();
			foreach( MonoBehaviour mb in Behaviours() ) {
				if( !mb._started && mb._awoken && IsRunning( mb ) ) {
					mb._started = true;
					Call( mb, "Start" );
				}
			}
			CallAll( "FixedUpdate" );
			Physics.SendTriggers();
			ResumeCoroutines( true );
			CallAll( "Update" );
			ResumeCoroutines( false );
			CallAll( "LateUpdate" );
			EndFrame();
		}

		/// <summary>
		/// Runs frames for that much game time.
		/// </summary>
		public static void Run( float seconds ) {
			long frames = (long)Math.Round( seconds / FRAME_TIME );
			for( long i = 0; i < frames; i++ ) {
				PacedStep();
			}
		}

		/// <summary>
		/// While peers are connected, a frame takes its real time, so that processes keep pace.
		/// </summary>
		internal static void PacedStep() {
			double start = _clock.Elapsed.TotalSeconds;
			Step();
			if( Network.IsActive() ) {
				double left = FRAME_TIME - ( _clock.Elapsed.TotalSeconds - start );
				if( left > 0 ) {
					System.Threading.Thread.Sleep( TimeSpan.FromSeconds( left ) );
				}
			}
		}

		static void EndFrame() {
			for( int i = 0; i < _doomed.Count; i++ ) {
				if( _doomed[ i ].Item2 <= _time + 1e-6 ) {
					Object target = _doomed[ i ].Item1;
					_doomed.RemoveAt( i );
					i--;
					DestroyNow( target );
				}
			}
			if( _pendingLevel != null ) {
				string level = _pendingLevel;
				_pendingLevel = null;
				LoadLevelNow( level );
			}
		}

		static void LoadLevelNow( string level ) {
			foreach( GameObject go in SceneObjects() ) {
				if( go.transform.parent == null && !go._keepOnLoad ) {
					DestroyNow( go );
				}
			}
			_loadedLevel = level;
			_holdAwake++;
			try {
				_levels[ level ]();
			} finally {
				_holdAwake--;
				FlushAwake();
			}
		}

		static List<MonoBehaviour> Behaviours() {
			List<MonoBehaviour> result = new List<MonoBehaviour>();
			foreach( GameObject go in SceneObjects() ) {
				foreach( Component c in go._components ) {
					if( c is MonoBehaviour mb ) {
						result.Add( mb );
					}
				}
			}
			return result;
		}

		static bool IsRunning( MonoBehaviour mb ) {
			return !mb._destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		static void CallAll( string message ) {
			foreach( MonoBehaviour mb in Behaviours() ) {
				if( mb._started && IsRunning( mb ) ) {
					Call( mb, message );
				}
			}
		}

		/* Messages */

		static Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod( Type type, string name ) {
			MethodInfo method;
			if( !_methods.TryGetValue( ( type, name ), out method ) ) {
				for( Type t = type; t != null && method == null; t = t.BaseType ) {
					foreach( MethodInfo m in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) ) {
						if( m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 ) {
							method = m;
							break;
						}
					}
				}
				_methods[ ( type, name ) ] = method;
			}
			return method;
		}

		/// <summary>
		/// Calls the message on one script, passing the value only where the method takes one.
		/// An exception is logged and the frame goes on, as in Unity.
		/// </summary>
		internal static bool Call( MonoBehaviour mb, string message, object value = null ) {
			MethodInfo method = FindMethod( mb.GetType(), message );
			if( method == null ) {
				return false;
			}
			object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
			object result = Guard( () => method.Invoke( mb, args ) );
			if( result is IEnumerator routine ) {
				StartCoroutine( mb, routine );
			}
			return true;
		}

		internal static object Guard( Func<object> action ) {
			try {
				return action();
			} catch( TargetInvocationException e ) {
				Debug.LogError( e.InnerException );
			} catch( Exception e ) {
				Debug.LogError( e );
			}
			return null;
		}

		/// <summary>
		/// Sends a message to every script of the object; true if one took it.
		/// </summary>
		internal static bool Send( GameObject go, string message, object value ) {
			bool received = false;
			foreach( Component c in go._components.ToArray() ) {
				if( c is MonoBehaviour mb && !mb._destroyed ) {
					received |= Call( mb, message, value );
				}
			}
			return received;
		}

		/// <summary>
		/// Sends an engine message (such as OnServerInitialized) to every active script.
		/// </summary>
		internal static void SendToAll( string message, object value = null ) {
			foreach( MonoBehaviour mb in Behaviours() ) {
				if( !mb._destroyed && mb.gameObject.activeInHierarchy ) {
					Call( mb, message, value );
				}
			}
		}

		/* Lifecycle */

		internal static void OnComponentAdded( Component c ) {
			if( c is MonoBehaviour mb && !c.gameObject._isAsset ) {
				_pendingAwake.Add( mb );
				FlushAwake();
			}
		}

		internal static void AwakeTree( GameObject go ) {
			foreach( MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>( true ) ) {
				if( !mb._awoken && !_pendingAwake.Contains( mb ) ) {
					_pendingAwake.Add( mb );
				}
			}
			FlushAwake();
		}

		/// <summary>
		/// Awake runs for the scripts of active objects once nothing holds it back (a level being
		/// built, an object being copied); the others wait until their object is activated.
		/// </summary>
		static void FlushAwake() {
			if( _holdAwake > 0 ) {
				return;
			}
			while( true ) {
				MonoBehaviour next = _pendingAwake.Find( mb => mb._destroyed || mb.gameObject.activeInHierarchy );
				if( ReferenceEquals( next, null ) ) {
					break;
				}
				_pendingAwake.Remove( next );
				if( !next._destroyed && !next._awoken ) {
					next._awoken = true;
					Call( next, "Awake" );
				}
			}
			_pendingAwake.RemoveAll( mb => mb._destroyed || mb._awoken );
		}

		/* Destruction */

		internal static void Destroy( Object obj, float delay ) {
			if( !ReferenceEquals( obj, null ) ) {
				_doomed.Add( ( obj, _time + delay ) );
			}
		}

		internal static void DestroyNow( Object obj ) {
			if( ReferenceEquals( obj, null ) || obj._destroyed ) {
				return;
			}
			if( obj is GameObject go ) {
				List<GameObject> tree = go.transform.Tree();
				foreach( GameObject member in tree ) {
					foreach( Component c in member._components.ToArray() ) {
						if( c is MonoBehaviour mb && mb._awoken ) {
							Call( mb, "OnDestroy" );
						}
					}
				}
				foreach( GameObject member in tree ) {
					foreach( Component c in member._components ) {
						Kill( c );
					}
					member._destroyed = true;
				}
				go.transform.SetParentRaw( null );
			} else if( obj is Component comp ) {
				if( comp is MonoBehaviour mb && mb._awoken ) {
					Call( mb, "OnDestroy" );
				}
				Kill( comp );
				comp.gameObject._components.Remove( comp );
			} else {
				obj._destroyed = true;
			}
		}

		static void Kill( Component c ) {
			c._destroyed = true;
			if( c is MonoBehaviour mb ) {
				StopCoroutines( mb );
			}
		}

		/* Coroutines */

		internal static Coroutine StartCoroutine( MonoBehaviour owner, IEnumerator routine ) {
			Coroutine co = new Coroutine();
			co._routine = routine;
			co._owner = owner;
			_coroutines.Add( co );
			Advance( co );
			return co;
		}

		internal static void StopCoroutines( MonoBehaviour owner ) {
			foreach( Coroutine co in _coroutines.ToArray() ) {
				if( co._owner == (object)owner ) {
					co._done = true;
					_coroutines.Remove( co );
				}
			}
		}

		/// <summary>
		/// Runs the coroutine to its next yield and files it by what it waits for.
		/// </summary>
		static void Advance( Coroutine co ) {
			while( true ) {
				bool more = false;
				try {
					more = co._routine.MoveNext();
				} catch( Exception e ) {
					Debug.LogError( e );
				}
				if( co._done ) {
					return;
				}
				if( !more ) {
					Finish( co );
					return;
				}
				object current = co._routine.Current;
				co._waitingOn = current;
				if( current is Coroutine inner ) {
					if( inner._done ) {
						continue;
					}
					inner._waiters.Add( co );
				} else if( current is WaitForSeconds wait ) {
					co._resumeTime = _time + wait._seconds;
				} else {
					co._resumeFrame = _frame;
				}
				return;
			}
		}

		static void Finish( Coroutine co ) {
			co._done = true;
			_coroutines.Remove( co );
			foreach( Coroutine waiter in co._waiters ) {
				if( !waiter._done && _coroutines.Contains( waiter ) ) {
					Advance( waiter );
				}
			}
			co._waiters.Clear();
		}

		static void ResumeCoroutines( bool fixed_step ) {
			foreach( Coroutine co in _coroutines.ToArray() ) {
				if( co._done || co._waitingOn is Coroutine ) {
					continue;
				}
				object wait = co._waitingOn;
				bool ready;
				if( wait is WaitForFixedUpdate ) {
					ready = fixed_step;
				} else if( fixed_step ) {
					ready = false;
				} else if( wait is WaitForSeconds ) {
					ready = _time >= co._resumeTime - 1e-6;
				} else if( wait is WWW www ) {
					ready = www.isDone;
				} else {
					ready = co._resumeFrame < _frame;
				}
				// A script of an asset may run a coroutine too (a bubble type's event runs another).
				if( ready && ( co._owner.gameObject._isAsset || co._owner.gameObject.activeInHierarchy ) ) {
					Advance( co );
				}
			}
		}

		/* Copies */

		/// <summary>
		/// Instantiate: copies the object's whole tree with its components. Public and
		/// [SerializeField] fields are copied as Unity serializes them: references into the copied
		/// tree point at the copies, lists and [Serializable] classes get copies of their own; the
		/// rest keep what the constructor gave them. Awake runs once the copy is whole.
		/// </summary>
		internal static Object Clone( Object original ) {
			GameObject source = original as GameObject ?? ( (Component)original ).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>( ReferenceEqualityComparer.Instance );
			_holdAwake++;
			GameObject copy;
			try {
				copy = CopyTree( source, null, map );
				foreach( KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>( map ) ) {
					if( pair.Key is Component ) {
						CopyFields( pair.Key, pair.Value, map );
					}
				}
				copy.name = source.name + "(Clone)";
			} finally {
				_holdAwake--;
			}
			FlushAwake();
			return (Object)map[ original ];
		}

		static GameObject CopyTree( GameObject source, Transform parent, Dictionary<object, object> map ) {
			GameObject copy = new GameObject( source.name );
			copy._activeSelf = source._activeSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.transform.SetParentRaw( parent );
			map[ source ] = copy;
			map[ source.transform ] = copy.transform;
			foreach( Component c in source._components ) {
				if( !( c is Transform ) ) {
					map[ c ] = copy.AddComponent( c.GetType() );
				}
			}
			foreach( Transform child in source.transform._children ) {
				CopyTree( child.gameObject, copy.transform, map );
			}
			return copy;
		}

		static bool IsCopied( FieldInfo field ) {
			return !field.IsStatic && !field.IsInitOnly && !field.IsDefined( typeof( NonSerializedAttribute ) ) && ( field.IsPublic || field.IsDefined( typeof( SerializeField ) ) ) && !typeof( Delegate ).IsAssignableFrom( field.FieldType );
		}

		static void CopyFields( object source, object target, Dictionary<object, object> map ) {
			for( Type t = source.GetType(); t != null && t != typeof( object ); t = t.BaseType ) {
				foreach( FieldInfo field in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) ) {
					if( IsCopied( field ) && IsSerializable( field.FieldType ) ) {
						field.SetValue( target, CopyValue( field.GetValue( source ), map ) );
					}
				}
			}
		}

		static bool IsSerializable( Type type ) {
			if( type.IsPrimitive || type.IsEnum || type == typeof( string ) || type.IsValueType || typeof( Object ).IsAssignableFrom( type ) ) {
				return true;
			}
			if( type.IsArray ) {
				return IsSerializable( type.GetElementType() );
			}
			if( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( List<> ) ) {
				return IsSerializable( type.GetGenericArguments()[ 0 ] );
			}
			return type.IsClass && type.IsDefined( typeof( SerializableAttribute ), false );
		}

		static object CopyValue( object value, Dictionary<object, object> map ) {
			if( value == null || value is string || value.GetType().IsValueType ) {
				return value;
			}
			if( value is Object obj ) {
				object mapped;
				return map.TryGetValue( obj, out mapped ) ? mapped : obj;
			}
			if( value is Array array ) {
				Array copy = Array.CreateInstance( array.GetType().GetElementType(), array.Length );
				for( int i = 0; i < array.Length; i++ ) {
					copy.SetValue( CopyValue( array.GetValue( i ), map ), i );
				}
				return copy;
			}
			if( value is IList list ) {
				IList copy = (IList)Activator.CreateInstance( value.GetType() );
				foreach( object item in list ) {
					copy.Add( CopyValue( item, map ) );
				}
				return copy;
			}
			object instance = Activator.CreateInstance( value.GetType(), true );
			CopyFields( value, instance, map );
			return instance;
		}
	}
}
