using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * A bubble dropped off the field: it falls toward the current team's side until the absorber on
 * its absorbLayer takes it. Counted in Game.fallingBubbles while it exists.
 */
public class FallingBubble : MonoBehaviour {
	/// <summary>
	/// Only an absorber on this layer takes the bubble.
	/// </summary>
	public int absorbLayer;
	/// <summary>
	/// Acceleration in units per second squared.
	/// </summary>
	public float gravity = 40f;

	protected Vector3 _velocity = Vector3.zero;
	protected BubbleField _field;
	protected Game _game;

	void Awake() {
		_field = GetComponent< Bubble >().GetField();
		_game = _field.GetGame();
		_game.fallingBubbles++;
	}

	void FixedUpdate() {
		// The team's side lies against its fire direction.
		_velocity -= _game.GetCurrentTeam().GetFireDirection() * gravity * Time.fixedDeltaTime;
		transform.position += _velocity * Time.fixedDeltaTime;

		if( ( transform.position - _field.transform.position ).magnitude > 3f * _field.levelWidth * _field.bubbleHeight ) {
			GetComponent< Bubble >().DestroyBubble();
		}
	}

	void OnDestroy() {
		_game.fallingBubbles--;
	}
}
