using UnityEngine;
using UnityEngine.UI;

public class HRVSlider : MonoBehaviour {

	public HRVFaker hrvfaker = null;
	// Use this for initialization
	void Start () {
		// turn it off if not input for heartrate variability
		if (!GlobalConsts.fakeHrvr && !HRVReader.GetInstance ().debugMode) {
			this.gameObject.SetActive (false);
		}
		hrvfaker = GameObject.FindObjectOfType<HRVFaker>();
	}

	public void SetHRV(float val){
		if (hrvfaker != null) {
			hrvfaker.SetHRV (val);
		}
	}
}
