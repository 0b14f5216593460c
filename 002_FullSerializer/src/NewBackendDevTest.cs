/*
 * Runs a chain of backend calls at start-up. It loads the card id map, then logs in or creates the
 * user, then fetches the inventory and tops it up from the default deck, then fetches the deck and
 * creates or updates it. Each step passes the next one as the callback to a DataLogging call, so
 * the chain, not Start, fixes the order.
 */
using UnityEngine;

public class NewBackendDevTest : MonoBehaviour {
	private const int DeckCardNum = 8;

	protected string external_id = "dev_test4";
	protected string uname = "dev_uname4";
	protected string email = "dev_email4";

	public void GetCardMap() {
		DataLogging.S_InitCardIdMapper(CardIdMapperCB);
	}

	protected void CardIdMapperCB(int ret) {
		OnTryLogin();
	}

	protected void OnTryLogin() {
		DataLogging.S_InitPlayerData(external_id, TryLoginResult, true);
	}
	
	protected void TryLoginResult(int ret) {
		if (ret == 0) {
			DataLogging.S_GetInventory(GetInventoryCB);
		} else {
			// Any nonzero login result leads to account creation.
			DataLogging.S_CreateUser(external_id, "android", uname, email, LoginCreateUserCB);
		}
	}

	protected void LoginCreateUserCB(int ret) {
		DataLogging.S_GetInventory(GetInventoryCB);
		Debug.Log ("Create user cb " + ret);
		Debug.Log ("Getting inventory");
	}

	protected void GetInventoryCB(int ret) {
		// The chain loops back here through DoneAddCard until DeckCardNum unique cards are owned.
		// After a deck is created or updated it returns here again.
		if (PlayerMetaData.GetUniqueCardsNum() < DeckCardNum) {
			DataLogging.S_AddCardToInventory(PlayerMetaData.GetDefaultDeck(), DoneAddCard);
		} else {
			DataLogging.S_GetDecks(DoneGetDeck);
		}
	}

	protected void DoneAddCard(int ret) {
		GetInventoryCB(0);
	}

	protected void DoneGetDeck(int ret) {
		if (ret == 0) {
			Debug.Log ("Done!");
			DataLogging.S_GetRankMedalMap(null);
		} else if (ret == 1) {
			// Create deck
			PlayerMetaData.InventoryCardData[] cards = PlayerMetaData.GetInventoryCardData(DeckCardNum);
			int[] cardIds = new int[DeckCardNum];
			for(int i=0; i<cardIds.Length; i++) {
				cardIds[i] = cards[i].userCardId;
			}
			DataLogging.S_CreateDeck(cardIds, GetInventoryCB);
		} else if (ret == 2) {
			// Update deck
			PlayerMetaData.InventoryCardData[] cards = PlayerMetaData.GetInventoryCardData(DeckCardNum);
			int[] cardIds = new int[DeckCardNum];
			for(int i=0; i<cardIds.Length; i++) {
				cardIds[i] = cards[i].userCardId;
			}
			DataLogging.S_UpdateDeck(PlayerMetaData.GetDeckInfo().deckId, cardIds, GetInventoryCB);
		}
	}

	void Start () {
		GetCardMap();
	}
	
	// Update is called once per frame
	void Update () {
	}
}
