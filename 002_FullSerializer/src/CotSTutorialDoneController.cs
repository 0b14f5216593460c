/*
 * Runs the post-tutorial login chain, in which each server callback starts the next request and
 * moves the fill bar forward. If the tutorial mission value is 4 or less, Start returns to the
 * tutorial menu instead. Otherwise the chain checks the inventory and tops up cards, then fetches,
 * creates or replaces the deck, then fetches chest info, the current season, the player's
 * leaderboard data and the rank map, in that order. The retry steps share the retries counter,
 * which is reset to retryTimes before most steps; once it runs out, the chain moves on anyway.
 * OnDoneSetup marks the tutorial finished, writes a per-username PlayerPrefs flag and loads
 * MainMenu.
 */
using UnityEngine;

public class CotSTutorialDoneController : MonoBehaviour
{
	/// <summary>
	/// Appended to the username to form the PlayerPrefs key written in OnDoneSetup.
	/// </summary>
	public const string tutorialEndPPPost = "_tutorialEnd";

	public FillBar fillBar;

	/// <summary>
	/// One counter is shared by whichever step is currently retrying; retryTimes is the value it is
	/// restored to.
	/// </summary>
	protected int retries = 3;
	protected int retryTimes = 3;

	/// <summary>
	/// Ensures the avatar id is set at most once, even if DoneGetDeck succeeds more than once.
	/// </summary>
	protected bool doSetDeckAvatar = true;

	protected void GetInventoryCB(int ret)
	{
		// The ret argument is ignored. Starting from retries 3, DoneAddCard lowers it to 2, 1, 0
		// and then -1, so at most four add requests are sent before the deck is fetched anyway.
		if (PlayerMetaData.GetUniqueCardsNum() < 8 && retries >= 0)
		{
			DebugPlayerUI.AddSystemText("Adding default cards");

			System.Collections.Generic.List<string> cards = new System.Collections.Generic.List<string>(CotSTutorialPanel.GetCards());
			// Falls back to the default deck when the tutorial panel holds no cards.
			if (cards.Count <= 0)
			{
				cards.AddRange(PlayerMetaData.GetDefaultDeck());
			}

			DataLogging.S_AddCardToInventory(cards.ToArray(), DoneAddCard);
		}
		else
		{
			DebugPlayerUI.AddSystemText("Retrieving player deck");

			DataLogging.S_GetDecks(DoneGetDeck);
		}
		SetFillbar(0.4f);
	}

	protected void DoneAddCard(int ret)
	{
		// Goes through the inventory check again so the deck is fetched only once the card count
		// is met, or once the retries run out.
		if (ret != 0)
		{
			DebugPlayerUI.AddSystemText("Failed to add cards. Retries left " + retries);
		}
		// Every attempt is counted, whether or not it succeeded.
		retries--;
		GetInventoryCB(0);
		SetFillbar(0.45f);

		// The panel cards are cleared only after GetInventoryCB has already read them for any
		// further add request.
		CotSTutorialPanel.RemoveCards();
	}

	protected void DoneGetDeck(int ret)
	{
		// ret 1 creates a deck and ret 2 replaces the current one, both from the first eight
		// inventory cards; any other nonzero value issues no request, so the chain stops there.
		if (ret == 0)
		{
			SetFillbar(0.6f);

			DebugPlayerUI.AddSystemText("Retrieving chest data");

			retries = retryTimes;
			// Multicast delegate: UpdateChestsData stores the data first, then DoneGetShopData
			// continues the chain.
			DataLogging.DelegateChestDataRetArr del = CotSChestData.UpdateChestsData;
			del += DoneGetShopData;
			DataLogging.S_DoGetChestsInfo(del);
			SetFillbar(0.7f);

			retries = retryTimes;

			if (doSetDeckAvatar)
			{
				PlayerMetaData.SetCurrAvatarId(CotSTutorialPanel.GetAvatarId());
				doSetDeckAvatar = false;
			}
		}
		else if (ret == 1)
		{
			DebugPlayerUI.AddSystemText("No deck found. Creating deck with default cards");

			PlayerMetaData.InventoryCardData[] icds = PlayerMetaData.GetInventoryCardData(8);
			int[] userCards = new int[8];
			for (int i = 0; i < userCards.Length; i++)
			{
				userCards[i] = icds[i].userCardId;
			}

			// Passing GetInventoryCB as the callback re-runs the card check and fetches the deck
			// again, so the new deck comes back through DoneGetDeck.
			DataLogging.S_CreateDeck(userCards, GetInventoryCB);
			SetFillbar(0.5f);
		}
		else if (ret == 2)
		{
			DebugPlayerUI.AddSystemText("Wrong deck length. Replacing deck with default cards");

			PlayerMetaData.InventoryCardData[] icds = PlayerMetaData.GetInventoryCardData(8);
			int[] userCards = new int[8];
			for (int i = 0; i < userCards.Length; i++)
			{
				userCards[i] = icds[i].userCardId;
			}

			DataLogging.S_UpdateDeck (PlayerMetaData.GetDeckInfo().deckId, userCards, GetInventoryCB);
			SetFillbar(0.5f);
		}
	}

	protected void DoneGetShopData(DataLogging.ChestDataRet[] data)
	{
		// With retries at 3, a failure re-requests at 2, 1 and 0; at -1 the chain continues to the
		// season step without chest data.
		if (data == null)
		{
			DebugPlayerUI.AddSystemText("Failed to retrieve chest data. Retries left " + retries);
			
			retries--;
			if (retries >= 0)
			{
				DataLogging.DelegateChestDataRetArr del = CotSChestData.UpdateChestsData;
				del += DoneGetShopData;
				DataLogging.S_DoGetChestsInfo(del);
				return;
			}
		}

		DebugPlayerUI.AddSystemText("Retrieving season data");
		
		retries = retryTimes;
		DataLogging.S_DoGetSeasonCurr(DoneGetSeasonData);
		SetFillbar(0.8f);
	}

	protected void DoneGetSeasonData(int param)
	{
		if (param != 0)
		{
			DebugPlayerUI.AddSystemText("Failed to retrieve season data. Retries left " + retries);
			
			retries--;
			if (retries >= 0)
			{
				DataLogging.S_DoGetSeasonCurr(DoneGetSeasonData);
				return;
			}
		}

		DebugPlayerUI.AddSystemText("Retrieving player season data");
		
		retries = retryTimes;
		DataLogging.S_DoGetPlayerLeaderboardData(PlayerMetaData.GetPlayerId(), DoneGetPlayerLBD);
		SetFillbar(0.85f);
	}

	protected void DoneGetPlayerLBD(DataLogging.GetLeaderboardData param)
	{
		if (param == null)
		{
			DebugPlayerUI.AddSystemText("Failed to retrieve player season data. Retries left " + retries);
			
			retries--;
			if (retries >= 0)
			{
				DataLogging.S_DoGetPlayerLeaderboardData(PlayerMetaData.GetPlayerId(), DoneGetPlayerLBD);
				return;
			}
		}

		Leaderboard.S_SetPlayerLeaderboardData(param);

		retries = retryTimes;
		SetFillbar(0.9f);

		DebugPlayerUI.AddSystemText("Retrieving rank data");
		DataLogging.S_GetRankMedalMap(DoneGetRankData);
	}

	protected void DoneGetRankData(int param)
	{
		if (param != 0)
		{
			DebugPlayerUI.AddSystemText("Failed to retrieve rank data. Retries left " + retries);
			
			retries--;
			if (retries >= 0)
			{
				DataLogging.S_GetRankMedalMap(DoneGetRankData);
				return;
			}
		}

		CotSSeasonRewardController.CheckSeasonReward();

		DebugPlayerUI.AddSystemText("Done login process");
		
		OnDoneSetup();
	}

	protected void Start()
	{
		Debug.Log ("PlayerMetaData.GetUsername() " + PlayerMetaData.GetUsername());

		// The chain does not start, and the scene goes back to the tutorial menu.
		if (CotSTutorialPanel.GetTutorialMission() <= 4)
		{
			SceneLoader.LoadScene("TutorialMenu", true);
			return;
		}

		DebugPlayerUI.AddSystemText("Retrieving Inventory");

		DataLogging.S_GetInventory(GetInventoryCB);
		SetFillbar(0.1f);

		CotSWinChestSceneController.s_nextScene = "MainMenu";
	}

	protected void Update()
	{
	
	}

	protected void SetFillbar(float frac)
	{
		if (fillBar == null)
		{
			return;
		}
		fillBar.SetFillBarFrac(frac);
	}

	protected void OnDoneSetup()
	{
		TrialManagerAnalyticsInterface.TutorialEnd();

		CotSTutorialPanel.SetTutorialPhaseFinished();
		
		CotSLoginInit.tutorialMode = false;

		Debug.Log("PlayerMetaData.GetUsername() " + PlayerMetaData.GetUsername());

		// Stores 1 under the username followed by "_tutorialEnd".
		PlayerPrefs.SetInt(PlayerMetaData.GetUsername() + tutorialEndPPPost, 1);

		SceneLoader.LoadScene("MainMenu", true);
	}
}
