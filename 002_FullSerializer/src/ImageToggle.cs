/*
 * Keeps at most one of toggleGOs active. Awake shows the entry at currIdx and hides the rest, and
 * ToggleGO swaps to another index.
 */
using UnityEngine;

public class ImageToggle : MonoBehaviour {
	public GameObject[] toggleGOs;
	public int currIdx = 0;

	public void ToggleGO(int idx){
		if(currIdx == idx) return;
		// The same index, an out-of-range index or a null target is ignored, leaving the current
		// one shown.
		if(idx < 0 || idx >= toggleGOs.Length || toggleGOs[idx] == null) return;
		if(currIdx >= 0 && currIdx < toggleGOs.Length && toggleGOs[currIdx] != null){
			toggleGOs[currIdx].SetActive(false);
		}
		currIdx = idx;
		toggleGOs[currIdx].SetActive(true);
	}

	void Awake(){
		Init();
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	protected void Init(){
		for(int i = 0; i<toggleGOs.Length; i++){
			if(toggleGOs[i] != null){
				if(currIdx == i){
					toggleGOs[i].SetActive(true);
				} else {
					toggleGOs[i].SetActive(false);
				}
			}
		}
	}
}
