// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BubbleField : MonoBehaviour {
	public int levelWidth;
	public int levelHeight;
	public float bubbleHeight;
	public void Initialize( Game game ) {}
	public Game GetGame() { return null; }
	public Tile GetTile( int x, int y ) { return null; }
	public Tile GetTile( Point point ) { return null; }
	public bool IsValidTile( Point point ) { return false; }
	public Point GetGridPosition( Vector3 position ) { return null; }
	public Vector3 GetPosition( Point point ) { return Vector3.zero; }
	public List<Point> GetNeighborPoints( Point point ) { return null; }
	public IEnumerable<Bubble> GetBubbles() { return null; }
	public IEnumerable<Bubble> GetMatches( Bubble bubble, int min_size ) { return null; }
	public IEnumerable<Bubble> GetOrphanedBubbles() { return null; }
	public IEnumerable<Tile> GetValidTiles() { return null; }
}
