// Stand-in for the Unity 4 engine (headless): Transform, the parent/child tree with local and
// world position, rotation and scale composed through the parents.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Setting parent keeps the world pose: it reads position, rotation and scale before
	/// SetParentRaw relinks both parent and child lists, then writes them back in the new parent's
	/// space, and wakes the subtree if its object is active.
	/// </summary>
	public class Transform : Component {
		[NonSerialized] internal Transform _parent;
		[NonSerialized] internal List<Transform> _children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get { return _parent; }
			set {
				Vector3 world_position = position;
				Quaternion world_rotation = rotation;
				Vector3 world_scale = lossyScale;
				SetParentRaw( value );
				position = world_position;
				rotation = world_rotation;
				Vector3 parent_scale = _parent != null ? _parent.lossyScale : Vector3.one;
				localScale = new Vector3( Divide( world_scale.x, parent_scale.x ), Divide( world_scale.y, parent_scale.y ), Divide( world_scale.z, parent_scale.z ) );
				if( gameObject.activeInHierarchy ) {
					Engine.AwakeTree( gameObject );
				}
			}
		}

		internal void SetParentRaw( Transform new_parent ) {
			if( _parent != null ) {
				_parent._children.Remove( this );
			}
			_parent = new_parent;
			if( _parent != null ) {
				_parent._children.Add( this );
				gameObject._isAsset = _parent.gameObject._isAsset;
			}
		}

		static float Divide( float a, float b ) {
			return b == 0f ? 0f : a / b;
		}

		public Transform root {
			get {
				Transform t = this;
				while( t._parent != null ) {
					t = t._parent;
				}
				return t;
			}
		}

		public int childCount { get { return _children.Count; } }

		public Transform GetChild( int index ) {
			return _children[ index ];
		}

		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.TransformPoint( localPosition ); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint( value ); }
		}

		public Quaternion rotation {
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse( _parent.rotation ) * value; }
		}

		public Vector3 lossyScale {
			// Multiplies the scales axis by axis and ignores parent rotation, so under a rotated,
			// unevenly scaled parent this differs from Unity, whose lossyScale takes the rotation
			// into account.
			get { return _parent == null ? localScale : Vector3.Scale( _parent.lossyScale, localScale ); }
		}

		public Vector3 TransformPoint( Vector3 point ) {
			Vector3 local = localPosition + localRotation * Vector3.Scale( localScale, point );
			return _parent == null ? local : _parent.TransformPoint( local );
		}

		public Vector3 InverseTransformPoint( Vector3 point ) {
			Vector3 local = _parent == null ? point : _parent.InverseTransformPoint( point );
			local = Quaternion.Inverse( localRotation ) * ( local - localPosition );
			return new Vector3( Divide( local.x, localScale.x ), Divide( local.y, localScale.y ), Divide( local.z, localScale.z ) );
		}

		/// <summary>
		/// The direct child of that name, or a path "a/b" below this transform; null if missing.
		/// </summary>
		public Transform FindChild( string name ) {
			Transform current = this;
			foreach( string part in name.Split( '/' ) ) {
				Transform found = null;
				foreach( Transform child in current._children ) {
					if( child.gameObject.name == part ) {
						found = child;
						break;
					}
				}
				if( found == null ) {
					return null;
				}
				current = found;
			}
			return current;
		}

		public Transform Find( string name ) {
			return FindChild( name );
		}

		/// <summary>
		/// The objects of this subtree, depth first, this one first.
		/// </summary>
		internal List<GameObject> Tree() {
			List<GameObject> result = new List<GameObject>();
			AddTree( result );
			return result;
		}

		void AddTree( List<GameObject> result ) {
			result.Add( gameObject );
			foreach( Transform child in _children.ToArray() ) {
				child.AddTree( result );
			}
		}
	}
}
