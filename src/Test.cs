using UnityEngine;

public class Test : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Shows a random monster; needs at least one entry, since Random.Range on an empty list
		// returns 0.
		Monsterpedia.GetInstance().Show(Globals.GetInstance().monsters[Random.Range(0, Globals.GetInstance().monsters.Count)]);
	}
	
	// Update is called once per frame
	void Update () {
	if(Input.GetKeyDown("r")) {
			// Reloads the current level for quick retesting.
			Application.LoadLevel(Application.loadedLevel);
		}
	}
}
