/*
 * Fades the alpha of a SpriteRenderer, UI Image or UI Text on the same object toward a target over
 * a given time. Awake caches whichever of these are present. FadeIn and FadeOut load the timer,
 * the start alpha and the target alpha, and Update counts the timer down and interpolates. A
 * FadeOut asked for while a fade is running is held in waitForFade until Update sees the timer
 * reach zero. Start, and Reset through OnEnable when resetOnEnable is set, run the fades chosen in
 * the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeMeInOut : MonoBehaviour {
	public float startFadeOutTime = .5f;
	public float startFadeInTime = .5f;
	public bool startFadeOut;
	public bool fadeInOnStart = false;
	public bool fadeOutOnStart = false;
	public bool useMoveTimeScale = false;
	public bool resetOnEnable = false;
	/// <summary>
	/// When set, Update deactivates the object as soon as a fade to zero alpha finishes.
	/// </summary>
	protected bool disableOnFadeOut;
	protected float startAlpha = 1;
	protected float timer;
	protected float targetAlpha;
	protected float alphaStart;
	protected float startTime = .1f;
	protected bool waitForFade;
	protected float waitForFadeVal = .5f;
	protected SpriteRenderer sr;
	protected Image uiImage;
	protected Text uiText;
	protected bool isIn = true;
	protected bool hasStart = false;
	/// <summary>
	/// While faded in, this retargets to the new alpha, and an idle timer is bumped to .01 so
	/// Update applies the change on the next frames.
	/// </summary>
	public void SetStartAlpha(float val){
		startAlpha = val;
		if (isIn) {
			targetAlpha = val;
			if(timer <= 0) timer = .01f;
		}
	}

	public bool GetIsIn(){
		return isIn;
	}

	public void FadeIn(float time = .5f){
		FadeIn(time, false);
	}

	public void FadeIn(float time, bool fromZero, float toTarget = -1){
		gameObject.SetActive(true);
		// startTime divides the timer in Update, so it is held at .1 or more.
		startTime = timer = time;
		if (startTime <= .1f)
						startTime = .1f;
		if (toTarget <= 0) {
			targetAlpha = startAlpha;
		} else {
			targetAlpha = toTarget;
		}
		if(fromZero){
			if(sr != null){
				Color col = sr.color;
				col.a = 0;
				sr.color = col;
			}
			if(uiImage != null){
				Color col = uiImage.color;
				col.a = 0;
				uiImage.color = col;
			}
			if(uiText != null){
				Color col = uiText.color;
				col.a = 0;
				uiText.color = col;
			}
		}
		// This is read after any fromZero reset, and with several components the Text alpha,
		// checked last, wins.
		if (sr != null) {
			alphaStart = sr.color.a;
		}
		if (uiImage != null) {
			alphaStart = uiImage.color.a;
		}
		if (uiText != null) {
			alphaStart = uiText.color.a;
		}
		isIn = true;
		// A zero or negative time still gives Update one short tick, so the target alpha is
		// applied almost at once.
		if(time <=0) timer = .01f;
	}

	public void FadeOut(float time = .5f, bool waitIn = true){
		// With waitIn, a call during a running fade only records the duration, and Update replays
		// it when the current fade ends.
		if(waitIn && timer > 0){
			waitForFade = true;
			waitForFadeVal = time;
			return;
		}
		startTime = timer = time;
		if (startTime <= .1f)
						startTime = .1f;
		targetAlpha = 0;
		if(sr != null){
			alphaStart = sr.color.a;
		}
		if(uiImage != null){
			alphaStart = uiImage.color.a;
		}
		if(uiText != null){
			alphaStart = uiText.color.a;
		}
		isIn = false;
		if(time <= 0) timer = .01f;
	}

	/// <summary>
	/// Reapplies the startFadeOut hidden state, cancels any running or pending fade, then reruns
	/// the configured start fades.
	/// </summary>
	public void Reset(){
		if(startFadeOut) {
			if(sr != null){
				Color col = sr.color;
				col.a = 0;
				sr.color = col;
				isIn = false;
			}
			if(uiImage != null){
				Color col = uiImage.color;
				col.a = 0;
				uiImage.color = col;
				isIn = false;
			}
			if(uiText != null){
				Color col = uiText.color;
				col.a = 0;
				uiText.color = col;
				isIn = false;
			}
		}
		timer = 0;
		waitForFade = false;
		if(fadeInOnStart) FadeIn(startFadeInTime);
		if(fadeOutOnStart) FadeOut(startFadeOutTime);
	}

	void Awake(){
		sr = GetComponent<SpriteRenderer>();
		if(sr != null){
			startAlpha = sr.color.a;
			if(startFadeOut) {
				Color col = sr.color;
				col.a = 0;
				sr.color = col;
				isIn = false;
			}
		}
		uiImage = GetComponent<Image>();
		if(uiImage != null){
			startAlpha = uiImage.color.a;
			if(startFadeOut) {
				Color col = uiImage.color;
				col.a = 0;
				uiImage.color = col;
				isIn = false;
			}
		}
		uiText = GetComponent<Text>();
		if(uiText != null){
			startAlpha = uiText.color.a;
			if(startFadeOut) {
				Color col = uiText.color;
				col.a = 0;
				uiText.color = col;
				isIn = false;
			}
		}
	}

	void OnEnable(){
		// hasStart keeps this from running on the first enable, before Start has done its own
		// start fades.
		if(hasStart && resetOnEnable) Reset();
	}

	// Use this for initialization
	void Start () {
		hasStart = true;
		if(fadeInOnStart) FadeIn(startFadeInTime);
		if (fadeOutOnStart) FadeOut(startFadeOutTime);
	}

	void Update(){
		if(timer <= 0) {
			if(waitForFade){
				waitForFade = false;
				FadeOut(waitForFadeVal);
			}
		} else {
			if(sr != null){
				if(useMoveTimeScale){
					timer -= Time.deltaTime * GlobalConsts.moveTimescale;
				} else {
					timer -= Time.deltaTime;
				}
				if(timer <= 0) timer = 0;

				Color col = sr.color;
				// This is a linear blend by remaining time: alphaStart 1, target 0, startTime .5
				// and timer .2 give alpha .4.
				col.a = (alphaStart - targetAlpha) * (timer / startTime) + targetAlpha;
				sr.color = col;
				if(disableOnFadeOut && timer<= 0 && targetAlpha == 0) gameObject.SetActive(false);
			}
			if(uiImage != null){
				if(useMoveTimeScale){
					timer -= Time.deltaTime * GlobalConsts.moveTimescale;
				} else {
					timer -= Time.deltaTime;
				}
				if(timer <= 0) timer = 0;
				
				Color col = uiImage.color;
				col.a = (alphaStart - targetAlpha) * (timer / startTime) + targetAlpha;
				uiImage.color = col;
				
				if(disableOnFadeOut && timer<= 0 && targetAlpha == 0) gameObject.SetActive(false);
			}
			if(uiText != null){
				if(useMoveTimeScale){
					timer -= Time.deltaTime * GlobalConsts.moveTimescale;
				} else {
					timer -= Time.deltaTime;
				}
				if(timer <= 0) timer = 0;
				
				Color col = uiText.color;
				col.a = (alphaStart - targetAlpha) * (timer / startTime) + targetAlpha;
				uiText.color = col;
				
				if(disableOnFadeOut && timer<= 0 && targetAlpha == 0) gameObject.SetActive(false);
			}
		}
	}
}
