using UnityEngine;

/// <summary>
/// Scales the object on x and y with the HRV from HRVWrapper, mapping it linearly into
/// minScale..maxScale and easing toward that target each frame.
/// </summary>
public class HRVScaler : MonoBehaviour {
	public bool lockX = false;
	public bool lockY = false;
	public float minScale = 1;
	public float maxScale = 1;
	public float lerpSpeed = 2;
	public float minSpeed = .1f;
	protected float range;
	protected Vector3 targetScale;
	
	private HRVWrapper hrvWrapper;
	
	// Use this for initialization
	void Start () {
		hrvWrapper = GetComponent<HRVWrapper>();
	}

	/// <summary>
	/// On axes that are not locked, UpdateTargetScale overwrites this target on the next Update.
	/// </summary>
	public void LerpToScale(float scale){
		targetScale = Vector3.one * scale;
		targetScale.z = transform.localScale.z;
	}

	public void LerpToScale(Vector3 target){
		targetScale = target;
	}

	void Awake(){
		targetScale = transform.localScale;
		range = maxScale - minScale;
	}

	void Update () {
		UpdateTargetScale();

		UpdateScale();
	}

	protected void UpdateTargetScale(){
		// With minScale 1, maxScale 2 and HRV .5, the target is 1 + .5 * 1 = 1.5.
		if(!lockX) targetScale.x = minScale + hrvWrapper.HRV * range;
		if(!lockY) targetScale.y = minScale + hrvWrapper.HRV * range;
	}

	protected void UpdateScale(){
		if(targetScale == transform.localScale) return;

		Vector3 newScale = Vector3.Lerp(transform.localScale, targetScale, lerpSpeed * Time.deltaTime);
		// When the eased step is shorter than .1 units per second, the scale moves at that pace
		// instead, so it reaches the target instead of only approaching it.
		float thrsh = .1f*Time.deltaTime;
		if(thrsh > Vector3.Distance(newScale, transform.localScale)){
			newScale = Vector3.MoveTowards(transform.localScale, targetScale, thrsh);
		}
		transform.localScale = newScale;
	}
}
