using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System.Collections.Generic;

/**
 * Represents the firing mechanism for a CombatTeam.
 * Every turn, a CombatMonster owned by that team will be assigned to it.
 */
public class Slingshot : MonoBehaviour {
	/// <summary>
	/// Base aim distance that EquipAbility passes for "aim_range".
	/// </summary>
	public const float DEFAULT_AIM_RANGE = 5f;

	protected	CombatTeam									_team;
	public		AudioClip									fireSound;
	public		Bubble										_primedBubble;
	protected	bool										_ready;
	protected	CombatMonster								_monster;

	protected 	Ability										_currentAbility;
	protected 	int											_currentAbilityIndex;
	protected	bool										_abilityLocked;
	protected	bool										_initialized;

	protected	float										_aimRange;
	protected	float										_aimSway;

	protected   int											_shotCount;

	//  Spawns a monster for this slingshot to control.
	public void AssignMonster(MonsterData data, CombatPlayer player) {
		GameObject monster = Instantiate(Resources.Load("Combat Monster")) as GameObject;
		monster.transform.parent = gameObject.transform;
		monster.transform.localScale = Vector3.one;
		monster.transform.localRotation = Quaternion.identity;
		monster.transform.localPosition = Vector3.zero;
	
		_monster = monster.GetComponent<CombatMonster>();
		_monster.Initialize(data, player, this);
	}

	//  Spend a turn using the monster.
	public IEnumerator RunTurn() {
		// Bail before any cursor or camera work so a finished game or dead monster spends no time
		// on its turn.
		if(_team.GetGame().IsGameOver())
			yield break;

		if(_monster.IsDead())
			yield break;
	
		//  Cheesy cursor animation.
		_team.GetGame().currentPlayerCursor.transform.localScale = Vector3.one * 0.75f;
		yield return new WaitForSeconds(0.25f);
		// The first time the cursor appears it snaps into place; afterwards it tweens from the
		// previous slingshot.
		if(_team.GetGame().currentPlayerCursor.activeInHierarchy) {
			HOTween.To(_team.GetGame().currentPlayerCursor.transform, 0.5f, 
			       new TweenParms().Prop("position", 
			              new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, _team.GetGame().currentPlayerCursor.transform.position.z)).Ease(EaseType.EaseInOutQuad));	
			yield return new WaitForSeconds(0.5f);
		} else {
			_team.GetGame().currentPlayerCursor.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, _team.GetGame().currentPlayerCursor.transform.position.z);
			_team.GetGame().currentPlayerCursor.SetActive(true);
		}
		_team.GetGame().currentPlayerCursor.transform.localScale = Vector3.one;
		
		//  Let the game know.
		yield return new WaitForSeconds(0.1f);
		_team.GetGame().LogText(_monster.GetEncodedName() + "'s turn!");

		//  Trigger sudden death damage.
		if(_monster.isFirstMove && _team.GetGame().GetSuddenDeathDamage() > 0) {
			yield return new WaitForSeconds(0.1f);
			_monster.AddHealthMarker(-_team.GetGame().GetSuddenDeathDamage(), null);
			yield return StartCoroutine(_team.FlushMarkers());
			yield return new WaitForSeconds(0.1f);
		}

		//  Bail out if the monster died from sudden death.
		if(_monster.IsDead())
			yield break;

		//  Run turn start callbacks.
		if(GetMonster().onTurnStart != null) {
			// Each turn-start callback runs to completion in order before the next starts; markers
			// are flushed once after all of them.
			foreach(CombatMonster.BuffConditionCallback cb in GetMonster().onTurnStart.GetInvocationList()) {
				yield return StartCoroutine(cb());
			}
			yield return StartCoroutine(_monster.GetGame().FlushAndSyncMarkers());
		}
	
		//  Bail out if the monster died from turn start callbacks.
		if(_monster.IsDead())
			yield break;

		//  Let the player do anything
		_abilityLocked = false;
		_team.GetGame().abilitySelector.AllowCancel(true);
		// Always starts on ability 0; if that cannot be afforded, EquipAbility keeps whatever
		// ability was current before.
		EquipAbility(GetMonster().GetAbilities()[0]);
		_team.GetGame().ShowMonsterDescription(_monster);

		//  Keep shooting until we have no shots left to use.
		int shots_left = 1;
		_shotCount = 0;
		
		//  Start the player on the shooting process.
		GetMonster().GetPlayer().GetController().StartTurn();

		// Stops on game over or death as well as on running out of shots, so multi-shot abilities
		// end early.
		while(shots_left > 0 && !_team.GetGame().IsGameOver() && !_monster.IsDead()) {
			//  Reset the aiming pace.
			_team.PopNextElement();

			//  Refresh the ability state.
			EquipAbility(_currentAbility);

			//  Wait for the move to arrive.
			bool last_local_player_turn = !_team.GetGame().IsLocalPlayerTurn();
			GetMonster().GetPlayer().GetController().ShotRequested();
			// Polls every frame until a shot lands in the game's queue, locally or from the
			// network, and re-aims the camera if turn ownership flips meanwhile.
			do {
				if(last_local_player_turn != _team.GetGame().IsLocalPlayerTurn()) {
					if(_team.GetGame().IsLocalPlayerTurn()) {
						_team.GetGame().gameCamera.InterpolateTo("Default Node", 0.5f, EaseType.EaseOutQuad);
						Monsterpedia.GetInstance().Close();
						SoundSystem.GetInstance().PlaySound(_team.GetGame().turnStartSound);
						_team.GetGame().SetCinematicMode(false);
					} else {
						_team.GetGame().gameCamera.InterpolateTo("Team " + (_team.GetIndex()+1) + " Spectate Node", 0.5f, EaseType.EaseOutQuad);
					}
					_ready = true;
					last_local_player_turn = _team.GetGame().IsLocalPlayerTurn();
				}
				yield return 0;
			} while(_team.GetGame().shots.Count == 0);
			GetMonster().GetPlayer().GetController().ShotFired();

			//  Move to the team's spectate node.
			_team.GetGame().gameCamera.InterpolateTo("Team " + (_team.GetIndex()+1) + " Spectate Node", 0.5f, EaseType.EaseOutQuad);
			_team.GetGame().SetCinematicMode(true);
			_team.GetGame().abilitySelector.Hide();
			_team.GetGame().descriptionPanel.Hide();


			//  Actually perform the move.
			ShotData shot = _team.GetGame().shots[0];
			_team.GetGame().shots.RemoveAt(0);

			//  Apply the ability that was actually used.
			EquipAbility(_monster.GetAbilities()[shot.abilityNumber]);
			
			// Name display, cost and shot count apply only on the first shot; later shots reuse
			// the locked ability for free.
			if(!_abilityLocked) {
				//  Make some descriptive text appear above the monster.
				FloatingText text = (Instantiate(Resources.Load("Floating Text")) as GameObject).GetComponent<FloatingText>();
				Util.InitializeTransform(text.gameObject);
				text.gameObject.transform.position = transform.position + new Vector3(0f, 1f, 0f); 
				text.Initialize(_currentAbility.GetEncodedName());
				yield return new WaitForSeconds(0.25f);
				
				//  Lock in the timing the first time.
				_abilityLocked = true;
				_team.GetGame().abilitySelector.AllowCancel(false);
				_team.GetGame().LogText(_monster.GetEncodedName() + " uses " + _currentAbility.GetEncodedName() + "!");
				
				//  Spend resources.
				_monster.SpendForAbility(_currentAbility);
				
				//  Prepare the number of shots needed.
				shots_left = _currentAbility.numberOfActivations;

				if(_currentAbility.grantsOneMore) {
					_monster.oneMore = true;
				}
			}

			//  Run activation before firing if requested.
			if(!_currentAbility.activateAfterShot) {
				if(_currentAbility.IsActivateOnly())
					yield return new WaitForSeconds(0.25f);
				foreach(ActivatedEvent activated_event in _currentAbility.activatedEvents)
					yield return StartCoroutine(activated_event.Execute(_monster));

				//  Wait for bubbles to fall.
				while(_team.GetGame().firedBubbles > 0 || _team.GetGame().fallingBubbles > 0 ||
				      _team.GetGame().runningCoroutines > 0) {
					yield return new WaitForFixedUpdate();
				}
			}

			//  Actually fire.
			if(_currentAbility.IsActivateOnly()) {
				//  Clean up the primed bubble if needed.
				if(_primedBubble != null)
					Destroy(_primedBubble.gameObject);
			} else {
				//  Animation
				yield return StartCoroutine(_monster.AnimateShoot());
				// Assumes EquipAbility primed a bubble; abilities that are not activate-only need
				// at least one bubble definition.
				_primedBubble.AnimateSqueeze();

				SoundSystem.GetInstance().PlaySound(fireSound);
				GameObject effect = Instantiate(GetTeam().GetGame().fireEffectPrefab) as GameObject;
				Util.InitializeTransform(effect);
				effect.transform.position = _primedBubble.transform.position;

				FiredBubble fired_bubble = _primedBubble.gameObject.AddComponent<FiredBubble>();
				// Moves the bubble off the "Fired Bubbles" layer so it collides with the field
				// once launched.
				Util.SetLayerRecursively(_primedBubble.gameObject, LayerMask.NameToLayer("Default"));
				fired_bubble.Initialize(shot.velocity.normalized);
				
				foreach(CombatTeam team in _monster.GetGame().combatTeams) {
					team.RefreshAbsorbTargets();
				}
			}

			//  Eat it, reference.
			_primedBubble = null;
			shots_left--;
			_shotCount++;

			//  Wait for bubbles to fall.
			while(_team.GetGame().firedBubbles > 0 || _team.GetGame().fallingBubbles > 0 ||
			      _team.GetGame().runningCoroutines > 0) {
				yield return new WaitForFixedUpdate();
			}

			//  Run activation after firing if requested.
			if(_currentAbility.activateAfterShot) {
				if(_currentAbility.IsActivateOnly())
					yield return new WaitForSeconds(0.25f);
				foreach(ActivatedEvent activated_event in _currentAbility.activatedEvents)
					yield return StartCoroutine(activated_event.Execute(_monster));
				
				//  Wait for bubbles to fall.
				while(_team.GetGame().firedBubbles > 0 || _team.GetGame().fallingBubbles > 0 ||
				      _team.GetGame().runningCoroutines > 0) {
					yield return new WaitForFixedUpdate();
				}
			}

			//  Flush bubble removals and check for monster death.
			yield return StartCoroutine(_team.GetGame().FlushAndSyncMarkers());

			if(GetMonster().IsDead())
				break;

			//  Let the user know they can shoot again.
			if(shots_left > 0) {
				// Shown only while more shots remain; after the last shot the loop exits on its
				// own.
				_team.GetGame().abilitySelector.shotText.text = shots_left + " shot(s) left.";
				_team.GetGame().LogText(shots_left + " shot(s) left.");
			}
		}
		
		//  Shut down player-controlled apparatus.
		GetMonster().GetPlayer().GetController().EndTurn();
	}

	public void Initialize(CombatTeam team) {
		_team = team;
		// Popped twice, presumably to fill the current and next element slots before the first
		// turn.
		_team.PopNextElement();
		_team.PopNextElement();

		_initialized = true;
	}
	
	//  Prepares the ability for firing.
	public void EquipAbility(Ability ability) {
		//  Register the ability if it's usable.
		if(!_abilityLocked) {
			if(_monster.CanUseAbility(ability)) {	
				_currentAbility = ability;
				_currentAbilityIndex = _monster.GetAbilities().IndexOf(ability);
				_aimRange = _monster.CalculateValue(DEFAULT_AIM_RANGE, "aim_range," + _currentAbility.contextTags);
				_aimSway = _monster.CalculateValue(0.0f, "aim_sway," + _currentAbility.contextTags);
			} else {
				_team.GetGame().LogText("Not enough resources for " + ability.GetEncodedName() + "!");
			}
		}

		//  Replace the primed bubble if there is one.
		if(_primedBubble != null) {
			Destroy(_primedBubble.gameObject);
			_primedBubble = null;
		}

		//  Create the bubble.
		if(_currentAbility.bubbleDefinitions.Count > 0) {
			// Cycles the definitions per shot; with 2 definitions, shots 0, 1, 2 use definitions
			// 0, 1, 0.
			AbilityBubbleDefinition bubble_definition = _currentAbility.bubbleDefinitions[_shotCount % _currentAbility.bubbleDefinitions.Count];
			_primedBubble = (Instantiate(_team.GetGame().baseBubblePrefab) as GameObject).GetComponent<Bubble>();
			_primedBubble.owner = GetMonster();
			_primedBubble.Initialize(_team.GetGame().field, bubble_definition.prefab);
			if(bubble_definition.presetElement != null) {
				_primedBubble.SetElement(bubble_definition.presetElement);
			} else {
				_primedBubble.SetElement(_team.GetCurrentElement());
			}
			_primedBubble.transform.position = gameObject.transform.position;
			Util.SetLayerRecursively(_primedBubble.gameObject, LayerMask.NameToLayer("Fired Bubbles"));
		}
	}

	/// <summary>
	/// Sweeps the primed bubble's own collider along the aim, bouncing off level borders until the
	/// aim range runs out, then draws the path.
	/// </summary>
	public void UpdateShotPreview(Vector3 direction) {
		direction = ApplySway(direction);

		//  Project the shot's trajectory.
		List<Vector3> points = new List<Vector3>();
		float range = _aimRange;
		points.Add(_primedBubble.transform.position);

		// The sweep uses the enlarged shooting collider; it is scaled back at the end so the idle
		// bubble keeps its normal size.
		Util.ScaleCollider(_primedBubble.collider, _primedBubble.shootScaleFactor);
		_primedBubble.transform.position = gameObject.transform.position;
		Vector3 normalized_direction = direction.normalized;
		while(range > 0) {
			RaycastHit hit;
			_primedBubble.rigidbody.SweepTest(normalized_direction, out hit, range);

			if(hit.collider != null) {
				//  Move to the point of impact.
				_primedBubble.transform.position = _primedBubble.transform.position + 
					normalized_direction.normalized * hit.distance;

				//  Test to see which direction we should bounce in.
				if(hit.collider.tag == "Level Border") {
					normalized_direction = Vector3.Reflect(normalized_direction,
					                                       hit.normal);

					//  Decrease the range.
					range -= hit.distance;
				} else {
					// Anything other than a border stops the preview, as the shot would stick
					// there.
					range = 0;
				}
			} else {
				//  Move forward the remaining range.
				_primedBubble.transform.position = _primedBubble.transform.position + 
					normalized_direction.normalized * range;

				//  Bail out.
				range = 0;
			}

			points.Add(_primedBubble.transform.position);
		}

		//  Update the Spline.
		RageSpline spline = _team.GetGame().shotPreviewer;
		if(points.Count > 0) {
			spline.ClearPoints();
			for(int i=0;i<points.Count;i++) {
				spline.AddPointWorldSpace(i, points[i], Vector3.zero);
			}
			spline.outlineColor1 = _primedBubble.GetElement().bubbleColor;
			spline.RefreshMesh();
		}
		// Returns the bubble to the launcher since the sweep moved it along the path.
		_primedBubble.transform.position = gameObject.transform.position;
		Util.ScaleCollider(_primedBubble.collider, 1f / _primedBubble.shootScaleFactor);
	}

	//  Proceed with input.
	void Update() {
		if(!_initialized)
			return;

		// _ready is set only once the wait loop in RunTurn has run, so input is ignored outside a
		// shot request.
		if(!_ready)
			return;

		GetMonster().GetPlayer().GetController().OnUpdate();
		if(GetMonster().GetPlayer().GetController().IsShotReady()) {
			Vector3 offset = GetMonster().GetPlayer().GetController().GetShotDirection().normalized;
			// Validity is checked on the raw direction; IsShotValid applies sway itself before
			// testing.
			if(IsShotValid(offset)) {
				offset = ApplySway(offset);
				ShotData data = new ShotData(_currentAbilityIndex, offset.normalized);
					data.game = _team.GetGame();
					data.monster = _monster;

				_team.GetGame().SendShot(data);
				// Cleared so one press sends one shot; the wait loop sets it again for the next
				// shot.
				_ready = false;
			}
		}
	}

	//  Inverts sway.
	public Vector3 RemoveSway(Vector3 offset) {
		// Sway rotates about Z by up to ±_aimSway degrees, with the sine cycling about every 3.14
		// seconds.
		offset = Quaternion.Euler(0f, 0f, -_aimSway * Mathf.Sin(Time.time * 2f)) * offset;
		return offset;	
	}
	
	//  Applies sway.
	public Vector3 ApplySway(Vector3 offset) {
		offset = Quaternion.Euler(0f, 0f, _aimSway * Mathf.Sin(Time.time * 2f)) * offset;
		return offset;
	}

	//  Returns whether a shot will be permitted under these circumstances.
	public bool IsShotValid(Vector3 offset) {
		//  Shots cannot be invalid if they don't shoot.
		if(_currentAbility.IsActivateOnly())
			return true;

		//  Can't line up a shot without sway.
		offset = ApplySway(offset);

		//  Compare the position to the divider to determine which team to use for validation.
		bool valid = Mathf.Sign(offset.x) == Mathf.Sign(_team.GetGame().centerDivider.transform.position.x - gameObject.transform.position.x);

		//  Can't shoot backwards.
		valid &= Vector3.Angle(_team.GetFireDirection(), offset) < 80f;

		return valid;
	}

	public CombatMonster GetMonster() {
		return _monster;
	}

	public CombatTeam GetTeam() {
		return _team;
	}

	public bool IsAcceptingInput() {
		return _ready;
	}

	public int GetIndex() {
		return _team.slingshots.IndexOf(this);
	}

	public bool IsAbilityLocked() {
		return _abilityLocked;
	}

	public Ability GetCurrentAbility() {
		return _currentAbility;
	}

	public float GetAimRange() {
		return _aimRange;
	}

	public float GetAimSway() {
		return _aimSway;
	}

	public Bubble GetPrimedBubble() { 
		return _primedBubble;
	}
}
