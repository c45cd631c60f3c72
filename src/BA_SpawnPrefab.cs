/*
 * Creates a prefab instance at the target's position. With useList set, the prefab is chosen by
 * the fired bubble's element.
 */
using UnityEngine;
using System.Collections.Generic;

public class BA_SpawnPrefab : BubbleAction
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
			// The two lists are paired by index, so an element at position 1 selects
			// prefabListPrefabs[1].
			int index = prefabListElements.IndexOf(bubble.GetElement());
			if (index < 0)
			{
				// An element that is not listed falls back to the first prefab.
				index = 0;
			}
			
			instance_prefab = prefabListPrefabs[index];
        }
        GameObject go = Instantiate(instance_prefab) as GameObject;
		// This is the bubble's position if there is one, otherwise the tile's position.
		go.transform.position = target.GetPosition();
	}
}
