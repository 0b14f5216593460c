/*
 * While doRandomize is set, picks a random integer every interval seconds and writes it to one int
 * parameter on each triggerer in anims. Because timer starts at zero, the first pick happens on
 * the first Update.
 */
using UnityEngine;

public class AnimSubstateRandomizer : MonoBehaviour {
	public AnimatorTriggerer[] anims;
	
	public string animIntStr = "SubState";
	
	public int minRange = 0;
	public int maxRange = 1;
	public bool doRandomize;

	public float interval = 0.5f;
	
	protected int currSel = 0;
	protected float timer;
	
	public void DoRandom(){
		// Random.Range with ints excludes the max, hence the +1: a range of 0 to 1 yields 0 or 1.
		currSel = Random.Range(minRange, maxRange+1);
		foreach(AnimatorTriggerer at in anims){
			at.SetIntParam(animIntStr, currSel);
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(doRandomize){
			UpdateRandomizer();
		}
	}
	
	protected void UpdateRandomizer(){
		timer -= Time.deltaTime;
		if(timer > 0){
			return;
		}
		
		timer = interval;
		DoRandom();
	}
}
