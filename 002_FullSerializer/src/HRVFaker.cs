/*
 * Keeps a value on an HRVReader within 0 to 1: it can be set directly or nudged by pan gestures,
 * and the first instance becomes the shared static.
 */
using UnityEngine;

public class HRVFaker : MonoBehaviour {

	public static HRVFaker s_hrvFaker;
	public PlayerTouchController ptc;
	public HRVReader hrvr;
	public bool useZAxis;
	public float multiplier = 1.0f;

	public void SetHRV(float val){
		// An inactive object fetches the reader from HRVReader.GetInstance() first.
		if(!gameObject.activeInHierarchy){
			hrvr = HRVReader.GetInstance();
		}
		if(GlobalConsts.fakeHrvr && hrvr != null){
			hrvr.fakeHRV = Mathf.Max(0.0f,Mathf.Min(1.0f,val));
		}
	}

	protected void OnPan(){
		Vector3 pDelta = ptc.WorldDeltaPos();
		float curF = hrvr.fakeHRV;
		if(!useZAxis){
			// Adds the pan's world delta divided by 19.2, then clamps: 0.5 plus a 9.6 delta gives
			// 1.0.
			hrvr.fakeHRV = Mathf.Max(0.0f,Mathf.Min(1.0f,curF + pDelta.y/19.2f));
		}else{
			hrvr.fakeHRV = Mathf.Max(0.0f,Mathf.Min(1.0f,curF + pDelta.z/19.2f));
		}
	}

	private void OnDestroy(){
		// Clears the static only if it still points at this instance.
		if(s_hrvFaker == this){
			s_hrvFaker = null;
		}
	}

	void Awake () {
		if(s_hrvFaker == null){
			s_hrvFaker = this;
		}
	}

	// Use this for initialization
	void Start () {
		if(ptc != null){
			ptc.AddPanDelegate(OnPan);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
