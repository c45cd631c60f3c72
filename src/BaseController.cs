using UnityEngine;

/// <summary>
/// Gives a player's shots. The slingshot on its turn tells it when the turn starts, when a shot
/// is requested, fired and when the turn ends, and polls it while a shot is awaited.
/// </summary>
public class BaseController : MonoBehaviour {
	protected CombatPlayer _player;
	protected bool _turnRunning;
	protected bool _shotRequested;
	
	public void Initialize( CombatPlayer player ) {
		_player = player;
	}
	
	public virtual void Remove() {
		_turnRunning = false;
		_shotRequested = false;
	}
	
	public virtual void StartTurn() {
		_turnRunning = true;
	}
	
	public virtual void ShotRequested() {
		_shotRequested = true;
	}
	
	public virtual void ShotFired() {
		_shotRequested = false;
	}
	
	public virtual void EndTurn() {
		_turnRunning = false;
		_shotRequested = false;
	}
	
	public virtual void OnUpdate() {
	}
	
	public virtual bool IsShotReady() {
		return false;
	}
	
	public virtual Vector3 GetShotDirection() {
		return Vector3.zero;
	}
	
	/// <summary>
	/// Hands the turn in progress to the heir, whose player has already been given the monsters.
	/// </summary>
	public void TransferControlTo( BaseController other ) {
		if( _turnRunning ) {
			other.StartTurn();
		}
		
		if( _shotRequested ) {
			other.ShotRequested();
		}
		
		Remove();
	}
	
	/// <summary>
	/// The slingshot on its turn when its monster belongs to this controller's player, else null.
	/// </summary>
	protected Slingshot GetSlingshot() {
		Slingshot slingshot = _player.GetTeam().GetGame().GetCurrentTeam().GetCurrentSlingshot();
		
		if( slingshot.GetMonster().GetPlayer() != _player ) {
			return null;
		}
		
		return slingshot;
	}
}
