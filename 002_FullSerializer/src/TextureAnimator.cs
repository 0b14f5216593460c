/*
 * Plays a flipbook by stepping the main texture offset down one frame at a time. When the last
 * frame expires it hides the renderer and reports completion through a callback. SetPlayTexture
 * arms playback by setting updateDelegate, which Update runs each frame until it is cleared at the
 * end.
 */
using UnityEngine;

public class TextureAnimator : MonoBehaviour {
	public delegate void DelegateTA(TextureAnimator ta);
	
	public const string c_mainTex = "_MainTex";
	
	public float frameInterval = 0.08f;
	public float frameIntervalVariance = 0.01f;
	
	public Renderer rend;
	
	protected Material material;
	protected Texture texture;
	protected Vector2 offset = Vector2.zero;
	
	protected float timer;
	
	protected int currFrame;
	protected float currFrameInterval;
	
	protected GlobalConsts.DelegateVoid updateDelegate;
	protected DelegateTA doneCB;
	
	public void SetPlayTexture(Texture text, int frames, Vector2 off, DelegateTA cb){
		if(rend == null){
			return;
		}
		if(material == null){
			material = rend.material;
		}
		offset = off;
		// Frames count down from frames-1 to 0, so with 6 frames and offset (0, 1/6) the first
		// offset is (0, 5/6). A frame count of 0 starts at -1 and finishes at the first expiry.
		currFrame = frames - 1;
		
		// Only the first frame gets the random variance; later frames use frameInterval alone.
		currFrameInterval = frameInterval + Random.Range(0f, frameIntervalVariance);
		timer = currFrameInterval;//general offset
		
		rend.enabled = true;
		material.SetTexture(c_mainTex, text);
		material.SetTextureOffset(c_mainTex, offset*currFrame);

		updateDelegate = UpdateCycleFrames;
		doneCB = cb;
	}

	// Use this for initialization
	void Start () {
		if(rend == null){
			rend = GetComponent<Renderer>();
		}
		if(rend != null){
			material = rend.material;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(updateDelegate != null){
			updateDelegate();
		}
	}
	
	protected void UpdateCycleFrames(){
		timer -= Time.deltaTime;
		if(timer > 0){
			return;
		}
		while(timer <= 0){//if multiple frames time passed
			if(frameInterval > 0){
				timer += frameInterval;
			}else{
				// The 0.02 s fallback keeps the loop finite when frameInterval isn't positive.
				timer += 0.02f;
			}
			currFrame--;
		}
		
		if(currFrame < 0){
			updateDelegate = null;
			rend.enabled = false;

			if(doneCB != null){
				doneCB(this);
			}
		}else{
			material.SetTextureOffset(c_mainTex, offset*currFrame);
		}
	}
}
