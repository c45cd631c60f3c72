/*
 * A snapshot of each combat monster's markers and health plus the shared random seed, kept in a
 * Hashtable so it can be sent and applied to another Game. CreateFromGame builds it,
 * CreateFromTable wraps a received table, and ApplyToGame restores it. Each monster's entry is
 * keyed by team index and monster index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurnResults
{
	public Hashtable data;

	public TurnResults()
	{
	}

	public static TurnResults CreateFromGame( Game game )
	{
		TurnResults ret = new TurnResults();

		Hashtable d = new Hashtable();

		foreach( CombatTeam team in game.combatTeams )
		{
			foreach( CombatMonster monster in team.GetMonsters() )
			{
				Hashtable mdata = new Hashtable();

				List<string> keys = monster.GetMarkerKeys();

				// Counts are stored as "m_0", "m_1" and so on by position, so the order of this
				// list ties each name to its count.
				mdata[ "keys" ] = keys;

				for( int i = 0; i < keys.Count; i++ )
				{
					string key = keys[i];

					mdata[ "m_"+i ] = monster.GetMarkerCount( key );
				}

				mdata[ "h" ] = monster.GetHealthMarkerCount();

				// For example, team 1, monster 2 gives the key "1_2".
				d[ monster.GetTeam().GetIndex() + "_" + monster.GetIndex() ] = mdata;
			}
		}

		d[ "seed" ] = SharedRandom.GetInstance().GetSeed();

		ret.data = d;

		return ret;
	}

	public void ApplyToGame( Game game )
	{
		foreach( CombatTeam team in game.combatTeams )
		{
			foreach( CombatMonster monster in team.GetMonsters() )
			{
				// Expects each entry as Dictionary<string, object> and its keys as List<object>,
				// so data must come in that shape, as a table given to CreateFromTable.
				Hashtable mdata = new Hashtable( data[ monster.GetTeam().GetIndex() + "_" + monster.GetIndex() ] as Dictionary<string, object> );

				// Markers are cleared first, so the applied counts replace the old ones rather
				// than adding to them.
				monster.ClearMarkers();

				List<object> keys = mdata[ "keys" ] as List<object>;

				for( int i = 0; i < keys.Count; i++ )
				{
					string key = (string)keys[i];

					// Parsing via ToString accepts whatever numeric type the table holds.
					monster.AddMarker( int.Parse( mdata[ "m_"+i ].ToString() ), key );
				}

				monster.AddHealthMarker( float.Parse( mdata[ "h" ].ToString() ), null );
			}
		}

		// The seed is restored so later shared random rolls follow the same sequence.
		SharedRandom.GetInstance().SetSeed( int.Parse( data[ "seed" ].ToString() ) );
	}

	/// <summary>
	/// Wraps the table as it is, with no copy or checks.
	/// </summary>
	public static TurnResults CreateFromTable( Game game, Hashtable table )
	{
		TurnResults ret = new TurnResults();

		ret.data = table;

		return ret;
	}
}
