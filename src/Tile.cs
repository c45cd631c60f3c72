/*
 * Holds one grid cell of a BubbleField, with its grid coordinate and at most one Bubble. Adding a
 * bubble drops the old reference and then places the new bubble under the field at this cell's
 * position.
 */
using UnityEngine;
using System;

/**
 * A tile on the BubbleField.  Holds a bubble and gets refreshed
 * whenever the field is refreshed
 */
[Serializable]
public class Tile {
	protected	Point					_gridPosition;
	protected	BubbleField				_field;
	protected	Bubble					_occupant;

	public Tile(BubbleField field, Point grid_position) {
		_field = field;
		_gridPosition = grid_position;
	}

	public Point GetGridPosition() {
		return _gridPosition;
	}

	public Vector3 GetPosition() {
		return _field.GetPosition(_gridPosition);
	}

	public void AddOccupant(Bubble occupant) {
		// The earlier bubble is only unlinked, not destroyed, so a caller who needs it should take
		// it from RemoveOccupant first.
		RemoveOccupant();
		_occupant = occupant;
		_occupant.gameObject.transform.parent = _field.transform;
		_occupant.gameObject.transform.localScale = Vector3.one;
		_occupant.gameObject.transform.localRotation = Quaternion.identity;
		_occupant.gameObject.transform.localPosition = GetPosition();
	}

	public Bubble RemoveOccupant() {
		Bubble previous_occupant = _occupant;
		_occupant = null;
		return previous_occupant;
	}

	public Bubble GetOccupant() {
		return _occupant;
	}
}
