/*
 * Shows a preview card for the board creatures this object's trigger touches while it is dragged
 * around. A press moves mainTrans to where a ray through the tap lands, and a release parks it off
 * to the side and clears all state. Trigger enters push hits onto a stack and exits remove them.
 * The top hit's card is displayed by cloning its card data into a pooled card object under
 * cardPos.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchCreatureInfoController : MonoBehaviour {
	
	public static TouchCreatureInfoController tcic;
	
	public Camera cameraToUse;
	public GameObject cardPrefab;
	public Transform cardPos;
	public Transform mainTrans;
	
	protected List<HitInfo> hitInfoStack;
	protected Dictionary<GameObject, HitInfo> hitInfoDict;
	protected HitInfo currHitInfo;
	
	protected class HitInfo {
		public GameObject mainGO;
		public CardGOController card;
		public BoardMinionPosMarker bmpm;
	}
	
	public static void OnReleaseCreature() {
		if (tcic == null) { return; }
		tcic.Reset();
	}
	
	public void OnPress() {
		Vector3 pos = (Vector3)PlayerTouchController.GetPTC().TapScreenPos();
		pos.z = 5.0f;
		Vector3 worldPos = cameraToUse.ScreenToWorldPoint(pos);
		RaycastHit rch;
		// The screen point at depth 5 from the camera gives the ray direction, and the ray is cast
		// up to 12 units; a miss leaves mainTrans where it was.
		if ( !Physics.Raycast(cameraToUse.transform.position, ( (worldPos - cameraToUse.transform.position) ), out rch, 12.0f)) { return; }
		mainTrans.position = rch.point;
	}
	public void OnPan(Vector3 deltaPos) {
		mainTrans.position = mainTrans.position + deltaPos;
	}
	public void OnRelease() {
		Vector3 pos = mainTrans.position;
		// Moves the probe to x = -10 and keeps y and z before clearing.
		pos.x = -10.0f;
		mainTrans.position = pos;
		Reset();
	}
	
	// Use this for initialization
	void Start () {
		if (cameraToUse == null) {
			cameraToUse = Camera.main;
		}
		hitInfoStack = new List<HitInfo>();
		hitInfoDict = new Dictionary<GameObject, HitInfo>();
		if (cardPos == null) {
			cardPos = transform;
		}
		if (mainTrans == null) {
			mainTrans = transform;
		}
		PlayerTouchController.GetPTC().AddReleaseDelegate(OnRelease);
		PlayerTouchController.GetPTC().AddPressDelegate(OnPress);
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	protected void OnTriggerEnter(Collider coll) {
		OnHitEnter(coll.gameObject);
	}
	protected void OnTriggerExit(Collider coll) {
		OnHitExit(coll.gameObject);
	}
	
	protected void OnHitEnter(GameObject hitGO) {    
		if (hitGO == null) { return; }
		CardGOController cgoc = hitGO.GetComponent<CardGOController>();
		BoardMinionPosMarker bmpm = null;
		
		// Player cards, and objects without a card, count only through a BoardMinionPosMarker that
		// holds a card; anything else is ignored.
		if (cgoc == null || cgoc.IsPlayerCard() ) {
			bmpm = hitGO.GetComponent<BoardMinionPosMarker>();
			if ( bmpm == null || bmpm.currCGO == null ) { return; }
			cgoc = bmpm.currCGO;
		}
		
		HitInfo hi = new HitInfo();
		hi.mainGO = hitGO;
		hi.card = cgoc;
		hi.bmpm = bmpm;
		hitInfoStack.Add(hi);
		// Dictionary.Add throws if hitGO is already recorded, so an object must exit before it can
		// enter again.
		hitInfoDict.Add(hitGO, hi);
		
		ShowHitInfo(hi);
	}
	
	protected void OnHitExit(GameObject cgo) {
		
		if (hitInfoStack == null || hitInfoStack.Count == 0) { return; }
		HitInfo currHit = null;
		if (!hitInfoDict.TryGetValue(cgo, out currHit)) { return; }
		// Example: entering A then B shows B. Exiting A still shows B, exiting B instead switches
		// the display to A, and exiting the last hit resets.
		bool wasTop = (currHit == hitInfoStack[ hitInfoStack.Count-1 ]);
		hitInfoDict.Remove(cgo);
		hitInfoStack.Remove(currHit);
		
		if (hitInfoStack.Count == 0) {
			Reset();
		} else {
			if (wasTop) {
				ShowHitInfo( hitInfoStack[hitInfoStack.Count-1] );
			}
		}
	}
	
	protected void Reset() {
		
		if (currCardUsed != null) { 
			currCardUsed.DiscardMe(false);
			currCardUsed = null;
		}
		currHitInfo = null;
		hitInfoStack.Clear();
		hitInfoDict.Clear();
	}
	
	protected CardGOController currCardUsed;
	protected void ShowHitInfo(HitInfo hitInfo) {
		
		if (currHitInfo == hitInfo) { return; }
		if (cardPrefab == null) { return; }
		
		HitInfo pastInfo = currHitInfo;
		currHitInfo = hitInfo;
		// currHitInfo is updated first, so moving between two hits on the same card swaps the
		// record without rebuilding the display.
		if (pastInfo != null && pastInfo.card == currHitInfo.card) { return; }
		
		if (currCardUsed != null) { 
			currCardUsed.DiscardMe(false);
			currCardUsed = null;
		}
		
		// Prefers the deck's card for this cardId and falls back to the hit card's own data;
		// either way a clone is what gets shown.
		CardBase cb = CardDeck.GetCard(currHitInfo.card.GetCard().cardId);
		if (cb == null) {
			cb = currHitInfo.card.GetCard();
		}
		
		GameObject go = ObjectPooling.S_GetObjFromPool(cardPrefab, false);
		currCardUsed = go.GetComponent<CardGOController>();
		currCardUsed.Init( Instantiate( cb ) );
		currCardUsed.transform.SetParent(cardPos);
		Vector3 zero = Vector3.zero;
		currCardUsed.transform.localEulerAngles = zero;
		currCardUsed.transform.localPosition = zero;
		currCardUsed.transform.localScale = Vector3.one;
	}
}
