/*
 * Holds the leaderboard rows, the player's own row and the current season in static state, so any
 * scene can read them. At most one live instance, set in Awake, handles the labels and callbacks.
 * Fetches ask DataLogging for ranks around the player, and S_SetLeaderboards merges each reply
 * into the list and id dictionary, keeping one shared object for the player's row. Subscriptions
 * through the Add/Remove methods work only while an instance exists. They fire when season data is
 * set or when a reply includes the player's row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Leaderboard : MonoBehaviour {

	public Text userName;
	public Text userRank;
	public CotSLeaderboardEntry mainPanel;
	
	/// <summary>
	/// Kept in insertion order, not sorted; s_leaderboardDict indexes the same objects by id.
	/// </summary>
	protected static List<LeaderBoardData> s_leaderboardList = null;
	protected static Dictionary<int, LeaderBoardData> s_leaderboardDict = null;
	/// <summary>
	/// Number of fetch replies still outstanding; new fetches are skipped while it is above zero.
	/// </summary>
	protected static int gettingData = 0;

	protected static Leaderboard leaderBoard = null;
	protected static bool hasInit = false;
	/// <summary>
	/// The player's row; once set, later updates copy values into this object so references to it
	/// stay current.
	/// </summary>
	protected static LeaderBoardData s_lbd = null;

	protected static SeasonData s_seasonData = null;

	protected GlobalConsts.DelegateVoid onGetLeaderboard;
	protected GlobalConsts.DelegateVoid onGetSeasonData;

    [Serializable]
    public class SeasonData {
        public int id;
        public string name;
        public string start;
        public string end;
        public long seconds_remaining;
    }

	[Serializable]
	public class LeaderBoardData {
		public int id;
		public string name;
		public int medals;
		public int gold;
		public int rank;
		public int wins;
		public int losses;

		/// <summary>
		/// Read-only alias of medals; leaderboard_score_reward and username alias other fields the
		/// same way.
		/// </summary>
		public int leaderboard_score { get{ return medals; } }

		public int previous_season_medals;
		public int leaderboard_score_reward
		{
        	get { return previous_season_medals; }
        	set { previous_season_medals = value; }
    	}	

		public int previous_season_rank;

		public string username { get { return name; } }

		public int joinedSeason;

		public LeaderBoardData(){
		}

		/// <summary>
		/// Copies every field; a null source leaves the defaults.
		/// </summary>
		public LeaderBoardData(LeaderBoardData lbd){
			if (lbd == null) {
				return;
			}
			this.id = lbd.id;
			this.name = lbd.name;
			this.medals = lbd.medals;
			this.rank = lbd.rank;
			this.gold = lbd.gold;
			this.previous_season_medals = lbd.previous_season_medals;
			this.previous_season_rank = lbd.previous_season_rank;
			this.joinedSeason = lbd.joinedSeason;
			this.wins = lbd.wins;
			this.losses = lbd.losses;
		}

		/// <summary>
		/// wins and losses are not read from this source and stay zero; joinedSeason comes from
		/// joined_current_seasson.
		/// </summary>
		public LeaderBoardData(DataLogging.GetLeaderboardData lbd){
			if (lbd == null) {
				return;
			}
			this.id = lbd.id;
			this.name = lbd.name;
			this.medals = lbd.medals;
			this.rank = lbd.rank;
			this.gold = lbd.gold;
			this.previous_season_medals = lbd.previous_season_medals;
			this.previous_season_rank = lbd.previous_season_rank;
			this.joinedSeason = lbd.joined_current_seasson;
		}

		public void UpdateData(DataLogging.GetLeaderboardData lbd){
			if (lbd == null) {
				return;
			}
			this.medals = lbd.medals;
			this.rank = lbd.rank;
			this.previous_season_medals = lbd.previous_season_medals;
			this.previous_season_rank = lbd.previous_season_rank;
			this.joinedSeason = lbd.joined_current_seasson;			
		}
		/// <summary>
		/// Ignores stats for a different user id; joinedSeason becomes 1 for any positive season
		/// id, else 0.
		/// </summary>
		public void UpdateData(DataLogging.UserSeasonStatData lbd){
			if (lbd == null || lbd.user_id != this.id) {
				return;
			}
			this.wins = lbd.wins;
			this.losses = lbd.losses;
			this.joinedSeason = lbd.season_id > 0 ? 1 : 0;
		}
		/// <summary>
		/// Copies everything except id, name and gold.
		/// </summary>
		public void UpdateData(LeaderBoardData lbd){
			if (lbd == null) {
				return;
			}
			this.medals = lbd.medals;
			this.rank = lbd.rank;
			this.previous_season_medals = lbd.previous_season_medals;
			this.previous_season_rank = lbd.previous_season_rank;
			this.joinedSeason = lbd.joinedSeason;
			this.wins = lbd.wins;
			this.losses = lbd.losses;
		}
	}

	public static LeaderBoardData UpdatePlayerLeaderboardData(DataLogging.UserSeasonStatData ussd){
		if (s_lbd == null || ussd == null) {
			return null;
		}
		s_lbd.UpdateData (ussd);
		return s_lbd;
	}
	public static LeaderBoardData[] GetLeaderboard(){
        if (s_leaderboardList == null) {
			return null;
		}
		// Returns a new array holding the same row objects, in insertion order.
		return s_leaderboardList.ToArray();
	}

	public static SeasonData GetSeasonData(){
		return s_seasonData;
	}

	public static void SetSeasonData(SeasonData sd){
		s_seasonData = sd;

		if (leaderBoard != null && leaderBoard.onGetSeasonData != null) {
			leaderBoard.onGetSeasonData.Invoke ();
		}
	}

	public static void SetSeasonData(DataLogging.SeasonData sd){
		SeasonData sdLocal = new SeasonData ();
		sdLocal.id = sd.id;
		sdLocal.name = sd.name;
		sdLocal.start = sd.start;
		sdLocal.end = sd.end;
		sdLocal.seconds_remaining = sd.seconds_remaining;
		SetSeasonData (sdLocal);
	}

	public static LeaderBoardData GetPlayerLeaderboardData(){
		return s_lbd;
	}

	public static void AddOnGetLeaderboard(GlobalConsts.DelegateVoid del){
		// Without a live instance the delegate is dropped, not queued.
		if (leaderBoard == null) {
			return;
		}
		leaderBoard.onGetLeaderboard += del;
	}

	public static void RemoveOnGetLeaderboard(GlobalConsts.DelegateVoid del){
		if (leaderBoard == null) {
			return;
		}
		leaderBoard.onGetLeaderboard -= del;
	}

	public static void AddOnGetSeasonData(GlobalConsts.DelegateVoid del){
		if (leaderBoard == null) {
			return;
		}
		leaderBoard.onGetSeasonData += del;
	}

	public static void RemoveOnGetSeasonData(GlobalConsts.DelegateVoid del){
		if (leaderBoard == null) {
			return;
		}
		leaderBoard.onGetSeasonData -= del;
	}


	// Use this for initialization
	void Start () {

		// reset 
		retries = 3;

		// Fills the labels from cached player data before the fetch reply arrives; both branches
		// below then request a fresh fetch.
		if (s_lbd != null) {
			if (leaderBoard.userName != null) {
				leaderBoard.userName.text = s_lbd.username;
			}
			if (leaderBoard.userRank != null) {
				leaderBoard.userRank.text = "Rank " + s_lbd.rank;
			}
			if (mainPanel != null) {
				mainPanel.Init (s_lbd, true);
			}
		}

		if (!hasInit) {
			S_DoGetLeaderboardDataAroundPlayer ();
		} else {
			S_DoGetLeaderboardDataAroundPlayer();
		}
	}

	// Update is called once per frame
	void Update () {
	}

	void OnDestroy(){
		// Clears the static reference only if it still points here, so a newer instance is kept.
		if(leaderBoard == this){
			leaderBoard = null;
		}
	}

	void Awake(){
		leaderBoard = this;
	}

	public static void S_SetPlayerLeaderboardData(LeaderBoardData lbd){		
		// A null argument clears the player's row.
		if (lbd == null) {
			s_lbd = null;
			return;
		}

		if (s_leaderboardList == null) {
			s_leaderboardList = new List<LeaderBoardData> ();
		}
		if (s_leaderboardDict == null) {
			s_leaderboardDict = new Dictionary<int, LeaderBoardData> ();
		}

		// Keeps the first object and copies later values into it.
		if (s_lbd == null) {
			s_lbd = lbd;
		} else {
			s_lbd.UpdateData (lbd);
		}

		// check
		if (s_leaderboardDict.ContainsKey (s_lbd.id)) {
			return;
		}

		s_leaderboardDict.Add (s_lbd.id, s_lbd);
		s_leaderboardList.Add (s_lbd);
	}

	public static void S_SetPlayerLeaderboardData(DataLogging.GetLeaderboardData lbd){		
		LeaderBoardData localLBD;
		// Without server data, a placeholder row is built from the local username and player id.
		if (lbd == null) {
			if (Debug.isDebugBuild) {
				Debug.Log ("Player Leaderboard data is null");
			}
			localLBD = new LeaderBoardData ();
			localLBD.name = PlayerMetaData.GetUsername ();
			localLBD.id = PlayerMetaData.GetPlayerId ();
		} else {
			localLBD = new LeaderBoardData (lbd);
		}
		S_SetPlayerLeaderboardData (localLBD);

	}

	/// <summary>
	/// Lowest and highest rank seen across all replies; only ever widened here.
	/// </summary>
	protected static int earliestRank = -1;
	protected static int lastRank = -1;

	protected static int rankRange = 20;

	/// <summary>
	/// Failed replies tolerated before fetching stops; reset to 3 in Start and after any non-null
	/// reply.
	/// </summary>
	public static int retries = 3;

	public static void S_DoGetLeaderboardDataAroundPlayer(){
		if (Debug.isDebugBuild) {
			Debug.Log ("S_DoGetLeaderboardDataAroundPlayer");
		}
		if (gettingData > 0) {
			return;
		}
		if (s_lbd == null) {
			return;
		}

		int playerRank = s_lbd.rank;
		// get special case for first someone goes into game
		if (playerRank == 0) {
			gettingData = 1;
			DataLogging.S_DoGetLeaderboard (0, rankRange * 2, S_SetLeaderboards);
		} else {
			gettingData = 2;
			if (Debug.isDebugBuild) {
				Debug.Log ("player rank " + playerRank + " rankrange " + rankRange);
			}
			int start = -1;
			int numRange = -1;

			// if playerRank < rankRange, then we take from beginning
			if (playerRank < rankRange) {
				start = 0;
				numRange = playerRank;
			} else {
				start = playerRank - rankRange;
				numRange = rankRange;
			}
			DataLogging.S_DoGetLeaderboard (start, numRange, S_SetLeaderboards);
			DataLogging.S_DoGetLeaderboard (playerRank, rankRange, S_SetLeaderboards);
		}
	}

	public static void S_SetLeaderboards(DataLogging.GetLeaderboardData[] board){
		// Counts this reply off first, so a retry can start only once no other request is pending.
		gettingData--;
		// try again
		if (board == null) {
			// Retries while the counter stays at zero or above, giving three retries from 3. If
			// another request is still pending, S_DoGetLeaderboardDataAroundPlayer returns without
			// fetching.
			retries--;
			if (retries >= 0) {
				S_DoGetLeaderboardDataAroundPlayer ();
			}
			return;
		}

		retries = 3;
		if (board == null || board.Length == 0) {
				return;
		}

		if (s_leaderboardList == null) {
			s_leaderboardList = new List<LeaderBoardData> ();
		}
		if (s_leaderboardDict == null) {
			s_leaderboardDict = new Dictionary<int, LeaderBoardData> ();
		}

		LeaderBoardData lbd = new LeaderBoardData ();
		bool reset = false;
		// Merges by id: the player's row is updated in place and flags a refresh. Before the first
		// merge every other row is added; after it, known ids are updated and new ones added.
		for (int i = 0; i < board.Length; ++i) {
			// for our player
			if (s_lbd != null && s_lbd.id == board [i].id) {
				s_lbd.UpdateData (board [i]);
				reset = true;
			} else if (!hasInit || !s_leaderboardDict.TryGetValue (board [i].id, out lbd)) {
				// not contains, add to list
				lbd = new LeaderBoardData (board [i]);
				s_leaderboardList.Add (lbd);
				s_leaderboardDict.Add (lbd.id, lbd);
			} else {
				// replace values
				lbd.UpdateData (board [i]);
			}

			// update rank range
			if (earliestRank == -1 || earliestRank > board [i].rank) {
				earliestRank = board [i].rank;
			}
			if (lastRank == -1 || lastRank < board [i].rank) {
				lastRank = board [i].rank;
			}
		}

		// assign player lbd reference
		LeaderBoardData tempLBD = null;
		// Makes the list entry with the local player id the shared player row. The current player
		// values are copied into it first, so s_lbd and the list hold one object.
		foreach(LeaderBoardData l in s_leaderboardList){
			if(l.id == PlayerMetaData.GetPlayerId()){
				tempLBD = l;
				break;
			}
		}
		if(tempLBD != null){
			if(s_lbd != null)
				tempLBD.UpdateData(s_lbd);
			s_lbd = tempLBD;
		}


		hasInit = true;

		// reset panel if we have one now
		if (leaderBoard == null) {
			return;
		}
		if (s_lbd != null) {
			// Labels, subscribers and the main panel refresh only when this reply contained the
			// player's row.
			if (reset) {
				if (leaderBoard.userName != null) {
					leaderBoard.userName.text = tempLBD.username;
				}
				if (leaderBoard.userRank != null) {
					leaderBoard.userRank.text = "Rank " + tempLBD.rank;
				}
				if (leaderBoard.onGetLeaderboard != null) {
					leaderBoard.onGetLeaderboard.Invoke ();
				}
				if (leaderBoard.mainPanel != null) {
					leaderBoard.mainPanel.Init (tempLBD, true);
				}
			}
		}
	}

}
