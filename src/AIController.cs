using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A computer player, run on the host only: it picks its best affordable ability and aims at a
/// bubble of its shot's element, more precisely the more skill it has.
/// </summary>
public class AIController : BaseController {
	/// <summary>
	/// Seconds of game time before aiming.
	/// </summary>
	public float thinkTime = 1f;
	/// <summary>
	/// The widest aim error in degrees, at skill 0; none at skill 100.
	/// </summary>
	public float maxAimError = 30f;
	
	protected bool _aimed;
	protected Vector3 _aim;
	
	public override void ShotRequested() {
		base.ShotRequested();
		_aimed = false;
		StartCoroutine( Think() );
	}
	
	public override void ShotFired() {
		base.ShotFired();
		_aimed = false;
	}
	
	public override bool IsShotReady() {
		return _aimed;
	}
	
	public override Vector3 GetShotDirection() {
		return _aim;
	}
	
	protected IEnumerator Think() {
		Slingshot slingshot = GetSlingshot();
		CombatMonster monster = slingshot.GetMonster();
		
		// The highest-numbered usable ability; passive ones are never usable.
		List< Ability > abilities = monster.GetAbilities();
		for( int i = abilities.Count - 1; i >= 0 && !slingshot.IsAbilityLocked(); i-- ) {
			if( monster.CanUseAbility( abilities[ i ] ) ) {
				slingshot.EquipAbility( abilities[ i ] );
				break;
			}
		}
		
		yield return new WaitForSeconds( thinkTime );
		
		// Aim at the nearest bubble of the primed bubble's element, else straight ahead.
		Vector3 fire_direction = slingshot.GetTeam().GetFireDirection();
		Vector3 aim = fire_direction;
		Bubble primed_bubble = slingshot.GetPrimedBubble();
		if( primed_bubble != null ) {
			float best_distance = float.MaxValue;
			foreach( Bubble bubble in _player.GetTeam().GetGame().field.GetBubbles() ) {
				Vector3 offset = bubble.transform.position - slingshot.transform.position;
				offset.z = 0f;
				if( bubble.GetElement() == primed_bubble.GetElement() && offset.magnitude < best_distance ) {
					best_distance = offset.magnitude;
					aim = offset;
				}
			}
		}
		
		float skill = _player.GetData().skill;
		if( Globals.GetInstance().debug && Globals.GetInstance().debugFeatures.ai ) {
			skill = Globals.GetInstance().debugFeatures.aiSkillOverride;
		}
		float error = maxAimError * ( 1f - Mathf.Clamp01( skill / 100f ) );
		aim = Quaternion.Euler( 0f, 0f, Random.Range( -error, error ) ) * aim;
		
		if( !slingshot.IsShotValid( aim.normalized ) ) {
			aim = fire_direction;
		}
		
		_aim = aim;
		_aimed = true;
	}
}
