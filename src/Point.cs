/*
 * A serializable, mutable pair of integer grid coordinates.
 */
using System;
using UnityEngine;

[Serializable]
public class Point {
	public int x;
	public int y;

	/// <summary>
	/// Returns a new instance on each call, so changing one cannot alter any other zero.
	/// </summary>
	public static Point zero {
		get {
			return new Point(0, 0);
		}
	}

	public Point() {
		x = 0;
		y = 0;
	}

	public Point(int x, int y) {
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Only x is checked; a negative odd x gives remainder -1, which also counts as odd.
	/// </summary>
	public bool IsEven() {
		return x % 2 == 0;
	}
	
	public override string ToString ()
	{
		return "(" + x + "," + y + ")";
	}
}
