/*
 * A team's trigger volume that absorbs bubbles entering or staying inside it. Fired bubbles are
 * absorbed as direct hits. Falling bubbles are absorbed only by an absorber on their absorbLayer.
 * Bubbles owned by the absorber's own team, or already absorbed, are skipped. Initialize sets the
 * team that CanAbsorb and OnAbsorb rely on.
 */
using UnityEngine;

public class BubbleAbsorber : MonoBehaviour
{
	protected CombatTeam _team;
	
	public void Initialize(CombatTeam team)
	{
		_team = team;
	}
	
	public CombatTeam GetTeam()
	{
		return _team;
	}
	
	/// <summary>
	/// Reads and writes the material's _Emission color.
	/// </summary>
	public Color shade
	{
		get { return this.renderer.material.GetColor("_Emission"); }
		set { this.renderer.material.SetColor("_Emission", value); }
	}
	
	/// <summary>
	/// Enter and stay both route to CheckCollider. The absorbed flag keeps a bubble from being
	/// taken twice.
	/// </summary>
	public void OnTriggerStay(Collider other)
	{

		CheckCollider(other);
	}
	
	public void CheckCollider(Collider other)
	{
		FallingBubble falling_bubble = other.gameObject.GetComponent<FallingBubble>();
		FiredBubble fired_bubble = other.gameObject.GetComponent<FiredBubble>();
		// A FiredBubble component takes precedence over FallingBubble.
		if (fired_bubble)
		{
			Bubble fired = other.gameObject.GetComponent<Bubble>();

			if (!CanAbsorb(fired))
			{
				return;
			}

			if (fired.absorbed) {
                return;
            }
			
			// Removes the FiredBubble behaviour before the bubble is absorbed.
			Destroy(fired_bubble);

			fired.OnAbsorb(this, true);
		}
		
		else if (falling_bubble)
		{

			Bubble falling = other.gameObject.GetComponent<Bubble>();

			if (!CanAbsorb(falling))
			{
				return;
			}

			if (falling.absorbed)
            {
                return;
            }

			// A falling bubble is only taken by an absorber on its designated layer.
			if (this.gameObject.layer != falling_bubble.absorbLayer)
			{
				return;
			}
			
			Destroy(falling_bubble);
			
			falling.OnAbsorb(this, false);
		}

	}
	
	public void OnTriggerEnter(Collider other)
	{

		CheckCollider(other);
	}
	
	/// <summary>
	/// Unowned bubbles, such as those cleared by PlaceOnTile, are taken by any team. Owned bubbles
	/// are taken only by the opposing team.
	/// </summary>
	public bool CanAbsorb(Bubble other)
	{
		if (other.owner == null)
        {
            return true;
        }

        return (_team != other.owner.GetTeam());
	}
}
