/*
 * Builds a paged spellbook from the base and unlocked card lists and shows one page at a time in a
 * fixed grid of slots. Start merges, filters and sorts the cards, splits them into pages by
 * element with room for type titles, then places the first page and wires up the buttons. Page
 * flips run in phases: FlipToOffset starts the scroll-out animation, and AnimCB, called when each
 * animation ends, redraws the slots and then returns to READY. Tapping a card in READY zooms it,
 * and tapping the faded background puts it back in its slot; currPhase blocks taps while a flip or
 * zoom is in progress.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SpellbookController : MonoBehaviour {
	/// <summary>
	/// READY accepts taps, SCROLLOUT and SCROLLIN are the two halves of a page flip, and ZOOMING
	/// means one card is enlarged.
	/// </summary>
	public enum FLIPPHASE
	{
		READY,
		SCROLLOUT,
		SCROLLIN,
		ZOOMING
	}


	public int currOffset;

	/// <summary>
	/// IsAddCard(CardBase) counts a card as extra when its id is not in this array, so cards listed
	/// only here are dimmed, or hidden when hideUnearned is set, until earned.
	/// </summary>
	public CardBase[] cardList;//original cards
	public CardBase[] addCards; //extra cards unlocked

	public GameObject cardPrefab;

	public AnimEventController cardsScrolling;
	public AnimEventController greyFade;
	public AnimEventController leftBtn;
	public AnimEventController rightBtn;

	/// <summary>
	/// Grid slots in row-major order, maxColumns per row; must hold at least pageCardInterval
	/// entries, since every slot index up to that count is read.
	/// </summary>
	public Transform[] cardPos;

	/// <summary>
	/// Optional glow per slot, matched to cardPos by index and hidden when that slot's card is
	/// zoomed.
	/// </summary>
	public Transform[] cardGlow;
	public Transform zoomPos;
	public Transform zoomGlow;

	public TouchscriptButton backBtn;
	public TouchscriptButton fadeBGBtn;

	public Transform zoomPrevPos;

	public Text chargeText;

	public GameObject unlockText;

	public Text cardDescText;
	public Text elementText;
	/// <summary>
	/// Section titles indexed by grid row, not by column; a title takes up its own row of slots.
	/// </summary>
	public Text[] cardTypeTexts;


	protected CardGOController zoomedCard;
    /// <summary>
    /// Merged, filtered and sorted cards; its null handling matters for DivideCardsToPages, which
    /// skips nulls.
    /// </summary>
    protected List<CardBase> cardListReal;
    /// <summary>
    /// Card objects now placed in the slots, matched to cardPos by index; a zoomed card's entry
    /// stays null until it is put back.
    /// </summary>
    protected CardGOController[] currCards;

	protected FLIPPHASE currPhase = FLIPPHASE.READY;

	protected int cardNum;

	/// <summary>
	/// True from FlipToOffset until the scroll-out animation ends, so a second flip in that window
	/// redraws the slots at once.
	/// </summary>
	protected bool flipping = false;

	/// <summary>
	/// Built once; DivideCardsToPages returns early when it is already set.
	/// </summary>
	protected CardBase[][] cardsPerPage = null;
	protected int currPage = 0;

	public int pageCardInterval = 6;
	public int maxColumns = 3;
    public int maxRows = 4;

    public bool hideUnearned = true;

	public void ReturnToMain () {
		SceneLoader.LoadScene ("ChooseGame", true, 0f);		
	}

	/// <summary>
	/// TriggerStart runs even on page 0. After the flip, currPage is already the new page, so
	/// TriggerEnd runs when page 0 has been reached.
	/// </summary>
	public void FlipLeft () {
		if (leftBtn != null)
        {
            leftBtn.TriggerStart();
        }

		if (currPage == 0)
			return;

		FlipToOffset(currPage-1);
        if (leftBtn)
        {
            if (currPage <= 0)
            {
                leftBtn.TriggerEnd();
            }
        }
	}

	public void FlipRight () {
		if (rightBtn != null)
        {
            rightBtn.TriggerStart();
        }

        // Flipping past the last page does nothing. The check after FlipToOffset ends the button
        // animation once the last page is showing.
        if (currPage+1 >= cardsPerPage.Length)
            return;

		FlipToOffset(currPage+1);
        if (rightBtn)
        {
            if (currPage+1 >= cardsPerPage.Length)
            {
                rightBtn.TriggerEnd();
            }
        }
	}

	/// <summary>
	/// Only switches the phase and starts the animation. The slots are redrawn in AnimCB when
	/// scroll-out ends.
	/// </summary>
	public void FlipToOffset(int val) {
		if (currPage == val)
			return;

		// The previous flip has not redrawn yet, so the old target page is drawn now, before
		// currPage changes.
		if (flipping) { //put current cards on their new positions
			UpdateCardsDisplayed();
		}

		flipping = true;

		currPage = val;

		currPhase = FLIPPHASE.SCROLLOUT;
		if (cardsScrolling != null) {
			cardsScrolling.TriggerStart();
		}

	}

	/// <summary>
	/// Registered in Start as the scrolling animation's end callback. It runs once after
	/// scroll-out, which swaps in the new page and plays scroll-in, and once after scroll-in, which
	/// makes the book ready again.
	/// </summary>
	public void AnimCB() {
		if (currPhase == FLIPPHASE.SCROLLOUT) {
			UpdateCardsDisplayed();

			currPhase = FLIPPHASE.SCROLLIN;

			if (cardsScrolling != null) {
				cardsScrolling.TriggerEnd();
			}

			flipping = false;
		}
		else if (currPhase == FLIPPHASE.SCROLLIN) {
			currPhase = FLIPPHASE.READY;

			CheckButtons();
		}
	}

	// Use this for initialization
	void Start () {
		if (cardsScrolling != null) {
			cardsScrolling.AddOnEndCB (AnimCB);
		}

		// The cards must be paged before the first draw and before CheckButtons, because both read
		// cardsPerPage.
		InitCards();
		UpdateCardsDisplayed();

		CheckButtons();

		TouchscriptButton btn;
		if (leftBtn != null) {
			btn = leftBtn.GetComponent<TouchscriptButton>();
			if (btn != null) {
				btn.AddOnTap (FlipLeft);
			}
		}

		if (rightBtn != null) {
			btn = rightBtn.GetComponent<TouchscriptButton>();
			if (btn != null) {
				btn.AddOnTap (FlipRight);
			}
		}

		if (backBtn != null) {
			backBtn.AddOnTap (ReturnToMain);
		}

		if (fadeBGBtn != null) {
			fadeBGBtn.AddOnTap (ResetZoomedCard);
		}
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// Ignored unless READY, so a card can't zoom during a flip or while another card is zoomed.
	/// </summary>
	protected void OnTapCard(CardGOController card) {
		if (currPhase != FLIPPHASE.READY) {
			return;
		}

		currPhase = FLIPPHASE.ZOOMING;

		int i;
		// Frees the tapped card's slot and remembers it in zoomPrevPos so ResetZoomedCard can put
		// the card back.
		for (i = 0; i < currCards.Length; i++) {
			if (currCards [i] == card) {
				zoomPrevPos = cardPos [i];
				cardPos [i].gameObject.SetActive (false);
				currCards [i] = null;
				if (cardGlow != null && cardGlow.Length > i) {
					cardGlow [i].gameObject.SetActive (false);
				}
			}
		}

		zoomedCard = card;

		// Reparenting to the zoom target's parent lets the TargetFollower move the card there from
		// where it is.
		card.transform.SetParent (zoomPos.parent);

		TargetFollower tf = card.GetComponent<TargetFollower>();
		if (tf == null) {
			tf = card.gameObject.AddComponent<TargetFollower> ();
			tf.lerpSpeed = 5;
			tf.followY = true;
		}
		tf.target = zoomPos.gameObject;
		tf.StartFollowing();

		if (zoomGlow != null) {
			zoomGlow.gameObject.SetActive(true);
			zoomGlow.SetParent (card.transform);
			zoomGlow.localEulerAngles = zoomGlow.localPosition = Vector3.zero;
			zoomGlow.localScale = Vector3.one;
		}

		if (greyFade != null) {
			greyFade.BoolPlayTrue ("Fade");
		}

		if (leftBtn != null) {
			leftBtn.gameObject.SetActive (false);
		}
		if (rightBtn != null) {
			rightBtn.gameObject.SetActive (false);
		}

		if (unlockText != null) {
			// The unlock hint shows only for a card in addCards that the player has not earned.
			// The description below uses the same test.
			if (!IsAddCard (zoomedCard.GetCard ().cardId) || PlayerMetaData.CheckHasEarnedCard (zoomedCard.GetCard ().cardId)) {
				unlockText.SetActive (false);
			} else {
				unlockText.SetActive (true);
			}
		}

		if (!IsAddCard (zoomedCard.GetCard ().cardId) || PlayerMetaData.CheckHasEarnedCard (zoomedCard.GetCard ().cardId)) {
			cardDescText.text = card.GetCard ().spellbookDesc;
		} else {
			cardDescText.text = "Unlock cards by winning matches";
		}
	}

	/// <summary>
	/// Runs only in ZOOMING. The background fade is undone even if there is no zoomed card.
	/// </summary>
	protected void ResetZoomedCard() {
		if (currPhase != FLIPPHASE.ZOOMING) {
			return;
		}
		currPhase = FLIPPHASE.READY;

		if (greyFade != null) {
			greyFade.BoolPlayFalse ("Fade");
		}

		if (zoomedCard == null) {
			return;
		}

		TargetFollower tf = zoomedCard.GetComponent<TargetFollower>();
		tf.target = zoomPrevPos.gameObject;
		zoomedCard.transform.SetParent(zoomPrevPos);
		tf.StartFollowing();

		CheckButtons();

		zoomPrevPos.gameObject.SetActive (true);
		// Puts the card back in the currCards entry of the slot it came from, so the next page
		// redraw discards it with the others.
		for (int i = 0; i < cardPos.Length; i++) {
			if (cardPos [i] == zoomPrevPos) {
				currCards [i] = zoomedCard;
			}
		}
		zoomedCard.SetOnBoard (false);
	}

	protected void InitCards() {
		// Debug lists, when present, replace both configured lists.
		CardBase[] debugCardList = DebugPlayerUI.GetDebugCards ();
        if(debugCardList != null)
        {
            cardList = debugCardList;
        }

		CardBase[] debugAddCardList = DebugPlayerUI.GetAddCards();
		if(debugAddCardList != null)
		{
            addCards = debugAddCardList;
		}

        cardListReal = new List<CardBase>(cardList);
        cardListReal.AddRange(addCards);

        List<CardBase> cardListRealTemp = new List<CardBase>();
        CardBase prevCard = null;
        // A card equal to the one before it is skipped at once. Any other repeat is caught by
        // Contains, so each card appears once.
        for(int i =0;i < cardListReal.Count;++i)
        {
            if(prevCard == cardListReal[i])
            {
                continue;
            }
            prevCard = cardListReal[i];
            // With hideUnearned set, cards that are not in cardList and not yet earned never reach
            // the pages.
            if (hideUnearned && IsAddCard(prevCard) && !PlayerMetaData.CheckHasEarnedCard(prevCard.cardId))
            {
                continue;
            }
            if (!cardListRealTemp.Contains(prevCard))
            {
                cardListRealTemp.Add(prevCard);
            }
        }
        cardListReal.Clear();
        cardListReal = cardListRealTemp;
        // Sort order is element, then type, then cost, then highest stat, then aggregate base
        // stat. This keeps each element and type in one run, which the paging and title logic
        // depend on.
        cardListReal.Sort(delegate(CardBase x, CardBase y) {
            // Null entries sort after all cards, and two nulls compare equal.
            if(x == null && y == null)
            {
                return 0;
            }
            if (x == null) return 1;
            if (y == null) return -1;
            if (x.element != y.element)
            {
                return x.element.CompareTo(y.element);
            }
            if (x.type != y.type)
            {
                return x.type.CompareTo(y.type);
            }

            if (x.cost > y.cost) return 1;
            else if (x.cost < y.cost) return -1;

            if (x.GetStat(CardBase.STAT.HIGHESTSTAT) != y.GetStat(CardBase.STAT.HIGHESTSTAT))
            {
                return x.GetStat(CardBase.STAT.HIGHESTSTAT).CompareTo( y.GetStat(CardBase.STAT.HIGHESTSTAT) );
            }

            return x.GetStat(CardBase.STAT.AGGREGATEBASE).CompareTo(y.GetStat(CardBase.STAT.AGGREGATEBASE));
        });

        DivideCardsToPages();
	}

    /// <summary>
    /// Searches only addCards and returns null when no id matches.
    /// </summary>
    protected CardBase GetCardById(string cardId)
    {
        for(int i=0;i<addCards.Length;++i)
        {
            if(addCards[i].cardId == cardId)
            {
                return addCards[i];
            }
        }
        return null;
    }

	/// <summary>
	/// Hides the left button on page 0 and the right button on the last page, and shows each one
	/// otherwise. Both buttons must be assigned.
	/// </summary>
	protected void CheckButtons() {
		if (currPage <= 0) {
			leftBtn.gameObject.SetActive (false);
		}
		else if (!leftBtn.gameObject.activeSelf) {
			leftBtn.gameObject.SetActive (true);
		}

		if (currPage+1 >= cardsPerPage.Length) {
			rightBtn.gameObject.SetActive (false);
		}
		else if (!rightBtn.gameObject.activeSelf) {
			rightBtn.gameObject.SetActive (true);
		}

		//in case zoomed card is not animating
		if (zoomGlow != null && zoomGlow.gameObject.activeSelf) {
			zoomGlow.gameObject.SetActive (false);
		}
	}


	/// <summary>
	/// A section title fills the rest of the current row plus one whole row, so cards of a new type
	/// start at the next row's first column. Example with 3 columns: when a new type would land at
	/// i=4, the title goes to cardTypeTexts[2] (4/3=1, rounded up), slots 4 to 8 stay empty, and
	/// the card is placed at slot 9. The first title on a page takes slots 0 to 2.
	/// </summary>
	protected void UpdateCardsDisplayedNew() {
		if (currCards == null) {
			currCards = new CardGOController [pageCardInterval];
		}

		CardBase[] currCBsInPage = cardsPerPage[currPage];

		CardBase currCB;

		CardGOController cbController;
		GameObject cbGO;

		TargetFollower tf;

		int currCBInPage =0;

		bool isAddCB;

		Color matColor;

		// Dark tint for extra cards that are not yet earned. It shows only when hideUnearned is
		// off.
		Color disabledColor = new Color(0.15f,0.15f,0.15f,1);
        MeshRenderer[] mrs;
        Material[] mats;
        int columnIndex =0;

        CardBase prevCBInPage = null;

        bool addTitle = false;
        bool hasAddedTitle = false;
        foreach(Text txt in cardTypeTexts)
        {
            txt.gameObject.SetActive(false);
        }

        // Each page holds one element, so the first card gives the page heading.
        if(elementText != null && currCBsInPage.Length > 0)
        {
            elementText.text = CardBase.GetEleDesc(currCBsInPage[0].element);
        }

        Debug.Log("currcbsinpage count "+currCBsInPage.Length);
        for (int i = 0;i < pageCardInterval;++i) {
			// Every old card is stopped and discarded, including on slots that stay empty.
			cbController = currCards [i];
			if (cbController != null) {
				cbController.GetComponent<TargetFollower> ().StopFollowing (false);
				cbController.DiscardMe (false);
				cbController = null;
				currCards [i] = null;
			}
            if(currCBInPage < currCBsInPage.Length)
            {
                currCB = currCBsInPage[currCBInPage];
            }else
            {
                currCB = null;
            }
            
            if(currCB != null && !addTitle)
            {
                if(prevCBInPage == null || prevCBInPage.type != currCB.type)
                {
                    addTitle = true;
                    // The row that holds the title: i / maxColumns, rounded up when i is mid-row.
                    columnIndex = i / maxColumns;
                    if((i % maxColumns)!=0)
                    {
                        columnIndex++;
                    }
                    hasAddedTitle = true;
                    if(columnIndex < cardTypeTexts.Length)
                    {
                        cardTypeTexts[columnIndex].text = "___________________\n\n"+CardBase.GetTypeDesc(currCB.type);
                        cardTypeTexts[columnIndex].gameObject.SetActive(true);
                    }
                }
            }

            // Blanks slots until the title's row is used up. hasAddedTitle is cleared at the next
            // row start, and addTitle is cleared at the row start after that, where the held card
            // is finally placed.
            if(hasAddedTitle || addTitle)
            {
                if(!hasAddedTitle && i % maxColumns ==0)
                {
                    addTitle = false;
                }else
                {
                    currCB = null;
                }

                if(i % maxColumns ==0)
                {
                    hasAddedTitle = false;
                }
            }

            // The card index advances only when a card is placed, so a card held back by a title
            // is placed later.
            if (currCB != null) {
                currCBInPage++;
                prevCBInPage = currCB;
				cbGO = ObjectPooling.S_GetObjFromPool (cardPrefab);
				cbController = cbGO.GetComponent<CardGOController>();
                cbController.Init(currCB);
				cbController.transform.SetParent (cardPos[i]);
				cbController.transform.localPosition = cbController.transform.localEulerAngles = Vector3.zero;
				cbController.transform.localScale = Vector3.one;
                cbController.AddOnTapCB(OnTapCard);

                cbController.spellbookMode = true;

				if (!cardPos [i].gameObject.activeSelf) {
					cardPos [i].gameObject.SetActive (true);
				}

				isAddCB = IsAddCard (currCB);

                cbController.SetOnBoard(false);

				tf = cbController.GetComponent<TargetFollower> ();
				if (tf == null) {
					tf = cbController.gameObject.AddComponent<TargetFollower> ();
					tf.lerpSpeed = 5;
					tf.followY = true;
				}

				// Same test as the unlock hint, but using IsAddCard(CardBase), which marks any
				// card missing from cardList.
				if (isAddCB && !PlayerMetaData.CheckHasEarnedCard (currCB.cardId)) {
					matColor = disabledColor;
				} else {
					matColor = Color.white;
				}

                mrs = cbController.GetComponentsInChildren<MeshRenderer> (false);
				foreach (MeshRenderer mr in mrs) {
					if (mr == null || mr.material == null) {
						continue;
					}
					mats = mr.materials;

					foreach (Material mat in mats) {
						if (mat != null) {
							mat.color = matColor;
						}
					}
				}

				if (cbController != null) {
					currCards [i] = cbController;
				}
			} else if (cardPos [i].gameObject.activeSelf) {
				cardPos [i].gameObject.SetActive (false);
			}
        }
    }


	protected void UpdateCardsDisplayed() {
        UpdateCardsDisplayedNew();
	}

	/// <summary>
	/// Extra here means not in cardList by id, whether or not the card is in addCards. Null is
	/// never extra.
	/// </summary>
	protected bool IsAddCard(CardBase currCB) {
		if (currCB == null) {
			return false;
		}
		int i;
		for (i = 0; i < cardList.Length; i++) {
			if (cardList [i].cardId == currCB.cardId) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Unlike the CardBase overload, this counts a card as extra only when its id is found in
	/// addCards.
	/// </summary>
	protected bool IsAddCard(string cardId) {
		int i;
		for (i = 0; i < addCards.Length; i++) {
			if (addCards [i].cardId == cardId) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A new element always starts a new page. A new type adds a title row, plus one more row when
	/// the last row is partly filled. A page closes when currRow reaches maxRows. Example with 3
	/// columns and 4 rows: four cards of type A end at currRow 2, column 1. Type B then pushes
	/// currRow to 4, which closes the page, and B starts a fresh page.
	/// </summary>
	protected void DivideCardsToPages() {
		if (cardsPerPage != null) {
			return;
		}
		List<CardBase[]> cardPagesFound = new List<CardBase[]>();

		List<CardBase> currPageCBs = new List<CardBase>();

        CardBase previousCBInPage = null;
        // Starts at 1 because row 0 holds the page's first title.
        int currRow = 1;
        int currColumn = 0;
        for(int i = 0; i < cardListReal.Count; ++i)
        {
            CardBase currCB = cardListReal[i];
            if(currCB == null)
            {
                continue;
            }
            if(currPageCBs.Count == 0)
            {
                previousCBInPage = null;
            }
            //add title count
            if(previousCBInPage != null)
            {
                if(previousCBInPage.element != currCB.element)
                {
                    if(currPageCBs.Count > 0)
                    {
                        cardPagesFound.Add(currPageCBs.ToArray());
                    }
                    currPageCBs.Clear();
                    currRow = 1;
                    currColumn = 0;
                }else if(previousCBInPage.type != currCB.type)
                {
                    currRow++;
                    //previous card is not the first column, new title must occupy the starting position of new row
                    //thus currRow needs to increase more
                    if(currColumn > 0 && currColumn < 4)
                    {

                        currRow++;

                    }

                    if (currRow >= maxRows)
                    {
                        if(currPageCBs.Count > 0)
                        {
                            cardPagesFound.Add(currPageCBs.ToArray());
                        }
                        currPageCBs.Clear();
                        currRow = 1;
                    }
                    currColumn = 0;
                }
            }
            currPageCBs.Add(currCB);
            currColumn++;
            if(currColumn >= maxColumns)
            {
                currColumn =0;
                currRow++;
            }
            if (currRow >= maxRows)
            {
				if (currPageCBs.Count > 0) {
					cardPagesFound.Add (currPageCBs.ToArray ());
				}
            	currPageCBs.Clear();
                previousCBInPage = null;
            	currRow = 1;
			}
            // The final partial page is added here, because the loop has no other step for it.
            if(i + 1 == cardListReal.Count && currPageCBs.Count > 0)//last card, add the remaining page
            {
                cardPagesFound.Add(currPageCBs.ToArray());
            }
            previousCBInPage = currCB;
			Debug.Log (currCB.cardId + ' '+cardPagesFound.Count);
        }
		cardsPerPage = cardPagesFound.ToArray ();
	}

}
