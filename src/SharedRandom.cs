using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The random numbers every machine draws alike: a Park-Miller generator whose whole state is its
/// seed, so SetSeed( GetSeed() ) goes on with the same sequence.
/// </summary>
public class SharedRandom {
	protected const int MODULUS = 2147483647;

	protected static SharedRandom _instance;

	protected int _state = 1;

	public static SharedRandom GetInstance() {
		if( _instance == null ) {
			_instance = new SharedRandom();
		}
		return _instance;
	}

	/// <summary>
	/// Seeds are in [0, int.MaxValue); 0 is taken as 1.
	/// </summary>
	public void SetSeed( int seed ) {
		_state = seed == 0 ? 1 : seed;
	}

	public int GetSeed() {
		return _state;
	}

	/// <summary>
	/// The next draw in [0, 1).
	/// </summary>
	protected double Next() {
		_state = (int)( (long)_state * 48271 % MODULUS );
		return ( _state - 1 ) / (double)( MODULUS - 1 );
	}

	public float Range( float min, float max ) {
		return min + ( max - min ) * (float)Next();
	}

	/// <summary>
	/// max is exclusive; min when max is not above min.
	/// </summary>
	public int Range( int min, int max ) {
		if( max <= min ) {
			return min;
		}
		return min + (int)( Next() * ( max - min ) );
	}
}
