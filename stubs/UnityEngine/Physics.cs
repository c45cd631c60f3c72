// Stand-in for the Unity 4 engine (headless): colliders, rigidbodies, layers and the physics
// queries. Spheres and boxes (boxes axis-aligned in world space), triggers, Raycast, SweepTest and
// OverlapSphere, and the trigger messages sent each FixedUpdate.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody {
			get {
				for( Transform t = transform; t != null; t = t.parent ) {
					Rigidbody body = t.GetComponent<Rigidbody>();
					if( body != null ) {
						return body;
					}
				}
				return null;
			}
		}

		internal bool IsLive() {
			return enabled && !_destroyed && gameObject.activeInHierarchy;
		}

		/// <summary>
		/// The distance along the ray, padded by pad, where it first meets this collider.
		/// </summary>
		internal virtual bool Cast( Vector3 origin, Vector3 direction, float pad, out float distance, out Vector3 normal ) {
			distance = 0;
			normal = Vector3.zero;
			return false;
		}

		internal virtual bool Overlaps( Vector3 center, float radius ) {
			return false;
		}

		internal virtual bool Overlaps( Collider other ) {
			return false;
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal Vector3 WorldCenter() { return transform.TransformPoint( center ); }

		internal float WorldRadius() {
			Vector3 s = transform.lossyScale;
			return radius * Math.Max( Math.Abs( s.x ), Math.Max( Math.Abs( s.y ), Math.Abs( s.z ) ) );
		}

		internal override bool Cast( Vector3 origin, Vector3 direction, float pad, out float distance, out Vector3 normal ) {
			Vector3 c = WorldCenter();
			float r = WorldRadius() + pad;
			Vector3 m = origin - c;
			float b = Vector3.Dot( m, direction );
			float k = Vector3.Dot( m, m ) - r * r;
			distance = 0;
			normal = Vector3.zero;
			if( k <= 0f || b > 0f ) {
				return false;
			}
			float disc = b * b - k;
			if( disc < 0f ) {
				return false;
			}
			distance = -b - (float)Math.Sqrt( disc );
			normal = ( origin + direction * distance - c ).normalized;
			return true;
		}

		internal override bool Overlaps( Vector3 point, float pad ) {
			float r = WorldRadius() + pad;
			return ( point - WorldCenter() ).sqrMagnitude <= r * r;
		}

		internal override bool Overlaps( Collider other ) {
			return other.Overlaps( WorldCenter(), WorldRadius() );
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		void Bounds( float pad, out Vector3 min, out Vector3 max ) {
			Vector3 c = transform.TransformPoint( center );
			Vector3 s = transform.lossyScale;
			Vector3 half = new Vector3( Math.Abs( size.x * s.x ) / 2 + pad, Math.Abs( size.y * s.y ) / 2 + pad, Math.Abs( size.z * s.z ) / 2 + pad );
			min = c - half;
			max = c + half;
		}

		internal override bool Cast( Vector3 origin, Vector3 direction, float pad, out float distance, out Vector3 normal ) {
			Vector3 min, max;
			Bounds( pad, out min, out max );
			distance = 0;
			normal = Vector3.zero;
			float t_enter = float.NegativeInfinity, t_exit = float.PositiveInfinity;
			int axis_hit = -1;
			float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
			float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
			for( int i = 0; i < 3; i++ ) {
				if( Math.Abs( d[ i ] ) < 1e-8f ) {
					if( o[ i ] < lo[ i ] || o[ i ] > hi[ i ] ) {
						return false;
					}
					continue;
				}
				float t1 = ( lo[ i ] - o[ i ] ) / d[ i ], t2 = ( hi[ i ] - o[ i ] ) / d[ i ];
				if( t1 > t2 ) {
					float tmp = t1; t1 = t2; t2 = tmp;
				}
				if( t1 > t_enter ) {
					t_enter = t1;
					axis_hit = i;
				}
				t_exit = Math.Min( t_exit, t2 );
			}
			// A cast that starts inside the box does not hit it.
			if( t_enter > t_exit || t_enter < 0f || axis_hit < 0 ) {
				return false;
			}
			distance = t_enter;
			float[] n = { 0, 0, 0 };
			n[ axis_hit ] = d[ axis_hit ] > 0 ? -1 : 1;
			normal = new Vector3( n[ 0 ], n[ 1 ], n[ 2 ] );
			return true;
		}

		internal override bool Overlaps( Vector3 point, float pad ) {
			Vector3 min, max;
			Bounds( pad, out min, out max );
			return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
		}

		internal override bool Overlaps( Collider other ) {
			if( other is SphereCollider sphere ) {
				return Overlaps( sphere.WorldCenter(), sphere.WorldRadius() );
			}
			Vector3 min, max, other_min, other_max;
			Bounds( 0, out min, out max );
			( (BoxCollider)other ).Bounds( 0, out other_min, out other_max );
			return min.x <= other_max.x && max.x >= other_min.x && min.y <= other_max.y && max.y >= other_min.y && min.z <= other_max.z && max.z >= other_min.z;
		}
	}

	public class Rigidbody : Component {
		public bool isKinematic;

		/// <summary>
		/// Moves this body's sphere colliders along direction and reports the first solid collider
		/// they would meet; triggers, the body's own colliders and those it starts inside are skipped.
		/// </summary>
		public bool SweepTest( Vector3 direction, out RaycastHit hit, float distance ) {
			hit = new RaycastHit();
			hit.distance = float.MaxValue;
			Vector3 dir = direction.normalized;
			foreach( SphereCollider own in gameObject.GetComponentsInChildren<SphereCollider>() ) {
				if( !own.IsLive() ) {
					continue;
				}
				foreach( Collider other in Physics.LiveColliders() ) {
					if( other.isTrigger || other.attachedRigidbody == this || !Physics.Collides( own.gameObject.layer, other.gameObject.layer ) ) {
						continue;
					}
					float d;
					Vector3 n;
					if( other.Cast( own.WorldCenter(), dir, own.WorldRadius(), out d, out n ) && d <= distance && d < hit.distance ) {
						hit.collider = other;
						hit.distance = d;
						hit.normal = n;
						hit.point = own.WorldCenter() + dir * d - n * own.WorldRadius();
					}
				}
			}
			if( hit.collider == null ) {
				hit.distance = 0;
				return false;
			}
			return true;
		}
	}

	public static class LayerMask {
		static readonly string[] _layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "NGUI", "Monsters", "Team Absorber", "Other Absorber", "Fired Bubbles" };

		public static int NameToLayer( string name ) {
			return Array.IndexOf( _layers, name );
		}

		public static string LayerToName( int layer ) {
			return layer >= 0 && layer < _layers.Length ? _layers[ layer ] : string.Empty;
		}
	}

	public static class Physics {
		/// <summary>
		/// The project's collision matrix: the interface and the monsters' mouse boxes take no part
		/// in bubble physics.
		/// </summary>
		internal static bool Collides( int layer_a, int layer_b ) {
			int ngui = LayerMask.NameToLayer( "NGUI" ), monsters = LayerMask.NameToLayer( "Monsters" );
			return layer_a != ngui && layer_b != ngui && layer_a != monsters && layer_b != monsters;
		}

		internal static List<Collider> LiveColliders() {
			List<Collider> result = new List<Collider>();
			foreach( GameObject go in Engine.SceneObjects() ) {
				foreach( Component c in go._components ) {
					if( c is Collider col && col.IsLive() ) {
						result.Add( col );
					}
				}
			}
			return result;
		}

		public static bool Raycast( Ray ray, out RaycastHit hit, float distance, int layer_mask ) {
			hit = new RaycastHit();
			hit.distance = float.MaxValue;
			foreach( Collider c in LiveColliders() ) {
				// Triggers are always skipped here, while Unity 4 by default lets raycasts hit
				// triggers.
				if( c.isTrigger || ( layer_mask & ( 1 << c.gameObject.layer ) ) == 0 ) {
					continue;
				}
				float d;
				Vector3 n;
				if( c.Cast( ray.origin, ray.direction, 0f, out d, out n ) && d <= distance && d < hit.distance ) {
					hit.collider = c;
					hit.distance = d;
					hit.normal = n;
					hit.point = ray.GetPoint( d );
				}
			}
			if( hit.collider == null ) {
				hit.distance = 0;
				return false;
			}
			return true;
		}

		public static Collider[] OverlapSphere( Vector3 position, float radius ) {
			List<Collider> result = new List<Collider>();
			foreach( Collider c in LiveColliders() ) {
				if( c.Overlaps( position, radius ) ) {
					result.Add( c );
				}
			}
			return result.ToArray();
		}

		static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

		internal static void Reset() {
			_touching.Clear();
		}

		/// <summary>
		/// Sends OnTriggerEnter, then OnTriggerStay while it lasts, to the scripts of each trigger
		/// that overlaps a collider with a rigidbody.
		/// </summary>
		internal static void SendTriggers() {
			List<Collider> live = LiveColliders();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			foreach( Collider trigger in live ) {
				if( !trigger.isTrigger ) {
					continue;
				}
				foreach( Collider other in live ) {
					if( other == trigger || other.attachedRigidbody == null || other.gameObject == trigger.gameObject || !Collides( trigger.gameObject.layer, other.gameObject.layer ) ) {
						continue;
					}
					if( trigger.Overlaps( other ) ) {
						now.Add( ( trigger, other ) );
					}
				}
			}
			foreach( (Collider trigger, Collider other) pair in now ) {
				if( pair.trigger.IsLive() && pair.other.IsLive() ) {
					// Only the trigger's object is told here, while Unity sends the trigger
					// messages to both objects of the pair.
					Engine.Send( pair.trigger.gameObject, _touching.Contains( pair ) ? "OnTriggerStay" : "OnTriggerEnter", pair.other );
				}
			}
			// Pairs that stop touching just drop out of the set, so OnTriggerExit is never sent in
			// this stub, unlike Unity.
			_touching = now;
		}
	}
}
