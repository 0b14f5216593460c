/*
 * Records the same kinds of game events as GameAnalyticsInterface through
 * DataLoggingEvents.S_AddTMEvent, under a "menu" or "duel" category. Any value is written into the
 * event text itself, because each event is a single string. The menu panel list is taken lazily
 * from GameAnalyticsInterface, so both interfaces filter panels the same way.
 */
using UnityEngine;

public class TrialManagerAnalyticsInterface : MonoBehaviour
{
	/// <summary>
	/// Stays null until the first CheckValidMenuPanel call fills it from GameAnalyticsInterface.
	/// </summary>
	protected static string[] s_validMenuPanels = null;
	protected static string[] s_validMainEvents = { "duel", "menu", "forge" };
	protected static bool sendErrors = false;
	
	public static void DeviceConnected(string deviceName) { DataLoggingEvents.S_AddTMEvent("menu","DeviceConnected:" + deviceName); }
	public static void DeviceDisconnected() { DataLoggingEvents.S_AddTMEvent("menu","DeviceDisconnected"); }

	/// <summary>
	/// Uses the same rule as GameAnalyticsInterface.OnMenuPanel, but the event text has no "Menu:"
	/// prefix because "menu" is already the category.
	/// </summary>
	public static void OnMenuPanel(string mainMenu, string subPanel = "")
	{
		if (!CheckValidMenuPanel (mainMenu))
			return;

		if (string.IsNullOrEmpty (subPanel))
			DataLoggingEvents.S_AddTMEvent("menu",mainMenu);
		else 
		{
			if (!CheckValidMenuPanel (subPanel))
				return;
			
			DataLoggingEvents.S_AddTMEvent ("menu",mainMenu + ":" + subPanel);
		}
	}

	public static void DuelEnter() { DataLoggingEvents.S_AddTMEvent("duel","Enter"); }
	public static void DuelExit() { DataLoggingEvents.S_AddTMEvent("duel","Exit"); }

	public static void DuelWinLose(bool win)
	{
		if(win)
			DataLoggingEvents.S_AddTMEvent("duel","Win");
		else
			DataLoggingEvents.S_AddTMEvent("duel","Lose");
	}

	/// <summary>
	/// The float is appended with default formatting, so a value of 5 appears as
	/// "Player:MagicPower:5".
	/// </summary>
	public static void DuelPlayerMagicPower(bool isPlayer, float val)
	{
		if(isPlayer)
			DataLoggingEvents.S_AddTMEvent("duel","Player:MagicPower:" + val);
		else
			DataLoggingEvents.S_AddTMEvent("duel","Opponent:MagicPower:" + val);
	}

	public static void DuelPlayerDefence(bool isPlayer, float val)
	{
		if(isPlayer)
			DataLoggingEvents.S_AddTMEvent("duel","Player:Defence:" + val);
		else
			DataLoggingEvents.S_AddTMEvent("duel","Opponent:Defence:" + val);
	}

	public static void DuelPlayerDrawCard(bool isPlayer, string val)
	{
		if(isPlayer)
			DataLoggingEvents.S_AddTMEvent("duel","Player:DrawCard:" + val );
		else
			DataLoggingEvents.S_AddTMEvent("duel","Opponent:DrawCard:" + val );

	}

	public static void DuelPlayerPlayCard(bool isPlayer, string val)
	{
		if(isPlayer)
			DataLoggingEvents.S_AddTMEvent("duel","Player:PlayCard:" + val );
		else
			DataLoggingEvents.S_AddTMEvent("duel","Opponent:PlayCard:" + val );

	}

	public static void PurchaseChest(string chestId) 
	{
		DataLoggingEvents.S_AddTMEvent ("menu","BuyChest:" + chestId);
	}
	public static void SellCards(int gold){
		DataLoggingEvents.S_AddTMEvent("menu","SellCards:" + gold);
	}

	/// <summary>
	/// sendErrors is false here, so calls return at once.
	/// </summary>
	public static void SendError(string val)
	{
		if (!sendErrors)
			return;
	}

	public static void TutorialStartIntro() { DataLoggingEvents.S_AddTMEvent("menu","Tutorial:Intro:Start"); }
	/// <summary>
	/// Example: segment 2, phase 3 records "Tutorial:Intro:2-3".
	/// </summary>
	public static void TutorialIntroPhase(int segment, int phase) { DataLoggingEvents.S_AddTMEvent("menu","Tutorial:Intro:"+segment+"-"+phase); }

	public static void TutorialEnterMenu() { DataLoggingEvents.S_AddTMEvent("menu","Tutorial:Menu"); }

	/// <summary>
	/// Mission phases are filed under "duel", while mission completion is filed under "menu".
	/// </summary>
	public static void TutorialMissionPhase(int mission, int segment, int phase) { DataLoggingEvents.S_AddTMEvent("duel","Tutorial:Mission-"+mission+":"+segment+"-"+phase); }
	public static void TutorialCompleteMission(int mission) { DataLoggingEvents.S_AddTMEvent("menu","Tutorial:Mission-"+mission+":Complete"); }
	public static void TutorialEnd() { DataLoggingEvents.S_AddTMEvent("menu","Tutorial:End"); }

	public static void CardForgeEnter() { DataLoggingEvents.S_AddTMEvent("menu","CardForge:Enter"); }
	public static void CardForgeExit() { DataLoggingEvents.S_AddTMEvent("menu","CardForge:Exit"); }
	public static void CardForgeSelectCard(string cardId) { DataLoggingEvents.S_AddTMEvent("menu","CardForge:CardSelected:" + cardId); }
	public static void CardForgeDeselectCard(string cardId) { DataLoggingEvents.S_AddTMEvent("menu","CardForge:CardRemoved:" + cardId); }
	public static void CardForgeAugmentStart(float startTime) { DataLoggingEvents.S_AddTMEvent("menu","CardForge:AugmentStart:" + startTime); }
	/// <summary>
	/// Negative remaining time is clamped, so -0.4 is recorded as "CardForge:AugmentEnd:0".
	/// </summary>
	public static void CardForgeAugmentEnd(float timeLeft)
	{
		if (timeLeft < 0)
			timeLeft = 0;
		
		DataLoggingEvents.S_AddTMEvent("menu","CardForge:AugmentEnd:" + timeLeft); 
	}

	public static void CardForgeAugmentGainTime(float timeLeft) { DataLoggingEvents.S_AddTMEvent("menu","CardForge:AugmentGainTime:" + timeLeft); }

	/// <summary>
	/// The first call borrows GameAnalyticsInterface's array. After that the same list is enforced,
	/// and any unlisted name is logged as an error and refused.
	/// </summary>
	protected static bool CheckValidMenuPanel(string panel)
	{
		if (s_validMenuPanels == null)
			s_validMenuPanels = GameAnalyticsInterface.GetValidMenuPanels ();
		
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
