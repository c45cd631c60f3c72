// Stand-in for the RageSpline curve library: it keeps the points of its path and its outline
// colour, and draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class RageSpline : MonoBehaviour {
	public Color outlineColor1 = Color.white;
	protected List<Vector3> _points = new List<Vector3>();

	public void ClearPoints() {
		_points.Clear();
	}

	/// <summary>
	/// Puts a point of the path at index, in world space.
	/// </summary>
	public void AddPointWorldSpace( int index, Vector3 position, Vector3 control ) {
		_points.Insert( index, position );
	}

	public void RefreshMesh() {}

	public int GetPointCount() {
		return _points.Count;
	}

	public Vector3 GetPositionWorldSpace( int index ) {
		return _points[ index ];
	}
}
