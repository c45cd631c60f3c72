/*
 * Holds one bubble's placement, element, type, string variables and visual model. Initialize must
 * run first, because it creates the variable store and applies the type. PlaceOnTile attaches the
 * bubble to a tile, or sends it into OnAbsorb if it overlaps an absorber. OnConnect runs the
 * type's events while counting itself in the game's runningCoroutines. OnAbsorb hands effects to
 * the nearest living monster and then destroys the bubble.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Holoville.HOTween;

public class Bubble : MonoBehaviour
{
	[HideInInspector]
	public float shootScaleFactor = 0.75f;
	/// <summary>
	/// When this is null, any team's absorber may take the bubble. PlaceOnTile clears it.
	/// </summary>
	public CombatMonster owner;
	/// <summary>
	/// Guards OnAbsorb so that it runs at most once.
	/// </summary>
	public bool absorbed;
	
	protected Tile _tile;
	protected BubbleField _field;
	protected Element _element;
	protected BubbleType _data;
	protected BubbleSprite _sprite;
	/// <summary>
	/// This is the instantiated model for the current type and element, and UpdateModel replaces
	/// it.
	/// </summary>
	protected GameObject _modelContainer;
	/// <summary>
	/// Parent of the model. AnimateSqueeze scales this object.
	/// </summary>
	public GameObject transformContainer;
	/// <summary>
	/// String store that actions read and write. It is cleared whenever the type changes.
	/// </summary>
	protected Dictionary<string, string> _variables;
	
	protected bool _destroyed = false;
	
	public string GetVariable(string key)
	{
		if (!_variables.ContainsKey(key))
		{
			// A missing key yields an empty string rather than throwing.
			return string.Empty;
		}
		return _variables[key];
	}

	/// <summary>
	/// For example, "12" gives 12, while a missing key or "abc" gives 0.
	/// </summary>
	public int GetIntValue(string key)
	{
		int value = 0;
		if (!int.TryParse(GetVariable(key), out value))
		{
			value = 0;
		}
		return value;
	}

	public void SetVariable(string key, string val)
	{
		_variables[key] = val;
    }

    /// <summary>
    /// Clears the owner, moves to the Default layer and registers with the tile. Unless place_only
    /// is set, it then checks for an absorber under the collider's sphere. If one is found, the
    /// bubble leaves the tile, becomes the sudden-death type, is absorbed and returns false.
    /// </summary>
    public bool PlaceOnTile(Tile tile, bool place_only = false)
    {
        owner = null;
        Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("Default"));

		_tile = tile;
		_tile.AddOccupant(this);

		if (!place_only)
		{
			Collider[] overlaps = Physics.OverlapSphere(transform.position, (collider as SphereCollider).radius);
			BubbleAbsorber found_absorber = null;
			foreach (Collider col in overlaps)
			{
				if (col.gameObject.layer == LayerMask.NameToLayer("Team Absorber") || col.gameObject.layer == LayerMask.NameToLayer("Other Absorber"))
				{
					found_absorber = col.GetComponent<BubbleAbsorber>();
					// The first absorber found is the one used.
					break;
				}
			}

			if (found_absorber != null)
            {
                // The tile is freed before OnAbsorb destroys this bubble.
                RemoveFromField();
                // The type is set before absorbing so that the absorb events come from the
                // sudden-death type.
                SetType(_field.GetGame().suddenDeathBubbleType);
                OnAbsorb(found_absorber, false);

                return false;
            }
        }

        return true;
	}
	
	public Tile GetTile()
	{
		return _tile;
	}
	
	public BubbleField GetField()
	{
		return _field;
	}
	
	/// <summary>
	/// This can be called on a bubble that is not on a tile.
	/// </summary>
	public void RemoveFromField()
	{
		if (_tile != null)
		{
			_tile.RemoveOccupant();
		}
		_tile = null;
	}
	
	public void Initialize(BubbleField field, BubbleType bubble_type)
	{
		_field = field;
		_variables = new Dictionary<string, string>();
		
		// Adds a kinematic rigidbody when none exists, so the bubble is not moved by physics.
		if (!rigidbody)
		{
			gameObject.AddComponent<Rigidbody>().isKinematic = true;
		}
				
		SetType(bubble_type);
	}
	
	/// <summary>
	/// Does nothing when the type is unchanged. The collider radius first divides out the old
	/// type's factor and then multiplies in the new one. For example, 1.0 with an old factor of 2
	/// and a new factor of 1.5 becomes 0.75.
	/// </summary>
	public virtual void SetType(BubbleType new_type)
	{
		if (new_type != _data)
		{
			if (_data != null)
			{
				(collider as SphereCollider).radius /= _data.radius;
			}
			_data = new_type;
			UpdateModel();
			(collider as SphereCollider).radius *= _data.radius;

			// A type change wipes every variable.
			_variables.Clear();
		}
	}
	
	public virtual void SetElement(Element new_element)
	{
		_element = new_element;
		UpdateModel();
	}
	
	/// <summary>
	/// Destroys the previous model and instantiates the type's prefab for the current element under
	/// transformContainer, resetting its local transform. The prefab must have a BubbleSprite
	/// component.
	/// </summary>
	public void UpdateModel()
	{
		if (_modelContainer != null)
		{
			Destroy(_modelContainer);
		}
		_modelContainer = Instantiate(_data.GetModelPrefab(_element)) as GameObject;
		_modelContainer.transform.parent = transformContainer.transform;
		
		_modelContainer.transform.localPosition = Vector3.zero;
        _modelContainer.transform.localScale = Vector3.one;
        _modelContainer.transform.localRotation = Quaternion.identity;
		
		_sprite = _modelContainer.GetComponent<BubbleSprite>();
		_sprite.Initialize(this);
		_sprite.SetElement(_element);
	}
	
	public virtual Element GetElement()
	{
		return _element;
	}
	
	public virtual void OnFire()
	{
		SoundSystem.GetInstance().PlaySound(_data.fireSound);
	}
	
	public virtual void OnBounce()
	{
		SoundSystem.GetInstance().PlaySound(_data.bounceSound);
	}
	
	/// <summary>
	/// Squashes to 0.75 on x and y, then tweens back to full scale over 0.1 seconds with an elastic
	/// ease.
	/// </summary>
	public void AnimateSqueeze()
	{
		transformContainer.transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);
		HOTween.To(transformContainer.transform, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutElastic));
	}
	
	public virtual IEnumerator OnConnect(Bubble other)
	{
        // The counter stays raised until every event of this type has finished.
        GetField().GetGame().runningCoroutines++;

        GetModel().transform.localRotation = Quaternion.identity;
        SoundSystem.GetInstance().PlaySound(_data.connectSound);

        AnimateSqueeze();
        // Each event runs to completion before the next one starts.
        foreach (var bubbleEvent in _data.bubbleEvents)
        {
			yield return _field.GetGame().StartCoroutine(bubbleEvent.Execute(this, other));
        }

        // A non-persistent type reverts to the base type, which clears its variables. This happens
        // only if the bubble is still on a tile after its events.
        if (!_data.persist && GetTile() != null)
        {
		    SetType(_field.GetGame().baseBubbleType);
        }

        GetField().GetGame().runningCoroutines--;

        yield break;
	}
	
	/// <summary>
	/// Picks the nearest non-dead absorb target by world distance. If none exists, no sound, events
	/// or effect occur, but the bubble is still destroyed.
	/// </summary>
	public virtual void OnAbsorb(BubbleAbsorber absorber, bool is_direct)
	{
		if (absorbed) { return; }
		absorbed = true;

		float cur_dist = float.MaxValue;
		CombatMonster curMon = null;

		List<CombatMonster> targets = absorber.GetTeam().GetAbsorbTargets();
		foreach (CombatMonster monster in targets)
		{
			if (monster.IsDead()) {
                continue;
            }

			float new_dist = (monster.gameObject.transform.position - transform.position).magnitude;
			if (new_dist < cur_dist)
			{
				curMon = monster;
				cur_dist = new_dist;
			}
		}
		
		if (curMon != null)
		{
			SoundSystem.GetInstance().PlaySound(_field.GetGame().absorbSound);

			// A direct hit uses the direct absorb events only when that list is non-empty.
			// Otherwise the regular absorb events run.
			if (is_direct && _data.directAbsorbEvents.Count > 0)
			{
				foreach (AbsorbEvent gameEvent in _data.directAbsorbEvents)
				{
					gameEvent.Execute(this, curMon);
				}
			}
			else {
				foreach (AbsorbEvent gameEvent in _data.absorbEvents)
				{
					gameEvent.Execute(this, curMon);
				}
			}
			
			GameObject absorb_effect = Instantiate(_field.GetGame().absorbEffectPrefab) as GameObject;
			Util.InitializeTransform(absorb_effect);
			absorb_effect.transform.position = transform.position;
		}
		
       	// The model is detached so it outlives DestroyBubble. It flies toward the monster, shrinks
       	// to zero and is destroyed after 0.25 seconds.
       	GetModel().transform.parent = null;
		if (curMon != null)
		{
			HOTween.To(GetModel().transform, 0.25f, new TweenParms().Prop("position", curMon.modelContainer.transform.position).Prop("localScale", Vector3.zero).Ease(EaseType.EaseInQuad));
		}
		Destroy(GetModel(), 0.25f);
        
		DestroyBubble();
	}

	void Update()
	{
	}
	
	/// <summary>
	/// Rotates the model to face the direction, with a fixed rotation offset. This applies only to
	/// sprites that orient to movement.
	/// </summary>
	public void OrientTo(Vector3 direction)
	{
		if (!_sprite.orientToMovement) {
            return;
        }
		
		GetModel().transform.rotation = Quaternion.LookRotation(direction, Vector3.back) * Quaternion.Euler(-90, -90, -90);
	}
	
	public GameObject GetModel()
	{
		return _modelContainer;
	}
	
	public BubbleType GetData()
	{
		return _data;
	}
	
	/// <summary>
	/// Sends PreDestroy to this object and its children before destroying it, and receivers are
	/// optional.
	/// </summary>
	public void DestroyBubble()
	{
		_destroyed = true;
		base.BroadcastMessage("PreDestroy", SendMessageOptions.DontRequireReceiver);
		Destroy(this.gameObject);
	}
}
