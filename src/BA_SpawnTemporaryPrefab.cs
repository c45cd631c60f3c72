/*
 * Spawns a prefab in the same way as BA_SpawnPrefab and registers the result as a temporary field
 * entity. Its owner is the monster on the current team's current slingshot.
 */
using UnityEngine;
using System.Collections.Generic;

public class BA_SpawnTemporaryPrefab : BubbleAction
{
	public GameObject prefab;
	public bool useList;
	public List<Element> prefabListElements;
	public List<GameObject> prefabListPrefabs;

	public override void Execute(Bubble bubble, ActionTarget target, BubbleEventState state)
	{
		GameObject instance_prefab = prefab;
		if (useList)
		{
			int index = prefabListElements.IndexOf(bubble.GetElement());
			if (index < 0)
			{
				index = 0;
			}
			
			instance_prefab = prefabListPrefabs[index];
        }
        GameObject go = Instantiate(instance_prefab) as GameObject;
		go.transform.position = target.GetPosition();

		// The spawned prefab must carry a TemporaryFieldEntity component.
		TemporaryFieldEntity tfe = go.GetComponent<TemporaryFieldEntity>();
		tfe.SetOwner(bubble.GetField().GetGame().GetCurrentTeam().GetCurrentSlingshot().GetMonster());
		// Adding the entity to the game's list means the game tracks it.
		bubble.GetField().GetGame().AddTemporaryEntity(tfe);
	}
}
