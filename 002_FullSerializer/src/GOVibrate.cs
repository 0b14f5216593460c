/*
 * Shakes the object by jumping its local x and y to random offsets around the position captured in
 * Start, picking a new offset every vibrateFreezeTime seconds while vibrating.
 */
using UnityEngine;

public class GOVibrate : MonoBehaviour {
	public float vibrateMagnitude = 1;
	public float vibrateFreezeTime = .05f;
	public bool vibrateOnStart = false;
	protected Vector3 startPos;
	protected Vector3 tempPos;
	protected float timer;
	protected bool isVibrating;
	
	public void Vibrate(){
		if(isVibrating) return;
		isVibrating = true;
		// A zero timer makes the first Update after the call jitter immediately.
		timer = 0;
	}
	
	public void StopVibrate(){
		if(!isVibrating) return;
		isVibrating = false;
	}
	
	// Use this for initialization
	void Start () {
		tempPos = startPos = transform.localPosition;
		if(vibrateOnStart) Vibrate();
	}
	
	// Update is called once per frame
	void Update () {
		if(isVibrating) UpdateVibrate();
	}
	
	protected void UpdateVibrate(){
		timer -= Time.deltaTime;
		if(timer>0) return;
		// Adding instead of assigning carries the overshoot forward, which keeps the average
		// spacing at vibrateFreezeTime.
		timer+= vibrateFreezeTime;
		tempPos.x = startPos.x + UnityEngine.Random.Range(-vibrateMagnitude, vibrateMagnitude);
		tempPos.y = startPos.y + UnityEngine.Random.Range(-vibrateMagnitude, vibrateMagnitude);
		transform.localPosition = tempPos;
	}
}
