/*
 * A level-select panel that shows the player's standing in the current season, their rival, the
 * top tribes and the past three season winners, and runs the join, season-end claim and
 * rival-chest flows. Server requests go through DataLogging with callbacks; several callbacks
 * retry on null, and the rival chain (user status, assign rival, rival leaderboard data, reward)
 * uses checkingRival and recheckRival to keep one check running at a time. Data that outlives a
 * panel instance (past winners, tribe scores, cached rival data, first-place flag) lives in static
 * fields, and the static instance pointer lets static callbacks update the UI. Timed steps run
 * through updateDelegate and timer, which Update polls each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class CotSSeasonsController : LevelSelectPanel
{
	public enum TYPE
	{
		READY,
		RECRUITMENT,
		INSEASON,
		ENDSEASON
	}

	public struct TopTribe
	{
		public int medals;
	}

	protected struct PrevChamps
	{
		public int seasonId;

		public string seasonName;

		public string playerId;

		public string playerName;
	}

	public static CotSSeasonsController s_cotSSeasonsController;

	public static DataLogging.TribeScore[] tribeScores;

	/// <summary>
	/// Number of past-winner requests still outstanding; S_GetPastWinners sets it to 3 and each
	/// slot callback lowers it by one.
	/// </summary>
	public static int s_gettingPastWinners;

	public static DataLogging.GetSpecificLeaderboardData[] s_pastWinners;

	public static DataLogging.GetLeaderboardData rivalLbd;

	protected static bool doCheckRivalReward;

	/// <summary>
	/// Static, so the 900-medal rival reassignment happens at most once per run, across panel
	/// instances.
	/// </summary>
	protected static bool doneReSet900Rival;

	public AnimatorTriggerer mainAnim;

	public TextBouncer[] seasonNames;

	public TextBouncer[] daysLeft;

	public TextBouncer[] daysLeftShort;

	public TextBouncer[] playerPos;

	public TextBouncer[] playerName;

	public TextBouncer[] playerMedals;

	public TextBouncer[] playerWins;

	public TextBouncer[] playerLosses;

	public CotSSeasonsPastWinners[] pastWinners;

	public CotSSeasonsRivals seasonRival;

	public AnimatorTriggerer rivalAnims;

	public TextBouncer[] topTribeMedals;

	public FillBar[] topTribeFillbars;

	public CotSSeasonEndPanel endPanel;

	public CotSSeasonsRivals rivalPanel;

	public OpenChestFlow openChestFlow;

	public bool debugMode;

	protected TYPE currType;

	protected PrevChamps prevChamps;

	/// <summary>
	/// Shared by both timed waits, so setting one wait replaces any wait already pending; each
	/// clears itself when its timer runs out.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateDelegate;

	protected float timer;

	protected bool waitServerCB;

	protected CotSChestData seasonChestReward;

	/// <summary>
	/// -1 means no unclaimed season-end chest; OnDoneClaimSeasonEndReward checks for a negative
	/// value to go back to recruitment.
	/// </summary>
	protected int seasonChestRewardId = -1;

	protected int rivalId = -1;

	protected bool waitingRivalPrize;

	protected CotSChestData rivalPrize;

	/// <summary>
	/// Starts true so the first rival data received triggers one extra fetch; OnGetUserSeasonData
	/// clears it.
	/// </summary>
	protected bool recheckRival = true;

	/// <summary>
	/// Blocks UpdateRivalData from starting a second rival check while one is still in flight.
	/// </summary>
	protected bool checkingRival;

	protected bool doSwitchFrom1stPlace;

	protected const string c_ppSeasonData = "PP_SeasonData";

	protected const string c_ppRivalId = "PP_RivalId";

	protected const string c_ppNumber1Id = "PP_Number1Id";

	protected static bool s_hasShownSeasonTimeleft;

	protected static bool s_isFirstPlace;

	public static int S_GetNumber1Id()
	{
		return PlayerPrefs.GetInt(c_ppNumber1Id, 0);
	}

	public static void S_SetNumber1Id(int val)
	{
		PlayerPrefs.SetInt(c_ppNumber1Id, val);
	}

	public static int S_GetSavedRivalId()
	{
		return PlayerPrefs.GetInt(c_ppRivalId, 0);
	}

	public static void S_SetSavedRivalId(int val)
	{
		PlayerPrefs.SetInt(c_ppRivalId, val);
	}

	/// <summary>
	/// Returns true when sd differs from the saved season (or none was saved) and saves sd. On the
	/// same season id it returns false; if doBarks is set it may add a time-left bark once per run
	/// and re-save. Whole hours are compared, e.g. 90000 s remaining gives 25 hours, so a bark
	/// fires only if that count differs from the saved value.
	/// </summary>
	public static bool S_CheckSaveIsNewSeasonData(Leaderboard.SeasonData sd, bool doBarks)
	{
		if (sd == null)
		{
			return false;
		}
		string seasonJson = PlayerPrefs.GetString(c_ppSeasonData, string.Empty);
		Leaderboard.SeasonData seasonData = null;
		string savedSeasonName = string.Empty;
		if (seasonJson != string.Empty)
		{
			seasonData = (FullSerializerInterface.Deserialize(typeof(Leaderboard.SeasonData), seasonJson) as Leaderboard.SeasonData);
		}
		if (seasonData != null)
		{
			savedSeasonName = seasonData.name;
			if (seasonData.id == sd.id)
			{
				if (doBarks && !s_hasShownSeasonTimeleft)
				{
					s_hasShownSeasonTimeleft = true;
					if (Mathf.FloorToInt((float)sd.seconds_remaining / 60f / 60f) != Mathf.FloorToInt((float)seasonData.seconds_remaining / 60f / 60f))
					{
						SeasonBarksController.AddBark(SeasonBarksController.SeasonBark.TYPE.SEASONALMOST, sd.name, Mathf.FloorToInt((float)sd.seconds_remaining / 60f / 60f));
					}
					seasonJson = FullSerializerInterface.Serialize(sd);
					PlayerPrefs.SetString(c_ppSeasonData, seasonJson);
				}
				return false;
			}
			// A different season id means the saved one ended, so its name is used for the
			// finished bark before being overwritten.
			if (doBarks && savedSeasonName != string.Empty)
			{
				SeasonBarksController.AddBark(SeasonBarksController.SeasonBark.TYPE.SEASONFINISHED, savedSeasonName, 0);
			}
		}
		seasonJson = FullSerializerInterface.Serialize(sd);
		PlayerPrefs.SetString(c_ppSeasonData, seasonJson);
		return true;
	}

	public static void S_UpdatePlayerPortrait()
	{
		if (!(s_cotSSeasonsController == null) && !(s_cotSSeasonsController.rivalPanel == null))
		{
			// The face whose index equals the current avatar id is shown and all others are
			// hidden; fewer than three faces is treated as unset.
			GameObject[] playerFaces = s_cotSSeasonsController.rivalPanel.playerFaces;
			if (playerFaces != null && playerFaces.Length >= 3)
			{
				int currAvatarId = PlayerMetaData.GetCurrAvatarId();
				for (int i = 0; i < playerFaces.Length; i++)
				{
					if (!(playerFaces[i] == null))
					{
						playerFaces[i].SetActive(i == currAvatarId);
					}
				}
			}
		}
	}

	/// <summary>
	/// Asks for the top entry of the three seasons before currSeason, one slot per callback. The call is
	/// ignored while an earlier batch is still pending.
	/// </summary>
	public static void S_GetPastWinners(int currSeason)
	{
		if (s_gettingPastWinners <= 0)
		{
			s_gettingPastWinners = 3;
			s_pastWinners = new DataLogging.GetSpecificLeaderboardData[3];
			int season_id = currSeason - 1;
			DataLogging.S_GetSeasonGetSpecificLeaderboard(season_id, num: 1, startPos: 0, S_GetPastWinnerCB0);
			int season_id2 = currSeason - 2;
			DataLogging.S_GetSeasonGetSpecificLeaderboard(season_id2, num: 1, startPos: 0, S_GetPastWinnerCB1);
			int season_id3 = currSeason - 3;
			DataLogging.S_GetSeasonGetSpecificLeaderboard(season_id3, num: 1, startPos: 0, S_GetPastWinnerCB2);
		}
	}

	public static void S_GetPastWinnerCB(int pos, DataLogging.GetSpecificLeaderboardData ret)
	{
		if (s_pastWinners == null)
		{
			s_pastWinners = new DataLogging.GetSpecificLeaderboardData[3];
		}
		// The season name is missing from the leaderboard reply, so a second request fetches it
		// and S_GetSeasonDataCB fills it in.
		s_pastWinners[pos] = ret;
		int id = ret.season_id;
		DataLogging.S_DoGetSeasonSpecific(id, S_GetSeasonDataCB);
	}

	/// <summary>
	/// The three numbered callbacks differ only in the slot they fill. An empty reply still lowers
	/// the counter and tries to consolidate, so one missing season does not stall the display.
	/// </summary>
	public static void S_GetPastWinnerCB0(DataLogging.GetSpecificLeaderboardData[] ret)
	{
		s_gettingPastWinners--;
		if (ret == null || ret.Length == 0)
		{
			S_ConsolidatePastWinners();
		}
		else
		{
			S_GetPastWinnerCB(0, ret[0]);
		}
	}

	public static void S_GetPastWinnerCB1(DataLogging.GetSpecificLeaderboardData[] ret)
	{
		s_gettingPastWinners--;
		if (ret == null || ret.Length == 0)
		{
			S_ConsolidatePastWinners();
		}
		else
		{
			S_GetPastWinnerCB(1, ret[0]);
		}
	}

	public static void S_GetPastWinnerCB2(DataLogging.GetSpecificLeaderboardData[] ret)
	{
		s_gettingPastWinners--;
		if (ret == null || ret.Length == 0)
		{
			S_ConsolidatePastWinners();
		}
		else
		{
			S_GetPastWinnerCB(2, ret[0]);
		}
	}

	public static void S_GetSeasonDataCB(DataLogging.SeasonData sd)
	{
		if (sd == null)
		{
			return;
		}
		// Matches the reply to its slot by season id, since the season-data callback does not say
		// which request it answers.
		int slot = -1;
		for (int i = 0; i < s_pastWinners.Length; i++)
		{
			if (s_pastWinners[i] != null && s_pastWinners[i].season_id == sd.id)
			{
				slot = i;
				s_pastWinners[i].season_name = sd.name;
				break;
			}
		}
		if (s_cotSSeasonsController != null && s_cotSSeasonsController.pastWinners != null && slot < s_cotSSeasonsController.pastWinners.Length && !(s_cotSSeasonsController.pastWinners[slot] == null))
		{
			if (s_pastWinners[slot] != null)
			{
				s_cotSSeasonsController.pastWinners[slot].gameObject.SetActive(true);
				s_cotSSeasonsController.pastWinners[slot].Init(s_pastWinners[slot], sd.name);
			}
			else
			{
				s_cotSSeasonsController.pastWinners[slot].gameObject.SetActive(false);
			}
		}
		S_ConsolidatePastWinners();
	}

	/// <summary>
	/// Runs only once every request has returned, then packs the non-null winners into the leading
	/// UI slots and hides the rest. For s_pastWinners = [null, A, B], UI slot 0 shows A, slot 1
	/// shows B and slot 2 is hidden.
	/// </summary>
	protected static void S_ConsolidatePastWinners()
	{
		if (!(s_cotSSeasonsController == null) && s_gettingPastWinners == 0)
		{
			int i = 0;
			DataLogging.GetSpecificLeaderboardData getSpecificLeaderboardData = null;
			for (int j = 0; j < s_cotSSeasonsController.pastWinners.Length; j++)
			{
				if (i < s_pastWinners.Length)
				{
					while (i < s_pastWinners.Length)
					{
						getSpecificLeaderboardData = s_pastWinners[i];
						if (getSpecificLeaderboardData != null)
						{
							break;
						}
						i++;
					}
					i++;
				}
				else
				{
					getSpecificLeaderboardData = null;
				}
				if (getSpecificLeaderboardData != null)
				{
					s_cotSSeasonsController.pastWinners[j].gameObject.SetActive(true);
					s_cotSSeasonsController.pastWinners[j].Init(getSpecificLeaderboardData, getSpecificLeaderboardData.season_name);
				}
				else
				{
					s_cotSSeasonsController.pastWinners[j].gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Uses the cached static rivalLbd when present; otherwise it starts from the user's season
	/// status, which may lead to a new rival being assigned.
	/// </summary>
	public void UpdateRivalData()
	{
		if (!checkingRival)
		{
			checkingRival = true;
			if (rivalLbd == null)
			{
				DataLogging.S_GetUserSeasonStatus(OnGetUserSeasonData);
			}
			else
			{
				OnGetRivalLBD(rivalLbd);
			}
		}
	}

	public void OnGetUserSeasonData(DataLogging.UserSeasonStatData ussd)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("OnGetUserSeasonData");
		}
		// A null reply is retried at once, with no limit on attempts.
		if (ussd == null)
		{
			DataLogging.S_GetUserSeasonStatus(OnGetUserSeasonData);
			return;
		}
		recheckRival = false;
		// No rival on the server yet, so one is requested; OnSetRival continues the chain.
		if (ussd.rival_id <= 0)
		{
			DataLogging.S_SetSeasonRival(OnSetRival);
		}
		else
		{
			rivalId = ussd.rival_id;
			DataLogging.S_DoGetPlayerLeaderboardData(ussd.rival_id, OnGetRivalLBD);
		}
		Leaderboard.UpdatePlayerLeaderboardData(ussd);
		foreach (TextBouncer textBouncer in playerWins)
		{
			textBouncer.text = ussd.wins.ToString();
		}
		foreach (TextBouncer textBouncer2 in playerLosses)
		{
			textBouncer2.text = ussd.losses.ToString();
		}
	}

	/// <summary>
	/// A prize waiting from OnReceiveRivalChestData is shown 2 seconds after the new rival arrives.
	/// A rivalId of 0 or less means no rival could be assigned; the rival animator is set to STATE
	/// 1 if the player ranks first and STATE 0 otherwise.
	/// </summary>
	public void OnSetRival(int rivalId)
	{
		if (waitingRivalPrize)
		{
			updateDelegate = UpdateWaitStartRivalChestFlow;
			timer = 2f;
		}
		if (rivalId <= 0)
		{
			if (rivalAnims != null)
			{
				rivalAnims.BoolPlayTrue(string.Empty);
			}
			if (rivalAnims != null)
			{
				rivalAnims.SetIntParam("STATE", 1);
			}
			rivalPanel.UpdateData(null);
			rivalLbd = null;
			this.rivalId = rivalId;
			if (Leaderboard.GetPlayerLeaderboardData().rank == 1)
			{
				Debug.Log("IS FIRST!");
				s_isFirstPlace = true;
			}
			else if (rivalAnims != null)
			{
				rivalAnims.SetIntParam("STATE", 0);
			}
			return;
		}
		// When leaving first place while the panel is off screen, the switch to STATE 0 is
		// deferred to ScrolledIn so the player sees it.
		if (s_isFirstPlace && !base.isIn)
		{
			doSwitchFrom1stPlace = true;
		}
		else if (rivalAnims != null)
		{
			rivalAnims.SetIntParam("STATE", 0);
		}
		s_isFirstPlace = false;
		this.rivalId = rivalId;
		DataLogging.S_DoGetPlayerLeaderboardData(rivalId, OnGetRivalLBD);
	}

	public void OnGetRivalLBD(DataLogging.GetLeaderboardData lbd)
	{
		// A null reply is retried while a rival id is known.
		if (lbd == null && rivalId > 0)
		{
			DataLogging.S_DoGetPlayerLeaderboardData(rivalId, OnGetRivalLBD);
			return;
		}
		if (rivalAnims != null)
		{
			rivalAnims.BoolPlayTrue(string.Empty);
		}
		// First pass shows the data at once, then fetches the same rival again by id so the second
		// reply goes through the checks below.
		if (recheckRival)
		{
			recheckRival = false;
			rivalLbd = lbd;
			rivalPanel.UpdateData(lbd);
			DataLogging.S_DoGetPlayerLeaderboardData(rivalLbd.id, OnGetRivalLBD);
			return;
		}
		else
		{
			// A rival 900 or more medals ahead is replaced once; e.g. rival 1500 and player 550
			// gives a gap of 950.
			if (!doneReSet900Rival && lbd.medals - Leaderboard.GetPlayerLeaderboardData().medals >= 900)
			{
				doneReSet900Rival = true;
				DataLogging.S_SetSeasonRival(OnSetRival);
				return;
			}
			// The animation plays only when the rival is a different player from the one cached.
			if (rivalAnims != null && rivalLbd != null && rivalLbd.id != lbd.id)
			{
				rivalAnims.TriggerStart();
			}
			checkingRival = false;
			rivalLbd = lbd;
			rivalPanel.UpdateData(lbd);
			// Beating the rival's medal count earns a reward; it is claimed now if the panel is in
			// view, otherwise on the next ScrolledIn.
			if (Leaderboard.GetPlayerLeaderboardData().medals > lbd.medals)
			{
				doCheckRivalReward = true;
				if (base.isIn)
				{
					DoCheckGetReward();
				}
			}
		}
		if (waitingRivalPrize)
		{
			updateDelegate = UpdateWaitStartRivalChestFlow;
			timer = 2f;
		}
	}

	public override void ScrolledIn()
	{
		base.ScrolledIn();
		// A pending rival reward takes precedence over the deferred first-place animation.
		if (doCheckRivalReward)
		{
			DoCheckGetReward();
		}
		else if (doSwitchFrom1stPlace)
		{
			updateDelegate = UpdateWaitChangeFrom1stPlace;
			timer = 1.5f;
		}
	}

	/// <summary>
	/// Locks scrolling, input and the context menu until the reward reply arrives, and sets
	/// checkingRival so no rival refresh starts meanwhile.
	/// </summary>
	public void DoCheckGetReward()
	{
		if (doCheckRivalReward)
		{
			doCheckRivalReward = false;
			LevelSelectController.LockScrolling(true);
			LevelSelectController.SetCanInput(false);
			LevelSelectController.ShowContextMenu(false);
			DataLogging.S_GetSeasonRivalReward(OnReceiveRivalChestData);
			checkingRival = true;
		}
	}

	public void OnReceiveRivalChestData(CotSChestData rew)
	{
		checkingRival = false;
		// No reward: the input locks taken in DoCheckGetReward are released here, since no chest
		// flow will do it.
		if (rew == null)
		{
			LevelSelectController.LockScrolling(false);
			LevelSelectController.SetCanInput(true);
			LevelSelectController.ShowContextMenu(true);
			if (Debug.isDebugBuild)
			{
				Debug.Log("OnReceiveRivalChestData no reward!");
			}
		}
		else
		{
			rivalPrize = rew;
			waitingRivalPrize = true;
			rivalPrize = rew;
			// A new rival is requested first; the chest flow is scheduled from OnSetRival and
			// OnGetRivalLBD once waitingRivalPrize is seen there.
			DataLogging.S_SetSeasonRival(OnSetRival);
		}
	}

	protected void DoGetRivalChestFlow()
	{
	}

	/// <summary>
	/// Does nothing while a fetch is pending; with no cached data it starts a fetch for the current
	/// season, otherwise it re-fills the UI from the static cache.
	/// </summary>
	public void UpdatePrevSeasonWinners()
	{
		if (s_gettingPastWinners <= 0)
		{
			if (s_pastWinners == null)
			{
				S_GetPastWinners(Leaderboard.GetSeasonData().id);
				return;
			}
			for (int i = 0; i < pastWinners.Length; i++)
			{
				if (i < s_pastWinners.Length && s_pastWinners[i] != null)
				{
					pastWinners[i].Init(s_pastWinners[i], s_pastWinners[i].season_name);
				}
			}
		}
	}

	public TYPE GetCurrentState()
	{
		return currType;
	}

	public void UpdatePlayerCurrSeasonData(Leaderboard.LeaderBoardData leaderboardData)
	{
		string rankStr = leaderboardData.rank.ToString();
		string rankSuffix = string.Empty;
		// Rank 1, 2 and 3 get st, nd and rd and others get th, so rank 2 shows as "2" followed by
		// "nd" at 80% size through a rich-text tag.
		switch (leaderboardData.rank)
		{
		case 1:
			rankSuffix = "st";
			break;
		case 2:
			rankSuffix = "nd";
			break;
		case 3:
			rankSuffix = "rd";
			break;
		default:
			rankSuffix = "th";
			break;
		}
		foreach (TextBouncer textBouncer in playerPos)
		{
			// Rank 0 is shown as a dash.
			if (leaderboardData.rank == 0)
			{
				textBouncer.text = "-";
			}
			else
			{
				textBouncer.text = rankStr + "<size=80%>" + rankSuffix;
			}
		}
		foreach (TextBouncer textBouncer2 in playerName)
		{
			textBouncer2.text = PlayerMetaData.GetUsername();
		}
		int medals = leaderboardData.medals;
		foreach (TextBouncer textBouncer3 in playerMedals)
		{
			textBouncer3.text = medals.ToString();
		}
		int wins = leaderboardData.wins;
		int losses = leaderboardData.losses;
		foreach (TextBouncer textBouncer4 in playerWins)
		{
			textBouncer4.text = wins.ToString();
		}
		foreach (TextBouncer textBouncer5 in playerLosses)
		{
			textBouncer5.text = losses.ToString();
		}
		if (rivalPanel != null)
		{
			rivalPanel.RegeneratePanel();
		}
		// Each standings update also refreshes the rival, since the medal comparison in
		// OnGetRivalLBD depends on the player's medals.
		UpdateRivalData();
	}

	public void UpdateCurrSeasonData(Leaderboard.SeasonData seasonData)
	{
		string seasonName = seasonData.name;
		foreach (TextBouncer textBouncer in seasonNames)
		{
			textBouncer.text = seasonName;
		}
		long seconds_remaining = seasonData.seconds_remaining;
		// Hours are floored; at 24 or more the count is shown in days rounded up. 90000 s gives 25
		// h, then ceil(25/24) = 2, shown as "2 Days left" and "2d"; 7200 s gives "2 Hours left"
		// and "2h".
		int hoursLeft = Mathf.FloorToInt((float)seconds_remaining / 60f / 60f);
		string timeLeftLong = string.Empty;
		string timeLeftShort = string.Empty;
		bool inDays = true;
		if (daysLeft != null)
		{
			if (hoursLeft >= 24)
			{
				timeLeftShort = Mathf.CeilToInt((float)hoursLeft / 24f).ToString();
				timeLeftLong = timeLeftShort + " Days";
			}
			else
			{
				timeLeftLong = hoursLeft + " Hours";
				timeLeftShort = hoursLeft.ToString();
				inDays = false;
			}
		}
		foreach (TextBouncer textBouncer2 in daysLeft)
		{
			textBouncer2.text = timeLeftLong + " left";
		}
		foreach (TextBouncer textBouncer3 in daysLeftShort)
		{
			if (inDays)
			{
				textBouncer3.text = timeLeftShort + "<size=80%>d";
			}
			else
			{
				textBouncer3.text = timeLeftShort + "<size=80%>h";
			}
		}
	}

	public void BtnOnClickJoin()
	{
		// Works only in the recruitment state and while level-select input is enabled.
		if (currType == TYPE.RECRUITMENT && LevelSelectController.CanInput())
		{
			DataLogging.S_JoinCurrSeason(PlayerMetaData.GetPlayerId().ToString(), OnRecruitmentJoinCB);
			waitServerCB = true;
		}
	}

	public void OnRecruitmentJoinCB(int param)
	{
		// -1 means the join failed, and it is retried at once without limit.
		if (param == -1)
		{
			DataLogging.S_JoinCurrSeason(PlayerMetaData.GetPlayerId().ToString(), OnRecruitmentJoinCB);
			return;
		}
		waitServerCB = false;
		InitCurrSeasonPanel();
		Leaderboard.LeaderBoardData playerLeaderboardData = Leaderboard.GetPlayerLeaderboardData();
		// Marks the local copy as joined without waiting for a server refresh, then asks for a
		// rival.
		playerLeaderboardData.joinedSeason = 1;
		DataLogging.S_SetSeasonRival(OnSetRival);
	}

	public void BtnClaimPrize()
	{
		// waitServerCB stops a second claim while the first is in flight; input stays locked until
		// OnDoneClaimSeasonEndReward.
		if (!waitServerCB && currType == TYPE.ENDSEASON && LevelSelectController.CanInput())
		{
			waitServerCB = true;
			DataLogging.S_ClaimReward(seasonChestRewardId, OnServerClaimedReward);
			if (mainAnim != null)
			{
				mainAnim.BoolPlayFalse(string.Empty);
			}
			LevelSelectController.LockScrolling(true);
			LevelSelectController.SetCanInput(false);
			LevelSelectController.ShowContextMenu(false);
		}
	}

	/// <summary>
	/// The mainAnim STATE values used here are 0 for recruitment, 1 for in-season and 2 for season
	/// end.
	/// </summary>
	public void InitRecruitmentPanel()
	{
		Debug.Log("InitRecPanel");
		currType = TYPE.RECRUITMENT;
		if (mainAnim != null)
		{
			mainAnim.SetIntParam("STATE", 0);
		}
	}

	public void InitShowSeasonEnd(DataLogging.SeasonData seasonData, DataLogging.CheckSeasonRewardData reward)
	{
		currType = TYPE.ENDSEASON;
		if (mainAnim != null)
		{
			mainAnim.SetIntParam("STATE", 2);
		}
		if (endPanel != null)
		{
			endPanel.InitPanel(seasonData, reward);
		}
		// The reward id is what BtnClaimPrize sends to the server; in debug mode with no reward,
		// fixed values stand in so the claim flow can run.
		if (reward != null)
		{
			seasonChestRewardId = reward.id;
			seasonChestReward = CotSChestData.GetChest(reward.chest_id);
		}
		else if (debugMode)
		{
			seasonChestRewardId = 1;
			seasonChestReward = CotSChestData.GetChest(2);
		}
	}

	public void InitCurrSeasonPanel()
	{
		currType = TYPE.INSEASON;
		if (mainAnim != null)
		{
			mainAnim.SetIntParam("STATE", 1);
		}
		S_UpdatePlayerPortrait();
		Leaderboard.LeaderBoardData playerLeaderboardData = Leaderboard.GetPlayerLeaderboardData();
		// First place holds if the player is rank 1 now or was already flagged, which switches the
		// rival animator to STATE 1.
		if (rivalAnims != null && ((playerLeaderboardData != null && playerLeaderboardData.rank == 1) || s_isFirstPlace))
		{
			s_isFirstPlace = true;
			rivalAnims.BoolPlayTrue(string.Empty);
			rivalAnims.SetIntParam("STATE", 1);
		}
		int wins = playerLeaderboardData.wins;
		int losses = playerLeaderboardData.losses;
		foreach (TextBouncer textBouncer in playerWins)
		{
			textBouncer.text = wins.ToString();
		}
		foreach (TextBouncer textBouncer2 in playerLosses)
		{
			textBouncer2.text = losses.ToString();
		}
	}

	private void OnDestroy()
	{
		// Clears the static pointer only if it still refers to this instance, so a newer instance
		// is not unregistered.
		if (s_cotSSeasonsController == this)
		{
			s_cotSSeasonsController = null;
		}
	}

	private void Awake()
	{
		s_cotSSeasonsController = this;
	}

	private void Start()
	{
		// The number-one request feeds OnGetNumber1LeaderboardCB, which adds a bark when the top
		// player changes.
		DataLogging.S_GetSeasonTribesScore(string.Empty, OnGetTribeScoresReturn);
		UpdatePrevSeasonWinners();
		DataLogging.S_DoGetLeaderboard(0, 1, OnGetNumber1LeaderboardCB);
	}

	private void Update()
	{
		if (updateDelegate != null)
		{
			updateDelegate();
		}
	}

	/// <summary>
	/// Fill bars are fractions of the sum of only the scores shown in topTribeMedals; scores 300
	/// and 100 give a total of 400 and fills of 0.75 and 0.25.
	/// </summary>
	protected void OnGetTribeScoresReturn(DataLogging.TribeScore[] ret)
	{
		if (ret != null && ret.Length != 0)
		{
			tribeScores = ret;
			int shownScoreTotal = 0;
			for (int i = 0; i < topTribeMedals.Length && tribeScores.Length > i; i++)
			{
				shownScoreTotal += ret[i].score;
				topTribeMedals[i].text = tribeScores[i].score.ToString();
			}
			for (int j = 0; j < topTribeFillbars.Length; j++)
			{
				if (tribeScores.Length <= j)
				{
					break;
				}
				topTribeFillbars[j].SetFillBarFrac((float)tribeScores[j].score / (float)shownScoreTotal, false);
			}
		}
	}

	protected void OnServerClaimedReward(CotSChestData chest)
	{
		waitServerCB = false;
		// A null chest leaves seasonChestRewardId set, so the panel stays in the season-end state
		// and the claim can be tried again.
		if (chest == null)
		{
			OnDoneClaimSeasonEndReward();
			return;
		}
		// Clearing the id is what makes OnDoneClaimSeasonEndReward switch to recruitment after the
		// chest flow.
		seasonChestRewardId = -1;
		seasonChestReward = null;
		if (openChestFlow != null)
		{
			openChestFlow.SetSeasonRewardChest();
			openChestFlow.SetChest(chest);
			openChestFlow.StartChestFlow(chest, OnDoneClaimSeasonEndReward, 0);
		}
		else
		{
			OnDoneClaimSeasonEndReward();
		}
	}

	protected void OnDoneClaimSeasonEndReward()
	{
		if (seasonChestRewardId < 0)
		{
			InitRecruitmentPanel();
			mainAnim.BoolPlayTrue(string.Empty);
		}
		LevelSelectController.LockScrolling(false);
		LevelSelectController.SetCanInput(true);
		LevelSelectController.ShowContextMenu(true);
	}

	protected void OnDoneRivalChest()
	{
		if (mainAnim != null)
		{
			mainAnim.BoolPlayTrue(string.Empty);
		}
		LevelSelectController.LockScrolling(false);
		LevelSelectController.SetCanInput(true);
		LevelSelectController.ShowContextMenu(true);
	}

	protected void OnGetNumber1LeaderboardCB(DataLogging.GetLeaderboardData[] lbd)
	{
		// Compares with the id saved in PlayerPrefs (0 if none), so the bark fires once per change
		// of number one.
		if (lbd != null && lbd.Length > 0 && lbd[0].id != S_GetNumber1Id())
		{
			SeasonBarksController.AddBark(SeasonBarksController.SeasonBark.TYPE.NEWNUMBER1, lbd[0].name, 0);
			S_SetNumber1Id(lbd[0].id);
		}
	}

	/// <summary>
	/// Counts down the 2 seconds set by OnSetRival or OnGetRivalLBD, then runs the chest flow once
	/// and clears the prize state; without a chest flow it goes straight to OnDoneRivalChest to
	/// restore input.
	/// </summary>
	protected void UpdateWaitStartRivalChestFlow()
	{
		timer -= Time.deltaTime;
		if (!(timer > 0f))
		{
			updateDelegate = null;
			mainAnim.BoolPlayFalse(string.Empty);
			if (openChestFlow != null)
			{
				openChestFlow.SetSeasonRewardChest();
				openChestFlow.SetChest(rivalPrize);
				openChestFlow.StartChestFlow(rivalPrize, OnDoneRivalChest, 0);
			}
			else
			{
				OnDoneRivalChest();
			}
			rivalPrize = null;
			waitingRivalPrize = false;
		}
	}

	/// <summary>
	/// Counts down the 1.5 seconds set in ScrolledIn, then moves the rival animator from the
	/// first-place state to STATE 0.
	/// </summary>
	protected void UpdateWaitChangeFrom1stPlace()
	{
		timer -= Time.deltaTime;
		if (!(timer > 0f))
		{
			updateDelegate = null;
			if (rivalAnims != null)
			{
				rivalAnims.SetIntParam("STATE", 0);
			}
		}
	}
}
