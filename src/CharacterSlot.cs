/*
 * One slot of a team in the lobby, which holds at most one monster button. Drops and clicks do not
 * change the slot directly; they send AddMonster, RemoveMonster or SetSlotType lobby commands
 * through NetworkManager. State changes only in AddMonster, RemoveMonster, SetSlotType and
 * LoadFromEntryData. Initialize must supply the owning TeamPanel before GetIndex or button
 * creation is used. slotType picks a player slot or one of three AI levels and sets the label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterSlot : MonoBehaviour
{
	protected TeamPanel _teamPanel;

	public CharacterButtonDropTarget dropTarget;
	public GameObject buttonContainer;

	public CharacterButton attachedButton;

	public UILabel label;

	public UILabel changeLabel;

	/// <summary>
	/// Expected values are "player", "ai_easy", "ai_normal" and "ai_hard"; ShowSlotText leaves the
	/// label unchanged for any other value.
	/// </summary>
	public string slotType = "player";
	
	public void Initialize( TeamPanel team_panel )
	{
		_teamPanel = team_panel;
		
		dropTarget.onDropped += OnCharacterDroppedOntoButton;
		
		ShowSlotText();

		// Only the host sees the change label, matching OnClick, which acts only for the host.
		if( !NetworkManager.GetInstance().IsHost() )
		{
			changeLabel.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Player slots show slot_name, either the free text or an owner's ID; AI slots ignore it.
	/// </summary>
	public void ShowSlotText( string slot_name = "Slot Free!" )
	{
		if( slotType == "player" )
		{
			label.text = slot_name;
		}
		else if( slotType == "ai_normal" )
		{
			label.text = "[FFFF00]Normal AI[-]";
		}
		else if( slotType == "ai_easy" )
		{
			label.text = "[FFFF00]Easy AI[-]";
		}
		else if( slotType == "ai_hard" )
		{
			label.text = "[FFFF00]Hard AI[-]";
		}
	}

	public bool OnCharacterDroppedOntoButton( CharacterButton button )
	{
		// A button from another slot is refused, so its onUnhandledDropped fires and asks its own
		// slot to remove it.
		if( button.GetSlot() != null && button.GetSlot() != this )
		{
			return false;
		}

		Hashtable data = new Hashtable();

		data[ "monster_id" ] = button.monsterIndex;
		data[ "team_id" ] = _teamPanel.GetIndex();
		data[ "slot_id" ] = GetIndex();

		NetworkManager.GetInstance().SendCommand( "AddMonster", data, "lobby" );

		return true;
	}

	/// <summary>
	/// Hooked to the attached button's onUnhandledDropped, so dropping that button on nothing asks
	/// to empty this slot.
	/// </summary>
	public void OnCharacterDroppedOffButton( CharacterButton button )
	{
		Hashtable data = new Hashtable();

		data[ "team_id" ] = _teamPanel.GetIndex();
		data[ "slot_id" ] = GetIndex();

		NetworkManager.GetInstance().SendCommand( "RemoveMonster", data, "lobby" );
	}

	void Update()
	{
	}

	/// <summary>
	/// This slot's position in the team's slot list; IndexOf gives -1 if the slot is not in that
	/// list.
	/// </summary>
	public int GetIndex()
	{
		return _teamPanel.GetSlots().IndexOf( this );
	}

	public bool AddMonster( MonsterData data, string owner )
	{
		// A slot holds one button; a second add returns false with no sound.
		if( attachedButton != null )
		{
			return false;
		}

		SoundSystem.GetInstance().PlaySound( Globals.GetInstance().acceptSound );

		ShowSlotText( owner );

		attachedButton = _teamPanel.GetLobby().CreateCharacterButton( buttonContainer );
		attachedButton.Initialize( data, 0 );
		attachedButton.ownerName = owner;
		attachedButton.onUnhandledDropped += OnCharacterDroppedOffButton;
		attachedButton.SetSlot( this );

		return true;
	}

	public bool RemoveMonster()
	{
		if( attachedButton == null )
		{
			return false;
		}

		ShowSlotText();

		SoundSystem.GetInstance().PlaySound( Globals.GetInstance().cancelSound );

		// Unity destroys the object at the end of the frame, while the reference is cleared now.
		Destroy( attachedButton.gameObject );
		attachedButton = null;

		return true;
	}

	/// <summary>
	/// Rebuilds the slot from entry data: drops any button, resets the type and label, then adds a
	/// button if a player ID is set.
	/// </summary>
	public void LoadFromEntryData( TeamEntryData entry_data )
	{
		if( attachedButton != null )
		{
			Destroy( attachedButton.gameObject );
			attachedButton = null;
		}

		slotType = entry_data.slotType;
		ShowSlotText();

		// The first ShowSlotText sets the label for the type; for player slots this call then
		// replaces it with the player ID.
		if( entry_data.slotType == "player" && entry_data.playerId != string.Empty )
		{
			ShowSlotText( entry_data.playerId );
		}

		// Any slot type with a non-empty playerId gets a button, and monsterIndex must index the
		// Globals monster list.
		if( entry_data.playerId != string.Empty )
		{
			attachedButton = _teamPanel.GetLobby().CreateCharacterButton( buttonContainer );

			MonsterData data = Globals.GetInstance().monsters[entry_data.monsterIndex];

			attachedButton.Initialize( data, 0 );
			attachedButton.ownerName = entry_data.playerId;
			attachedButton.onUnhandledDropped += OnCharacterDroppedOffButton;
			attachedButton.SetSlot( this );
		}
	}

	public void OnClick()
	{
		List<string> types = new List<string>();

		types.Add( "player" );
		types.Add( "ai_easy" );
		types.Add( "ai_normal" );
		types.Add( "ai_hard" );

		if( NetworkManager.GetInstance().IsHost() )
		{
			SoundSystem.GetInstance().PlaySound( Globals.GetInstance().buttonPressSound );

			Hashtable data = new Hashtable();

			// Cycles through the types. For example, "ai_normal" is at index 2, so (2+1)%4=3 gives
			// "ai_hard". "ai_hard" wraps to "player", and an unknown type gives -1+1=0, also
			// "player".
			data[ "slot_type" ] = types[ ( types.IndexOf( slotType ) + 1 ) % types.Count ];

			data[ "team_id" ] = _teamPanel.GetIndex();
			data[ "slot_id" ] = GetIndex();

			NetworkManager.GetInstance().SendCommand( "SetSlotType", data, "lobby" );
		}
	}

	public void SetSlotType( string new_type )
	{
		slotType = new_type;

		// Does nothing if the slot is empty; the label is refreshed afterwards to show the new
		// type.
		RemoveMonster();

		ShowSlotText();
	}
}
