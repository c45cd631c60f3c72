using UnityEngine;

/// <summary>
/// Records which monster placed this entity on the field.
/// </summary>
public class TemporaryFieldEntity : MonoBehaviour {
	protected CombatMonster _owner;

	public void SetOwner(CombatMonster owner) {
		_owner = owner;
	}

	public bool IsOwner(CombatMonster owner) {
		return _owner == owner;
	}

	// Update is called once per frame
	void Update () {
		
	}
}
