/*
 * Builds and holds the UI for one team. Initialize hides the slot template, clones it into three
 * slots named "Slot 0" to "Slot 2", and passes each slot this panel. The lobby uses the panel's
 * index and the live slot list to apply slot commands. LoadFromTeamData shows the team's color and
 * name.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamPanel : MonoBehaviour 
{
	protected int _teamIndex = 0;
	protected Lobby _lobby;
	public CharacterSlot slotTemplate;
	protected List< CharacterSlot > _slots;
	
	public UIGrid grid;
	public UISlicedSprite background;
	public UILabel teamName;
	
	public void Initialize( Lobby lobby, int team_index )
	{
		_teamIndex = team_index;
		_lobby = lobby;
		_slots = new List< CharacterSlot >();
		// The template is hidden so that only the three clones show in the grid.
		slotTemplate.gameObject.SetActive( false );
		
		// The bound is inclusive, so exactly three slots are made, matching the three entries per
		// team that the lobby sets up.
		for ( int i = 0; i <= 2; ++i )
		{
			GameObject root = Util.CreateChild( slotTemplate.gameObject, slotTemplate.transform.parent.gameObject );
			root.name = "Slot " + i;
			CharacterSlot slot = root.GetComponent< CharacterSlot >();
			root.SetActive( true );
			slot.Initialize( this );
			_slots.Add( slot );
		}
		
		// Lays out the new slots after they are all added.
		grid.Reposition();
	}
	
	public List< CharacterSlot > GetSlots()
	{
		// Returns the live list, so callers index the panel's actual slots.
		return _slots;
	}
	
	public int GetIndex()
	{
		return _teamIndex;
	}
	
	public Lobby GetLobby()
	{
		return _lobby;
	}
	
	public void LoadFromTeamData( TeamData data )
	{
		background.color = data.teamColor;
		teamName.text = data.teamName;
	}
}
