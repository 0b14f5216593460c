/*
 * Keeps a pool of idle TextureAnimators. While play is set, every animInterval seconds it starts
 * one at random with a full six-frame run, then tops up with random frame counts until
 * targetPlayingNum are running. Each finished animator returns itself to the pool through
 * DoneAnimCB.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureAnimatorManager : MonoBehaviour {
	public TextureAnimator[] textureAnimators;
	public Texture[] textures;
	
	public float animInterval = 0.1f;
	public float targetPlayingNum = 1;
	
	public bool play;
	
	protected List<TextureAnimator> taList;
	
	protected float timer;
	
	protected GlobalConsts.DelegateVoid updateDelegate;
	
	protected Vector2 offset;
	
	protected int currPlaying;
	
	void Awake(){
		taList = new List<TextureAnimator>();
		
		// Each frame step moves the texture offset one sixth vertically.
		offset = new Vector2(0/8f, 1/6f);
	}
	
	// Use this for initialization
	void Start () {
		taList.AddRange(textureAnimators);
		updateDelegate = UpdateTA;
	}
	
	// Update is called once per frame
	void Update () {
		if(updateDelegate != null){
			updateDelegate();
		}
	}
	
	protected void UpdateTA(){
		if(!play || animInterval <= 0){
			return;
		}
		timer -= Time.deltaTime;
		if(timer > 0){
			return;
		}
		if(taList.Count == 0){
			return;
		}
		// Adding to the timer rather than resetting it keeps leftover time. While the pool is
		// empty the timer stays expired, so an animator starts as soon as one returns.
		timer += animInterval;
		
		int idx = Random.Range(0, taList.Count);
		TextureAnimator ta = taList[idx];
		taList.RemoveAt(idx);
		ta.SetPlayTexture(textures[Random.Range(0, textures.Length)], 6, offset, DoneAnimCB);
		currPlaying++;
		while(currPlaying < targetPlayingNum && taList.Count > 0){
			idx = Random.Range(0, taList.Count);
			ta = taList[idx];
			taList.RemoveAt(idx);
			ta.SetPlayTexture(textures[Random.Range(0, textures.Length)], Random.Range(0, 6), offset, DoneAnimCB);
			currPlaying++;
		}
	}
	
	protected void DoneAnimCB(TextureAnimator ta){
		taList.Add(ta);
		currPlaying--;
	}
}
