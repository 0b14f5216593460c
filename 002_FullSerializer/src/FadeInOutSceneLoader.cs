/*
 * Loads scenes behind a full-screen sprite fade and registers itself as SceneLoader.sl in Awake. A
 * load request sets updateDelegate to UpdateFadeOut, which raises the sprite's alpha from 0 to 1
 * over fadeTime. UpdateLoadInNextFrame then waits until cdTimer runs out before loading. On Awake
 * it fades the sprite out from its own color unless disableFadeIn is set.
 */
using UnityEngine;

public class FadeInOutSceneLoader : SceneLoader
{
	protected string sceneToLoad = string.Empty;
	protected int sceneIdxToLoad;
	
	protected float currAlpha;
	protected Color currColor;
	
	protected float timer;
	protected float fadeTime = 0.5f;

	public SpriteRenderer sprite;
	public bool disableFadeIn;

	/// <summary>
	/// With no registered loader the scene loads at once without a fade; the stored time goes to
	/// SceneLoader.loadingScreen_time.
	/// </summary>
	protected override void P_LoadScene (string str, bool useLoadingScreen, float time = 0)
	{
		if (SceneLoader.sl == null) {
		    Application.LoadLevel(str);
			return;
		}

		sceneToLoad = str;

		updateDelegate = UpdateFadeOut;
		sprite.gameObject.SetActive(true);
		currColor.a = 0;
		timer = fadeTime;
		SceneLoader.loadingScreen_time = time;
	}

	protected override void P_LoadScene (int val, bool useLoadingScreen, float time = 0)
	{
		if (SceneLoader.sl == null) {
		    Application.LoadLevel(val);
			return;
		}

		sceneIdxToLoad = val;

		updateDelegate = UpdateFadeOut;
		sprite.gameObject.SetActive(true);
		currColor.a = 0;
		timer = fadeTime;
		SceneLoader.loadingScreen_time = time;
	}
	
	void Awake () {
	    if (!disableFadeIn) {
	        currColor = sprite.color;

			timer = fadeTime;

	        sprite.gameObject.SetActive(true);

		    updateDelegate = UpdateFadeIn;
		}
		else {
	        currColor = sprite.color;
	        // With fade-in disabled the sprite starts hidden and fully clear.
	        currColor.a = 0;
			timer = 0;

	        sprite.gameObject.SetActive(false);

	        updateDelegate = null;
		}

		// Set SceneLoader.sl
		SceneLoader.sl = this;
	}

	void Start () {
		// Keeps fadeTime above zero because both fades divide by it.
		if (fadeTime == 0) fadeTime = 0.01f;
	}
	
	void Update () {
		if (updateDelegate != null) {
			updateDelegate();
		}

		// cdTimer counts down in unscaled seconds on every frame.
		cdTimer -= Time.unscaledDeltaTime;
	}
	
	/* === Scene Fade === */

	protected void UpdateFadeOut() {
		timer -= Time.deltaTime;

		if (timer <= 0) {
			timer = 0;
			updateDelegate = UpdateLoadInNextFrame;
		}

        // With fadeTime 0.5 and timer 0.2, alpha is 1 - 0.4 = 0.6.
        currColor.a = 1f - timer / fadeTime;
        sprite.color = currColor;
	}
	
	protected void UpdateFadeIn() {
		timer -= Time.deltaTime;

		if (timer <= 0) {
			timer = 0;
			updateDelegate = null;

	        sprite.gameObject.SetActive(false);
		}

        // With fadeTime 0.5 and timer 0.4, alpha is 0.8.
        currColor.a = timer / fadeTime;
        sprite.color = currColor;
	}

	protected void UpdateLoadInNextFrame() {
		if (cdTimer > 0) return;

		updateDelegate = null;
		// An empty scene name means the load was requested by index.
		if (sceneToLoad != string.Empty) {
		    Application.LoadLevel(sceneToLoad);
		}
		else {
		    Application.LoadLevel(sceneIdxToLoad);
		}
	}
}
