using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * Flies a shot bubble: it bounces off the level borders and sticks to the field.
 * Counted in Game.firedBubbles until removed.
 */
public class FiredBubble : MonoBehaviour {
	/// <summary>
	/// Units per second.
	/// </summary>
	public float speed = 15f;

	protected Vector3 _direction;
	protected Bubble _bubble;
	protected BubbleField _field;
	protected Game _game;

	public void Initialize( Vector3 direction ) {
		_direction = direction.normalized;
		_bubble = GetComponent< Bubble >();
		_field = _bubble.GetField();
		_game = _field.GetGame();
		_game.firedBubbles++;

		// It flies with the shooting collider that the slingshot's preview sweeps.
		Util.ScaleCollider( collider , _bubble.shootScaleFactor );
		_bubble.OnFire();
		_bubble.OrientTo( _direction );
	}

	/// <summary>
	/// Spends the step's distance along the path as the preview does: borders reflect it, a bubble
	/// of the field takes it, anything else stops it.
	/// </summary>
	void FixedUpdate() {
		float distance = speed * Time.fixedDeltaTime;
		while( distance > 0f ) {
			RaycastHit hit;
			if( !rigidbody.SweepTest( _direction , out hit , distance ) ) {
				transform.position += _direction * distance;
				break;
			}

			transform.position += _direction * hit.distance;
			distance -= hit.distance;
			if( hit.collider.tag == "Level Border" ) {
				_direction = Vector3.Reflect( _direction , hit.normal );
				_bubble.OnBounce();
				_bubble.OrientTo( _direction );
				continue;
			}

			Bubble other = hit.collider.GetComponent< Bubble >();
			if( other != null && other.GetTile() != null ) {
				Connect( other );
			} else {
				_bubble.DestroyBubble();
			}
			return;
		}

		// Gone astray out of the level.
		if( ( transform.position - _field.transform.position ).magnitude > 3f * _field.levelWidth * _field.bubbleHeight ) {
			_bubble.DestroyBubble();
		}
	}

	/// <summary>
	/// Sticks to the free tile next to the hit bubble nearest to this one, then runs the connect
	/// events; a bubble placed in an absorber's columns is absorbed instead.
	/// </summary>
	protected void Connect( Bubble other ) {
		Vector3 local = _field.transform.InverseTransformPoint( transform.position );
		Tile tile = null;
		foreach( Point point in _field.GetNeighborPoints( other.GetTile().GetGridPosition() ) ) {
			tile = GetNearerFreeTile( _field.GetTile( point ) , tile , local );
		}
		if( tile == null ) {
			foreach( Tile field_tile in _field.GetValidTiles() ) {
				tile = GetNearerFreeTile( field_tile , tile , local );
			}
		}

		Util.ScaleCollider( collider , 1f / _bubble.shootScaleFactor );
		if( _bubble.PlaceOnTile( tile ) ) {
			_game.StartCoroutine( _bubble.OnConnect( other ) );
			Destroy( this );
		}
	}

	protected Tile GetNearerFreeTile( Tile tile , Tile nearest , Vector3 local ) {
		if( tile == null || tile.GetOccupant() != null ) {
			return nearest;
		}
		if( nearest == null || ( tile.GetPosition() - local ).sqrMagnitude < ( nearest.GetPosition() - local ).sqrMagnitude ) {
			return tile;
		}
		return nearest;
	}

	void OnDestroy() {
		_game.firedBubbles--;
	}
}
