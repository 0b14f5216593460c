/*
 * Keeps a list of audio clips and counters for created and skipped assets. StartCreation only sets
 * a started flag, and every call after the first returns at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundAssetCreation : MonoBehaviour {
	protected List<AudioClip> acList;
	protected bool started = false;

	protected int assetsCreated = 0;
	protected int assetsSkipped = 0;
	
	public void StartCreation() {
		if (started)
			return;
		started = true;
	}
	
	void Start () {
	}

	// Update is called once per frame
	void Update () {	
	}
	
	protected void CreateSoundAsset(AudioClip ac) {
	}
}
