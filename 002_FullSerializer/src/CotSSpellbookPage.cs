/*
 * Holds one spellbook page's cards and builds their display objects only while the page is shown.
 * InitPage stores a copy of the cards with their counts and rebuilds at once if the page is
 * showing. ShowPage creates the card objects on show and destroys them on hide. InitCards spawns
 * them one per frame into the cardPos slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CotSSpellbookPage : MonoBehaviour
{
	public Transform[] cardPos;
	public GameObject cardDisplayPrefab;
	protected List<ChestItemController> cardControllers;
	protected CardBase[] cardsInPage;
	protected int[] cardsCount;
	protected CotSSDeckBuilding deckBuilding;

	protected bool showingPage = false;

	public CotSUICard GetCard(string cardId)
	{
		if (cardControllers == null || cardControllers.Count == 0)
			return null;
		CotSUICard cic;
		foreach (ChestItemController co in cardControllers)
		{
			cic = co.GetUICard();
			if (cic != null && cic.GetCard() != null && cic.GetCard().cardId == cardId)
				return cic;
		}
		return null;
	}

	public void InitPage(CardBase[] cards, int[] count, CotSSDeckBuilding deckBuilding = null)
	{
		if (cards == null)
			return;

		bool remove = false;
		// Unless an already empty page receives an empty array, a showing page is rebuilt; a
		// hidden page only stores the data until ShowPage(true).
		if (cardsInPage == null || cardsInPage.Length > 0 || cards.Length > 0)
		{
			remove = true && showingPage;
		}

		cardsInPage = new CardBase[cards.Length];
		cards.CopyTo(cardsInPage, 0);
		cardsCount = count;
		this.deckBuilding = deckBuilding;

		if (remove)
		{
			RemoveCards();
			StopAllCoroutines();
			StartCoroutine(InitCards());
		}
	}

	public void ShowPage(bool val)
	{
		// A repeated call with the same value does nothing, so existing card objects are not
		// rebuilt.
		if (showingPage == val)
			return;
		showingPage = val;

		if (!val)
		{
			RemoveCards();
		}
		else
		{
			StopAllCoroutines();
			StartCoroutine(InitCards());
		}
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}

	protected void RemoveCards()
	{
		// Stopping the spawner first keeps a half-built page from adding cards after the clear.
		StopAllCoroutines();
		if (cardControllers != null)
		{
			for (int i = 0; i < cardControllers.Count; i++)
			{
				cardControllers[i].RemoveCard();
				Destroy(cardControllers[i].gameObject);
			}
			cardControllers.Clear();
		}
	}

	protected IEnumerator InitCards()
	{
		if (cardControllers == null)
			cardControllers = new List<ChestItemController>();
		for (int i = 0; i < cardsInPage.Length; i++)
		{
			// Empty slots are skipped without waiting a frame.
			if (cardsInPage[i] == null)
				continue;
			
			//initialize on the next frame (to not lag during page change)
			yield return null;

			GameObject go = (GameObject)Instantiate(cardDisplayPrefab);
			go.SetActive(true);
			Transform goParent;
			// Slots beyond cardPos, or with no transform set, parent the card to the page itself.
			if (i < cardPos.Length && cardPos[i] != null)
				goParent = cardPos[i];
			else
				goParent = transform;
			go.transform.SetParent(goParent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			ChestItemController cic = go.GetComponent<ChestItemController>();
			cic.Init(cardsCount[i], cardsInPage[i], false);
			cardControllers.Add(cic);
			CotSUICard uiCard = cic.GetUICard();
			if (deckBuilding != null)
				deckBuilding.RegisterCard(uiCard);
			// Cards whose user card id is negative are shown glowing.
			if (uiCard.GetCard().GetUserCardId() < 0)
				uiCard.SetGlow(true, 4);
			yield return null;
		}
		yield return null;
	}
}
