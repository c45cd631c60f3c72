// Stand-in for the Unity 4 engine (headless): the object model. Object, Component, Behaviour,
// MonoBehaviour and GameObject, with Unity's null semantics, components, messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	[AttributeUsage( AttributeTargets.Field )] public class HideInInspector : Attribute {}
	[AttributeUsage( AttributeTargets.Field )] public class SerializeField : Attribute {}
	[AttributeUsage( AttributeTargets.Method )] public class RPC : Attribute {}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object {
		[NonSerialized] internal bool _destroyed;
		[NonSerialized] internal string _name = string.Empty;

		public virtual string name {
			get { return _name; }
			set { _name = value; }
		}

		static bool IsNull( Object o ) {
			return ReferenceEquals( o, null ) || o._destroyed;
		}

		public static implicit operator bool( Object o ) {
			return !IsNull( o );
		}

		public static bool operator ==( Object a, Object b ) {
			bool a_null = IsNull( a ), b_null = IsNull( b );
			if( a_null || b_null ) {
				return a_null && b_null;
			}
			return ReferenceEquals( a, b );
		}

		public static bool operator !=( Object a, Object b ) {
			return !( a == b );
		}

		public override bool Equals( object other ) {
			if( other == null ) {
				return IsNull( this );
			}
			return ReferenceEquals( this, other );
		}

		public override int GetHashCode() {
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode( this );
		}

		public override string ToString() {
			return name + " (" + GetType().FullName + ")";
		}

		public static Object Instantiate( Object original ) {
			return Engine.Clone( original );
		}

		public static void Destroy( Object obj ) {
			Engine.Destroy( obj, 0f );
		}

		public static void Destroy( Object obj, float delay ) {
			Engine.Destroy( obj, delay );
		}

		public static void DestroyImmediate( Object obj ) {
			Engine.DestroyNow( obj );
		}

		public static void DontDestroyOnLoad( Object obj ) {
			GameObject go = obj as GameObject ?? ( obj as Component )?.gameObject;
			if( go != null ) {
				go.transform.root.gameObject._keepOnLoad = true;
			}
		}

		public static Object FindObjectOfType( Type type ) {
			foreach( GameObject go in Engine.SceneObjects() ) {
				if( !go.activeInHierarchy ) {
					continue;
				}
				foreach( Component c in go._components ) {
					if( type.IsInstanceOfType( c ) ) {
						return c;
					}
				}
			}
			return null;
		}
	}

	public class Component : Object {
		[NonSerialized] internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }

		public T GetComponent<T>() where T : class { return _gameObject.GetComponent<T>(); }
		public Component GetComponent( Type type ) { return _gameObject.GetComponent( type ); }
		public T[] GetComponents<T>() where T : class { return _gameObject.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>( bool include_inactive = false ) where T : class { return _gameObject.GetComponentsInChildren<T>( include_inactive ); }
		public void SendMessage( string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver ) { _gameObject.SendMessage( method, value, options ); }
		public void SendMessage( string method, SendMessageOptions options ) { _gameObject.SendMessage( method, null, options ); }
		public void BroadcastMessage( string method, SendMessageOptions options ) { _gameObject.BroadcastMessage( method, null, options ); }
		public void SendMessageUpwards( string method, SendMessageOptions options ) { _gameObject.SendMessageUpwards( method, null, options ); }
	}

	public class Behaviour : Component {
		/// <summary>
		/// A plain field here, so setting it sends no OnEnable or OnDisable, unlike Unity's enabled
		/// property.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool _awoken;
		[NonSerialized] internal bool _started;

		public Coroutine StartCoroutine( IEnumerator routine ) {
			return Engine.StartCoroutine( this, routine );
		}

		public void StopAllCoroutines() {
			Engine.StopCoroutines( this );
		}
	}

	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> _components = new List<Component>();
		[NonSerialized] internal bool _activeSelf = true;
		[NonSerialized] internal bool _isAsset;
		[NonSerialized] internal bool _keepOnLoad;
		[NonSerialized] internal long _order;
		[NonSerialized] public Transform transform;
		public int layer;
		/// <summary>
		/// Any string is accepted here, while Unity throws when the tag is not defined in the
		/// project.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this( "New Game Object" ) {}

		public GameObject( string name ) {
			_name = name;
			transform = new Transform();
			transform._gameObject = this;
			_components.Add( transform );
			Engine.Register( this );
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy {
			get {
				if( _isAsset || _destroyed ) {
					return false;
				}
				for( Transform t = transform; t != null; t = t.parent ) {
					if( !t._gameObject._activeSelf ) {
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive( bool value ) {
			if( _activeSelf == value ) {
				return;
			}
			_activeSelf = value;
			if( value ) {
				Engine.AwakeTree( this );
			} else {
				// Deactivation only stops coroutines in this stub, including those of children
				// that were already inactive; no OnDisable is sent, unlike Unity.
				foreach( MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>( true ) ) {
					Engine.StopCoroutines( mb );
				}
			}
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent( typeof( T ) );
		}

		public Component AddComponent( Type type ) {
			Component c = (Component)Activator.CreateInstance( type, true );
			c._gameObject = this;
			_components.Add( c );
			Engine.OnComponentAdded( c );
			return c;
		}

		public T GetComponent<T>() where T : class {
			foreach( Component c in _components ) {
				if( c is T t && !c._destroyed ) {
					return t;
				}
			}
			return null;
		}

		public Component GetComponent( Type type ) {
			foreach( Component c in _components ) {
				if( type.IsInstanceOfType( c ) && !c._destroyed ) {
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() where T : class {
			List<T> found = new List<T>();
			foreach( Component c in _components ) {
				if( c is T t && !c._destroyed ) {
					found.Add( t );
				}
			}
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>( bool include_inactive = false ) where T : class {
			List<T> found = new List<T>();
			foreach( GameObject go in transform.Tree() ) {
				if( include_inactive || go.activeInHierarchy ) {
					found.AddRange( go.GetComponents<T>() );
				}
			}
			return found.ToArray();
		}

		public void SendMessage( string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver ) {
			if( !Engine.Send( this, method, value ) && options == SendMessageOptions.RequireReceiver ) {
				Debug.LogError( "SendMessage " + method + " has no receiver!" );
			}
		}

		public void BroadcastMessage( string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver ) {
			bool received = false;
			foreach( GameObject go in transform.Tree() ) {
				if( go.activeInHierarchy ) {
					received |= Engine.Send( go, method, value );
				}
			}
			if( !received && options == SendMessageOptions.RequireReceiver ) {
				Debug.LogError( "BroadcastMessage " + method + " has no receiver!" );
			}
		}

		public void SendMessageUpwards( string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver ) {
			bool received = false;
			for( Transform t = transform; t != null; t = t.parent ) {
				received |= Engine.Send( t.gameObject, method, value );
			}
			if( !received && options == SendMessageOptions.RequireReceiver ) {
				Debug.LogError( "SendMessageUpwards " + method + " has no receiver!" );
			}
		}

		/// <summary>
		/// Finds an active scene object by name, or by a path "Parent/Child" from a root.
		/// </summary>
		public static GameObject Find( string name ) {
			foreach( GameObject go in Engine.SceneObjects() ) {
				if( go.activeInHierarchy && Engine.MatchesPath( go, name ) ) {
					return go;
				}
			}
			return null;
		}
	}
}
