using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class Splash : MonoBehaviour {
	public UILabel		authorText;
	public UILabel		wipText;

	void Start() {
		// Called for its side effect of creating the Globals instance before the title loads.
		Globals.GetInstance();
		Playtomic.Log.CustomMetric("Loaded Splash Screen", "Splash Screen", true);
		StartCoroutine(AnimateSplashScreen());
	}

	//  Play the splash screen.
	public IEnumerator AnimateSplashScreen() {
		authorText.alpha = 0;
		wipText.alpha = 0;

		//  Wait a little bit first.
		yield return new WaitForSeconds(0.5f);

		//  Fade in the author text.
		HOTween.To(authorText, 0.5f, new TweenParms().Prop("alpha", 1f));
		yield return new WaitForSeconds(0.5f);

		//  Wait a little.
		yield return new WaitForSeconds(2f);

		//  Fade it out.
		HOTween.To(authorText, 0.5f, new TweenParms().Prop("alpha", 0f));
		yield return new WaitForSeconds(0.5f);

		//  Fade in the WIP text.
		HOTween.To(wipText, 0.5f, new TweenParms().Prop("alpha", 1f));
		yield return new WaitForSeconds(0.5f);

		//  Wait a little.
		yield return new WaitForSeconds(2f);
		
		//  Fade it out.
		HOTween.To(wipText, 0.5f, new TweenParms().Prop("alpha", 0f));
		yield return new WaitForSeconds(0.5f);

		Playtomic.Log.CustomMetric("Finished Splash Screen", "Splash Screen");

		//  Move to the title screen.
		Application.LoadLevel("Title");
	}

	void Update() {
		// A click skips the rest; the coroutines stop so LoadLevel is not called a second time.
		if(Input.GetMouseButtonDown(0)) {
			Playtomic.Log.CustomMetric("Skipped Splash Screen", "Splash Screen");
			//  Bail.
			StopAllCoroutines();
			Application.LoadLevel("Title");
		}
	}
}
