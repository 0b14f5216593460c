/*
 * Plays a medal-award sequence on a player's leaderboard entry, then fires a completion callback.
 * The last instance to run Init fills the static slot that S_StartAnim uses, and the static
 * s_addPoints holds the medals to award. When the medal-count animation ends, the points are
 * added. Then either the entry is refreshed directly, or a level-up animation plays and its end
 * refreshes the entry. Both routes finish on the spawn-in animation, and its end callback fires
 * the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class CotSMedalcountAnim : MonoBehaviour
{
	public static int s_addPoints;
    protected static CotSMedalcountAnim mca; 
    
    public Leaderboard.LeaderBoardData lbd = null;
	public AnimEventController playerDataSpawnInAnim = null;
	public CotSLeaderboardEntry playerData = null;
	public AnimEventController playerDataAnim = null;
	public AnimEventController medalCountAnim = null;
	public Text medalcountText = null; 

	public bool debugMode = false;

	protected GlobalConsts.DelegateVoid doneCB = null; 

	public static void S_StartAnim(GlobalConsts.DelegateVoid doneCB)
	{
		// With no registered instance the caller's callback still runs at once, so the caller is
		// not left waiting.
		if(mca == null)
		{
			if(doneCB != null)
				doneCB(); 
		}
		else
		{
			mca.StartAnim(doneCB); 
		}
	}

	public virtual void StartAnim(GlobalConsts.DelegateVoid doneCB)
	{
		gameObject.SetActive(true);
		this.doneCB = doneCB; 

		if(lbd == null)
		{
			lbd = Leaderboard.GetPlayerLeaderboardData(); 
		}

		// If there is nothing to award or nothing to animate, the sequence ends immediately and
		// fires the callback without playing anything.
		if(lbd == null || s_addPoints == 0 || medalCountAnim == null)
		{
			DoneAnim(); 
			return;
        }

		lbd = new Leaderboard.LeaderBoardData(lbd); 
		medalCountAnim.TriggerStart(); 
	}

	
	void OnDestroy()
	{
        // Clears the static slot only if it still points here, so a newer instance is not
        // unregistered.
        if(mca == this)
        {
            mca = null;            
        }
	}

	void Awake()
	{
		Init(); 
	}
	
	// Use this for initialization
	void Start () 
	{
		if(medalcountText != null)
		{
			medalcountText.text = s_addPoints.ToString(); 
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}


	protected virtual void Init()
	{
		if(debugMode)
		{
			s_addPoints = 5000; 
		}

        mca = this; 

		lbd = Leaderboard.GetPlayerLeaderboardData(); 
		if(lbd != null)
			lbd = new Leaderboard.LeaderBoardData(lbd); 
		if(lbd == null)
		{
			lbd = new Leaderboard.LeaderBoardData(); 
			lbd.name = PlayerMetaData.GetUsername(); 
			lbd.medals = 0; 
		}

		if(medalCountAnim != null)
		{
			medalCountAnim.AddOnEndCB(OnMedalAnimCB); 
		}
		if(playerDataSpawnInAnim != null)
		{
			playerDataSpawnInAnim.AddOnEndCB(OnLeaderboardSpawnEndAnimCB); 
		}
		if(playerDataAnim != null)
		{
			playerDataAnim.AddOnEndCB(OnLeaderboardPanelAnimCB); 
		}

		if(medalcountText != null)
		{
			medalcountText.text = s_addPoints.ToString(); 
		}

		if(playerData != null)
		{
			playerData.Init(lbd, true, false, -1, -1); 
		}
	}

	protected void DoneAnim()
	{
		if(doneCB != null)
			doneCB(); 
		
		// Cleared after firing, so a second end event cannot run the callback twice.
		doneCB = null; 
	}

	protected virtual void OnMedalAnimCB()
	{
		LeaderboardRankData oldData = LeaderboardRankDataManager.GetRankData(lbd.leaderboard_score); 

		lbd.medals += s_addPoints; 

		// Medals never go below zero: 100 medals with s_addPoints of -300 gives -200, which is
		// clamped to 0.
		if(lbd.medals < 0)
		{
			lbd.medals = 0; 
		}

		LeaderboardRankData newData = LeaderboardRankDataManager.GetRankData(lbd.leaderboard_score); 

		// Rank is looked up from leaderboard_score before and after the change. If the rank name
		// stays the same, or there is no level-up animation, the code skips straight to refreshing
		// the entry and ending the spawn-in animation.
		if(playerDataAnim == null || oldData.rankName == newData.rankName)
		{
			playerData.Init(lbd, true, false, -1, -1); 
			playerDataSpawnInAnim.TriggerEnd(); 
		}
		else
		{
			playerDataAnim.TriggerStr("Levelup"); 
			if(oldData.rankScoreMin < newData.rankScoreMin)
			{
				playerData.SetXPBarMax(false, true); 
			}
			else
			{
				playerData.SetXPBarMax(true, true); 
			}
		}
	}

	protected void OnLeaderboardPanelAnimCB(int param)
	{
		playerData.SetXPBarMax(true, false); 
		playerData.Init(lbd, true, true, -1, -1);

		playerDataSpawnInAnim.TriggerStart(); 
		playerDataSpawnInAnim.TriggerEnd(); 
	}

	protected void OnLeaderboardSpawnEndAnimCB(int param)
	{
		DoneAnim(); 
	}
}
