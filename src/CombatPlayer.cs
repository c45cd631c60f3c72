/*
 * Holds a combat player's data and team, and owns one controller component at a time, which
 * SetController replaces.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombatPlayer : MonoBehaviour {
	protected PlayerData _data;
	
	protected CombatTeam _team;

	protected List<MonsterData> _availableMonsters;

	protected BaseController _controller;

	public void Initialize(PlayerData data, CombatTeam team) {
		_data = data;
		_team = team;
		Debug.Log("Initializing CombatPlayer with data " + data);
	}
	
	public PlayerData GetData() {
		return _data;
	}
	
	private void Start () {
	}

	private void Update () {
	}

	/// <summary>
	/// The old controller's Remove runs before it is destroyed; the new component is initialized
	/// with this player and returned typed.
	/// </summary>
	public T SetController<T>() where T : BaseController {
		if (_controller != null) {
			_controller.Remove();
			Destroy(_controller);
		}
		T controller = gameObject.AddComponent<T>();
		_controller = controller;
		controller.Initialize(this);

		return controller;
	}

	public BaseController GetController() {
		return _controller;
	}

	public CombatTeam GetTeam() {
		return _team;
	}
}
