/*
 * Drives the season-reward flow and the player's leaderboard panels. A static callback chain
 * starts at CheckSeasonReward. It asks DataLogging for a pending reward, then fetches that
 * season's data, its leaderboard and its tribe scores in turn, keeping the results in static
 * fields shared across the steps, and finally asks the live instance in s_src to refresh.
 * UpdateLeaderboardData redraws the panels, animates rank changes and hands a finished season to
 * the seasons controller. The claim path runs OnTapRewardPanel, ShowSeasonRewardsScreen,
 * OnTapSeasonRewardScreen and the chest flow, and ends in OnDoneShowRewardScreen, which gives
 * input back.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class CotSSeasonRewardController : MonoBehaviour
{
	//============//============//============//============//============//============//============//============//============//============//============
	//
	// STATIC
	//
	//============//============//============//============//============//============//============//============//============//============//============
	protected static CotSSeasonRewardController	s_src;

	protected const string c_levelup = "Levelup";

	/// <summary>
	/// The player's current leaderboard row, replaced on each UpdateLeaderboardData and read later
	/// by the animation callback and the reward screen.
	/// </summary>
	protected static Leaderboard.LeaderBoardData		currdata = null;

	/// <summary>
	/// Set by CheckSeasonReward and cleared on an empty reward result or in GetPrevTribeCB, so only
	/// one check chain is in flight at a time.
	/// </summary>
	protected static bool	s_checkingSeasonReward;
	protected static DataLogging.CheckSeasonRewardData	s_csrd;
	protected static DataLogging.SeasonData	s_rewardSeasonData;
	/// <summary>
	/// -1 means no claim is pending; SetRolledChest resets it to -1 and UpdateLeaderboardData
	/// resets it to 0 after use.
	/// </summary>
	protected static int	s_claimRewardId = -1;
	protected static string	s_claimRewardSeasonStr = string.Empty;

	public static void S_UpdateTribePortrait()
	{
		if (s_src != null)
		{
			s_src.UpdateTribePortrait();
		}
	}

	public static void CheckSeasonRewardCB(DataLogging.CheckSeasonRewardData csrd)
	{
		// A null result means there is nothing to claim: release the guard so a later
		// CheckSeasonReward can run again.
		if (csrd == null)
		{
			s_claimRewardId = -1;
			s_checkingSeasonReward = false;
			return;
		}

		s_claimRewardId = csrd.id;
		s_csrd = csrd;

		int sid = s_csrd.season_id;
		DataLogging.S_DoGetSeasonSpecific(sid, CheckRewardSeasonDataCB);
	}

	public static void CheckSeasonReward()
	{
		if (s_checkingSeasonReward)
		{
			return;
		}

		s_checkingSeasonReward = true;
		DataLogging.S_CheckSeasonReward(CheckSeasonRewardCB);
	}

	public static void CheckRewardSeasonDataCB(DataLogging.SeasonData sd)
	{
		// Null season data repeats the same request with this same callback, so the chain only
		// moves on once a non-null result arrives.
		if (sd == null)
		{
			int sid = s_csrd.season_id;
			DataLogging.S_DoGetSeasonSpecific(sid, CheckRewardSeasonDataCB);
			return;
		}
		s_rewardSeasonData = sd;
		if (sd != null)
		{
			s_claimRewardSeasonStr = sd.name;
		}
		int ssid = s_csrd.season_id;
		int ltype = 3;
		int seen = 0;
		DataLogging.S_GetSeasonGetSpecificLeaderboard(ssid, ltype, seen, GetPrevSeasonLeaderboardCB);
	}

	public static void GetPrevSeasonLeaderboardCB(DataLogging.GetSpecificLeaderboardData[] lbd)
	{
		if (s_csrd != null)
		{
			// The leaders are kept on the reward record, which is later passed to
			// InitShowSeasonEnd.
			s_csrd.leaders = lbd;
		}

		string ssidstr = s_csrd.season_id.ToString();
		DataLogging.S_GetSeasonTribesScore(ssidstr, GetPrevTribeCB);
	}

	public static void GetPrevTribeCB(DataLogging.TribeScore[] tribes)
	{
		// Releasing the guard before the refresh below lets UpdateLeaderboardData clear the static
		// reward state once it has used it.
		s_checkingSeasonReward = false;

		if (Debug.isDebugBuild)
		{
			Debug.Log("GetPrevTribeCB "+tribes);
		}

		// Keeps the highest-scoring tribe, starting from any winTribe already on the record and
		// skipping null entries; the strict less-than keeps the earlier tribe on a tie, so scores
		// 5, 9, 9 select the first 9.
		for (int i=0; i < tribes.Length; i++)
		{
			if (tribes[i] == null)
			{
				continue;
			}

			if (s_csrd.winTribe == null || s_csrd.winTribe.score < tribes[i].score)
			{
				s_csrd.winTribe = tribes[i];
			}
		}

		if (s_src != null)
		{
			s_src.UpdateLeaderboardData();
		}
	}

	//============//============//============//============//============//============//============//============//============//============//============
	//
	// CLASS
	//
	//============//============//============//============//============//============//============//============//============//============//============
	public CotSLeaderboardEntry	playerStatsDataPanel;
	public CotSLeaderboardEntry	playerSeasonDataPanel;
	public AnimEventController	changeRankAnim;

	public AnimEventController	rewardPanelExplodeAnim;

	public OpenChestFlow		openChestFlow;

	public GameObject			mainPanel;

	public SubMenu				seasonRewardsScreen;
	public AnimEventController	seasonRewardsAnim;
	public CotSLeaderboardEntry		seasonRewardsPlayerPanel;
	public TouchscriptButton	seasonClaimRewardButton;

	public bool					debugMode							= false;

	public Text                   daysLeft;
	public MeshRenderer           chestMesh;
	public Text                         chestTxt;

	public MeshRenderer				showRewardChestMesh;
	public TextBouncer				showRewardChestTxt;
	public TextBouncer				showRewardSeasonTxt;

	public CotSSeasonsController	seasonController;

	protected bool				hasSeasonRewardScreen = false;
	protected bool				isShowingRewardsScreen = false;
	protected bool				showingChestFlow = false;
	protected CotSChestData	seasonChestReward = null;

	protected float				tapTimer = 0.0f;
	
	protected CotSChestData	rolledChest = null;
	protected bool				rollingChest						= false;

	/// <summary>
	/// In debugMode a null chest is ignored. Otherwise the claim id and season data are cleared, so
	/// UpdateLeaderboardData will not show the season end again. The season name is copied to its
	/// label and then emptied, so it shows only once.
	/// </summary>
	public void SetRolledChest(CotSChestData chest)
	{
		if (debugMode && chest == null)
		{
			return;
		}
		rolledChest = chest;
		rollingChest = false;
		s_claimRewardId = -1;

		s_rewardSeasonData = null;

		if (Debug.isDebugBuild)
		{
			Debug.Log("SetRolledChest " + chest + " " + hasSeasonRewardScreen);
		}

		if (chest != null)
		{
			if (showRewardChestMesh != null)
			{
				showRewardChestMesh.material.mainTexture = ChestShopController.GetChestTexture(chest.chestId);
			}
			if (showRewardChestTxt != null)
			{
				showRewardChestTxt.text = chest.chestDispName;
			}
		}
		if (showRewardSeasonTxt != null)
		{
			showRewardSeasonTxt.text = s_claimRewardSeasonStr;
		}
		s_claimRewardSeasonStr = string.Empty;

		if (hasSeasonRewardScreen)
		{
			OnTapRewardPanel();
		}
	}
	
	//============//============//============//============//============//============//============//============//============//============//============
	//
	// METHODS
	//
	//============//============//============//============//============//============//============//============//============//============//============
	
	public void ShowSeasonRewardsScreen()
	{
		// Turn off main panel to show the season rewards
		if (mainPanel != null)
		{
			mainPanel.SetActive(false);
		}

		if (seasonRewardsScreen != null)
		{
			seasonRewardsScreen.ShowMenu(true);
		}

		if (seasonRewardsAnim != null)
		{
			seasonRewardsAnim.TriggerStart();
		}

		// The reward panel gets a new row built from currdata, with medals and rank taken from the
		// reward record, which is consumed here.
		rewardLBD = new Leaderboard.LeaderBoardData(currdata);
		if (s_csrd != null)
		{
			rewardLBD.medals				= s_csrd.user_medals;
			rewardLBD.rank					= s_csrd.user_rank;
			s_csrd = null;
		}

		if (seasonRewardsPlayerPanel != null)
		{
			seasonRewardsPlayerPanel.Init(rewardLBD, false, false, -1, -1);
		}
		
		// Update counts this down in seconds, and OnTapSeasonRewardScreen ignores taps until it
		// reaches zero.
		tapTimer = 4.5f;
		
		openChestFlow.SetSeasonRewardChest();
		openChestFlow.SetChest(rolledChest);
		LevelSelectController.AnalyticsOpenSubMenu("SeasonGetReward");

		LevelSelectController.ShowContextMenu(false);
	}

	/// <summary>
	/// Acts only when a reward screen is pending, no reward screen is showing and no chest flow is
	/// running. The pending flag is cleared first, so repeated taps do nothing. With an explode
	/// animation, the screen opens from OnRewardPanelButtonExplode when that animation ends;
	/// otherwise it opens at once.
	/// </summary>
	public void OnTapRewardPanel()
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("OnTapRewardPanel " + showingChestFlow + " " + hasSeasonRewardScreen + " " + isShowingRewardsScreen);
		}
		if (showingChestFlow)
		{
			return;
		}

		if (!hasSeasonRewardScreen || isShowingRewardsScreen)
		{
			return;
		}

		hasSeasonRewardScreen = false;

		isShowingRewardsScreen = true;
		LevelSelectController.LockScrolling(true);
		LevelSelectController.SetCanInput(false);

		LevelSelectController.ShowContextMenu(false);

		if (rewardPanelExplodeAnim != null)
		{
			rewardPanelExplodeAnim.TriggerStr("Season");
		}
		else
		{
			ShowSeasonRewardsScreen();
		}
	}

	/// <summary>
	/// Zeroes the reward score on currdata. With no chest, the screen just closes. Otherwise the
	/// chest flow is started and calls OnDoneChestFlow when it finishes. rolledChest is cleared
	/// afterwards, so the same chest is not opened twice.
	/// </summary>
	public void OnTapSeasonRewardScreen()
	{
		if (tapTimer > 0.0f)
		{
			return;
		}
		
		if (rollingChest)
		{
			return;
		}

		currdata.leaderboard_score_reward = 0;

		if (rolledChest == null)
		{
			seasonChestReward = null;
			OnDoneShowRewardScreen();
			return;
		}

		showingChestFlow = true;
		seasonRewardsAnim.TriggerEnd();
		if (openChestFlow != null)
		{
			openChestFlow.StartChestFlow(rolledChest, OnDoneChestFlow, 0);
		}
		else
		{
			OnDoneShowRewardScreen();
		}
		rolledChest = null;
		seasonChestReward = null;
	}

	public void OnDoneChestFlow()
	{
		OnDoneShowRewardScreen();
	}

	/// <summary>
	/// Undoes the scrolling, input and panel changes made in OnTapRewardPanel and
	/// ShowSeasonRewardsScreen; both the chest and the no-chest paths end here.
	/// </summary>
	public void OnDoneShowRewardScreen()
	{
		LevelSelectController.LockScrolling(false);
		LevelSelectController.SetCanInput(true);
		LevelSelectController.ShowContextMenu(true);

		if (mainPanel != null)
		{
			mainPanel.SetActive(true);
		}

		if (seasonRewardsScreen != null)
		{
			seasonRewardsScreen.ShowMenu(false);
		}
		showingChestFlow = false;
		isShowingRewardsScreen = false;
	}

	protected Leaderboard.LeaderBoardData rewardLBD = null;

	public void UpdateLeaderboardData()
	{
		Leaderboard.LeaderBoardData oldata		= currdata;
		currdata								= Leaderboard.GetPlayerLeaderboardData();

		// When no row is fetched, the recruitment panel is shown and the method stops, unless
		// debugMode builds a placeholder row that carries only the username.
		if (currdata							== null)
		{
			if (seasonController != null)
			{
				seasonController.InitRecruitmentPanel();
			}

			if (!debugMode)
			{
				return;
			}

			currdata							= new Leaderboard.LeaderBoardData();
			currdata.name						= PlayerMetaData.GetUsername();
		}

		currdata								= new Leaderboard.LeaderBoardData(currdata);

		// A different username means a different account, so the old row is dropped and no rank
		// change is animated.
		if (oldata != null && currdata.username != oldata.username)
		{
			oldata								= null;
		}

		if (playerStatsDataPanel				!= null)
		{
			playerStatsDataPanel.Init(currdata, false, false, PlayerMetaData.GetCurrAvatarId(), PlayerMetaData.GetPlayerGold());
		}

		bool doLevelup											= false;

		LeaderboardRankData oldRankData							= null;
		LeaderboardRankData	newRankData							= null;
		
		if (oldata												!= null)
		{
			oldRankData											= LeaderboardRankDataManager.GetRankData(oldata.medals);
		}
		
		newRankData												= LeaderboardRankDataManager.GetRankData(currdata.medals);
		// With no old row the panel is drawn from currdata. A rank-name change between old and new
		// medals triggers the level-up. When the rank is unchanged, the else branch below draws
		// the panel.
		if (oldRankData											== null)
		{
			playerSeasonDataPanel.Init(currdata, true, false, -1, -1);
		}
		else if (oldRankData.rankName							!= newRankData.rankName)
		{
			doLevelup = true;
		}

		if (oldata != null && Debug.isDebugBuild)
		{
			Debug.Log("Oldata vs new "+oldata.medals+" "+currdata.medals);
		}

		if (doLevelup)
		{
			// The panel first shows the old row; when the Levelup animation ends,
			// OnPlayerPanelAnimCB redraws it from currdata. The first SetXPBarMax argument is
			// false when the new rank's minimum is higher (e.g. 100 to 200) and true otherwise.
			playerSeasonDataPanel.Init(oldata, true, false, -1, -1);

			changeRankAnim.TriggerStr(c_levelup);

			if (oldRankData.rankScoreMin	< newRankData.rankScoreMin)
			{
				playerSeasonDataPanel.SetXPBarMax(false, true);
			}
			else
			{
				playerSeasonDataPanel.SetXPBarMax(true, true);
			}
		}
		else
		{
			playerSeasonDataPanel.Init(currdata, true, true, -1, -1);
		}

		if (debugMode)
		{
			// Forces a reward score and a non-negative claim id so the reward path can run without
			// server data.
			currdata.leaderboard_score_reward	= 4000;
			s_claimRewardId						= 10;
		}

		seasonChestReward = CotSChestData.GetChest(currdata.leaderboard_score_reward);

		// The season end is shown only when a claim is pending and its season data has arrived.
		// The shared state is cleared only if the check chain has finished; a call in mid-chain
		// leaves it for the final refresh.
		if (s_claimRewardId >= 0 && 
		    s_rewardSeasonData		!= null && 
		    seasonController		!= null)
		{
			seasonController.InitShowSeasonEnd(s_rewardSeasonData, s_csrd);	
			if (!s_checkingSeasonReward)
			{
				s_csrd = null;
				s_rewardSeasonData = null;
				s_claimRewardId = 0;
			}
		}

		if (Debug.isDebugBuild)
		{
			Debug.Log("hasSeasonRewardScreen "+hasSeasonRewardScreen+" "+s_claimRewardId);
		}

		if (debugMode)
		{
			SetRolledChest(seasonChestReward);
		}

		// The chest label and texture follow the player's current score, separately from the
		// reward chest picked above.
		CotSChestData cots_chest					= CotSChestData.GetChest(currdata.leaderboard_score);
		if (cots_chest != null)
		{
			if (chestTxt != null)						chestTxt.text = cots_chest.chestDispName;
			if (chestMesh != null)						chestMesh.material.mainTexture = ChestShopController.GetChestTexture(cots_chest.chestId);
		}

		if (seasonController != null)
		{
			seasonController.UpdatePlayerCurrSeasonData(currdata);
			UnityEngine.Debug.Log(" currdata.joinedSeaso " + currdata.joinedSeason) ;
			// Panels are switched only in the READY state: joinedSeason 1 opens the current-season
			// panel, and any other value opens recruitment.
			if (seasonController.GetCurrentState() == CotSSeasonsController.TYPE.READY)
			{
				if (currdata.joinedSeason == 1)
				{
					seasonController.InitCurrSeasonPanel();
				}
				else
				{
					seasonController.InitRecruitmentPanel();
				}
			}
		}
	}

	public void UpdateSeasonData()
	{
		Leaderboard.SeasonData sd				= Leaderboard.GetSeasonData();

		if (sd									== null)
		{
			return;
		}

		long tls								= sd.seconds_remaining;
		
		// Seconds are floored to whole hours. A value of 24 or more is shown as days rounded up,
		// e.g. 100000 s gives 27 h, then ceil(1.125) = 2 Days; 7200 s gives 2 Hours.
		int hs									= Mathf.FloorToInt(tls / 60f / 60f);
		if (daysLeft							!= null)
		{
			if (hs >= 24)
			{
				daysLeft.text					= Mathf.CeilToInt((hs / 24f)) + " Days";
			}
			else
			{
				daysLeft.text					= hs + " Hours";
			}
		}
		
		if (seasonController					!= null)
		{
			seasonController.UpdateCurrSeasonData(sd);
		}

		CotSSeasonsController.S_CheckSaveIsNewSeasonData(sd, true);
	}
	
	private void OnDestroy()
	{
		// Removes the same delegates added in Start and clears s_src, so later leaderboard events
		// and static callbacks no longer reach this destroyed object.
		Leaderboard.RemoveOnGetLeaderboard(UpdateLeaderboardData);
		Leaderboard.RemoveOnGetSeasonData(UpdateSeasonData);

		s_src									= null;
	}

	private void Awake()
	{
		// Awake runs before any Start, so s_src is set before the first refresh or callback can
		// use it.
		s_src = this;
	}

	//============//============<><><><>//============//============//============//============//============//============//============
	// LIFETIME EVENTS
	//============//============<><><><>//============//============//============//============//============//============//============
	private void Start()
	{
		if (changeRankAnim != null)
		{
			changeRankAnim.AddOnEndCB(OnPlayerPanelAnimCB);
		}

		if (rewardPanelExplodeAnim != null)
		{
			rewardPanelExplodeAnim.AddOnEndCB(OnRewardPanelButtonExplode);
		}

		if (seasonClaimRewardButton != null)
		{
			seasonClaimRewardButton.AddOnTap(OnTapSeasonRewardScreen);
		}

		// One refresh runs now with whatever data is already loaded, and the subscriptions handle
		// later updates.
		UpdateLeaderboardData();
		UpdateSeasonData();
		Leaderboard.AddOnGetLeaderboard(UpdateLeaderboardData);
		Leaderboard.AddOnGetSeasonData(UpdateSeasonData);
	}

	//============//============//============//============//============//============//==========================//
	// UPDATE/GUI/DRAW
	//============//============//============//============//============//============//============//============//
	private void Update() 
	{
		if (tapTimer > 0.0f)
		{
			tapTimer -= Time.deltaTime;
		}
	}
	
	//============//============//============//============//============//============//==========================//
	// PROTECTED
	//============//============//============//============//============//============//============//============//

	protected void OnPlayerPanelAnimCB(int param)
	{
		if (playerSeasonDataPanel == null)
		{
			return;
		}

		playerSeasonDataPanel.SetXPBarMax(true, false);
		playerSeasonDataPanel.Init(currdata, true, true, -1, -1);
	}

	protected void OnRewardPanelButtonExplode()
	{
		if (isShowingRewardsScreen)
		{
			ShowSeasonRewardsScreen();
		}
	}

	/// <summary>
	/// Redraws the stats panel from PlayerMetaData alone, passing zeros for the two numeric row
	/// values instead of using currdata.
	/// </summary>
	protected void UpdateTribePortrait()
	{
		if (playerStatsDataPanel				== null)
		{
			return;
		}
		int tid									= PlayerMetaData.GetCurrAvatarId();
		if (playerStatsDataPanel				!= null)
		{
			playerStatsDataPanel.Init(PlayerMetaData.GetUsername(), 0, 0, PlayerMetaData.GetCurrAvatarId(), PlayerMetaData.GetPlayerGold());
		}
	}
}
