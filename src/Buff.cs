using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A lasting effect on a monster. It counts its life down and runs its events on its conditions;
/// a calculated buff also changes the values whose tags it carries.
/// </summary>
public class Buff : MonoBehaviour {
	/// <summary>
	/// A condition on one of the values passed to DoesApply.
	/// </summary>
	[System.Serializable]
	public class BuffRequirement {
		public string key;
		public BuffRequirementOperator operation;
		public float value;
	}

	public string buffName;
	public BuffCondition durationCondition;
	public BuffCondition activationCondition;
	/// <summary>
	/// How many times durationCondition comes before the buff ends.
	/// </summary>
	public int life = 1;
	public List< ActivatedEvent > activatedEvents = new List< ActivatedEvent >();
	public bool isCalculatedBuff;
	/// <summary>
	/// Comma list of the value tags a calculated buff changes, e.g. "aim_range".
	/// </summary>
	public string tags = string.Empty;
	public BuffOperator operation;
	public float amount;
	public List< BuffRequirement > requirements = new List< BuffRequirement >();

	protected CombatMonster _monster;
	protected int _life;

	public void Initialize( CombatMonster monster ) {
		_monster = monster;
		_life = life;
	}

	public IEnumerator DecrementLife() {
		_life--;
		if( _life <= 0 ) {
			_monster.RemoveBuff( this );
		}
		yield break;
	}

	public IEnumerator ActivateEvents() {
		foreach( ActivatedEvent activated_event in activatedEvents ) {
			yield return _monster.GetGame().StartCoroutine( activated_event.Execute( _monster ) );
		}
	}

	public IEnumerator AnimateAddBuff() {
		FloatingText floating_text = ( (GameObject)Instantiate( Resources.Load( "Floating Text" ) as GameObject ) ).GetComponent< FloatingText >();
		Util.InitializeTransform( floating_text.gameObject );
		floating_text.gameObject.transform.position = _monster.transform.position + new Vector3( 0, 1, 0 );
		floating_text.Initialize( buffName );
		SoundSystem.GetInstance().PlaySound( _monster.GetGame().buffSound );
		yield return new WaitForSeconds( 0.25f );
	}

	/// <summary>
	/// True when one of the buff's tags is asked for and every requirement holds; a value that is
	/// not given reads 0.
	/// </summary>
	public bool DoesApply( Dictionary< string, bool > tags, Dictionary< string, float > values ) {
		bool tagged = false;
		foreach( string tag in this.tags.Split( ',' ) ) {
			if( tags.ContainsKey( tag.Trim().ToLower() ) ) {
				tagged = true;
			}
		}
		if( !tagged ) {
			return false;
		}
		foreach( BuffRequirement requirement in requirements ) {
			float value = 0f;
			values.TryGetValue( requirement.key, out value );
			if( !Compare( value, requirement.operation, requirement.value ) ) {
				return false;
			}
		}
		return true;
	}

	protected bool Compare( float value, BuffRequirementOperator operation, float required_value ) {
		switch( operation ) {
			case BuffRequirementOperator.Equal:
				return value == required_value;
			case BuffRequirementOperator.NotEqual:
				return value != required_value;
			case BuffRequirementOperator.GreaterThan:
				return value > required_value;
			case BuffRequirementOperator.GreaterOrEqual:
				return value >= required_value;
			case BuffRequirementOperator.LessThan:
				return value < required_value;
			default:
				return value <= required_value;
		}
	}

	public float Calculate( float value ) {
		switch( operation ) {
			case BuffOperator.Add:
				return value + amount;
			case BuffOperator.Subtract:
				return value - amount;
			case BuffOperator.Divide:
				return value / amount;
			case BuffOperator.Max:
				return Mathf.Max( value, amount );
			default:
				return Mathf.Min( value, amount );
		}
	}
}
