using UnityEngine;

/// <summary>
/// Loops the inherited fade as a pulse of fade in, stay, fade out and pause. FixedUpdate runs the
/// current phase through fixedUpdateDelegate, and each phase counts down glowingTimer, carrying any
/// overshoot, before handing over to the next. StopGlow only clears isGlowing, so the loop ends at
/// the next finished fade-out.
/// </summary>
public class Glower : FadeMeInOut {
	public float glowIntervalTime = .1f;
	public float glowStayTimeTime = .2f;
	public float glowFadeTime = .5f;
	public bool glowOnStart = false;
	public bool glowOnce = false;
	protected bool isGlowing = false;

	protected GlobalConsts.DelegateVoid fixedUpdateDelegate = null;
	protected float glowingTimer;

	public void StartGlow(){
		if(isGlowing) return;
		isGlowing = true;
		// If a previous cycle is still counting, only isGlowing is set again and that cycle keeps
		// running.
		if(glowingTimer <= 0){
			fixedUpdateDelegate = UpdateIn;
			glowingTimer = glowFadeTime;
			FadeIn(glowFadeTime);
		}
	}
	
	public void StopGlow(){
		if(!isGlowing) return;
		isGlowing = false;
	}

	void OnEnable(){
		if(hasStart && resetOnEnable) {
			Reset();
			if(glowOnStart) StartGlow();
		}
	}
	
	// Use this for initialization
	void Start () {
		hasStart = true;
		if(glowOnStart) StartGlow();
	}

	void FixedUpdate(){
		if(fixedUpdateDelegate != null) fixedUpdateDelegate();
	}

	protected void UpdateIn(){
		glowingTimer -= Time.deltaTime;
		if(glowingTimer <= 0) {
			glowingTimer += glowStayTimeTime;
			fixedUpdateDelegate = UpdateStay;
		}
	}

	protected void UpdateStay(){
		glowingTimer -= Time.deltaTime;
		if(glowingTimer <= 0) {
			glowingTimer += glowFadeTime;
			fixedUpdateDelegate = UpdateOut;
			// FadeOut waits by default, so if the base fade-in is still running it is deferred
			// until that finishes.
			FadeOut(glowFadeTime);
		}
	}

	protected void UpdateOut(){
		glowingTimer -= Time.deltaTime;
		if(glowingTimer <= 0) {
			// glowOnce ends the loop after the first fade-out.
			if(glowOnce) StopGlow();
			if(!isGlowing) {
				fixedUpdateDelegate = null;
			} else {
				glowingTimer += glowIntervalTime;
				fixedUpdateDelegate = UpdateOuted;
			}
		}
	}

	protected void UpdateOuted(){
		glowingTimer -= Time.deltaTime;
		if(glowingTimer <= 0) {
			glowingTimer += glowFadeTime;
			fixedUpdateDelegate = UpdateIn;
			FadeIn(glowFadeTime);
		}
	}
}
