/*
 * Stores a team's name, color and entries, and converts them to and from Hashtables for network
 * messages. SerializeData writes the keys "entries", "name" and "color", with the color as an NGUI
 * hex string. DeserializeData reads the same keys back and expects "entries" as a list of
 * string-keyed dictionaries. It rebuilds the players list from scratch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TeamData
{
	public string teamName;
	public Color teamColor;
	
	public List< TeamEntryData > players;
	
	public TeamData()
	{}
	
	public Hashtable SerializeData()
	{
		Hashtable table = new Hashtable();
		
		List< Hashtable > teamTable = new List< Hashtable >();
		foreach ( TeamEntryData entryData in players )
		{
			teamTable.Add( entryData.SerializeData() );
		}
		table[ "entries" ] = teamTable;
		table[ "name" ] = teamName;
		table[ "color" ] = NGUITools.EncodeColor( teamColor );
		
		return table;
	}
	
	public void DeserializeData( Hashtable table )
	{
		// Starts a new list, so entries from before deserialization never survive.
		players = new List< TeamEntryData >();
		teamName = table[ "name" ].ToString();
		teamColor = NGUITools.ParseColor( table[ "color" ].ToString(), 0 );
		
		List< object > teamTable = table[ "entries" ] as List< object >;
		
		foreach ( Dictionary< string, object > t in teamTable )
		{
			TeamEntryData data = new TeamEntryData();
			data.DeserializeData( new Hashtable( t ) );
			players.Add( data );
		}
	}
	
	public void AddPlayer( string player_id )
	{
	}
	
	public void RemovePlayer( string player_id )
	{
		for ( int i = 0; i < players.Count; ++i )
		{
			TeamEntryData playerData = players[ i ];
			
			if ( playerData.playerId == player_id )
			{
				players.RemoveAt( i );
				// Steps the index back after a removal, so the entry that shifts into this
				// position is still checked and every match is removed.
				i--;
			}
		}
	}
}
