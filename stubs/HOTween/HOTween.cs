// Stand-in for the HOTween tweening library: HOTween.To tweens the named properties or fields
// (float, Vector3, Quaternion, Color) of a target each frame with an ease and a delay;
// HOTween.Kill stops a target's tweens. Written from the scripts' calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween {
	public enum EaseType { Linear, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseOutBounce, EaseInOutElastic }

	public class TweenParms {
		internal List<KeyValuePair<string, object>> _props = new List<KeyValuePair<string, object>>();
		internal EaseType _ease = EaseType.EaseOutQuad;
		internal float _delay;

		public TweenParms Prop( string property, object end_value ) {
			_props.Add( new KeyValuePair<string, object>( property, end_value ) );
			return this;
		}

		public TweenParms Ease( EaseType ease ) {
			_ease = ease;
			return this;
		}

		public TweenParms Delay( float delay ) {
			_delay = delay;
			return this;
		}
	}

	public static class HOTween {
		/// <summary>
		/// Returns nothing in this stub, while HOTween's To returns the Tweener it creates.
		/// </summary>
		public static void To( object target, float duration, TweenParms parms ) {
			Core.TweenRunner.Add( target, duration, parms );
		}

		public static void Kill( object target ) {
			Core.TweenRunner.Kill( target );
		}
	}
}

namespace Holoville.HOTween.Core {
	/// <summary>
	/// The object that moves every running tween once a frame; it outlives level loads.
	/// </summary>
	public class TweenRunner : MonoBehaviour {
		class Tween {
			public object target;
			public MemberInfo member;
			public object start;
			public object end;
			public float duration;
			public float elapsed;
			public float delay;
			public EaseType ease;
			public bool started;
		}

		static TweenRunner _runner;
		static List<Tween> _tweens = new List<Tween>();

		internal static void Add( object target, float duration, TweenParms parms ) {
			if( _runner == null ) {
				_tweens.Clear();
				GameObject go = new GameObject( "HOTween" );
				DontDestroyOnLoad( go );
				_runner = go.AddComponent<TweenRunner>();
			}
			foreach( KeyValuePair<string, object> prop in parms._props ) {
				Tween tween = new Tween();
				tween.target = target;
				tween.member = (MemberInfo)target.GetType().GetProperty( prop.Key ) ?? target.GetType().GetField( prop.Key );
				tween.end = prop.Value;
				tween.duration = duration;
				tween.delay = parms._delay;
				tween.ease = parms._ease;
				_tweens.Add( tween );
			}
		}

		internal static void Kill( object target ) {
			_tweens.RemoveAll( tween => tween.target == target );
		}

		static object Get( Tween tween ) {
			return tween.member is PropertyInfo p ? p.GetValue( tween.target ) : ( (FieldInfo)tween.member ).GetValue( tween.target );
		}

		static void Set( Tween tween, object value ) {
			if( tween.member is PropertyInfo p ) {
				p.SetValue( tween.target, value );
			} else {
				( (FieldInfo)tween.member ).SetValue( tween.target, value );
			}
		}

		void Update() {
			foreach( Tween tween in _tweens.ToArray() ) {
				if( tween.target is UnityEngine.Object obj && !obj ) {
					_tweens.Remove( tween );
					continue;
				}
				tween.elapsed += Time.deltaTime;
				if( tween.elapsed < tween.delay ) {
					continue;
				}
				if( !tween.started ) {
					tween.started = true;
					tween.start = Get( tween );
				}
				float t = tween.duration <= 0 ? 1f : Mathf.Clamp01( ( tween.elapsed - tween.delay ) / tween.duration );
				Set( tween, Blend( tween.start, tween.end, Ease( tween.ease, t ) ) );
				if( t >= 1f ) {
					_tweens.Remove( tween );
				}
			}
		}

		void OnDestroy() {
			_tweens.Clear();
		}

		static object Blend( object from, object to, float t ) {
			if( from is Vector3 a ) {
				return a + ( (Vector3)to - a ) * t;
			}
			if( from is Quaternion q ) {
				return Quaternion.Slerp( q, (Quaternion)to, t );
			}
			if( from is Color c ) {
				Color d = (Color)to;
				return new Color( c.r + ( d.r - c.r ) * t, c.g + ( d.g - c.g ) * t, c.b + ( d.b - c.b ) * t, c.a + ( d.a - c.a ) * t );
			}
			float f = Convert.ToSingle( from );
			return f + ( Convert.ToSingle( to ) - f ) * t;
		}

		/// <summary>
		/// The eased progress; the elastic and bounce curves overshoot and settle on 1.
		/// </summary>
		static float Ease( EaseType ease, float t ) {
			switch( ease ) {
				case EaseType.EaseInQuad:
					return t * t;
				case EaseType.EaseOutQuad:
					return 1f - ( 1f - t ) * ( 1f - t );
				case EaseType.EaseInOutQuad:
					return t < 0.5f ? 2f * t * t : 1f - 2f * ( 1f - t ) * ( 1f - t );
				case EaseType.EaseOutBounce:
					if( t < 1f / 2.75f ) {
						return 7.5625f * t * t;
					} else if( t < 2f / 2.75f ) {
						t -= 1.5f / 2.75f;
						return 7.5625f * t * t + 0.75f;
					} else if( t < 2.5f / 2.75f ) {
						t -= 2.25f / 2.75f;
						return 7.5625f * t * t + 0.9375f;
					}
					t -= 2.625f / 2.75f;
					return 7.5625f * t * t + 0.984375f;
				case EaseType.EaseInOutElastic:
					if( t <= 0f || t >= 1f ) {
						return t <= 0f ? 0f : 1f;
					}
					float s = 0.45f / 4f, u = t * 2f - 1f;
					if( u < 0f ) {
						return -0.5f * (float)( Math.Pow( 2, 10 * u ) * Math.Sin( ( u - s ) * 2 * Math.PI / 0.45 ) );
					}
					return (float)( Math.Pow( 2, -10 * u ) * Math.Sin( ( u - s ) * 2 * Math.PI / 0.45 ) * 0.5 + 1 );
				default:
					return t;
			}
		}
	}
}
