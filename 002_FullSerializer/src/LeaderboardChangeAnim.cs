/*
 * Animates the player's leaderboard change after points are added. InitLeaderboardList builds a
 * window of rows around the player's old position and works out the new position from the score
 * plus s_addPoints. StartAnim triggers the medal animation. Its callback then starts a chain of
 * timed phases (counting, rise, scroll, drop), run each frame through updateDelegate, with each
 * phase swapping in the next when its timer runs out. Rows between the old and new positions sit
 * under entrySubParent and the rest under entryParent, so the two can scroll separately, while the
 * player's row moves into staticContainer.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using TMPro;

using Exocortex.DSP;

public class LeaderboardChangeAnim : CotSMedalcountAnim
{
	public GameObject entryProto;
	public CotSLeaderboardEntry entryPlayer;
	public Transform entryParent;
	public Transform entrySubParent;
	public TargetFollower entryParentTF;
	public Transform staticContainer;
	public GameObject playerPanelPosReference;
	
	public TextNumberRunner scoreRunner;
	public TextBouncer rankText;
	
	public Transform mainScrollTarget;
	public Transform subScrollTarget;
	
	public AnimEventController playerPanelUpDownAnim;
	
	/// <summary>
	/// Inactive rows kept for reuse. The list is created lazily.
	/// </summary>
	protected List<CotSLeaderboardEntry> poolEntry;
	protected List<Leaderboard.LeaderBoardData> leaderboardDataList;
	protected List<CotSLeaderboardEntry> entryList;
	
	protected int currIdxOffset;
	
	protected enum PHASE
	{
		READY,
		MEDALS,
		COUNTING,
		RISE,
		SCROLL,
		DROP,
		END
	}
	protected PHASE currPhase;
	
	/// <summary>
	/// Index in the sorted list the player moves to. oldPos is the current index, or -1 when the
	/// player is not in the list.
	/// </summary>
	protected int newPos;
	
	/// <summary>
	/// Half-open range of list indices that get rows built.
	/// </summary>
	protected int startEntryIdx;
	protected int endEntryIdx;
	
	protected List<GameObject> entryPoses;
	protected CotSLeaderboardEntry playerPanel;
	/// <summary>
	/// Step between rows. Its y is negative, so each row sits below the previous one. Awake sets it
	/// from the prototype entry.
	/// </summary>
	protected Vector3 panelInterval = Vector3.zero;
	
	protected int oldPos = -1;

	protected int newRank = -1;

	protected float timer;

	protected int numOnScreen = 9;

	/// <summary>
	/// Phase method that Update runs every frame, or null when idle.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateDelegate;

	/// <summary>
	/// Asks for player data when none is cached. With no data, no points to add or no medal
	/// animation, it finishes at once through DoneAnim.
	/// </summary>
	public override void StartAnim(GlobalConsts.DelegateVoid doneCB)
	{
		gameObject.SetActive(true);
		this.doneCB = doneCB;
		
		if(lbd == null)
		{
			Leaderboard.GetPlayerLeaderboardData();
		}
		
		if(lbd == null || s_addPoints == 0 || medalCountAnim == null)
		{
			//it's null... this can happen on a first sync
			this.DoneAnim();
			return;
		}
		
		currPhase = PHASE.MEDALS;
		medalCountAnim.TriggerStart();
	}
	
	void OnDestroy()
	{
		Leaderboard.RemoveOnGetLeaderboard(
			new GlobalConsts.DelegateVoid(this.InitLeaderboardList));
	}
	
	void Awake()
	{
		if(entryProto != null)
		{
			entryProto.gameObject.SetActive(false);
		}
		
		if(entryPlayer != null)
		{
			entryPlayer.gameObject.SetActive(false);
		}
		
		entryList = new List<CotSLeaderboardEntry>();
		leaderboardDataList = new List<Leaderboard.LeaderBoardData>();
		
		// entryProto must carry a CotSLeaderboardEntry here. Its intervalSize, negated, becomes
		// the downward row step.
		panelInterval.y = -entryProto.GetComponent<CotSLeaderboardEntry>().intervalSize;
		
		Init();
	}
	
	void Start()
	{
		InitLeaderboardList();
	}

	void Update()
	{
		if(updateDelegate != null)
		{
			updateDelegate();
		}
	}
	
	protected override void OnMedalAnimCB()
	{
		currPhase = PHASE.COUNTING;
		
		// The counter runs to the old score plus the added points, and lbd.medals is raised by the
		// same amount.
		scoreRunner.RunTo(lbd.leaderboard_score + s_addPoints, true);
		
		// Each phase waits on timer: 1.5 s of counting, 1 s before the rise, 1.5 s of scrolling
		// and 3 s before finishing.
		timer = 1.5f;
		
		updateDelegate = UpdateCounting;
		
		lbd.medals += s_addPoints;
	}
	
	protected void UpdateCounting()
	{
		timer -= Time.deltaTime;
		if(timer > 0f)
			return;
			
		playerPanelUpDownAnim.BoolPlayTrue(string.Empty);
		
		timer = 1f;
		
		updateDelegate = UpdateRise;
		
		currPhase = PHASE.RISE;
	}
	
	protected void UpdateRise()
	{
		timer -= Time.deltaTime;
		if(timer > 0f)
			return;
		
		// True when newPos comes earlier in the sorted list than oldPos.
		bool movingDown = newPos < oldPos;
		
		Vector3 nextPos = entryParent.transform.localPosition;
		// The main target shifts by one step per index moved. With an intervalSize of 100 and a
		// move from index 8 to index 5, y changes by 100 * (5 - 8) = -300.
		nextPos.y += (-panelInterval.y * (newPos - oldPos));
		mainScrollTarget.transform.localPosition = nextPos;
		
		nextPos = subScrollTarget.transform.localPosition;
		// The sub-list moves by a single interval: down when newPos < oldPos, up otherwise.
		if(movingDown)
			nextPos.y += -entryPlayer.GetComponent<CotSLeaderboardEntry>().intervalSize;
		else
			nextPos.y += entryPlayer.GetComponent<CotSLeaderboardEntry>().intervalSize;
			
		subScrollTarget.transform.localPosition = nextPos;
		
		timer = 1.5f;
		
		updateDelegate = UpdateScroll;
		
		currPhase = PHASE.SCROLL;
	}
	
	protected void UpdateScroll()
	{
		timer -= Time.deltaTime;
		if(timer > 0f)
			return;
		
		rankText.text = newRank.ToString();
		// Suffix examples: 1 gives 1st, 22 gives 22nd and 103 gives 103rd, while 11 to 13 are
		// forced to th, so 12 gives 12th.
		int rankMod = newRank % 10;
		if(newRank >= 11 && newRank <= 13)
			rankMod = -1;
		
		switch(rankMod)
		{
			case 1:
				rankText.text += "st";
				break;
			case 2:
				rankText.text += "nd";
				break;
			case 3:
				rankText.text += "rd";
				break;
			default:
				rankText.text += "th";
				break;
		}
		
		playerPanelUpDownAnim.BoolPlayFalse(string.Empty);

		timer = 3f;
		
		updateDelegate = UpdateDrop;
		
		currPhase = PHASE.DROP;
	}
	
	protected void UpdateDrop()
	{
		timer -= Time.deltaTime;
		if(timer > 0f)
			return;
		
		updateDelegate = null;
		DoneAnim();
		
		currPhase = PHASE.END;
	}
	
	protected void InitLeaderboardList()
	{
		Leaderboard.LeaderBoardData[] lbds = Leaderboard.GetLeaderboard();
		
		if(lbds == null)
		{
			return;
		}
		
		// On a rebuild, each row is lifted out of its created container, the container is
		// destroyed, and the row goes back to the pool. Rows under staticContainer keep their
		// parent.
		if(entryList != null && entryList.Count > 0)
		{
			foreach(CotSLeaderboardEntry entry in entryList)
			{
				Transform container = entry.transform.parent;
				if(container != null && container != staticContainer)
				{
					entry.transform.SetParent(entryParent);
					Destroy(container.gameObject);
				}
				ReturnLeaderboardEntryToPool(entry);
			}
			
			entryList.Clear();
		}
		
		leaderboardDataList.Clear();
		leaderboardDataList.AddRange(lbds);
		
		// Sorted by ascending rank, with more medals first on equal rank.
		leaderboardDataList.Sort(
			delegate(Leaderboard.LeaderBoardData lbdx, Leaderboard.LeaderBoardData lbdy)
			{
				if(lbdx.rank > lbdy.rank)
					return 1;
				else if(lbdx.rank < lbdy.rank)
					return -1;
				else
					return lbdy.medals.CompareTo(lbdx.medals);
			}
		);
		
		oldPos = -1;
		newPos = 0;
		
		int newScore = 0;
		
		for(int i = 0; i < leaderboardDataList.Count; ++i)
		{
			Leaderboard.LeaderBoardData data = leaderboardDataList[i];
			// If the player is not in the list, oldPos stays -1 and no rows are built.
			if(data.username == PlayerMetaData.GetUsername())
			{
				//player board, set currPos for init move
				lbd = data;
				oldPos = i;
				// The new score never drops below 0: an old score of 30 with s_addPoints of -50
				// gives 0.
				newScore = Mathf.Max(0, data.leaderboard_score + s_addPoints);
				
				//also save old leaderboard score
				scoreRunner.RunTo(data.leaderboard_score, true);
				
				if(Debug.isDebugBuild)
				{
					Debug.Log("Old score " + data.leaderboard_score);
					Debug.Log("Newscore " + newScore);
				}
			}
		}
		
		if(oldPos < 0)
		{
			return;
		}
		
		//establish which part of the list gets added
		startEntryIdx = Mathf.Max(0, oldPos - 5);
		endEntryIdx = Mathf.Min(leaderboardDataList.Count, oldPos + 7);
		
		//Loop through the leaderboard data to find the new index
		bool foundPlayer = false;
		// Fallback is the last index and its rank, used when no other entry scores at or below the
		// new score.
		newPos = leaderboardDataList.Count - 1;
		newRank = leaderboardDataList[newPos].rank;
		for(int i = 0; i < leaderboardDataList.Count; ++i)
		{
			Leaderboard.LeaderBoardData dataOther = leaderboardDataList[i];
			// foundPlayer is only true for the entry right after the player. If that entry scores
			// at or below newScore, the player stays at i - 1, its own index, and keeps its rank.
			// Otherwise the player takes the index and rank of the first entry scoring at or below
			// newScore. For example, with scores 900, 800, player, 600 and a new score of 850, the
			// player gets index 1.
			if(dataOther.username == this.lbd.username)
			{
				foundPlayer = true;
				continue;
			}
			
			if(dataOther.leaderboard_score <= newScore)
			{
				if(foundPlayer)
				{
					newRank = this.lbd.rank;
					newPos = i - 1;
				}
				else
				{
					newRank = dataOther.rank;
					newPos = i;
				}
				
				break;
			}
			else if(foundPlayer)
			{
				foundPlayer = false;
			}
		}
		
		// The window runs from up to five rows before newPos to six rows after it, widened to
		// include oldPos. With oldPos 10, newPos 4 and 30 entries, start is min(10, 0) = 0 and end
		// is max(11, 11) = 11.
		startEntryIdx = Mathf.Min(oldPos, Mathf.Max(0, newPos - 5));
		endEntryIdx = Mathf.Max(oldPos + 1, Mathf.Min(leaderboardDataList.Count, newPos + 7));
		
		//depending on condition, insert the new list in different containers for scrolling
		int startIdx, endIdx;
		if(oldPos < newPos)
		{
			startIdx = oldPos;
			endIdx = newPos;
		}
		else
		{
			startIdx = newPos;
			endIdx = oldPos;
		}
		
		//And then add the first batch of leaderboard panels
		float currY = -entryPlayer.GetComponent<CotSLeaderboardEntry>().intervalSize;
		//We put the containers inside of containers to make scrolling easier
		Vector3 currPos = Vector3.zero;
		// i runs from startEntryIdx, so the rows built are the window around the player.
		for(int i = startEntryIdx; i < endEntryIdx; ++i)
		{
			GameObject containerGO = new GameObject();
			
			// Rows from startIdx to endIdx inclusive go under the sub-parent, which moves
			// separately during the rise.
			if(i >= startIdx && i <= endIdx)
				containerGO.transform.SetParent(entrySubParent);
			else
				containerGO.transform.SetParent(entryParent);
			
			containerGO.transform.localPosition = currPos;
			
			if(i == oldPos)
				currPos.y += currY;
			else
				currPos.y += panelInterval.y;
			
			CotSLeaderboardEntry entry = AddPanel(
				leaderboardDataList[i], i == oldPos);
			entryList.Add(entry);
			
			entry.transform.SetParent(containerGO.transform);
			entry.transform.localPosition = Vector3.zero;
			
			// The player row leaves its container for staticContainer, so neither list carries it.
			// Its empty container still takes up a slot in the layout.
			if(i == oldPos)
			{
				entry.transform.SetParent(staticContainer);
				playerPanel = entry;
			}
		}
		
		//then line up the staticPlayer panel with the real player panel
		//to make sure everything lines up, take the difference
		currPos = staticContainer.position;
		currPos += playerPanelPosReference.transform.position - entryPlayer.transform.position;
		staticContainer.position = currPos;
	}
	
	/// <summary>
	/// Non-player rows come from the pool. The player row always reuses entryPlayer.
	/// </summary>
	protected CotSLeaderboardEntry AddPanel(Leaderboard.LeaderBoardData data, bool playerPanel = false)
	{
		CotSLeaderboardEntry entry = null;
		
		if(!playerPanel)
		{
			entry = GetLeaderboardEntry();
		}
		else
		{
			entry = entryPlayer;
			entry.gameObject.SetActive(true);
		}
		
		entry.Init(data, false);
		
		return entry;
	}
	
	protected void ReturnLeaderboardEntryToPool(CotSLeaderboardEntry entry)
	{
		entry.Reset();
		entry.gameObject.SetActive(false);
		
		// entryPlayer is reset and hidden but never pooled, so GetLeaderboardEntry cannot hand it
		// out as an ordinary row.
		if(entry == entryPlayer)
			return;
		
		if(poolEntry == null)
			poolEntry = new List<CotSLeaderboardEntry>();
		
		poolEntry.Add(entry);
	}
	
	/// <summary>
	/// Takes the oldest pooled row, or instantiates entryProto under entryParent with the
	/// prototype's scale. It returns null only when the pool is empty and no prototype is set.
	/// </summary>
	protected CotSLeaderboardEntry GetLeaderboardEntry()
	{
		if(poolEntry == null)
			poolEntry = new List<CotSLeaderboardEntry>();
		
		CotSLeaderboardEntry entry = null;
		if(poolEntry.Count > 0)
		{
			entry = poolEntry[0];
			poolEntry.RemoveAt(0);
		}
		else
		{
			if(entryProto == null)
				return null;
				
			GameObject entryGO = (GameObject)Instantiate(entryProto);
			entryGO.transform.SetParent(entryParent);
			entryGO.transform.localScale = entryProto.transform.localScale;
			
			entry = entryGO.GetComponent<CotSLeaderboardEntry>();
		}
		
		entry.gameObject.SetActive(true);
		
		return entry;
	}
}
