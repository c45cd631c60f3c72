// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BaseController : MonoBehaviour {
	public void Initialize( CombatPlayer player ) {}
	public void Remove() {}
	public void StartTurn() {}
	public void ShotRequested() {}
	public void ShotFired() {}
	public void EndTurn() {}
	public void OnUpdate() {}
	public bool IsShotReady() { return false; }
	public Vector3 GetShotDirection() { return Vector3.zero; }
	public void TransferControlTo( BaseController other ) {}
}
