/*
 * One team slot: who owns it, which monster it holds, and whether it is a player or AI slot with a
 * skill value. A monsterIndex of -1 and an empty playerId mean the slot is unfilled. It is
 * serialized with the keys slot_type, player_id, skill and monster_index. Deserializing parses
 * numbers from their text, so any numeric type that prints as an integer works.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class TeamEntryData
{
	public int skill = 0;
	public string slotType = "player";
	public string playerId = string.Empty;
	public int monsterIndex = -1;
	
	public TeamEntryData()
	{}
	
	public Hashtable SerializeData()
	{
		Hashtable table = new Hashtable();
		table[ "slot_type" ] = slotType;
		table[ "player_id" ] = playerId;
		table[ "skill" ] = skill;
		table[ "monster_index" ] = monsterIndex;
		return table;
	}
	
	public void DeserializeData( Hashtable table )
	{
		slotType = table[ "slot_type" ].ToString();
		playerId = table[ "player_id" ].ToString();
		skill = int.Parse( table[ "skill" ].ToString() );
		monsterIndex = int.Parse( table[ "monster_index" ].ToString() );
	}
}
