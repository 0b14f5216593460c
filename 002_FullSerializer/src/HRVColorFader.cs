using UnityEngine;

/// <summary>
/// Fades out through ColorFader when the HRV from HRVWrapper rises above threshold and back in when
/// it drops below, issuing each fade once per crossing.
/// </summary>
public class HRVColorFader : ColorFader {
	public HRVColorFader superior = null;
	public float threshold = .8f;
	
	private HRVWrapper hrvWrapper;
	protected bool faded;

	// Use this for initialization
	void Start () {
		hrvWrapper = GetComponent<HRVWrapper>();
	}

	public bool IsFadingIn(){
		if(hrvWrapper.HRV > threshold) return true;
		return false;
	}

	void FixedUpdate () {
		// While the superior fader's HRV is above its own threshold, this one issues no fade and
		// only clears faded.
		if(superior != null && superior.IsFadingIn()){
			faded = false;
		} else if(hrvWrapper.HRV > threshold){
			if(!faded) {
				FadeOut();
				faded = true;
			}
		} else {
			if(faded){
				FadeIn();
				faded = false;
			}
		}
	}
}
