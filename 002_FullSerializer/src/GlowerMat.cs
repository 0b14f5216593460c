/*
 * Pulses the color of targetMat between glowFrom and glowTo. FixedUpdate calls the current phase
 * through fixedUpdateDelegate: a lerp up over glowFadeTime, a hold at glowTo for glowStayTime, a
 * lerp back, and a hold at glowFrom for glowIntervalTime before repeating. The Material object
 * itself is changed, so whatever uses that instance shows the color.
 */
using UnityEngine;

public class GlowerMat : MonoBehaviour {
	public Material targetMat;
	public Color glowTo;
	public Color glowFrom;
	public float glowIntervalTime = .1f;
	public float glowStayTime = .2f;
	public float glowFadeTime = .5f;
	public bool glowOnStart = false;
	protected bool isGlowing = false;
	protected Color currCol;
	protected Material mat;
	protected bool valid = false;
	protected float timer;
	protected GlobalConsts.DelegateVoid fixedUpdateDelegate = null;
	
	public void StartGlow(){
		if(isGlowing || !valid) return;
		isGlowing = true;
		fixedUpdateDelegate = UpdateIn;
		timer = glowFadeTime;
	}
	
	public void StopGlow(){
		if(!isGlowing) return;
		isGlowing = false;
	}
	
	// Use this for initialization
	void Awake () {
		mat = targetMat;
		valid = true;
	}

	void Start(){
		if(glowOnStart) StartGlow();
	}
	
	void FixedUpdate(){
		if(fixedUpdateDelegate != null) {
			fixedUpdateDelegate();
			currCol = mat.color;
		}
	}
	
	protected void UpdateIn(){
		timer -= Time.deltaTime;
		if(timer <= 0) {
			timer += glowStayTime;

			fixedUpdateDelegate = UpdateStay;
			mat.color = glowTo;
		} else {
			// Progress is 1 minus the remaining time over glowFadeTime: with glowFadeTime .5 and
			// timer .2, the color is 60% of the way to glowTo.
			mat.color = Color.Lerp(glowFrom, glowTo, 1 - timer/glowFadeTime);
		}
	}
	
	protected void UpdateStay(){
		timer -= Time.deltaTime;
		mat.color = glowTo;
		if(timer <= 0) {
			timer += glowFadeTime;
			fixedUpdateDelegate = UpdateOut;
		}
	}
	
	protected void UpdateOut(){
		timer -= Time.deltaTime;
		if(timer <= 0) {
			// StopGlow only takes effect here, after a full fade back toward glowFrom.
			if(!isGlowing) {
				fixedUpdateDelegate = null;
			} else {
				timer += glowIntervalTime;
				fixedUpdateDelegate = UpdateOuted;
				mat.color = glowFrom;
			}
		} else {
			mat.color = Color.Lerp(glowTo, glowFrom, 1 - timer/glowFadeTime);
		}
	}
	
	protected void UpdateOuted(){
		timer -= Time.deltaTime;
		mat.color = glowFrom;
		if(timer <= 0) {
			timer += glowFadeTime;
			fixedUpdateDelegate = UpdateIn;
		}
	}
}
