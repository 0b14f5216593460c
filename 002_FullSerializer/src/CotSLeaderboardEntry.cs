/*
 * Fills one leaderboard row from a player's name, rank, score, tribe and gold, or from leaderboard
 * data whose score selects the rank name, icon and XP bar fill. Network status decides the
 * description text and which status object is shown, and the row marks itself as ME when the name
 * matches the local username.
 */
using UnityEngine;
using UnityEngine.UI;

public class CotSLeaderboardEntry : ScrollPanel {

	/// <summary>
	/// Order matters: SetStatus uses the numeric value as an index into statusGO, OFFLINE 0 through
	/// ME 3.
	/// </summary>
	public enum NETWORKSTATUS{OFFLINE,AVAILABLE,BUSY,ME};

	public TextBouncer unameTxt;
	public TextBouncer goldTxt;
	public TextBouncer tribeTxt;
	public TextBouncer nameTxt;
	public TextBouncer rankTxt;
	public TextBouncer scoreTxt;

	public Text statusTxt;
	public Text devTxt;

	public string rankPre = "Rank: ";
	public string scorePre = "Score: ";

	public GameObject[] statusGO;
	public GameObject[] rankGO;
	public GameObject[] tribeGO;

	public bool use1st2nd = false;

	public MeshRenderer iconMesh;
	public FillBar xpBar;

	protected string playerName = string.Empty;
	protected NETWORKSTATUS networkStatus = NETWORKSTATUS.OFFLINE;
	protected int rank;
	protected int score;
	/// <summary>
	/// Set from the param given to AddOnTapDelegate and put back to -1 by Reset.
	/// </summary>
	protected int panelIdx = -1;

	protected bool isAI=false;

	public int GetPanelIdx(){
		return panelIdx;
	}

	public override void AddOnTapDelegate (GlobalConsts.DelegateInt del, int param = 0)
	{
		base.AddOnTapDelegate (del, param);
		panelIdx = param;
	}

	public override void Reset ()
	{
		base.Reset ();
		isAI = false;
		networkStatus = NETWORKSTATUS.OFFLINE;
		panelIdx = -1;
	}

	public void SetAsAI(bool val){
		isAI = val;
		if(val){SetStatus(NETWORKSTATUS.AVAILABLE);}
	}

	public bool GetIsAI(){
		return isAI;
	}

	public string GetDescription(){
		switch(networkStatus){
			case NETWORKSTATUS.AVAILABLE:
				return "Challenge "+ playerName + "?";
			case NETWORKSTATUS.BUSY:
				return playerName + " is busy.\nTry again later";
			case NETWORKSTATUS.ME:
				return "You are ranked " + rank;
			case NETWORKSTATUS.OFFLINE:
			default:
				return playerName + " is offline.";
		}
	}

	/// <summary>
	/// Negative arguments leave the matching text untouched. Rank 0 shows Unranked; with use1st2nd
	/// an ordinal suffix follows the last digit, with 11 to 13 forced to th, e.g. 23 gives "Rank:
	/// 23rd" and 12 gives "Rank: 12th".
	/// </summary>
	public void UpdateStats(int rank = -1, int score = -1){
		if(rankTxt!=null && rank >= 0){
			rankTxt.text= rankPre+rank.ToString();
			if(rank == 0){
				rankTxt.text= rankPre+"Unranked";
			}else if(use1st2nd){
				int modVal = rank%10;
				if(rank>10&&rank<14){
					modVal = -1;
				}
				switch(modVal){
					case 1:
						rankTxt.text+="st";
						break;
					case 2:
						rankTxt.text+="nd";
						break;
					case 3:
						rankTxt.text+="rd";
						break;
					default:
						rankTxt.text+="th";
						break;
				}
			}
		}
		if(scoreTxt!=null && score >= 0){
			scoreTxt.text= scorePre+score.ToString();
		}
	}

	public string GetName(){
		return playerName;
	}

	/// <summary>
	/// Activates the statusGO entry at the status index and deactivates the rest; if the array is
	/// too short for that index no object is toggled.
	/// </summary>
	public void SetStatus(NETWORKSTATUS stat){
		networkStatus = stat;
		if(statusTxt!=null){
			statusTxt.text = stat.ToString();
		}
		if(statusGO!=null && statusGO.Length> (int)stat){
			GameObject g = statusGO[(int)stat];
			foreach(GameObject go in statusGO){
				if(go!=g && go!=null){
					go.SetActive(false);
				}
			}
			if(g!=null){
				g.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Fills the bar fully, or empties it when zero is true; doRoll is passed negated as the second
	/// argument.
	/// </summary>
	public void SetXPBarMax(bool zero = false, bool doRoll = true){
		if(xpBar!=null){
			if(!zero){
				xpBar.SetFillBarFrac(1.0f,!doRoll);
			}else{
				xpBar.SetFillBarFrac(0.0f,!doRoll);	
			}
		}
	}

	/// <summary>
	/// Uses leaderboard_score_reward rather than leaderboard_score and always fills the bar; null
	/// data does nothing.
	/// </summary>
	public void InitPrevData(Leaderboard.LeaderBoardData data, bool nameAsRank = true){
		if(data==null)
		{ return; }

		LeaderboardRankData rankData = LeaderboardRankDataManager.GetRankData(data.leaderboard_score_reward);
			if(nameAsRank){
				Init(rankData.rankName, data.rank,data.leaderboard_score_reward);
			}else{
				Init(data.username, data.rank,data.leaderboard_score_reward);
			}

			if (iconMesh != null) {
			iconMesh.material.mainTexture = rankData.rankTexture;
			}

			if (xpBar != null) {
				xpBar.SetFillBarFrac (1.0f,false);
			}
	}

    /// <summary>
    /// A gold of -1 means take it from data. The bar fill is the score's position within its rank
    /// band, e.g. min 100, max 300 and score 150 give 0.25.
    /// </summary>
    public void Init(Leaderboard.LeaderBoardData data, bool nameAsRank = true, bool rollXpBar = false, int tribeIdx = -1, int gold = -1)
    {
		LeaderboardRankData rankData = LeaderboardRankDataManager.GetRankData(data.leaderboard_score);
		        if(gold == -1)
		            {gold = data.gold; }

		if (nameAsRank) {
			Init (rankData.rankName, data.rank, data.leaderboard_score, tribeIdx, gold);

		} else {
			Init (data.username, data.rank, data.leaderboard_score, tribeIdx, gold);

		}
		if (iconMesh != null) {
			iconMesh.material.mainTexture = rankData.rankTexture;
		}

		if (xpBar != null) {
			xpBar.SetFillBarFrac(((float)data.leaderboard_score - (float)rankData.rankScoreMin)/(rankData.rankScoreMax-rankData.rankScoreMin),!rollXpBar);
		}
    }

	public void Init(string name, int rank, int score, int tribeIdx = -1, int gold = -1){
		playerName = name;
		this.rank = rank;
		this.score = score;
		
		if(nameTxt != null){
			nameTxt.text = name;
		}
		UpdateStats(rank, score);
		if(playerName != PlayerMetaData.GetUsername()){
			SetStatus(NETWORKSTATUS.OFFLINE);
		}else{
			SetStatus(NETWORKSTATUS.ME);
		}

		// Element i is shown only for rank i + 1, so index 0 belongs to rank 1 and all are hidden
		// for rank 0.
		if(rankGO!=null){
			for(int i=0; i<rankGO.Length; i++){
				if(rankGO!=null){
					if(i+1 == rank){
						rankGO[i].SetActive(true);
					}else{
						rankGO[i].SetActive(false);
					}
				}
			}
		}

		// A negative tribeIdx leaves tribe objects and text alone; indices above 2 still toggle
		// objects but keep the old text.
		if(tribeIdx>=0){
			if(tribeGO!=null){
				for(int i=0; i<tribeGO.Length; i++){
					if(tribeIdx == i){
						tribeGO[i].SetActive(true);
					}else{
						tribeGO[i].SetActive(false);
					}
				}
			}
			if(tribeTxt!=null){
				switch(tribeIdx){
					case 0:
						tribeTxt.text="JOY";
						break;
					case 1:
						tribeTxt.text="FURY";
						break;
					case 2:
						tribeTxt.text="FEAR";
						break;
				}
			}
		}

		if(goldTxt!=null && gold >= 0){
			goldTxt.text=gold.ToString();
		}
		if(unameTxt!=null){
			unameTxt.text=playerName;
		}
	}

	void Start () {
		Init ();

	}
	
	void Update () {
			
	}
}
