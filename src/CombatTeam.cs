/*
 * Groups one side's slingshots and their monsters, tracks which players belong to the side, and
 * runs that side's turn as coroutines. Initialize must be called first, because it creates the
 * player and absorb collections and hands this team to every slingshot and to the absorber.
 * RunTurn runs the team start callbacks, then walks the slingshots in order, giving each monster
 * repeated moves while its oneMore flag stays set, then runs the team end callbacks; each callback
 * batch is followed by the game's marker flush. FlushMarkers refreshes each monster's markers and
 * plays camera-led death animations for dead monsters not yet animated. RefreshAbsorbTargets keeps
 * the living monsters that tie for the highest absorb precedence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CombatTeam : MonoBehaviour
{
	protected Game _game;
	public List<Slingshot> slingshots;
	protected List<CombatPlayer> _players;
	protected Dictionary<PlayerData, CombatPlayer> _playerLookup;
	protected Slingshot _currentSlingshot;
	/// <summary>
	/// Element shown in the preview bubble; PopNextElement moves it into _currentElement and draws
	/// a new random one.
	/// </summary>
	protected Element _nextElement;
	protected Element _currentElement;
	public GameObject nextBubbleIndicatorContainer;
	protected GameObject _nextBubbleIndicator;
	public Color teamColor;
	public string teamName;
	public BubbleAbsorber absorber;

	public CombatMonster.BuffConditionCallback onTurnStart;
	public CombatMonster.BuffConditionCallback onTurnEnd;

	protected List<CombatMonster> _absorbTargets;
	
	public Element GetCurrentElement()
	{
		return _currentElement;
	}
	
	public void PopNextElement()
	{
		_currentElement = _nextElement;
		_nextElement = GetGame().GetRandomElement();
		
		if(_nextBubbleIndicator != null)
		{
			GameObject.Destroy (_nextBubbleIndicator);
		}
		
		// The old preview was destroyed above, so only one indicator exists under the container at
		// a time.
		_nextBubbleIndicator = Instantiate(_game.baseBubblePrefab) as GameObject;
		Bubble bubble = _nextBubbleIndicator.GetComponent<Bubble>();
		
		bubble.Initialize(_game.field, _game.baseBubbleType);
		bubble.SetElement(_nextElement);
		bubble.transform.parent = nextBubbleIndicatorContainer.transform;
		Util.SetLayerRecursively (_nextBubbleIndicator, LayerMask.NameToLayer ("NGUI"));
		
		Util.InitializeTransform (bubble.gameObject);
		// Starting near zero scale lets the 0.25 second bounce tween pop the preview up to full
		// size.
		bubble.gameObject.transform.localScale = Vector3.one * 0.001f;
		HOTween.To (bubble.gameObject.transform, 0.25f, new TweenParms ().Prop ("localScale", Vector3.one).Ease (EaseType.EaseOutBounce));
	}
	
	/// <summary>
	/// Only the x sign matters: with the divider at x=0 and slingshots[0] at x=-5 this gives
	/// (1,0,0); Mathf.Sign returns 1 for zero, so a slingshot on the divider also fires right.
	/// </summary>
	public Vector3 GetFireDirection()
	{
		// fire towards center vertical line
		return new Vector3 (Mathf.Sign (GetGame ().centerDivider.transform.position.x - slingshots[0].transform.position.x), 0, 0);
	}
	
	/// <summary>
	/// The collections created here are used by AssignToTeam, RunTurn and RefreshAbsorbTargets, so
	/// those need this call first.
	/// </summary>
	public void Initialize(Game game)
	{
		_game = game;
		_players = new List<CombatPlayer>();
		_playerLookup = new Dictionary<PlayerData, CombatPlayer>();
		foreach(Slingshot slingshot in slingshots)
		{
			slingshot.Initialize(this);
		}
		
		_absorbTargets = new List<CombatMonster> ();
		absorber.Initialize (this);
	}
	
	public CombatPlayer AssignToTeam(PlayerData player)
	{
		// Assigning an existing member again returns its current CombatPlayer instead of creating
		// a second one.
		if(_playerLookup.ContainsKey(player))
		{
			Debug.Log("Player " + player.playerName + " already a member of team " + teamName);
			return _playerLookup[player];
		}
		Debug.Log("Assigning player " + player.playerName + " to team " + teamName);
		GameObject obj = new GameObject("Player (" + player.playerName + ")");
		obj.transform.parent = transform;
		obj.transform.localScale = Vector3.one;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localPosition = Vector3.zero;
		CombatPlayer comp = obj.AddComponent<CombatPlayer>();
		comp.Initialize(player, this);

		// The local human gets the interactive controller, non-human players get AI only on the
		// host, and everyone else, including AI seen by a client, is driven remotely.
		if(comp.GetData().isPlayer && (comp.GetData().uniqueId == NetworkManager.GetInstance().GetLocalID()))
		{
			comp.SetController<InteractiveController>();
		}else
		if(!comp.GetData().isPlayer && NetworkManager.GetInstance().IsHost())
		{
			comp.SetController<AIController>();
		}else
		{
			comp.SetController<RemotePlayerController>();
		}
		_players.Add(comp);
		_playerLookup[player] = comp;
		return comp;
	}
	
	/// <summary>
	/// Removes from both the list and the lookup so they stay in step; a non-member is ignored.
	/// </summary>
	public void RemoveFromTeam(PlayerData player)
	{
		if(_playerLookup.ContainsKey(player))
		{
			Debug.Log ("Removing player " + player.playerName + " from team " + teamName);
			CombatPlayer comp = _playerLookup[player];
			_playerLookup.Remove(player);
			_players.Remove(comp);
			GameObject.Destroy(comp.gameObject);
		}
	}

	public CombatPlayer GetCombatPlayer(PlayerData data)
	{
		if(_playerLookup.ContainsKey(data))
			return _playerLookup[data];
		return null;
	}
	
	public IEnumerator StartTurn()
	{
		yield return 0;
	}
	
	
	public IEnumerator RunTurn()
	{
		// team on turn start
		if(onTurnStart != null)
		{
			// Each callback runs as its own coroutine to completion before the next; invoking the
			// multicast delegate directly would return only the last IEnumerator.
			foreach(CombatMonster.BuffConditionCallback callback in onTurnStart.GetInvocationList())
			{
				yield return StartCoroutine(callback());
			}

			yield return StartCoroutine(_game.FlushAndSyncMarkers());
		}
		
		foreach(Slingshot slingshot in slingshots)
		{
			// A finished game skips the remaining slingshots, but the team end callbacks below
			// still run.
			if(GetGame().IsGameOver())
			{
				break;
			}
			_currentSlingshot = slingshot;
			// Marks the first pass so the "Once More" message is not shown for the monster's
			// normal move.
			slingshot.GetMonster().isFirstMove = true;
			// clear out any temporary entities
			for(int i = 0; i < _game.temporaryEntities.Count; i++)
			{
				TemporaryFieldEntity temp_ent = _game.temporaryEntities[i];
				if(temp_ent.IsOwner(slingshot.GetMonster()))
				{
					_game.RemoveTemporaryEntity(temp_ent);
					Destroy(temp_ent.gameObject);
					// Removal shifts later entries down, so the index steps back to avoid skipping
					// one.
					i--;
				}
			}
			do
			{
				if(slingshot.GetMonster().IsDead())
				{
					break;
				}
				// oneMore is cleared before the extra move, so the loop repeats only if that move
				// sets it again.
				if(slingshot.GetMonster().oneMore && !slingshot.GetMonster().isFirstMove)
				{
					// display text
					FloatingText text = (Instantiate(Resources.Load("Floating Text")) as GameObject).GetComponent<FloatingText>();
					Util.InitializeTransform(text.gameObject);
					text.transform.position = slingshot.transform.position + new Vector3(0, 1, 0);
					SoundSystem.GetInstance().PlaySound (_game.followUpSound);
					text.Initialize("[FFFF00]Once More![-]");
					GetGame().LogText(slingshot.GetMonster().GetEncodedName() + " is granted a [FFFF00]Once More![-]");
					slingshot.GetMonster().oneMore = false;
				}
				yield return StartCoroutine(slingshot.RunTurn ());
				slingshot.GetMonster().isFirstMove = false;
			}
			while (slingshot.GetMonster().oneMore);
			// monster on turn end
			if(slingshot.GetMonster().onTurnEnd != null)
			{
				foreach(CombatMonster.BuffConditionCallback callback in slingshot.GetMonster().onTurnEnd.GetInvocationList())
				{
					yield return StartCoroutine(callback());
				}

				yield return StartCoroutine(_game.FlushAndSyncMarkers());
			}
		}
		
		// team on turn end
		if(onTurnEnd != null)
		{
			foreach(CombatMonster.BuffConditionCallback callback in onTurnEnd.GetInvocationList())
			{
				yield return StartCoroutine(callback());
			}

			yield return StartCoroutine(_game.FlushAndSyncMarkers());
		}

		yield return 0;
	}

	
	public IEnumerator EndTurn()
	{
		yield return 0;
	}
	
	public Game GetGame()
	{
		return _game;
	}
	
	public IEnumerator FlushMarkers()
	{
		// HP display
		foreach(Slingshot slingshot in slingshots)
		{
			yield return StartCoroutine(slingshot.GetMonster ().FlushMarkers());
		}

		// Saved so the camera can return here after death animations.
		string old_node = GetGame().gameCamera.GetNodeName();
		bool found_dead_monster = false;
		foreach(CombatMonster monster in GetMonsters())
		{
			if(monster.IsDead() && !monster.HasAnimatedDeath())
			{
				monster.RemoveBuffs();
				if(!found_dead_monster)
				{
					found_dead_monster = true;
				}
				// All stat displays are hidden while the camera focuses on a dying monster and
				// restored once every death has played.
				foreach(CombatMonster stat_container_monster in GetMonsters())
				{
					stat_container_monster.statContainer.SetActive(false);
				}
				// Indices are zero based, so team 0 and monster 2 give the node "Team 1 Monster
				// 3".
				string camera_node = "Team " + (GetIndex() + 1) + " Monster " + (monster.GetIndex() + 1);
				GetGame().gameCamera.InterpolateTo(camera_node, 0.5f, EaseType.EaseInOutQuad);
				yield return new WaitForSeconds(1f);
				yield return StartCoroutine(monster.AnimateDeath());
				yield return new WaitForSeconds(0.25f);
			}
		}
		if(found_dead_monster)
		{
			GetGame().gameCamera.InterpolateTo(old_node, 0.5f, EaseType.EaseInOutQuad);
			yield return new WaitForSeconds(0.5f);
			foreach(CombatMonster stat_container_monster in GetMonsters())
			{
				stat_container_monster.statContainer.SetActive(true);
			}
		}
	}
	
	public string GetEncodedName()
	{
		// Wraps the name in a color tag followed by the closing "[-]" tag, the same markup used in
		// the log text above.
		return "[" + Util.ColorToHex(teamColor, false) + "]" + GetStrippedName() + "[-]";
	}
	
	public string GetStrippedName()
	{
		return teamName;
	}
	
	public Slingshot GetCurrentSlingshot()
	{
		return _currentSlingshot;
	}
	
	/// <summary>
	/// Builds a new list each call in slingshot order; changing it does not change the team.
	/// </summary>
	public List<CombatMonster> GetMonsters()
	{
		List<CombatMonster> monsters = new List<CombatMonster>();
		foreach(Slingshot slingshot in slingshots)
		{
			monsters.Add (slingshot.GetMonster());
		}
		return monsters;
	}
	
	public int GetIndex()
	{
		// Returns -1 if the game's team list does not contain this team.
		return _game.combatTeams.IndexOf(this);
	}


	public void RefreshAbsorbTargets()
	{
		_absorbTargets = new List<CombatMonster> ();
		foreach(CombatMonster monster in GetMonsters())
		{
			if(!monster.IsDead())
			{
				// Precedence is recalculated from a base value of 1 on every refresh.
				monster.absorbPrecedence = monster.CalculateValue (1, "absorb_precedence");
				_absorbTargets.Add (monster);
			}
		}
		// With every monster dead the list stays empty.
		if(_absorbTargets.Count > 0)
		{
			// Sorting ascending then reversing puts the highest precedence first; with precedences
			// 1, 3, 3 the loop below keeps both monsters at 3.
			_absorbTargets.Sort(SortByAbsorbPrecedence);
			_absorbTargets.Reverse();
			float highestPrecedence = _absorbTargets [0].absorbPrecedence;
			for(int i = 0; i < _absorbTargets.Count; i++)
			{
				if(_absorbTargets[i].absorbPrecedence < highestPrecedence)
				{
					_absorbTargets.RemoveAt (i);
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Ascending comparer on absorbPrecedence.
	/// </summary>
	public static int SortByAbsorbPrecedence(CombatMonster a, CombatMonster b)
	{
		return a.absorbPrecedence.CompareTo (b.absorbPrecedence);
	}
	
	public List<CombatMonster> GetAbsorbTargets()
	{
		// Returns the stored list itself, holding the result of the last refresh.
		return _absorbTargets;
	}
}
