/*
 * Represents one combatant on a slingshot: it holds HP, per-element resource counts, pending
 * markers, buffs and abilities, and drives its on-screen labels. Initialize wires the slingshot
 * and facing, then SetData swaps in a MonsterData and rebuilds the sprite, abilities and granted
 * buffs. During play, hits pile up as health markers and keyed markers, and the FlushMarkers
 * coroutine applies them in order: health change, resource collection, condition buffs, then
 * clearing. Buffs hook their DecrementLife and ActivateEvents coroutines into monster or team turn
 * delegates through AddCallbackToCondition, and RemoveBuff unhooks them. CalculateValue passes a
 * number through each calculated buff that matches a tag list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class CombatMonster : MonoBehaviour {
	/// <summary>
	/// Callbacks return IEnumerator, so subscribers are coroutine bodies; the multicast chains are
	/// built by AddCallbackToCondition.
	/// </summary>
	public delegate IEnumerator BuffConditionCallback();
	public BuffConditionCallback onTurnStart;
	public BuffConditionCallback onTurnEnd;

	protected Slingshot _slingshot;
	
	protected MonsterData _data;
	
	public int HP;
	
	public int maxHP;
	
	protected Dictionary<string, int> _resources;
	
	protected Dictionary<string, int> _markers;
	
	public GameObject effectContainer;
	public GameObject modelContainer;
	public GameObject statContainer;
	public GameObject characterContainer;
	public UILabel nameLabel;
	public UILabel ownerLabel;
	public UILabel hpLabel;
	public GameObject healthBarFill;
	public ResourceDisplay resourceDisplay;
	public GameObject deathPrefab;
	
	/// <summary>
	/// Pending HP change as a float, because element modifiers can make fractional amounts;
	/// FlushMarkers rounds it toward zero and applies it.
	/// </summary>
	protected float _healthMarkers;

	protected CombatPlayer _player;
	
	public List<Buff> _buffs;
	
	public tk2dSprite characterSprite;

	public bool oneMore;

	public List<Ability> _abilities;

	public bool isFirstMove = true;

	public float absorbPrecedence = 0f;
	
	/// <summary>
	/// Order matters: the dictionaries and _player must exist before SetData, because SetData calls
	/// UpdateTitle, which reads resource counts and the player's name. HP is set from the data
	/// first, so a new monster starts at full health.
	/// </summary>
	public void Initialize(MonsterData data, CombatPlayer player, Slingshot slingshot) {
		_slingshot = slingshot;
		
		_resources = new Dictionary<string, int>();
		_markers = new Dictionary<string, int>();
		_buffs = new List<Buff>();

		HP = data.HP;

		// The wrapper's x scale is the team's fire direction, so a direction of -1 mirrors the
		// model and effects together; the stat container sits outside the wrapper and only has its
		// x position mirrored, so its labels are not drawn backwards.
		GameObject sprite_wrap = new GameObject("Sprite Direction");
		sprite_wrap.transform.parent = modelContainer.transform.parent;
		Util.InitializeTransform(sprite_wrap);
		effectContainer.transform.parent = sprite_wrap.transform;
		modelContainer.transform.parent = sprite_wrap.transform;
		Util.InitializeTransform(effectContainer);
		Vector3 new_position = statContainer.transform.localPosition;
		new_position.x *= _slingshot.GetTeam().GetFireDirection().x;
		statContainer.transform.localPosition = new_position;
		sprite_wrap.transform.localScale = new Vector3(1 * _slingshot.GetTeam().GetFireDirection().x, 1, 1);

		_player = player;
		
		SetData(data);
	}

	public void SetPlayer(CombatPlayer player) {
		_player = player;
		UpdateTitle();
	}
	
	/// <summary>
	/// On a data swap, the old buffs, sprite and ability objects are destroyed first. Current HP is
	/// kept and only clamped down, so 30 HP moving to data with 20 HP gives 20/20, while 10 HP
	/// stays 10/20.
	/// </summary>
	public void SetData(MonsterData data) {
		if (_data != null) {
			RemoveBuffs();
			Destroy(characterSprite.gameObject);
			characterSprite = null;
			foreach (Ability ability in _abilities) {
				Destroy(ability.gameObject);
			}
		}
		
		_data = data;
		maxHP = _data.HP;
		if (HP > maxHP) {
			HP = maxHP;
		}
		
		GameObject sprite_object = (GameObject)GameObject.Instantiate(data.spritePrefab);
		characterSprite = sprite_object.GetComponent<tk2dSprite>();
		sprite_object.transform.parent = modelContainer.transform;
		Util.InitializeTransform(sprite_object);
		Util.SetLayerRecursively(sprite_object, LayerMask.NameToLayer("Monsters"));

		_abilities = _data.AttachAbilities(gameObject);

		// The display is emptied here and refilled by UpdateTitle from the current resource
		// counts.
		resourceDisplay.Clear();
		
		UpdateTitle();
		// Grants come from the abilities listed on the data, not from the instances just attached;
		// AddBuff replaces any same-named buff rather than stacking it.
		GrantBuffs();
	}

	/// <summary>
	/// RemoveBuff takes the buff out of _buffs, so the index steps back and stays at 0 until the
	/// list is empty.
	/// </summary>
	public void RemoveBuffs() {
		for (int i = 0; i < _buffs.Count; i++) {
			Buff other_buff = _buffs[i];
			RemoveBuff(other_buff);
			i--;
		}
	}
	
	public void GrantBuffs() {
		foreach (Ability ability in _data.abilities) {
			if (ability.grantedBuff) {
				AddBuff(ability.grantedBuff);
			}
		}
	}

	/// <summary>
	/// Team conditions subscribe on the team's delegates, so the callback stays there until removed
	/// with the same condition. Conditions not listed, such as None, are ignored.
	/// </summary>
	public void AddCallbackToCondition(BuffCondition buff_condition, BuffConditionCallback callback) {
		switch (buff_condition) {
			case BuffCondition.StartTurn:
				onTurnStart += callback;
				break;
			case BuffCondition.EndTurn:
				onTurnEnd += callback;
				break;
			case BuffCondition.StartTeamTurn:
				GetTeam().onTurnStart += callback;
				break;
			case BuffCondition.EndTeamTurn:
				GetTeam().onTurnEnd += callback;
				break;
		}
	}

	public void RemoveCallbackFromCondition(BuffCondition buff_condition, BuffConditionCallback callback) {
		switch (buff_condition) {
			case BuffCondition.StartTurn:
				onTurnStart -= callback;
				break;
			case BuffCondition.EndTurn:
				onTurnEnd -= callback;
				break;
			case BuffCondition.StartTeamTurn:
				GetTeam().onTurnStart -= callback;
				break;
			case BuffCondition.EndTeamTurn:
				GetTeam().onTurnEnd -= callback;
				break;
		}
	}

	/// <summary>
	/// A buff with the same buffName is removed first, so buffs replace rather than stack. The
	/// prefab is copied and parented to this monster, and the copy is initialized before its
	/// callbacks are subscribed. The copy is returned so callers can animate it, as FlushMarkers
	/// does.
	/// </summary>
	public Buff AddBuff(Buff buff) {
		RemoveBuffFromPrefab(buff);
		GameObject buff_object = (GameObject)GameObject.Instantiate(buff.gameObject);
		buff_object.transform.parent = transform;
		Util.InitializeTransform(buff_object);
		Buff new_buff = buff_object.GetComponent<Buff>();
		new_buff.Initialize(this);
		_buffs.Add(new_buff);
		if (new_buff.durationCondition != BuffCondition.None) {
			AddCallbackToCondition(new_buff.durationCondition, new_buff.DecrementLife);
		}
		if (new_buff.activationCondition != BuffCondition.None) {
			AddCallbackToCondition(new_buff.activationCondition, new_buff.ActivateEvents);
		}
		Debug.Log("Added buff: " + new_buff + " to " + this);
		return new_buff;
	}

	/// <summary>
	/// Unsubscribing builds new delegates for the same instance and method, which compare equal, so
	/// -= finds the ones added in AddBuff. A buff not in the list is ignored.
	/// </summary>
	public void RemoveBuff(Buff buff) {
		if (_buffs.Contains(buff)) {
			if (buff.durationCondition != BuffCondition.None) {
				RemoveCallbackFromCondition(buff.durationCondition, buff.DecrementLife);
			}		
			if (buff.activationCondition != BuffCondition.None) {
				RemoveCallbackFromCondition(buff.activationCondition, buff.ActivateEvents);
			}
			_buffs.Remove(buff);
			Destroy(buff.gameObject);
		}
	}
	
	/// <summary>
	/// Removing shifts later entries down, so i steps back to recheck the same slot.
	/// </summary>
	public void RemoveBuffFromPrefab(Buff buff_type) {
		for (int i = 0; i < _buffs.Count; i++) {
			Buff other_buff = _buffs[i];
			if (other_buff.buffName == buff_type.buffName) {
				RemoveBuff(other_buff);
				i--;
			}
		}
	}
	
	/// <summary>
	/// Lists only each shortfall: a cost of 3 with 1 held adds a text for 2. An affordable ability
	/// gives an empty string.
	/// </summary>
	public string GetRequiredResourcesText(Ability ability) {
		string required_resources_text = string.Empty;
		foreach (AbilityCost cost in ability.costs) {
			int missing_resources = cost.cost - GetResourceCount(cost.element.elementName);
			if (missing_resources > 0) {
				required_resources_text += Ability.GetCostText(cost.element, missing_resources + string.Empty) + " ";
			}
		}
		required_resources_text = required_resources_text.Trim();
		return required_resources_text;
	}

	/// <summary>
	/// The debug free-powers check sits inside the loop, so it only takes effect for abilities that
	/// have at least one cost; abilities with no costs return true anyway.
	/// </summary>
	public bool CanUseAbility(Ability ability) {
		if (ability.isPassive)
			return false;
		foreach (AbilityCost cost in ability.costs) {
			if (Globals.GetInstance().debug &&
				Globals.GetInstance().debugFeatures.freePowers) {
				return true;
			}
			if (GetResourceCount(cost.element.elementName) < cost.cost) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Costs are spent silently, so no floating text appears; AddResource clamps at 0, so spending
	/// more than is held ends at 0.
	/// </summary>
	public void SpendForAbility(Ability ability) {
		Debug.Log("Spending for ability...");
		if (!CanUseAbility(ability)) {
			Debug.Log("Can't afford ability: " + ability.abilityName);
			return;
		}
		foreach (AbilityCost cost in ability.costs) {
			AddResource(-cost.cost, cost.element, true);
		}
	}
	
	public void AddHealthMarker(float amount, Element element) {
		if (element != null) {
			float incoming_damage_modifier = GetData().element.GetIncomingDamageModifier(element);
			// A modifier of exactly 1 scales nothing and shows no text, and a modifier of 0 blocks
			// the damage.
			if (amount < 0 && incoming_damage_modifier != 1) {
				FloatingText floating_text = ((GameObject)GameObject.Instantiate(Resources.Load("Floating Text"))).GetComponent<FloatingText>();
				Util.InitializeTransform(floating_text.gameObject);
				floating_text.velocity.x = Random.Range(-3f, 3f);
				floating_text.velocity.y = Random.Range(2f, 3f);
				floating_text.gameObject.transform.position = transform.position + new Vector3(0, 1, 0);
				if (incoming_damage_modifier < 0) {
					floating_text.Initialize("[" + Util.ColorToHex(element.color, false) + "]Absorbed![-]");
				} else if (incoming_damage_modifier < 1) {
					floating_text.Initialize("[" + Util.ColorToHex(element.color, false) + "]Resist![-]");
				} else if (incoming_damage_modifier > 1) {
					floating_text.Initialize("[" + Util.ColorToHex(element.color, false) + "]Weakness![-]");
				}
				// Only damage is scaled, and only when the modifier is not 1. A negative
				// modifier turns damage into healing, so -4 damage with a modifier of -0.5 adds
				// +2.
				amount *= incoming_damage_modifier;
			}
		}
		// Only accumulated here; HP changes when FlushMarkers runs.
		_healthMarkers += amount;
	}
	
	public MonsterData GetData() {
		return _data;
	}
	
	public string GetEncodedName() {
		return "[" + Util.ColorToHex(_data.element.color, false) + "]" + GetStrippedName() + "[-]";
	}

	public string GetStrippedName() {
		return _data.monsterName;
	}
	
	/// <summary>
	/// Counts add up per key, and a missing key counts as 0.
	/// </summary>
	public void AddMarker(int points, string key) {
		_markers[key] = GetMarkerCount(key) + points;
	}
	
	/// <summary>
	/// Each resource marker is also credited to the first global element, so that key tallies the
	/// total of all resource markers.
	/// </summary>
	public void AddResourceMarker(int points, Element element) {
		AddMarker(points, element.elementName);
		AddMarker(points, Globals.GetInstance().elements[0].elementName);
	}
	
	public void AddResource(int points, Element element) {
		AddResource(points, element, false);
	}	
	
	/// <summary>
	/// Counts are clamped to 0–9: 8 plus 3 gives 9, and 1 minus 3 gives 0. The floating text shows
	/// the requested points, not the clamped change.
	/// </summary>
	public void AddResource(int points, Element element, bool silent) {
		if (!silent) {
			CreateFloatingText(points, "[" + Util.ColorToHex(element.boldColor, false) + "][RES][-]");
		}
		_resources[element.elementName] = GetResourceCount(element.elementName) + points;
		if (_resources[element.elementName] > 9) {
			_resources[element.elementName] = 9;
		}
		if (_resources[element.elementName] < 0) {
			_resources[element.elementName] = 0;
		}
		UpdateTitle();
	}
	
	/// <summary>
	/// Returns a copy, so callers can change markers while walking the keys.
	/// </summary>
	public List<string> GetMarkerKeys() {
		List<string> keys = new List<string>();
		foreach (string key in _markers.Keys) {
			keys.Add(key);
		}
		return keys;
	}

	/// <summary>
	/// A read inserts a zero entry for a missing key, so lookups also grow the dictionary.
	/// </summary>
	public int GetResourceCount(string key) {
		if (!_resources.ContainsKey(key)) {
			_resources[key] = 0;
		}
		return _resources[key];
	}

	/// <summary>
	/// As with resources, reading inserts a zero entry, so GetMarkerKeys can include keys that were
	/// only read.
	/// </summary>
	public int GetMarkerCount(string key) {
		if (!_markers.ContainsKey(key)) {
			_markers[key] = 0;
		}
		return _markers[key];
	}
	
	/// <summary>
	/// Returns -1 when the slingshot is not in its team's list.
	/// </summary>
	public int GetIndex() {
		return _slingshot.GetTeam().slingshots.IndexOf(_slingshot);
	}

	public void UpdateTitle() {		
		nameLabel.text = GetEncodedName();
		ownerLabel.text = GetPlayer().GetData().playerName;
		hpLabel.text = HP + "/" + maxHP;
		// The bar scale is HP over maxHP, so 15/60 gives 0.25, kept at least 0.001 so it never
		// reaches zero scale at 0 HP.
		healthBarFill.gameObject.transform.localScale = new Vector3(Mathf.Max(0.001f, HP * 1.0f / maxHP), 1, 1);
		
		foreach (Element element in Globals.GetInstance().elements) {
			// Every global element is sent, including ones with a count of 0.
			resourceDisplay.AddDisplayCost(element, GetResourceCount(element.elementName));
		}
		resourceDisplay.UpdatePositions();
	}

	public bool IsDead() {
		return HP <= 0;
	}
	
	public float GetHealthMarkerCount() {
		return _healthMarkers;
	}
	
	/// <summary>
	/// A dead monster leaves at once without clearing, so its markers stay.
	/// </summary>
	public IEnumerator FlushMarkers() {
		if (IsDead()) {
			yield break;
		}
		// Rounding is toward zero, so -3.7 becomes -3 and 2.6 becomes 2; fractional parts are
		// dropped.
		if (_healthMarkers < 0) {
			_healthMarkers = Mathf.CeilToInt(_healthMarkers);
		} else if (_healthMarkers > 0) {
			_healthMarkers = Mathf.FloorToInt(_healthMarkers);
		}
		if (_healthMarkers != 0) {
			if (_healthMarkers < 0)
			{
				yield return new WaitForSeconds(0.1f);
				_slingshot.GetTeam().GetGame().LogText(GetEncodedName() + " took " + Mathf.Abs(_healthMarkers) + " damage!");
				yield return new WaitForSeconds(0.1f);
				SoundSystem.GetInstance().PlaySound(_slingshot.GetTeam().GetGame().takeDamageSound);
				HOTween.To(modelContainer.transform, 0.1f, new TweenParms().Prop("localPosition", new Vector3(-0.25f, 0, 0)).Ease(EaseType.EaseInOutElastic));
				yield return new WaitForSeconds(0.1f);
				HOTween.To(modelContainer.transform, 0.1f, new TweenParms().Prop("localPosition", new Vector3(0, 0, 0)).Ease(EaseType.EaseInOutQuad));

			} else if (_healthMarkers > 0) {
				yield return new WaitForSeconds(0.1f);
				_slingshot.GetTeam().GetGame().LogText(GetEncodedName() + " healed " + _healthMarkers + " HP!");
				yield return new WaitForSeconds(0.1f);
				SoundSystem.GetInstance().PlaySound(_slingshot.GetTeam().GetGame().healSound);
				HOTween.To(modelContainer.transform, 0.1f, new TweenParms().Prop("localPosition", new Vector3(0, 0.25f, 0)).Ease(EaseType.EaseInQuad));
				yield return new WaitForSeconds(0.1f);
				HOTween.To(modelContainer.transform, 0.1f, new TweenParms().Prop("localPosition", new Vector3(0, 0f, 0)).Ease(EaseType.EaseOutQuad));
				yield return new WaitForSeconds(0.1f);
			}
			ModifyHealth(Mathf.RoundToInt(_healthMarkers));
			yield return new WaitForSeconds(0.1f);
		}
		
		// The log line and sound play once if any element has a positive marker, before the
		// per-element collection.
		bool found_marker = false;
		foreach (Element element in Globals.GetInstance().elements) {
			if (GetMarkerCount(element.elementName) > 0) {
				found_marker = true;
				break;
			}
		}
		if (found_marker) {
			yield return new WaitForSeconds(0.1f);
			_slingshot.GetTeam().GetGame().LogText(GetEncodedName() + " collected some resources!");
			yield return new WaitForSeconds(0.1f);
			SoundSystem.GetInstance().PlaySound(_slingshot.GetTeam().GetGame().getResourceSound);
			foreach (Element element in Globals.GetInstance().elements) {
				if (GetMarkerCount(element.elementName) > 0) {
					// Collection is not silent, so each element shows floating text, and the total
					// is clamped at 9.
					AddResource(GetMarkerCount(element.elementName), element);
					HOTween.To(modelContainer.transform, 0.1f, new TweenParms().Prop("localPosition", new Vector3(0, 0.25f, 0)).Ease(EaseType.EaseInQuad));
					yield return new WaitForSeconds(0.1f);
					HOTween.To(modelContainer.transform, 0.1f, new TweenParms().Prop("localPosition", new Vector3(0, 0f, 0)).Ease(EaseType.EaseOutQuad));
					yield return new WaitForSeconds(0.1f);
				}
			}
		}
		
		// A condition buff is added when its key's marker count reaches the cost, and the flush
		// waits on the buff's AnimateAddBuff, run on the Game's coroutine runner.
		foreach (ConditionMarkerDefinition condition_marker_definition in GetGame().conditionMarkerDefinitions) {
			if (GetMarkerCount(condition_marker_definition.key) >= condition_marker_definition.cost) {
				yield return GetGame().StartCoroutine(AddBuff(condition_marker_definition.buff).AnimateAddBuff());
			}
		}
		
		// Clearing at the end makes the next flush start from zero.
		ClearMarkers();
	}
	
	public void ClearMarkers() {
		_healthMarkers = 0;
		_markers.Clear();
	}
	
	/// <summary>
	/// Zero counts as a loss: it uses the falling prefab in red with no plus sign, while positive
	/// amounts get a green "+".
	/// </summary>
	public void CreateFloatingText(int amount, string suffix) {
		if (amount <= 0) {
			FloatingText floating_text = ((GameObject)GameObject.Instantiate(Resources.Load("Falling Text"))).GetComponent<FloatingText>();
			Util.InitializeTransform(floating_text.gameObject);
			floating_text.velocity.x = Random.Range(-3f, 3f);
			floating_text.velocity.y = Random.Range(2f, 3f);
			floating_text.gameObject.transform.position = transform.position + new Vector3(0, 1, 0);
			floating_text.Initialize("[FF0000]" + amount + string.Empty + suffix + "[-]");
		} else {
			FloatingText floating_text = ((GameObject)GameObject.Instantiate(Resources.Load("Floating Text"))).GetComponent<FloatingText>();
			Util.InitializeTransform(floating_text.gameObject);
			floating_text.velocity.x = Random.Range(-3f, 3f);
			floating_text.velocity.y = Random.Range(2f, 3f);
			floating_text.gameObject.transform.position = transform.position + new Vector3(0, 1, 0);
			floating_text.Initialize("[00FF00]+" + amount + string.Empty + suffix + "[-]");
		}
	}
	
	/// <summary>
	/// HP is clamped to 0–maxHP; the floating text shows the requested amount, not the clamped
	/// change.
	/// </summary>
	public void ModifyHealth(int amount) {
		CreateFloatingText(amount, string.Empty);
		HP += amount;
		if (HP <= 0) {
			HP = 0;
		}
		if (HP > maxHP) {
			HP = maxHP;
		}
		UpdateTitle();
	}
	
	public Slingshot GetSlingshot() {
		return _slingshot;
	}
	
	public CombatPlayer GetPlayer() {
		return _player;
	}
	
	public IEnumerator AnimateShoot() {
		HOTween.To(modelContainer.transform, 0.2f, new TweenParms().Prop("localPosition", new Vector3(-0.25f, 0, 0)).Ease(EaseType.EaseInOutQuad));
		yield return new WaitForSeconds(0.2f);
		HOTween.To(modelContainer.transform, 0.1f, new TweenParms().Prop("localPosition", new Vector3(0, 0, 0)).Ease(EaseType.EaseInOutElastic));
		yield return new WaitForSeconds(0.1f);
	}
	
	/// <summary>
	/// Tags are comma-separated, trimmed and lowercased, so "Damage, Fire" matches damage and fire.
	/// Each matching calculated buff transforms the running value in list order, so the order buffs
	/// were added can change the result.
	/// </summary>
	public float CalculateValue(float initial_value, string tags) {
		Dictionary<string, bool> tag_map = new Dictionary<string, bool>();
		string[] split = tags.Split(',');
		foreach (string tag in split) {
			tag_map[tag.Trim().ToLower()] = true;
		}
		
		foreach (Buff buff in _buffs) {
			if (!buff.isCalculatedBuff) {
				continue;
			}
			if (!buff.DoesApply(tag_map, new Dictionary<string, float>())) {
				continue;
			}
			initial_value = buff.Calculate(initial_value);
		}
		
		return initial_value;
	}
	
	/// <summary>
	/// Tints the sprite, then tweens it back to white over the duration.
	/// </summary>
	public void Flash(Color color, float duration) {
		characterSprite.color = color;
		HOTween.To(characterSprite, duration, new TweenParms().Prop("color", Color.white));
	}
	
	public Game GetGame() {
		return _slingshot.GetTeam().GetGame();
	}
	
	public CombatTeam GetTeam() {
		return _slingshot.GetTeam();
	}
	
	/// <summary>
	/// The metric is logged only on the host. Hiding characterContainer is what HasAnimatedDeath
	/// reads, and yield return 0 waits one frame.
	/// </summary>
	public IEnumerator AnimateDeath() {
		if (NetworkManager.GetInstance().IsHost()) {
			Playtomic.Log.CustomMetric(GetData().monsterName, "Defeated Monsters");
		}
		GameObject death_effect = (GameObject)GameObject.Instantiate(deathPrefab);
		Util.InitializeTransform(death_effect);
		death_effect.transform.position = modelContainer.transform.position;
		characterContainer.SetActive(false);
		SoundSystem.GetInstance().PlaySound(_slingshot.GetTeam().GetGame().dieSound);
		_slingshot.GetTeam().GetGame().LogText(GetEncodedName() + " has been defeated!");
		yield return 0;
	}
	
	public bool HasAnimatedDeath() {
		return !characterContainer.activeInHierarchy;
	}

	public List<Ability> GetAbilities() {
		return _abilities;
	}
}
