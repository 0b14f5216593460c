/*
 * Shows the shared leaderboard as a scrolling list that keeps only about numOnScreen entry objects
 * alive at once. When Leaderboard data arrives, InitLeaderboardList sorts the rows, precomputes
 * every row's local position and the scroll limit, and builds the first window of entries. Pan
 * deltas from the panel's own gesture or from any pooled entry go to OnPan. OnPan clamps the
 * offset, moves the parent through its follower, and lets OnPanCheck recycle rows that left the
 * window and fill the gaps. Ordinary rows come from a pool of clones of entryProto, while the
 * player's row reuses the single entryPlayer object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CotSLeaderboardPanel : MonoBehaviour {

	public GameObject entryProto;
	public CotSLeaderboardEntry entryPlayer;
	public Transform entryParent;
	public TargetFollower entryParentTF;

	/// <summary>
	/// Hidden entries waiting for reuse; created lazily by whichever pool method runs first.
	/// </summary>
	protected List<CotSLeaderboardEntry> poolEntry = null;

	protected List<Leaderboard.LeaderBoardData> leaderboardDataList;
	/// <summary>
	/// Live entries in ascending panel-index order, matching the window that starts at
	/// currIdxOffset.
	/// </summary>
	protected List<CotSLeaderboardEntry> entryList;
	/// <summary>
	/// Local position of every sorted row, indexed like leaderboardDataList; y runs from zero
	/// downward.
	/// </summary>
	protected List<Vector3> entryPositionList;

	protected Vector3 panelInterval = Vector3.zero;
	/// <summary>
	/// Index of the first row in the visible window.
	/// </summary>
	protected int currIdxOffset;
	protected int numOnScreen = 9;
	/// <summary>
	/// Largest allowed pan offset in world units, set by InitLeaderboardList.
	/// </summary>
	protected float maxY;
	protected float panelIntervalY;
	protected Vector3 currPanOffset = Vector3.zero;
	protected int playerIdx = -1;
	public float sensitivity = 1f;

	void Awake () {
		if (entryProto != null) {
			entryProto.gameObject.SetActive (false);
		}
		if (entryPlayer != null) {
			entryPlayer.gameObject.SetActive (false);
		}
		entryList = new List<CotSLeaderboardEntry> ();
		leaderboardDataList = new List<Leaderboard.LeaderBoardData> ();
		entryPositionList = new List<Vector3> ();
		currPanOffset = Vector3.zero;
		// Rows stack downward, so ordinary rows step by minus the prototype entry's height.
		panelInterval.y = -entryProto.GetComponent<CotSLeaderboardEntry> ().intervalSize;
	}

	void OnDestroy () {
		// Unsubscribes so the shared Leaderboard instance stops calling into this destroyed panel.
		Leaderboard.RemoveOnGetLeaderboard (InitLeaderboardList);
	}

	// Use this for initialization
	void Start () {
		CheckInitLeaderboardList ();

		// pan delegate for boundaries 
		TouchScript.Gestures.TransformGestures.TransformGesture tg = GetComponent<TouchScript.Gestures.TransformGestures.TransformGesture>();
		if(tg != null){
			// Covers drags on the panel itself; entries forward their own drags through
			// AddOnPanDel in GetLeaderboardEntry.
			tg.StateChanged += OnPanTG;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void OnPanTG(object sender, System.EventArgs e) {
		TouchScript.Gestures.TransformGestures.TransformGesture tg = sender as TouchScript.Gestures.TransformGestures.TransformGesture;
		OnPan (tg.DeltaPosition);
	}

	public void OnPan(Vector3 delta){
		// The offset grows as content is dragged up and is clamped between zero (top row) and
		// maxY.
		currPanOffset.y += delta.y * sensitivity;
		// clamp pan offset
		currPanOffset.y = Mathf.Max(0, Mathf.Min(maxY, currPanOffset.y));

		if (entryParentTF != null) {
			entryParentTF.offset = currPanOffset;
		}

		// Maps the world-space offset into entryParent's local space so it can be compared with
		// entryPositionList.
		Vector3 offset = entryParent.InverseTransformPoint (entryParent.position + currPanOffset);

		OnPanCheck (offset.y);

	}

	protected void OnPanCheck(float offsetY){
		int idx = currIdxOffset;
		// Positions are negative, so the absolute y is a row's distance from the list start;
		// advance while the offset has passed the next row. With 100-unit rows, offset 250
		// starting at index 0 passes rows 1 and 2 and stops at idx 2.
		for (int i = currIdxOffset; i < entryPositionList.Count - 1; ++i) {
			if (offsetY > Mathf.Abs (-entryPositionList [i + 1].y)) {
				// scrolling down
				idx = i + 1;
			} else {
				break;
			}
		}
		// go up if possible
		for (int i = currIdxOffset; i > 0; --i) {
			if (offsetY <= Mathf.Abs (-entryPositionList [i].y)) {
				// scrolling up
				idx = i - 1;
			} else {
				break;
			}
		}

		// Nothing to rebuild when the window start is unchanged.
		if (idx < 0 || idx == currIdxOffset) {
			// no change in idx
			return;
		}

		int startIdx = currIdxOffset = idx;

		// check if have to pool 
		for (int i = entryList.Count - 1; i >= 0; --i){
			CotSLeaderboardEntry entry = entryList [i];
			if (entry.GetPanelIdx () < idx || entry.GetPanelIdx () >= idx + numOnScreen) {
				entryList.RemoveAt (i);
				ReturnLeaderboardEntryToPool (entry);
			}
		}

		// check which ones are missing, which ones have to move
		CotSLeaderboardEntry panel = null;
		// Survivors stay in order at the front, so slot i should hold row startIdx, and a missing
		// or mismatched slot gets a new entry inserted there. Example: moving from 0 to 1 with 9
		// on screen drops row 0, rows 1 to 8 shift to slots 0 to 7, and slot 8 receives row 9.
		for (int i = 0; i < numOnScreen; ++i){
			if (entryList.Count <= i) {
				panel = null;
			} else {
				panel = entryList [i];
			}
			if (panel == null || startIdx != panel.GetPanelIdx ()) {
				// add new panel
				Leaderboard.LeaderBoardData lbd;
				// Past the end of the data the slot stays empty.
				if (startIdx < 0 || startIdx >= leaderboardDataList.Count) {
					lbd = null;
				} else {
					lbd = leaderboardDataList [startIdx];
				}
				// add new panel
				if (lbd != null) {
					panel = AddPanel (lbd, startIdx);
					panel.transform.localPosition = entryPositionList [startIdx];

					if (entryList.Count < i) {
						entryList.Add (panel);
					} else {
						entryList.Insert (i, panel);
					}
				}
			}
			// we move next one up
			startIdx++;
		}
	}


	protected void CheckInitLeaderboardList(){
		// do check init
		if (Leaderboard.GetLeaderboard () != null) {
			// Builds at once if data was already fetched, and subscribes either way so later
			// fetches rebuild the list.
			InitLeaderboardList ();
		}
		Leaderboard.AddOnGetLeaderboard (InitLeaderboardList);
	}

	protected void InitLeaderboardList(){
		Leaderboard.LeaderBoardData[] data = Leaderboard.GetLeaderboard ();
		// An empty or missing snapshot leaves the current list untouched.
		if (data == null || data.Length == 0) {
			return;
		}
		// return list to pool
		if (entryList != null && entryList.Count > 0) {
			foreach (CotSLeaderboardEntry entry in entryList) {
				ReturnLeaderboardEntryToPool (entry);
			}
			entryList.Clear ();
		}

		leaderboardDataList.Clear ();
		leaderboardDataList.AddRange(data);
		playerIdx = -1;
		// sort the leaderboardlist first
		leaderboardDataList.Sort (delegate(Leaderboard.LeaderBoardData x, Leaderboard.LeaderBoardData y) {
			if(x.rank > y.rank){
				return 1;
			}
			else if(x.rank < y.rank){
				return -1;
			}
			else {
				return y.medals.CompareTo(x.medals);
			}

		});

		// create the position list beforehand
		if (entryPositionList == null) {
			entryPositionList = new List<Vector3> ();
		}
		entryPositionList.Clear ();

		Vector3 entryPos = Vector3.zero;
		CotSLeaderboardEntry panel;
		Vector3 currEntryPos = Vector3.zero;

		Leaderboard.LeaderBoardData lbd;
		for (int i = 0; i < leaderboardDataList.Count; ++i) {
			entryPos = currEntryPos;
			lbd = leaderboardDataList[i];

			// The player's row is matched by username and advances by entryPlayer's own height.
			// Each row's position is the running offset taken before its height is added.
			if(lbd.name == PlayerMetaData.GetUsername()){
				playerIdx = i;

				currEntryPos.y -= entryPlayer.GetComponent<CotSLeaderboardEntry>().intervalSize;
			}else {
				// normal increment
				currEntryPos += panelInterval;
			}
			entryPositionList.Add (entryPos);

			// Only rows inside the current window get entry objects.
			if (i >= currIdxOffset && i < (currIdxOffset + numOnScreen)) {
				panel = AddPanel (lbd, i);
				entryList.Add (panel);
				panel.transform.localPosition = entryPos;
			}
		}

		Vector3 dir = Vector3.up;

		// The limit is the total list height minus the height of numOnScreen - 2 ordinary rows,
		// then mapped through entryParent into a world-space distance. Example: 20 rows of 100
		// units with 9 on screen give 2000 - 700 = 1300 local units.
		maxY = Mathf.Abs(currEntryPos.y) - Mathf.Abs((numOnScreen - 2) * panelInterval.y);
		// convert to world pos
		dir *= maxY;
		maxY = entryParent.TransformPoint (dir).y - entryParent.position.y;
	}

	protected CotSLeaderboardEntry AddPanel(Leaderboard.LeaderBoardData data, int panelIdx){

		CotSLeaderboardEntry panel = null;

		// The player's row uses the dedicated entryPlayer object instead of a pooled clone.
		if (panelIdx != playerIdx) {
			panel = GetLeaderboardEntry ();
		} else {
			panel = entryPlayer;
			panel.gameObject.SetActive (true);
		}
		// set the data for the entry
		panel.Init(data, false);
		panel.AddOnTapDelegate (OnTapPanelEntry, panelIdx);

		return panel;
	}

	protected void OnTapPanelEntry(int idx){
	}

	protected void ReturnLeaderboardEntryToPool(CotSLeaderboardEntry entry){
		entry.Reset ();
		entry.gameObject.SetActive (false);
		// entryPlayer is only hidden, never pooled, so AddPanel can reuse it directly.
		if (entry == entryPlayer) {
			return;
		}


		if (poolEntry == null) {
			poolEntry = new List<CotSLeaderboardEntry> ();
		}
		poolEntry.Add (entry);
	}

	protected CotSLeaderboardEntry GetLeaderboardEntry(){
		if (poolEntry == null) {
			poolEntry = new List<CotSLeaderboardEntry> ();
		}
	
		CotSLeaderboardEntry ret = null;
		if (poolEntry.Count > 0) {
			// Reuses the oldest pooled entry first.
			ret = poolEntry [0];
			poolEntry.RemoveAt (0);
		} else {
			if (entryProto == null) {
				return null;
			}
			// instantiate a new one
			GameObject goEntry = (GameObject)Instantiate (entryProto);
			goEntry.transform.SetParent (entryParent);
			// SetParent keeps the world transform by default, which can change local scale, so the
			// prototype's scale is restored.
			goEntry.transform.localScale = entryProto.transform.localScale;

			ret = goEntry.GetComponent<CotSLeaderboardEntry> ();
			// Only fresh clones get the pan hookup; pooled entries keep theirs from creation, so
			// drags on any entry scroll the panel.
			ret.AddOnPanDel (OnPan);
		}

		ret.gameObject.SetActive (true);
		return ret;
	}
}
