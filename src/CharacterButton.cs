/*
 * A draggable UI button stands for one monster, both in lobby lists and inside team slots. On
 * press it remembers its parent and local position. A drag that leaves the button moves it under
 * containerPanel, turns off its collider and makes it follow the pointer on the panel's plane. On
 * release, an undragged press counts as a click and opens the Monsterpedia. A drag is offered to
 * the CharacterButtonDropTarget under the pointer, falling back to onUnhandledDropped, and the
 * button always goes back to its old parent and position. CanBeMovedByLocalPlayer gates every
 * interaction.
 */
using UnityEngine;
using Holoville.HOTween;

public class CharacterButton : MonoBehaviour
{
	/// <summary>
	/// Handlers receive the button itself, so one handler can serve many buttons.
	/// </summary>
	public delegate void CharacterButtonHandler( CharacterButton button );

	public CharacterButtonHandler onClick;
	public CharacterButtonHandler onUnhandledDropped;

	public UITK2DSprite sprite;

	public UILabel nameLabel;
	
	/// <summary>
	/// Set only by Initialize; UpdateButton reads it without a null check, so Initialize must run
	/// first.
	/// </summary>
	protected MonsterData _data;
	public int monsterIndex;

	protected bool _pressed = false;
	protected bool _dragging = false;

	/// <summary>
	/// Empty means unowned; otherwise it is compared with the network's local ID to decide who may
	/// drag.
	/// </summary>
	public string ownerName;
	
	public UIPanel containerPanel;

	/// <summary>
	/// Saved on press and restored on release, so a drag never leaves the button in a new place.
	/// </summary>
	protected GameObject _oldParent;
	protected Vector3 _oldPosition;
	
	/// <summary>
	/// Built when a drag starts and used by every later OnDrag to place the button.
	/// </summary>
	protected Plane _dragPlane;

	protected CharacterSlot _slot;
	
	public UIForwardEvents forwardEvents;

	public void Initialize( MonsterData data, int index )
	{
		_slot = null;

		monsterIndex = index;

		_data = data;
		_pressed = false;

		ownerName = string.Empty;

		UpdateButton();
	}

	public void UpdateButton()
	{
		nameLabel.text = _data.GetEncodedName();

		tk2dSprite sprite_set = _data.mainSprite;

		sprite.SwitchCollectionAndSprite( sprite_set.Collection, sprite_set.spriteId );

		sprite.MakePixelPerfect();
	}

	/// <summary>
	/// The host may move any button; other players may move unowned buttons or their own.
	/// </summary>
	public bool CanBeMovedByLocalPlayer()
	{
		if( NetworkManager.GetInstance().IsHost() )
		{
			return true;
		}

		if( ownerName == string.Empty )
		{
			return true;
		}

		if( NetworkManager.GetInstance().GetLocalID() == ownerName )
		{
			return true;
		}

		return false;
	}

	public void OnPress( bool pressed )
	{
		if( !CanBeMovedByLocalPlayer() )
		{
			return;
		}

		_pressed = pressed;

		if( _pressed )
		{
			SoundSystem.GetInstance().PlaySound( Globals.GetInstance().dragDownSound );

			// Captured before OnDrag reparents the button under containerPanel.
			_oldParent = transform.parent.gameObject;
			_oldPosition = transform.localPosition;
		}
		else
		{
			// A press that never turned into a drag is treated as a click.
			if( !_dragging )
			{
				if( onClick != null )
				{
					onClick( this );
				}

				if( _data != null )
				{
					Monsterpedia.GetInstance().Show( _data );
				}
			}
			else
			{
				// The collider was turned off when the drag began, so the hovered object is
				// whatever lies under the button.
				GameObject underMouse = UICamera.hoveredObject;

				bool wasHandled = false;

				if( underMouse )
				{
					CharacterButtonDropTarget target = underMouse.GetComponent<CharacterButtonDropTarget>();

					if( target && target.onDropped != null )
					{
						// The target's handler returns true if it took the drop, for example
						// CharacterSlot.OnCharacterDroppedOntoButton.
						wasHandled = target.onDropped( this );
					}


				}

				if( !wasHandled )
				{
					SoundSystem.GetInstance().PlaySound( Globals.GetInstance().dragReleaseSound );

					if( onUnhandledDropped != null )
					{
						onUnhandledDropped( this );
					}
				}

				// Restored even after a handled drop; a handler acts by sending commands and does
				// not move this button.
				transform.parent = _oldParent.transform;
				
				transform.localPosition = _oldPosition;

				BroadcastMessage( "CheckParent", SendMessageOptions.DontRequireReceiver );
			}

			// Turned back on so the button can be pressed and hovered again.
			collider.enabled = true;

			_dragging = false;
			_pressed = false;
		}
	}
	
	
	public void OnDrag( Vector2 delta )
	{
		if( !CanBeMovedByLocalPlayer() )
		{
			return;
		}

		// A drag begins only once the pointer leaves the button, so small movements over it still
		// end as a click.
		if( !_dragging && UICamera.hoveredObject != gameObject )
		{
			SoundSystem.GetInstance().PlaySound( Globals.GetInstance().dragStartSound );

			_dragging = true;
			transform.parent = containerPanel.transform;
			collider.enabled = false;

			// The plane faces the panel's back direction and passes through the panel's position,
			// which keeps the dragged button in the panel's plane.
			_dragPlane = new Plane( containerPanel.transform.rotation * Vector3.back, containerPanel.transform.position );

			BroadcastMessage( "CheckParent", SendMessageOptions.DontRequireReceiver );
		}

		if( _dragging )
		{
			Ray ray = UICamera.currentCamera.ScreenPointToRay( UICamera.currentTouch.pos );
			float distance;
			// distance is how far along the ray it meets the plane; the button is placed at that
			// point.
			_dragPlane.Raycast( ray, out distance );
			transform.position = ray.origin + ray.direction * distance;
		}
	}
	
	public void LateUpdate()
	{
	}

	public MonsterData GetMonsterData()
	{
		return _data;
	}

	/// <summary>
	/// Buttons outside a slot forward scroll events; slotted buttons do not.
	/// </summary>
	public void SetSlot( CharacterSlot slot )
	{
		_slot = slot;

		if( _slot == null )
		{
			forwardEvents.onScroll = true;
		}
		else
		{
			forwardEvents.onScroll = false;
		}
	}

	public CharacterSlot GetSlot()
	{
		return _slot;
	}
}
