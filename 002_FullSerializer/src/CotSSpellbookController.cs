/*
 * Builds a scrolling spellbook from the player's card inventory and sells spare cards.
 * InitCardList reads counts from PlayerMetaData, sorts the cards and spreads them over pages of
 * cardsPerPage slots, reusing page objects across rebuilds. It reruns when the inventory changes,
 * or on the next enable if the object was inactive. Vertical pans move the container target within
 * 0..maxOffsetY and CheckPan tracks the nearest page, while mostly horizontal pans and their
 * releases go to LevelSelectController. While the sell box is open it locks scrolling and blocks
 * panning, and confirming sells the extra cards at pricePerCard each.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures.TransformGestures;

public class CotSSpellbookController : MonoBehaviour
{
	public CotSSpellbookPage spellbookPagePrefabFirst;
	public CotSSpellbookPage spellbookPagePrefab;
	public TargetFollower spellbookContainerTF;
	public Transform spellbookContainerTFTarget;
	public Transform spellbookContainerParent;
	public GameObject bottomBuffer;
	public int cardsPerPage = 9;
	public float pageIntervalY = 8.7f;
	public float topBufferSize;
	public float scrollSensitivity = 1.2f;
	public AnimatorTriggerer sellBox;
	public UnityEngine.UI.Text sellboxDialogBox;
	public string sellboxDialog = "Sell spare \ncards for [x]G?";
	public SoundObject sellSparesSound;
	[SerializeField]
	protected bool showingSellBox = false;

	/// <summary>
	/// Owned count per card, filled alongside cardList; InitPage looks up each slot's count here.
	/// </summary>
	protected Dictionary<CardBase, int> cardDict;
	protected List<CardBase> cardList;
	protected int currPage;
	/// <summary>
	/// Pages by index; a page created at index i is placed pageIntervalY*i below the container
	/// origin, and pages are reused on later rebuilds.
	/// </summary>
	protected List<CotSSpellbookPage> spellbookPages;
	protected Vector3 currOffset = Vector3.zero;
	protected float maxOffsetY;
	/// <summary>
	/// Set once a pan is claimed as vertical, so later frames of the same gesture stay vertical
	/// even if they drift sideways; cleared on release.
	/// </summary>
	protected bool verticalPanning = false;
	/// <summary>
	/// Offset band around the current page; CheckPan recomputes the page only after currOffset.y
	/// leaves it.
	/// </summary>
	protected float panMinCheck;
	protected float panMaxCheck;
	protected int pricePerCard = 2;
	/// <summary>
	/// Gold that selling spares would give, computed in InitCardList; the sell box prompt is played
	/// only when this is above zero.
	/// </summary>
	protected int potentialSellPrice;
	/// <summary>
	/// Set when the inventory changes while the component is inactive, so that OnEnable rebuilds
	/// then.
	/// </summary>
	protected bool doCardInit;

	public void OnPan(Vector3 delta)
	{
		if (!CanPanSpellbook())
			return;
		if (!LevelSelectController.CanInput())
		{
			LevelSelectController.S_OnPan(delta);
			return;
		}
		// A pan not yet claimed and not mostly vertical goes to the level select; a tie (|y| equal
		// to |x|) counts as horizontal.
		if (!verticalPanning && Mathf.Abs(delta.y) <= Mathf.Abs(delta.x))
		{
			LevelSelectController.S_OnPan(delta);
			return;
		}

		LevelSelectController.LockScrolling(true);
		verticalPanning = true;
		// Clamped to 0..maxOffsetY: at 15 with maxOffsetY 17.4, a delta of 3 at sensitivity 1.2
		// gives 18.6, which becomes 17.4.
		currOffset.y = Mathf.Max(0, Mathf.Min(maxOffsetY, currOffset.y + delta.y * scrollSensitivity));
		spellbookContainerTFTarget.transform.localPosition = currOffset;
		CheckPan();
	}

	public void OnRelease()
	{
		if (!CanPanSpellbook())
			return;
		if (!verticalPanning)
		{
			LevelSelectController.S_OnRelease();
			return;
		}

		LevelSelectController.LockScrolling(false);
		verticalPanning = false;
	}

	public virtual bool CanPanSpellbook()
	{
		return !showingSellBox;
	}

	public virtual void ExtraCardsShowSellBox()
	{
		if (sellBox == null || verticalPanning || !LevelSelectController.CanInput())
			return;

		LevelSelectController.LockScrolling(true);
		sellBox.SetBool("Selling", true);
		showingSellBox = true;
		if (sellboxDialogBox != null)
			sellboxDialogBox.text = sellboxDialog.Replace("[x]", potentialSellPrice.ToString());
	}

	public void ExtraCardsTrySell()
	{
		if (!showingSellBox)
			return;

		DoSellExtraCards();
		if (sellBox != null)
		{
			sellBox.BoolPlayFalse(string.Empty);
			sellBox.TriggerStart();
		}

		ExtraCardsCloseSell();
	}

	public virtual void ExtraCardsCloseSell()
	{
		showingSellBox = false;
		LevelSelectController.LockScrolling(false);
		if (sellBox == null)
			return;
		sellBox.SetBool("Selling", false);
	}

	void OnDestroy()
	{
		DoOnDestroy();
	}

	void OnEnable()
	{
		// Replays the sell prompt when spares remain, and drops any open-box state left from
		// before the disable.
		if (sellBox != null && potentialSellPrice > 0)
			sellBox.BoolPlayTrue(string.Empty);

		showingSellBox = false;

		if (doCardInit)
			StartCoroutine(InitCardList());
	}

	void Awake()
	{
		// Page 0 falls back to the general page prefab when no separate first-page prefab is set.
		if (spellbookPagePrefabFirst == null)
			spellbookPagePrefabFirst = spellbookPagePrefab;

		// Registered here and removed in DoOnDestroy, so inventory changes are seen even while the
		// component is inactive.
		PlayerMetaData.AddOnInventoryUpdate(OnInventoryUpdate);
	}

	// Use this for initialization
	void Start()
	{
		StartInit();
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	#region Start inits (virtual)
	protected virtual void DoOnDestroy()
	{
		PlayerMetaData.RemoveOnInventoryUpdate(OnInventoryUpdate);
	}

	protected virtual void StartInit()
	{
		if (spellbookContainerParent == null && spellbookContainerTF != null)
			spellbookContainerParent = spellbookContainerTF.transform;

		// The templates are hidden; InitPage sets each clone it creates active.
		if (spellbookPagePrefab != null)
			spellbookPagePrefab.gameObject.SetActive(false);
		if (spellbookPagePrefabFirst != null)
			spellbookPagePrefabFirst.gameObject.SetActive(false);

		//initialize the card list
		StartCoroutine(InitCardList());

		TransformGesture tg = GetComponent<TransformGesture>();
		if (tg != null)
			tg.StateChanged += new System.EventHandler<TouchScript.Gestures.GestureStateChangeEventArgs>(OnPan);
		TouchScript.Gestures.ReleaseGesture rg = GetComponent<TouchScript.Gestures.ReleaseGesture>();
		if (rg != null)
			rg.Released += new System.EventHandler<System.EventArgs>(OnRelease);
	}

	protected virtual IEnumerator InitCardList()
	{
		//init the card list

		Dictionary<PlayerMetaData.InventoryCardData, int> cardData = PlayerMetaData.GetCardCountIcd();
		// With no inventory data the previous list and pages stay as they are.
		if (cardData == null)
			yield break;

		if (cardDict == null)
			cardDict = new Dictionary<CardBase, int>();
		cardDict.Clear();
		if (cardList == null)
			cardList = new List<CardBase>();
		cardList.Clear();
		potentialSellPrice = 0;

		foreach (KeyValuePair<PlayerMetaData.InventoryCardData, int> kv in cardData)
		{
			// Zero counts and cards CardDeck cannot resolve are left out of both collections.
			if (kv.Value <= 0)
				continue;
			CardBase cb = CardDeck.GetCard(kv.Key);
			if (cb == null)
				continue;
			cardList.Add(cb);
			cardDict.Add(cb, kv.Value);

			// Every copy beyond the first is a spare: a count of 3 adds (3-1)*2 = 4 gold.
			potentialSellPrice += Mathf.Max(0, kv.Value - 1) * pricePerCard;
		}

		//sort card list by cost (min at bottom)
		cardList.Sort(delegate(CardBase x, CardBase y)
			{
				// Orders by ascending cost, then element, then type, then highest stat, then
				// aggregate base stat.
				if (x == null && y == null) return 0;
				if (x.cost > y.cost)
					return 1;
				if (x.cost < y.cost)
					return -1;
				{
					if (x.element != y.element)
						return x.element.CompareTo(y.element);
					if (x.type != y.type)
						return x.type.CompareTo(y.type);

					//prefer higher stats
					if (x.GetStat(CardBase.STAT.HIGHESTSTAT) != y.GetStat(CardBase.STAT.HIGHESTSTAT))
					{
						int a = x.GetStat(CardBase.STAT.HIGHESTSTAT);
						return a.CompareTo(y.GetStat(CardBase.STAT.HIGHESTSTAT));
					}
					else
						return x.GetStat(CardBase.STAT.AGGREGATEBASE).CompareTo(y.GetStat(CardBase.STAT.AGGREGATEBASE));
				}
			});

		if (spellbookPages == null)
			spellbookPages = new List<CotSSpellbookPage>();
		// Always at least two pages: 20 cards at 9 per page gives ceil(2.22) = 3, while 5 cards
		// gives 1, which is raised to 2.
		int pageTotal = Mathf.CeilToInt((float)cardList.Count / (float)cardsPerPage);
		if (pageTotal < 2)
			pageTotal = 2;
		bool showPage = false;

		//initialize pages
		//page 0 is first page
		for (int i = 0; i < pageTotal; i++)
		{
			//only show pages next to the current page
			if (i >= currPage - 1 && i <= currPage + 1)
				showPage = true;
			else
				showPage = false;

			// Only pages within one of currPage create card objects; the others get their data but
			// stay hidden.
			CotSSpellbookPage cotssp = InitPage(i, showPage);
			// InitPage returns the existing page for index i, so a page is appended only when the
			// list is still shorter.
			if (spellbookPages.Count < i + 1)
				spellbookPages.Add(cotssp);

			//after the first 2 pages, yield a frame per page
			if (i > 1)
				yield return null;
		}

		//to avoid needing to continually destroy and recreate spellbook pages,
		//clear any remaining pages (if any) beyond the final page number
		if (spellbookPages.Count > pageTotal)
		{
			for (int i = spellbookPages.Count - 1; i >= pageTotal; i--)
			{
				Destroy(spellbookPages[i].gameObject);
				spellbookPages.RemoveAt(i);
			}
		}

		// Scroll limit reaches the last page: with topBufferSize 0 and three pages it is 8.7*2 =
		// 17.4.
		maxOffsetY = topBufferSize + pageIntervalY * (pageTotal - 1);
		if (bottomBuffer != null)
			bottomBuffer.transform.localPosition = Vector3.down * (pageIntervalY * (pageTotal - 1));

		panMinCheck = (currPage - 0.5f) * pageIntervalY;
		panMaxCheck = (currPage + 0.5f) * pageIntervalY;

		if (sellBox != null && potentialSellPrice > 0)
			sellBox.BoolPlayTrue(string.Empty);

		// Cleared only after a complete run; OnInventoryUpdate stops a running rebuild before it
		// starts another.
		doCardInit = false;
		yield return null;
	}
	protected virtual CotSSpellbookPage InitPage(int pageNum, bool showPage)
	{
		if (spellbookPagePrefab == null)
			return null;

		GameObject toInstantiate = spellbookPagePrefab.gameObject;
		if (pageNum == 0)
			toInstantiate = spellbookPagePrefabFirst.gameObject;

		GameObject newPage;
		// An existing page at this index keeps its object and position, and only its contents are
		// replaced.
		if (spellbookPages != null && spellbookPages.Count > pageNum
			&& spellbookPages[pageNum] != null)
		{
			newPage = spellbookPages[pageNum].gameObject;
		}
		else
		{
			newPage = Instantiate(toInstantiate);
			newPage.transform.SetParent(spellbookContainerParent);
			newPage.transform.localPosition = Vector3.down * pageIntervalY * pageNum;
			newPage.transform.localScale = Vector3.one;
			newPage.SetActive(true);
		}
		CotSSpellbookPage cotssp = newPage.GetComponent<CotSSpellbookPage>();
		if (cotssp == null)
			return cotssp;

		CardBase[] cards = new CardBase[cardsPerPage];
		int[] counts = new int[cardsPerPage];

		//delegate card list items to pages
		int listIndex = 0;
		int val = 0;
		for (int i = 0; i < cardsPerPage; i++)
		{
			// Page n holds list entries from n*cardsPerPage: page 1 at 9 per page takes entries
			// 9..17, and slots past the end get null with count 0.
			listIndex = i + pageNum * cardsPerPage;
			if (listIndex < cardList.Count)
				cards[i] = cardList[listIndex];
			else
				cards[i] = null;

			if (cards[i] != null && cardDict.TryGetValue(cards[i], out val))
				counts[i] = val;
			else
				counts[i] = 0;
		}

		cotssp.InitPage(cards, counts, null);
		cotssp.ShowPage(showPage);

		return cotssp;
	}

	#endregion

	protected void CheckPan()
	{
		// Nothing changes while the offset stays inside the current page's band.
		if (currOffset.y > panMinCheck && currOffset.y < panMaxCheck)
			return;

		int prev = currPage;
		// Rounds to the nearest page: with topBufferSize 0 and offset 13.5, 13.5/8.7 floors to 1
		// and the remainder 4.8 is at least 4.35, so the page becomes 2.
		float yRel = currOffset.y - topBufferSize;
		currPage = Mathf.FloorToInt(yRel / pageIntervalY);
		if (yRel % pageIntervalY >= pageIntervalY * 0.5f)
			currPage++;

		if (currPage == prev)
			return;

		panMinCheck = (currPage - 0.5f) * pageIntervalY + topBufferSize;
		panMaxCheck = (currPage + 0.5f) * pageIntervalY + topBufferSize;

		// Every page is told to show; ShowPage returns at once for pages already showing.
		for (int i = 0; i < spellbookPages.Count; i++)
		{
			spellbookPages[i].ShowPage(true);
		}
	}

	protected void OnPan(object sender, System.EventArgs e)
	{
		TransformGesture g = sender as TransformGesture;
		OnPan(g.LocalDeltaPosition);
	}

	protected void OnRelease(object sender, System.EventArgs e)
	{
		OnRelease();
	}

	protected void OnInventoryUpdate()
	{
		if (Debug.isDebugBuild)
			Debug.Log("Spellbook on inventory update");
		// Stops a rebuild in progress so two runs never fill the same lists together.
		StopAllCoroutines();
		if (isActiveAndEnabled)
			StartCoroutine(InitCardList());
		else
			doCardInit = true;
	}
	protected void DoSellExtraCards()
	{
		// Each entry is sold at pricePerCard, so five entries give 10 gold; both the removal and
		// the gold grant go through DataLogging.
		int[] sellItems = PlayerMetaData.GetExtraCardsArr();
		if (sellItems == null || sellItems.Length == 0)
			return;
		int sellTotal = 0;
		sellTotal = pricePerCard * sellItems.Length;
		DataLogging.S_InventoryRemove(sellItems, null);
		DataLogging.S_GoldAdd(sellTotal, DoneAddGold);
	}

	protected void DoneAddGold(int result)
	{
		// Zero means success; any other result is sent back to S_GoldAdd as the amount, with this
		// method as the callback again.
		if (result == 0)
		{
			ChestShopController.UpdateGold();
			SoundManager.PlayAudio(sellSparesSound, false);
		}
		else
			DataLogging.S_GoldAdd(result, DoneAddGold);
	}

	/// <summary>
	/// Searches the pages in order and returns the first UI card with this id, or null.
	/// </summary>
	protected CotSUICard GetUICard(string cardId)
	{
		if (spellbookPages == null)
			return null;
		CotSUICard cuic;
		foreach (CotSSpellbookPage cssp in spellbookPages)
		{
			if (cssp != null)
			{
				cuic = cssp.GetCard(cardId);
				if (cuic != null)
					return cuic;
			}
		}
		return null;
	}
}
