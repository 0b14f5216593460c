/*
 * Scrubs an Animator by hand rather than letting it run. Awake freezes the animator's speed, and
 * SetTarget picks a normalized time capped by maxPos and maxVal. Each Update eases currPos toward
 * that time and replays the state there, but only while isPlaying and canPlay both hold. As
 * currPos crosses the thresholds in ptcs, the matching particle player is started and the previous
 * one stopped. With waitAnimatorTriggerrer set, scrubbing stays off until SetCanPlay receives a
 * nonzero value.
 */
using UnityEngine;

public class AnimController : MonoBehaviour {
	protected Animator anim;

	public float maxPos = 0.999f;

	public float currPos;
	public float lerpSpd = 5;
	public float maxVal = -1;
	
	public ParticleThresholdControl[] ptcs;

	[System.Serializable]
	public class ParticleThresholdControl{
		public float threshold;
		public ParticlesPlayer partPlayer;
	}
	
	public AnimatorTriggerer at;
	public bool waitAnimatorTriggerrer;
	
	protected float currBtmThreshold = -1;
	protected float currTopThreshold = -1;
	
	protected float endTime = 1;
	protected ParticleThresholdControl currPtc;
	
	[SerializeField]
	protected float targetPos;
	protected float startTime;
	public bool isPlaying;

	protected bool canPlay = true;
	
	public void TriggerStart(){
		if(at == null || anim == null){
			return;
		}
		if(anim.speed == 0){
			anim.speed = 1;
		}
		at.TriggerStart();
	}
	public void TriggerEnd(){
		if(at == null || anim == null){
			return;
		}
		if(anim.speed == 0){
			anim.speed = 1;
		}
		at.TriggerEnd();
		// Stops Update from scrubbing over the animation that the triggerer just started.
		canPlay = false;
	}
	
	public void SetCanPlay(int val){
		canPlay = (val != 0);
		if(canPlay && anim != null){
			anim.speed = 0;
		}
	}
	
	public virtual void SetCurrPos(float val, bool doNow = false){
		currPos = val;
		if(isPlaying){
			if(doNow){
				anim.Play(0, -1, currPos);
				Debug.Log("CURRPOS "+currPos+" "+targetPos);
			}
		}
	}
	public void SetMaxVal(float val){
		maxVal = val;
		if(targetPos > maxVal){
			SetTarget(maxVal);
		}
	}
	
	public void SetPlaying(bool val = true){
		if(!this.gameObject.activeSelf){
			this.gameObject.SetActive(true);
		}
		isPlaying = val;
	}
	public float GetTarget(){
		return targetPos;
	}
	public virtual void SetTarget(float val){
		if(maxVal > 0){
			// Example: with maxVal 0.5 and val 0.8 the target is 0.5. A maxVal at or below zero
			// means no cap other than maxPos.
			targetPos = Mathf.Min(maxPos, Mathf.Min(maxVal, val));
		}else{
			targetPos = Mathf.Min(maxPos, val);
		}
	}
	
	void Awake(){
		anim = GetComponent<Animator>();
		if(waitAnimatorTriggerrer){
			canPlay = false;
		}else{
			anim.speed = 0;
		}
	}
	void OnEnable(){
		if(!waitAnimatorTriggerrer){
			anim.speed = 0;
			if(anim != null){
				currPos = targetPos = 0;
				anim.Play(0, -1, currPos);
			}
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(isPlaying && canPlay){
			// Each frame covers a fraction of the remaining gap, so currPos slows as it nears
			// targetPos.
			currPos = Mathf.Lerp(currPos, targetPos, lerpSpd * Time.deltaTime);
			anim.Play(0, -1, currPos);
			UpdatePartThreshold();
		}
	}
	
	protected void UpdatePartThreshold(){
		if(ptcs == null || ptcs.Length == 0){
			return;
		}
		// The cached band [currBtmThreshold, currTopThreshold) starts as -1 to -1, which is empty,
		// so the first call always searches.
		if(currPos >= currBtmThreshold && currPos < currTopThreshold){
			return;
		}
		currBtmThreshold = -1;
		currTopThreshold = 1.1f;
		ParticleThresholdControl newPTC = null;
		// Expects ptcs sorted ascending by threshold. Example with thresholds 0.2 and 0.5: currPos
		// 0.3 picks the 0.2 entry with band [0.2, 0.5), and currPos 0.1 picks no entry with band
		// [-1, 0.2).
		for(int i=0; i<ptcs.Length; i++){
			if(ptcs[i].threshold > currPos){
				currTopThreshold = ptcs[i].threshold;
				break;
			}else{
				newPTC = ptcs[i];
				currBtmThreshold = newPTC.threshold;
			}
		}
		if(currPtc != null && currPtc.partPlayer != null){
			currPtc.partPlayer.StopAll();
		}
		currPtc = newPTC;
		
		if(currPtc != null && currPtc.partPlayer != null){
			currPtc.partPlayer.PlayAll();
		}
	}
}
