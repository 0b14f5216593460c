/*
 * Turns game events into GameAnalytics SDK calls. Most become design events named as
 * colon-separated paths such as "Duel:Player:Defence"; gold flows become resource events and
 * errors become error events. Menu events are sent only for panel names on a fixed list, and that
 * same array is handed to TrialManagerAnalyticsInterface through GetValidMenuPanels.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class GameAnalyticsInterface : MonoBehaviour
{
	public static GameAnalyticsInterface gai;

	/// <summary>
	/// Allowed panel names, matched exactly and case-sensitively. If this were null or empty,
	/// CheckValidMenuPanel would accept every name.
	/// </summary>
	protected static string[] s_validMenuPanels = { "SpellBook", "Seasons", "Main", "ChestShop", "Wifi_Lobby", "Settings", 
		"CardForge", "Leaderboard", "SeasonRewardsOverview", "SeasonGetReward", "SpellbookInspect", "SpellbookTribeMenu", "TutorialMenu" };
	protected static bool sendErrors = true;

	public static string[] GetValidMenuPanels() { return s_validMenuPanels; }

	/// <summary>
	/// Both the main panel and any sub-panel must be on the list; otherwise nothing is sent.
	/// Example: "Main" with "Settings" sends "Menu:Main:Settings".
	/// </summary>
	public static void OnMenuPanel(string mainMenu, string subPanel = "")
	{
		if (!CheckValidMenuPanel (mainMenu))
			return;

		if (string.IsNullOrEmpty (subPanel))
			GameAnalytics.NewDesignEvent ("Menu:" + mainMenu);
		else 
		{
			if (!CheckValidMenuPanel (subPanel))
				return;
			
			GameAnalytics.NewDesignEvent ("Menu:" + mainMenu + ":" + subPanel);
		}
	}

	public static void OnLoadLevel(string sceneName)
	{
		GameAnalytics.NewDesignEvent ("LoadLevel:" + sceneName);
	}

	public static void OnLogin()
	{
		GameAnalytics.NewDesignEvent ("Account:Login");
	}

	public static void OnLogout()
	{
		GameAnalytics.NewDesignEvent ("Account:Logout");

	}

	protected const string c_preDuel = "Duel:";

	public static void DuelEnter()
	{
		GameAnalytics.NewDesignEvent (c_preDuel+"Enter");
	}

	public static void DuelExit()
	{
		GameAnalytics.NewDesignEvent (c_preDuel+"Exit");
	}

	public static void DuelWinLose(bool win)
	{
		if(win)
			GameAnalytics.NewDesignEvent (c_preDuel+"Win");
		else
			GameAnalytics.NewDesignEvent (c_preDuel+"Lose");
	}

	/// <summary>
	/// The value goes into the event's numeric field, not into its name.
	/// </summary>
	public static void DuelPlayerHRV(float hrv)
	{
		GameAnalytics.NewDesignEvent (c_preDuel+"Player:HRV",hrv);
	}

	public static void DuelPlayerRR(float rr)
	{
		GameAnalytics.NewDesignEvent (c_preDuel+"Player:RR",rr);
	}

	public static void DuelPlayerMagicPower(bool isPlayer, float val)
	{
		if(isPlayer)
			GameAnalytics.NewDesignEvent (c_preDuel+"Player:MagicPower",val);
		else
			GameAnalytics.NewDesignEvent (c_preDuel+"Opponent:MagicPower",val);
	}

	public static void DuelPlayerDefence(bool isPlayer, float val)
	{
		if(isPlayer)
			GameAnalytics.NewDesignEvent (c_preDuel+"Player:Defence",val);
		else
			GameAnalytics.NewDesignEvent (c_preDuel+"Opponent:Defence",val);
	}

	/// <summary>
	/// The card id becomes part of the event name, so every card produces its own event path.
	/// </summary>
	public static void DuelPlayerDrawCard(bool isPlayer, string val)
	{
		if(isPlayer)
			GameAnalytics.NewDesignEvent (c_preDuel+"Player:DrawCard:" + val);
		else
			GameAnalytics.NewDesignEvent (c_preDuel+"Opponent:DrawCard:" + val);

	}

	public static void DuelPlayerPlayCard(bool isPlayer, string val)
	{
		if(isPlayer)
			GameAnalytics.NewDesignEvent (c_preDuel+"Player:PlayCard:" + val);
		else
			GameAnalytics.NewDesignEvent (c_preDuel+"Opponent:PlayCard:" + val);

	}

	/// <summary>
	/// Spending gold is recorded as a Sink and earning it as a Source, with the currency named
	/// "gold" in every case.
	/// </summary>
	public static void PurchaseChest(string chestId, int cost){
		GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "gold", cost, "chest", chestId);
	}

	public static void SellCards(int gold){
		GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "gold", gold, "cards", "extra_cards");
	}

	public static void ChestGold(int gold){
		GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "gold", gold, "chest_reward", "chest_gold");
	}

	/// <summary>
	/// Sends only while sendErrors is true, which is its initial value here.
	/// </summary>
	public static void SendError(string val)
	{
		if (!sendErrors)
			return;
		
		GameAnalytics.NewErrorEvent (GAErrorSeverity.Error, val);
		Debug.Log ("Sending error event " + val);
	}

	/// <summary>
	/// Logs an error for any name not on the list, so misspelled panel names show up in the
	/// console.
	/// </summary>
	protected static bool CheckValidMenuPanel(string panel)
	{
		if (s_validMenuPanels == null || s_validMenuPanels.Length == 0)
			return true;

		for (int i = 0; i < s_validMenuPanels.Length; i++) {
			if (s_validMenuPanels [i] == panel)
				return true;
		}

		Debug.LogError ("Invalid panel name " + panel);
		return false;
	}

	void Start () {
	}
	
	void Update () {
	
	}
}
