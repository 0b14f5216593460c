/*
 * Shows glow objects from the glows array by switching them with SetActive, skipping null entries.
 */
using UnityEngine;

public class GlowController : MonoBehaviour {
	public enum GLOW_TYPE { INACTIVE, CYAN, YELLOW }
	public GameObject[] glows;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Reset(){
		for(int i = 0; i< glows.Length; i++){
			if(glows[i] != null){
				glows[i].SetActive(false);
			}
		}
	}

	public void SetGlow(int idx){
		SetGlow(idx, true);
	}

	/// <summary>
	/// An index that matches no entry, such as -1, turns every glow off when disableOthers is true.
	/// </summary>
	public void SetGlow(int idx, bool val, bool disableOthers = true){
		for(int i = 0; i< glows.Length; i++){
			if(glows[i] != null){
				if(idx == i){
					glows[i].SetActive(val);
				} else if(disableOthers){
					glows[i].SetActive(false);
				}
			}
		}
	}
}
