using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * The hexagonal grid of tiles that holds the bubbles. Columns stand side by side, odd columns
 * half a row lower; the middle column holds the field up.
 */
public class BubbleField : MonoBehaviour {
	public int levelWidth = 15;
	public int levelHeight = 9;
	/// <summary>
	/// Distance between rows, and between the centres of any two neighbours.
	/// </summary>
	public float bubbleHeight = 1f;
	/// <summary>
	/// How many middle columns Initialize fills with bubbles.
	/// </summary>
	public int filledColumns = 5;

	protected Game _game;
	protected Tile[,] _tiles;

	public void Initialize( Game game ) {
		_game = game;
		_tiles = new Tile[ levelWidth , levelHeight ];
		for( int x = 0; x < levelWidth; x++ ) {
			for( int y = 0; y < levelHeight; y++ ) {
				_tiles[ x , y ] = new Tile( this , new Point( x , y ) );
			}
		}

		// Every draw comes from SharedRandom, so every machine builds the same field.
		int first_column = levelWidth / 2 - filledColumns / 2;
		for( int x = first_column; x < first_column + filledColumns; x++ ) {
			for( int y = 0; y < levelHeight; y++ ) {
				Bubble bubble = ( Instantiate( game.baseBubblePrefab ) as GameObject ).GetComponent< Bubble >();
				bubble.Initialize( this , game.baseBubbleType );
				bubble.SetElement( game.GetRandomElement() );
				bubble.PlaceOnTile( _tiles[ x , y ] , true );
			}
		}
	}

	public Game GetGame() {
		return _game;
	}

	public Tile GetTile( int x , int y ) {
		if( x < 0 || y < 0 || x >= levelWidth || y >= levelHeight ) {
			return null;
		}
		return _tiles[ x , y ];
	}

	public Tile GetTile( Point point ) {
		return GetTile( point.x , point.y );
	}

	public bool IsValidTile( Point point ) {
		return GetTile( point ) != null;
	}

	protected float GetColumnWidth() {
		return bubbleHeight * Mathf.Sqrt( 3f ) / 2f;
	}

	/// <summary>
	/// The point's position local to the field, for points outside the grid too. The grid is
	/// centred on the field, so with an odd width the middle column is at x = 0.
	/// </summary>
	public Vector3 GetPosition( Point point ) {
		float x = ( point.x - ( levelWidth - 1 ) * 0.5f ) * GetColumnWidth();
		float y = ( point.y - ( levelHeight - 1 ) * 0.5f ) * bubbleHeight + bubbleHeight * 0.25f;
		if( !point.IsEven() ) {
			y -= bubbleHeight * 0.5f;
		}
		return new Vector3( x , y , 0f );
	}

	/// <summary>
	/// The point of the tile nearest to a world position; it may lie outside the grid.
	/// </summary>
	public Point GetGridPosition( Vector3 position ) {
		Vector3 local = transform.InverseTransformPoint( position );
		local.z = 0f;
		int middle_x = Mathf.RoundToInt( local.x / GetColumnWidth() + ( levelWidth - 1 ) * 0.5f );
		Point nearest = null;
		for( int x = middle_x - 1; x <= middle_x + 1; x++ ) {
			Point point = new Point( x , 0 );
			point.y = Mathf.RoundToInt( ( local.y - GetPosition( point ).y ) / bubbleHeight );
			if( nearest == null || ( GetPosition( point ) - local ).sqrMagnitude < ( GetPosition( nearest ) - local ).sqrMagnitude ) {
				nearest = point;
			}
		}
		return nearest;
	}

	/// <summary>
	/// The six neighbours, whether or not they are valid tiles.
	/// </summary>
	public List<Point> GetNeighborPoints( Point point ) {
		// The neighbouring columns' tiles reach half a row above an even tile and half a row below
		// an odd one.
		int side_y = point.IsEven() ? point.y + 1 : point.y - 1;
		List<Point> neighbors = new List<Point>();
		neighbors.Add( new Point( point.x , point.y + 1 ) );
		neighbors.Add( new Point( point.x , point.y - 1 ) );
		neighbors.Add( new Point( point.x - 1 , point.y ) );
		neighbors.Add( new Point( point.x - 1 , side_y ) );
		neighbors.Add( new Point( point.x + 1 , point.y ) );
		neighbors.Add( new Point( point.x + 1 , side_y ) );
		return neighbors;
	}

	public IEnumerable<Tile> GetValidTiles() {
		List<Tile> tiles = new List<Tile>();
		foreach( Tile tile in _tiles ) {
			tiles.Add( tile );
		}
		return tiles;
	}

	public IEnumerable<Bubble> GetBubbles() {
		List<Bubble> bubbles = new List<Bubble>();
		foreach( Tile tile in _tiles ) {
			if( tile.GetOccupant() != null ) {
				bubbles.Add( tile.GetOccupant() );
			}
		}
		return bubbles;
	}

	/// <summary>
	/// The group of bubbles matching the bubble's element connected to it, the bubble included;
	/// empty when smaller than min_size. A special block joins when it matches the element.
	/// </summary>
	public IEnumerable<Bubble> GetMatches( Bubble bubble , int min_size ) {
		List<Bubble> matches = new List<Bubble>();
		if( bubble.GetTile() == null ) {
			return matches;
		}

		Element element = bubble.GetElement();
		HashSet<Tile> group = GetConnectedTiles( new List<Tile>() { bubble.GetTile() } , delegate( Bubble other ) {
			SpecialBlockElement special = other.GetModel().GetComponent< SpecialBlockElement >();
			return other.GetElement() == element || ( special != null && special.Matches( element ) );
		} );

		if( group.Count >= min_size ) {
			foreach( Tile tile in group ) {
				matches.Add( tile.GetOccupant() );
			}
		}
		return matches;
	}

	/// <summary>
	/// The bubbles no longer connected to the middle column, which holds the field up.
	/// </summary>
	public IEnumerable<Bubble> GetOrphanedBubbles() {
		List<Tile> anchors = new List<Tile>();
		for( int y = 0; y < levelHeight; y++ ) {
			if( _tiles[ levelWidth / 2 , y ].GetOccupant() != null ) {
				anchors.Add( _tiles[ levelWidth / 2 , y ] );
			}
		}
		HashSet<Tile> connected = GetConnectedTiles( anchors , delegate( Bubble other ) { return true; } );

		List<Bubble> orphans = new List<Bubble>();
		foreach( Bubble bubble in GetBubbles() ) {
			if( !connected.Contains( bubble.GetTile() ) ) {
				orphans.Add( bubble );
			}
		}
		return orphans;
	}

	/// <summary>
	/// The occupied tiles reached from the start tiles through neighbours whose bubbles pass the test.
	/// </summary>
	protected HashSet<Tile> GetConnectedTiles( List<Tile> start , System.Predicate<Bubble> joins ) {
		HashSet<Tile> found = new HashSet<Tile>( start );
		Queue<Tile> open = new Queue<Tile>( start );
		while( open.Count > 0 ) {
			foreach( Point point in GetNeighborPoints( open.Dequeue().GetGridPosition() ) ) {
				Tile tile = GetTile( point );
				if( tile != null && tile.GetOccupant() != null && !found.Contains( tile ) && joins( tile.GetOccupant() ) ) {
					found.Add( tile );
					open.Enqueue( tile );
				}
			}
		}
		return found;
	}
}
