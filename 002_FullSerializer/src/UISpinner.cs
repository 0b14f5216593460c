using UnityEngine;

/// <summary>
/// Starts and stops a spinner through the animator's play flag; does nothing without an animator.
/// </summary>
public class UISpinner : MonoBehaviour {
	public AnimEventController anim;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void StartSpin() {
		if (anim != null) {
			anim.BoolPlayTrue();
		}
	}

	public void StopSpin() {
		if (anim != null) {
			anim.BoolPlayFalse();
		}
	}
}
