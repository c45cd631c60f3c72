// Stand-in for the Unity 4 engine (headless): the math types the scripts use. Vector2, Vector3,
// Quaternion, Color, Mathf, Random, Ray, Plane and RaycastHit.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public Vector2( float x, float y ) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2( 0, 0 ); } }
		public static implicit operator Vector3( Vector2 v ) { return new Vector3( v.x, v.y, 0 ); }
		public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }
		public override string ToString() { return "(" + Mathf.Format( x ) + ", " + Mathf.Format( y ) + ")"; }
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }
		public Vector3( float x, float y ) { this.x = x; this.y = y; z = 0; }

		public static Vector3 zero { get { return new Vector3( 0, 0, 0 ); } }
		public static Vector3 one { get { return new Vector3( 1, 1, 1 ); } }
		public static Vector3 up { get { return new Vector3( 0, 1, 0 ); } }
		public static Vector3 down { get { return new Vector3( 0, -1, 0 ); } }
		public static Vector3 left { get { return new Vector3( -1, 0, 0 ); } }
		public static Vector3 right { get { return new Vector3( 1, 0, 0 ); } }
		public static Vector3 forward { get { return new Vector3( 0, 0, 1 ); } }
		public static Vector3 back { get { return new Vector3( 0, 0, -1 ); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt( sqrMagnitude ); } }

		public Vector3 normalized {
			get {
				float m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		public static float Dot( Vector3 a, Vector3 b ) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross( Vector3 a, Vector3 b ) { return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x ); }
		public static Vector3 Scale( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }
		public static float Distance( Vector3 a, Vector3 b ) { return ( a - b ).magnitude; }
		/// <summary>
		/// No clamp on t here, unlike Unity's Vector3.Lerp, which clamps t to 0..1; t = 2 gives b +
		/// (b - a) rather than b.
		/// </summary>
		public static Vector3 Lerp( Vector3 a, Vector3 b, float t ) { return a + ( b - a ) * t; }
		public static Vector3 Reflect( Vector3 direction, Vector3 normal ) { return direction - 2f * Dot( direction, normal ) * normal; }

		/// <summary>
		/// The angle in degrees between the two directions.
		/// </summary>
		public static float Angle( Vector3 from, Vector3 to ) {
			float d = Mathf.Clamp( Dot( from.normalized, to.normalized ), -1f, 1f );
			return (float)( Math.Acos( d ) * Mathf.Rad2Deg );
		}

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator *( Vector3 a, float f ) { return new Vector3( a.x * f, a.y * f, a.z * f ); }
		public static Vector3 operator *( float f, Vector3 a ) { return a * f; }
		public static Vector3 operator /( Vector3 a, float f ) { return new Vector3( a.x / f, a.y / f, a.z / f ); }
		/// <summary>
		/// The tolerance is looser than Unity's: a squared distance under 1e-9, about 3.2e-5 apart,
		/// counts as equal, where Unity stops near 1e-5.
		/// </summary>
		public static bool operator ==( Vector3 a, Vector3 b ) { return ( a - b ).sqrMagnitude < 1e-9f; }
		public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }
		public override bool Equals( object o ) { return o is Vector3 v && this == v; }
		public override int GetHashCode() { return x.GetHashCode() ^ ( y.GetHashCode() << 2 ) ^ ( z.GetHashCode() >> 2 ); }
		public override string ToString() { return "(" + Mathf.Format( x ) + ", " + Mathf.Format( y ) + ", " + Mathf.Format( z ) + ")"; }
	}

	public struct Quaternion {
		public float x, y, z, w;

		public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion( 0, 0, 0, 1 ); } }

		/// <summary>
		/// Unity's order: a rotation about z, then x, then y (degrees).
		/// </summary>
		public static Quaternion Euler( float x, float y, float z ) {
			return AngleAxis( y, Vector3.up ) * AngleAxis( x, Vector3.right ) * AngleAxis( z, Vector3.forward );
		}

		public static Quaternion AngleAxis( float degrees, Vector3 axis ) {
			Vector3 n = axis.normalized;
			double half = degrees * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin( half );
			return new Quaternion( n.x * s, n.y * s, n.z * s, (float)Math.Cos( half ) );
		}

		/// <summary>
		/// The rotation whose z axis looks along forward and whose y axis is as close to up as it can be.
		/// </summary>
		public static Quaternion LookRotation( Vector3 forward, Vector3 up ) {
			Vector3 f = forward.normalized;
			if( f == Vector3.zero ) {
				return identity;
			}
			Vector3 r = Vector3.Cross( up, f ).normalized;
			if( r == Vector3.zero ) {
				r = Vector3.Cross( Math.Abs( f.y ) < 0.9f ? Vector3.up : Vector3.right, f ).normalized;
			}
			Vector3 u = Vector3.Cross( f, r );
			float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if( trace > 0 ) {
				float s = (float)Math.Sqrt( trace + 1f ) * 2f;
				q = new Quaternion( ( m21 - m12 ) / s, ( m02 - m20 ) / s, ( m10 - m01 ) / s, 0.25f * s );
			} else if( m00 > m11 && m00 > m22 ) {
				float s = (float)Math.Sqrt( 1f + m00 - m11 - m22 ) * 2f;
				q = new Quaternion( 0.25f * s, ( m01 + m10 ) / s, ( m02 + m20 ) / s, ( m21 - m12 ) / s );
			} else if( m11 > m22 ) {
				float s = (float)Math.Sqrt( 1f + m11 - m00 - m22 ) * 2f;
				q = new Quaternion( ( m01 + m10 ) / s, 0.25f * s, ( m12 + m21 ) / s, ( m02 - m20 ) / s );
			} else {
				float s = (float)Math.Sqrt( 1f + m22 - m00 - m11 ) * 2f;
				q = new Quaternion( ( m02 + m20 ) / s, ( m12 + m21 ) / s, 0.25f * s, ( m10 - m01 ) / s );
			}
			return q;
		}

		public static Quaternion Inverse( Quaternion q ) {
			return new Quaternion( -q.x, -q.y, -q.z, q.w );
		}

		public static float Dot( Quaternion a, Quaternion b ) {
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		/// <summary>
		/// The shortest-path blend of two rotations, t clamped to 0..1.
		/// </summary>
		public static Quaternion Slerp( Quaternion a, Quaternion b, float t ) {
			t = Mathf.Clamp01( t );
			float d = Dot( a, b );
			if( d < 0 ) {
				b = new Quaternion( -b.x, -b.y, -b.z, -b.w );
				d = -d;
			}
			float wa = 1f - t, wb = t;
			if( d < 0.9995f ) {
				double theta = Math.Acos( d );
				double sin = Math.Sin( theta );
				wa = (float)( Math.Sin( ( 1 - t ) * theta ) / sin );
				wb = (float)( Math.Sin( t * theta ) / sin );
			}
			Quaternion q = new Quaternion( a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb );
			float m = (float)Math.Sqrt( Dot( q, q ) );
			return new Quaternion( q.x / m, q.y / m, q.z / m, q.w / m );
		}

		public static Quaternion operator *( Quaternion a, Quaternion b ) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v ) {
			Vector3 u = new Vector3( q.x, q.y, q.z );
			Vector3 t = 2f * Vector3.Cross( u, v );
			return v + q.w * t + Vector3.Cross( u, t );
		}

		public override string ToString() { return "(" + Mathf.Format( x ) + ", " + Mathf.Format( y ) + ", " + Mathf.Format( z ) + ", " + Mathf.Format( w ) + ")"; }
	}

	public struct Color {
		public float r, g, b, a;

		public Color( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color( float r, float g, float b ) : this( r, g, b, 1f ) {}

		public static Color white { get { return new Color( 1, 1, 1 ); } }
		public static Color black { get { return new Color( 0, 0, 0 ); } }
		public static Color red { get { return new Color( 1, 0, 0 ); } }
		public static Color green { get { return new Color( 0, 1, 0 ); } }
		public static Color blue { get { return new Color( 0, 0, 1 ); } }
		public static Color yellow { get { return new Color( 1, 0.92f, 0.016f ); } }
		public static Color gray { get { return new Color( 0.5f, 0.5f, 0.5f ); } }
		public static Color clear { get { return new Color( 0, 0, 0, 0 ); } }

		/// <summary>
		/// No clamp on t here, unlike Unity's Color.Lerp, which clamps t to 0..1.
		/// </summary>
		public static Color Lerp( Color a, Color b, float t ) {
			return new Color( a.r + ( b.r - a.r ) * t, a.g + ( b.g - a.g ) * t, a.b + ( b.b - a.b ) * t, a.a + ( b.a - a.a ) * t );
		}

		public static bool operator ==( Color x, Color y ) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=( Color x, Color y ) { return !( x == y ); }
		public override bool Equals( object o ) { return o is Color c && this == c; }
		public override int GetHashCode() { return r.GetHashCode() ^ ( g.GetHashCode() << 2 ) ^ ( b.GetHashCode() >> 2 ) ^ a.GetHashCode(); }
		public override string ToString() { return "RGBA(" + r.ToString( "F3", CultureInfo.InvariantCulture ) + ", " + g.ToString( "F3", CultureInfo.InvariantCulture ) + ", " + b.ToString( "F3", CultureInfo.InvariantCulture ) + ", " + a.ToString( "F3", CultureInfo.InvariantCulture ) + ")"; }
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs( float f ) { return Math.Abs( f ); }
		public static int Abs( int i ) { return Math.Abs( i ); }
		public static int CeilToInt( float f ) { return (int)Math.Ceiling( f ); }
		public static int FloorToInt( float f ) { return (int)Math.Floor( f ); }
		public static int RoundToInt( float f ) { return (int)Math.Round( f ); }
		public static float Max( float a, float b ) { return a > b ? a : b; }
		public static int Max( int a, int b ) { return a > b ? a : b; }
		public static float Min( float a, float b ) { return a < b ? a : b; }
		public static int Min( int a, int b ) { return a < b ? a : b; }

		/// <summary>
		/// 1 for zero and positive values, -1 for negative ones.
		/// </summary>
		public static float Sign( float f ) { return f >= 0f ? 1f : -1f; }

		public static float Sin( float f ) { return (float)Math.Sin( f ); }
		public static float Cos( float f ) { return (float)Math.Cos( f ); }
		public static float Sqrt( float f ) { return (float)Math.Sqrt( f ); }
		public static float Clamp( float v, float min, float max ) { return v < min ? min : ( v > max ? max : v ); }
		public static int Clamp( int v, int min, int max ) { return v < min ? min : ( v > max ? max : v ); }
		public static float Clamp01( float v ) { return Clamp( v, 0f, 1f ); }
		public static float Lerp( float a, float b, float t ) { return a + ( b - a ) * Clamp01( t ); }

		internal static string Format( float f ) {
			return f.ToString( "F1", CultureInfo.InvariantCulture );
		}
	}

	/// <summary>
	/// The engine's own generator, seeded the same at every reset so that runs repeat.
	/// </summary>
	public static class Random {
		/// <summary>
		/// Seed 0 gives the same sequence on every run, unlike Unity, whose generator starts from a
		/// different seed each run.
		/// </summary>
		internal static System.Random _generator = new System.Random( 0 );

		/// <summary>
		/// NextDouble never returns 1, so value and the float Range never reach their top end here,
		/// while Unity's are inclusive of 1 and of max.
		/// </summary>
		public static float value { get { return (float)_generator.NextDouble(); } }

		public static float Range( float min, float max ) {
			return min + (float)_generator.NextDouble() * ( max - min );
		}

		public static int Range( int min, int max ) {
			return max <= min ? min : _generator.Next( min, max );
		}
	}

	public struct Ray {
		public Vector3 origin;
		public Vector3 direction;

		public Ray( Vector3 origin, Vector3 direction ) {
			this.origin = origin;
			this.direction = direction.normalized;
		}

		public Vector3 GetPoint( float distance ) {
			return origin + direction * distance;
		}
	}

	public struct Plane {
		public Vector3 normal;
		public float distance;

		public Plane( Vector3 normal, Vector3 point ) {
			this.normal = normal.normalized;
			distance = -Vector3.Dot( this.normal, point );
		}

		/// <summary>
		/// True when the ray meets the plane ahead of its origin; enter is 0 when it runs parallel.
		/// </summary>
		public bool Raycast( Ray ray, out float enter ) {
			float along = Vector3.Dot( ray.direction, normal );
			float to_plane = -Vector3.Dot( ray.origin, normal ) - distance;
			if( Math.Abs( along ) < 1e-6f ) {
				enter = 0f;
				return false;
			}
			enter = to_plane / along;
			return enter > 0f;
		}
	}

	public struct RaycastHit {
		public Collider collider;
		public Vector3 point;
		public Vector3 normal;
		public float distance;

		/// <summary>
		/// Always the collider's own transform in this stub, while Unity returns the transform of
		/// the attached rigidbody when there is one, which differs when the body sits on a parent.
		/// </summary>
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
