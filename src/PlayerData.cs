/*
 * Holds a player's display data. GetEncodedName wraps the name in a color tag built from
 * Util.ColorToHex and closes it with [-].
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerData : MonoBehaviour {
	public string playerName;
	public string uniqueId;
	public Color color;
	public bool isPlayer;
	public int skill;
	public List<MonsterData> monsters;

	public TeamEntryData _data;

	public void Initialize(TeamEntryData data) {
		_data = data;
	}

	public string GetEncodedName() {
		return "[" + Util.ColorToHex(color, false) + "]" + GetStrippedName() + "[-]";
	}

	public string GetStrippedName() {
		return playerName;
	}
}
