using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CotSSDeckBuilding : CotSSpellbookController
{
    // The currently active instance of the DeckBuilding scene.
    public static CotSSDeckBuilding s_cotsdeckb;

    // Settable inspector reference to the popup info box for viewing a card's details.
    public CotSSpellbookInspector inspector;

    // The Submenu instance to animate active when the inspector box pops up.
    public SubMenu inspectorSubmenu;

    // Reference to the menu panel to set active or not when showing the inspector box.
    public GameObject mainPanel;

    // States for this scene.
    public enum STATE
    {
        READY,
        INSPECTING,
        DRAGGING,
        PANNING,
        TRIBESELECT,
        SELLING,
    };

    // Public access of the current state.
    public STATE currState = STATE.READY;

    // Text of the card deck's average cost.
    public TextBouncer txtAverageCost;

    // Displays the win/loss ratio for the deck.
    public TextBouncer txtWins;
    public TextBouncer txtLosses;

    // Animate the text when the average cost changes.
    public AnimatorTriggerer animAvgCost;

    public Transform[] deckCardPos;     // List of transform game objects to position the cards in the deck horizontally.
    public GlowController[] deckGlows;
    public GameObject deckCardPrefab;   // Prefab object to instantiate copies of cards from the inventory.
    public Transform deckBuilderHitboxer;
    public TargetFollower deckTF;
    public LerpToPos deckLerper;

    // Select a different Tribe for the player to change their deck.
    public TouchscriptButton portraitTSB;

    // The submenu that pops up when viewing the Tribe prompt.
    public CotSTribeSelect tribeSelect;

    // Tribe selection submenu.
    public SubMenu tribeSelectSubmenu;

    // Current Tribe portrait.
    public MeshRenderer tribePortrait;
    public Material[] tribePortraitMats;

    public ParticleExplosion tapCardParticle;

    public SoundObject pickupSound;
    public SoundObject placeCardSound;
    public SoundObject inspectSound;
    public SoundObject averageCostSound;

    // Store the current update function to prevent drag scrolling.
    protected GlobalConsts.DelegateVoid updateDelegate;

    // Press and hold to drag a card to add to the user's deck.
    public float pressTimeMax = 1.5f;       // Time required to hold a press to perform card insert into deck
    protected float pressTimer = 0.0f;
    protected CotSUICard currCard;          // Current card selected for dragging into the deck.
    protected LerpToPos currCardPosLerper;  // Lerper for the currently selected card.

    protected int deckCardPosNum;                   // Cached size of the deck card positioning list.
    protected List<CardBase> activeDeck;            // Card backend objects in the deck.
    protected List<CotSUICard> currDeckCGO;         // UI card deck slots currently populate by game objects.

    // Key: CardBase cardID for multi-copies
    // Value: List contains the UserCardIDs for this user's InventoryCardData
    protected Dictionary<string, List<int>> deckNums;

    // Cartesian coordinates for the current drag position.  Used with lerpers etc to animate and drag a card around.
    protected Vector3 currDragPos;

    // When dragging a card for deck building, check to see which card receptacle we are currently hovering over ith.
    protected int currDeckHitIdx = -999;        // Value -999 when not on top of any deck receptacle
    protected List<int> hitIdxList;

    // Indicates if drag is invalid.
    protected bool invalidDrag = false;

    // Informs of running sum of all cards' value in cost, to get average of cost of total deck.
    protected int totalCost = 0;

    // Averaged value of card cost in this deck.
    protected int deckAverageCost = 0;

    // Cache deck info to not grant rewards multiple times when viewing this scene.
    protected PlayerMetaData.DeckInfo currDeckInfo;

    // Hold references of particles spun off for tap card particles, to clean up when exiting
    // to ensure particles are all deactivated and returned to pool.
    protected List<GameObject> particleList;

    /*
     ----------------------------------------
     STATIC INTERFACE
     --------------------
     */

    // Update attached instance's portrait materials.
    public static void S_UpdatePortrait()
    {
        if (s_cotsdeckb == null)
        {
            return;
        }

        s_cotsdeckb.UpdateTribePortrait();
    }

    /*
     ----------------------------------------
     PUBLICS
     --------------------
     */

    // Detect and store which deck card number is currently being hovered at, for inserting a new card into that deck position.
    public void OnDeckBuilderHitboxEnter(int idx)
    {
        // Hitboxes can overlap, so every entered index is stacked. The newest one becomes the
        // active drop target.
        int oldIdx = currDeckHitIdx;
        currDeckHitIdx = idx;
        hitIdxList.Add(idx);

        // The stack is kept up to date even when not dragging, so the hover state is correct once
        // a drag starts.
        if (invalidDrag || currState != STATE.DRAGGING)
        {
            return;
        }

        if (oldIdx >= 0 && deckGlows[oldIdx] != null)
        {
            deckGlows[oldIdx].SetGlow((int)GlowController.GLOW_TYPE.INACTIVE);
        }
        if (deckGlows[idx] != null)
        {
            deckGlows[idx].SetGlow((int)GlowController.GLOW_TYPE.CYAN);
        }
    }
    public void OnDeckBuilderHitboxExit(int idx)
    {
        bool pureExit = true;

        // Remove the most recent entry for this index. If a later slot was entered after it, the
        // exit is not "pure" and the current target stays unchanged.
        for (int i = hitIdxList.Count - 1; i >= 0; --i)
        {
            if (hitIdxList[i] == idx)
            {
                hitIdxList.RemoveAt(i);
                break;
            }

            pureExit = false;
        }

        if (pureExit)
        {
            // On a pure exit, fall back to the previously entered slot, or to -999 when no slot is
            // hovered.
            currDeckHitIdx = (hitIdxList.Count <= 0) ? -999 : hitIdxList[hitIdxList.Count - 1];
        }

        if (invalidDrag || currState != STATE.DRAGGING)
        {
            return;
        }

        if (deckGlows[idx] != null)
        {
            deckGlows[idx].SetGlow((int)GlowController.GLOW_TYPE.INACTIVE);
        }
        if (currDeckHitIdx >= 0 && deckGlows[currDeckHitIdx] != null)
        {
            deckGlows[currDeckHitIdx].SetGlow((int)GlowController.GLOW_TYPE.CYAN);
        }
    } 

    // Register regular card to receive touch events.
    public void RegisterCard(CotSUICard cardUI)
    {
        if (cardUI == null)
        {
            return;
        }
        cardUI.AddOnRelease(OnReleaseCard);
        cardUI.AddOnPress(OnPressCard);
        cardUI.AddOnTG(OnPanCard);
    }

    // Register to bring up tribe selection.
    public void OnTapPortrait()
    {
        if (currState != STATE.READY)
        {
            return;
        }

        if (tribeSelectSubmenu == null)
        {
            return;
        }

        ShowTribeSubmenu();
    }

    // Override to prevent scrolling up if we are selecting a card.
    public override bool CanPanSpellbook()
    {
        return (base.CanPanSpellbook() && (currState != STATE.INSPECTING));
    }

    /*
     ----------------------------------------
     INITS
     --------------------
     */

    // Use this for initialization
    void Start()
    {
        hitIdxList = new List<int>();

        activeDeck = new List<CardBase>(GlobalConsts.deckSize);
        deckNums = new Dictionary<string, List<int>>();
        deckCardPosNum = deckCardPos.Length;
        currDeckCGO = new List<CotSUICard>(GlobalConsts.deckSize);

        StartCoroutine(InitCurrDeck());

        StartInit();

        LevelSelectController.AddOnContextBackButton(HideSubmenus);

        if (portraitTSB != null)
        {
            portraitTSB.AddOnTap(OnTapPortrait);
        }
        if (tribeSelect != null)
        {
            tribeSelect.AddOnCloseDel(HideSubmenus);
            tribeSelect.AddOnCloseDel(UpdateTribePortrait);
        }

        // Update (set) tribe portrait on init.
        UpdateTribePortrait();
    }

    // Overridden to setup static instance-reference for other objects to update from events.
    protected override void StartInit()
    {
        base.StartInit();

        s_cotsdeckb = this;
    }

    protected override void DoOnDestroy()
    {
        base.DoOnDestroy();

        if (s_cotsdeckb == this)
        {
            s_cotsdeckb = null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Currently only used in update to set a pressing card to drag.
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    /*
     ----------------------------------------
     UPDATES
     --------------------
     */

    protected void UpdatePressing()
    {
        // A press turns into a drag only after it is held for pressTimeMax seconds. Panning or
        // releasing first clears this delegate.
        pressTimer += Time.deltaTime;
        if (pressTimer >= pressTimeMax)
        {
            // Clear the timer and delegate before StartDrag so the drag starts only once per
            // press.
            pressTimer = 0;
            updateDelegate = null;
            StartDrag(currCard);
        }
    }

    /*
     ----------------------------------------
     INITS
     --------------------
     */

    // Setup the current deck card number positions.
    protected IEnumerator InitCurrDeck()
    {
        if (activeDeck != null)
        {
            activeDeck.Clear();
        }
        if (deckNums != null)
        {
            deckNums.Clear();
        }
        else
        {
            deckNums = new Dictionary<string, List<int>>();
        }

        UpdateDeckInfoText();

        PlayerMetaData.InventoryCardData[] deckStr = PlayerMetaData.GetActiveDeckObj();
        // Slots beyond the number of deckCardPos transforms are ignored, since each card needs a
        // position.
        for (int i = 0; i < deckStr.Length && i < deckCardPosNum; ++i)
        {
            CardBase curr = CardDeck.GetCard(deckStr[i]);
            activeDeck.Add(curr);

            // Add in new deck card usage to deck number tracker.
            if (deckNums.ContainsKey(deckStr[i].cardId))
            {
                deckNums[deckStr[i].cardId].Add(deckStr[i].userCardId);
            }
            else
            {
                deckNums[deckStr[i].cardId] = new List<int> { deckStr[i].userCardId };
            }
        }
        // Spread the setup over frames. Old UI cards are discarded a frame before new pooled ones
        // are taken.
        yield return null;

        if (currDeckCGO != null && currDeckCGO.Count > 0)
        {
            foreach (CotSUICard cardUI in currDeckCGO)
            {
                cardUI.DiscardMe(false);
            }
            currDeckCGO.Clear();

            yield return null;
        }

        totalCost = 0;
        for (int i = 0; i < activeDeck.Count; ++i)
        {
            // A null deck entry is skipped, so activeDeck and currDeckCGO can fall out of index
            // alignment.
            if (activeDeck[i] == null)
            {
                continue;
            }

            Transform cdPos = deckCardPos[i];

            GameObject go = ObjectPooling.S_GetObjFromPool(deckCardPrefab, false);
            go.transform.SetParent(cdPos);
            go.transform.localPosition = go.transform.localEulerAngles = Vector3.zero;
            go.transform.localScale = Vector3.one;

            CotSUICard uiCard = go.GetComponent<CotSUICard>();
            if (uiCard != null)
            {
                uiCard.Init(activeDeck[i]);
                currDeckCGO.Add(uiCard);

                uiCard.AddOnRelease(OnReleaseDeckCard);
                uiCard.AddOnTG(OnPanCard);
            }

            totalCost += activeDeck[i].cost;

            yield return null;
        }

        // If the deck has no cards, this divides 0 by 0. For example, a total cost of 17 over 6
        // cards gives 2.83, which rounds to 3.
        deckAverageCost = Mathf.RoundToInt(((float)totalCost / currDeckCGO.Count));

        if (txtAverageCost != null)
        {
            txtAverageCost.text = deckAverageCost.ToString();
        }

        yield return null;
    }

    // Fill the card list with the player's inventory card list.
    protected override IEnumerator InitCardList()
    {
        Dictionary<PlayerMetaData.InventoryCardData, int> cardData = PlayerMetaData.GetCardCountIcd();

        if (cardData == null)
        {
            yield break;
        }

        // Create Card data references here.
        // Create deck here.
        if (cardDict == null)
        {
            cardDict = new Dictionary<CardBase, int>();
        }
        cardDict.Clear();

        if (cardList == null)
        {
            cardList = new List<CardBase>();
        }
        cardList.Clear();

        potentialSellPrice = 0;

        int tempCardsInUse = 0;

        foreach (KeyValuePair<PlayerMetaData.InventoryCardData, int> kvp in cardData)
        {
            if (kvp.Value <= 0)
            {
                continue;
            }

            // The list shows a copy that is not in the deck, if one exists, so dragging it picks
            // up a free copy.
            int tempUCID = GetFirstSpare(kvp.Key.cardId);
            CardBase cb;

            if (tempUCID >= 0)
            {
                cb = CardDeck.GetCard(PlayerMetaData.GetInvCardData(tempUCID));
            }
            else
            {
                cb = CardDeck.GetCard(kvp.Key.cardId);
            }

            if (cb == null)
            {
                continue;
            }

            cardList.Add(cb);
            cardDict.Add(cb, kvp.Value);

            // Find any spare cards in inventory, update potential sell cash.
            tempCardsInUse = 0;
            if (deckNums != null && deckNums.ContainsKey(kvp.Key.cardId))
            {
                tempCardsInUse = deckNums[kvp.Key.cardId].Count;
            }
            // One copy is always kept back, even when the card is unused. For example, owning 4
            // with 2 in the deck gives 2 spares to sell; owning 3 with none in the deck also gives
            // 2.
            potentialSellPrice += Mathf.Max(0, kvp.Value - Mathf.Max(1, tempCardsInUse)) * pricePerCard;
        }

        // Sort the card list before playing out the results on the page contents.
        cardList.Sort((CardBase x, CardBase y) =>
        {
            // Handle nulls.
            if (x == null && y == null)
            {
                return 0;
            }
            //Sorting Order: Cost, Element, Type, Stats (Highest stat + sum of all stats)
            else if (x.cost > y.cost)
            {
                return 1;
            }
            else if (x.cost < y.cost)
            {
                return -1;
            }
            else if (x.element != y.element)
            {
                return x.element.CompareTo(y.element);
            }
            else if (x.type != y.type)
            {
                return x.type.CompareTo(y.type);
            }
            else if (x.GetStat(CardBase.STAT.HIGHESTSTAT) != y.GetStat(CardBase.STAT.HIGHESTSTAT))
            {
                return x.GetStat(CardBase.STAT.HIGHESTSTAT).CompareTo(y.GetStat(CardBase.STAT.HIGHESTSTAT));
            }
            else
            {
                return x.GetStat(CardBase.STAT.AGGREGATEBASE).CompareTo(y.GetStat(CardBase.STAT.AGGREGATEBASE));
            }
        });

        if (spellbookPages == null)
        {
            spellbookPages = new List<CotSSpellbookPage>();
        }

        // At least two pages are always built. For example, 13 cards at 6 per page gives 3 pages,
        // and 0 cards still gives 2.
        int pageTotal = Mathf.CeilToInt((float)cardList.Count / (float)cardsPerPage);
        if (pageTotal < 2)
        {
            pageTotal = 2;
        }

        bool showPage = false;

        for (int pages = 0; pages < pageTotal; ++pages)
        {
            // Only the current page and its direct neighbours are shown. The others are built
            // hidden.
            if (pages >= (currPage - 1) && pages <= (currPage + 1))
            {
                showPage = true;
            }
            else
            {
                showPage = false;
            }

            CotSSpellbookPage cotssp = InitPage(pages, showPage);

            // Existing pages are reused in place by InitPage. New ones are appended.
            if (spellbookPages.Count < (pages + 1))
            {
                spellbookPages.Add(cotssp);
            }

            // The first two pages are built in the same frame, and later pages yield one frame
            // each.
            if (pages > 1)
            {
                yield return null;
            }
        }

        // Destroy pages left over from a previous, longer list.
        if (spellbookPages.Count > pageTotal)
        {
            for (int i = spellbookPages.Count - 1; i >= pageTotal; --i)
            {
                Destroy(spellbookPages[i].gameObject);
                spellbookPages.RemoveAt(i);
            }
        }

        // Setup scrolling information.
        maxOffsetY = topBufferSize + (pageIntervalY * (pageTotal - 1));

        if (bottomBuffer != null)
        {
            // Adjust bottom container.
            bottomBuffer.transform.localPosition = Vector3.down * (pageIntervalY * (pageTotal - 1));
        }

        // The pan window spans half a page above and below the current page.
        panMinCheck = (currPage - .5f) * pageIntervalY;
        panMaxCheck = (currPage + .5f) * pageIntervalY;

        if (sellBox != null && potentialSellPrice > 0)
        {
            sellBox.BoolPlayTrue(string.Empty);
        }

        yield return null;
    }

    // Init a specific page.
    protected override CotSSpellbookPage InitPage(int pageNum, bool showPage)
    {
        if (spellbookPagePrefab == null)
        {
            return null;
        }

        GameObject currCSS = spellbookPagePrefab.gameObject;
        // Page 0 uses its own prefab.
        if (pageNum == 0)
        {
            currCSS = spellbookPagePrefabFirst.gameObject;
        }

        GameObject go = null;
        if (spellbookPages != null && spellbookPages.Count > pageNum && spellbookPages[pageNum] != null)
        {
            go = spellbookPages[pageNum].gameObject;
        }
        else
        {
            go = Instantiate(currCSS) as GameObject;
            go.transform.SetParent(spellbookContainerParent);

            go.transform.localPosition = Vector3.down * pageIntervalY * pageNum;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
        }

        CotSSpellbookPage cotssp = go.GetComponent<CotSSpellbookPage>();

        // Array of cards populated into the current page.
        if (cotssp != null)
        {
            // Fill in all the card contents.
            CardBase[] cardArray = new CardBase[cardsPerPage];
            int[] cardCounts = new int[cardsPerPage];
            int panAmt = 0;
            int cardCount = 0;

            for (int i = 0; i < cardsPerPage; ++i)
            {
                // panAmt is the index into cardList. For example, slot 2 on page 3 with 6 cards
                // per page gives 2 + 18 = 20.
                panAmt = (i + (pageNum * cardsPerPage));

                if (panAmt < cardList.Count)
                {
                    cardArray[i] = cardList[panAmt];
                }
                else
                {
                    cardArray[i] = null;
                }

                if (cardArray[i] != null && cardDict.TryGetValue(cardArray[i], out cardCount))
                {
                    cardCounts[i] = cardCount;
                }
                else
                {
                    cardCounts[i] = 0;
                }
            }

            cotssp.InitPage(cardArray, cardCounts, this);
            cotssp.ShowPage(showPage);
        }

        return cotssp;
    }

    /*
     ----------------------------------------
     EVENTS
     --------------------
     */

    // Set to bring up inspector box.
    protected void OnReleaseDeckCard(CotSUICard cardUI)
    {
        // A release ends any pending press-to-drag.
        if (updateDelegate == UpdatePressing)
        {
            updateDelegate = null;
        }

        if (currState == STATE.SELLING)
        {
            return;
        }
        
        // A release that ends a pan (or any non-ready state) only returns to READY and does not
        // open the inspector.
        if (currState != STATE.READY)
        {
            currState = STATE.READY;
            return;
        }

        currState = STATE.INSPECTING;

        inspector.Init(cardUI.GetCard());
        ShowInspectorSubmenu();

        BounceCardBack();
    }

    // Press in and hold on a card in the user's inventory to initiate dragging it to the user's deck.
    protected void OnPressCard(CotSUICard cardUI)
    {
        if (currState != STATE.READY)
        {
            return;
        }

        // Remember the card and where it was so a drag can start from this position once the hold
        // time is reached.
        currCard = cardUI;
        if (cardUI != null)
        {
            currDragPos = cardUI.transform.position;
        }
        updateDelegate = UpdatePressing;
        pressTimer = .0f;

        if (tapCardParticle != null && currCard != null)
        {
            GameObject particle = ObjectPooling.S_GetObjFromPool(tapCardParticle.gameObject, false);
            particle.transform.SetParent(currCard.transform);
            particle.transform.localPosition = particle.transform.localEulerAngles = Vector3.zero;
            particle.transform.localScale = Vector3.one;

            if (particleList == null)
            {
                particleList = new List<GameObject>();
            }
            // Track spawned particles so they can be detached when the inspector opens.
            particleList.Add(particle);
        }
    }

    // Stop holding on a card and determine if we show the inspector instead or put it in the deck.
    protected void OnReleaseCard(CotSUICard cardUI)
    {
        if (updateDelegate == UpdatePressing)
        {
            updateDelegate = null;
        }

        if (currState == STATE.SELLING)
        {
            return;
        }

        if (currState != STATE.READY)
        {
            if (currState == STATE.DRAGGING)
            {
                // After a successful drop, the spellbook scrolls back to the top.
                if (ProcessReleaseDeckBuilding())
                {
                    currOffset.y = 0;
                    spellbookContainerTFTarget.transform.localPosition = currOffset;
                    CheckPan();
                }
            }

            BounceCardBack();
            currState = STATE.READY;

            // Play a snapping sound when the card is placed back into the list, or in a deck spot.
            SoundManager.PlayAudio(placeCardSound, false);
            return;
        }

        currState = STATE.INSPECTING;

        inspector.Init(cardUI.GetCard());
        ShowInspectorSubmenu();

        BounceCardBack();
    }

    // Handle panning gesture if we are not dragging a card.
    protected void OnPanCard(CotSUICard cardUI, TouchScript.Gestures.TransformGestures.TransformGesture tg)
    {
        if (currState == STATE.DRAGGING)
        {
            // While dragging, the gesture moves the card and the hitboxer instead of panning the
            // book.
            currDragPos += tg.DeltaPosition;
            currCardPosLerper.LerpToTarget(currDragPos);

            // Move the hitboxer along with the card to detect which deck card is underneath.

            if (deckBuilderHitboxer != null)
            {
                deckBuilderHitboxer.transform.position = currDragPos;
            }

            return;
        }

        if (currState == STATE.SELLING)
        {
            return;
        }

        OnPan(tg.DeltaPosition);
        // Any pan cancels a pending press-to-drag.
        currState = STATE.PANNING;
        updateDelegate = null;
    }

    // Open the submenu for the card inspection panel.
    protected void ShowInspectorSubmenu()
    {
        if (particleList != null)
        {
            for (int i = 0; i < particleList.Count; ++i)
            {
                if (particleList[i] != null && particleList[i].activeSelf)
                {
                    // Reparent live particles off the card so they are not carried along with it.
                    particleList[i].transform.SetParent(transform);
                }
            }

            particleList.Clear();
        }

        if (mainPanel != null)
        {
            mainPanel.SetActive(false);
        }

        if (inspectorSubmenu != null)
        {
            inspectorSubmenu.ShowMenu(true);
        }

        // Lock scrolling of spellbook page on common controller.
        LevelSelectController.LockScrolling(true);

        // Reveal "back" button to close submenu in common controller.
        LevelSelectController.ShowContextBackButton(true);

        LevelSelectController.AnalyticsOpenSubMenu("SpellbookInspect");

        SoundManager.PlayAudio(inspectSound, false);
    }

    // Open the submenu for the tribe selection.
    protected void ShowTribeSubmenu()
    {
        if (mainPanel != null)
        {
            mainPanel.SetActive(false);
        }

        if (tribeSelectSubmenu != null)
        {
            tribeSelectSubmenu.ShowMenu(true);
        }

        currState = STATE.TRIBESELECT;

        if (tribeSelect != null)
        {
            tribeSelect.ShowMenu();
        }

        // Lock scrolling of spellbook page on common controller.
        LevelSelectController.LockScrolling(true);

        // Hide context menu.
        LevelSelectController.ShowContextMenu(false);

        LevelSelectController.AnalyticsOpenSubMenu("SpellbookTribeMenu");
    }

    // Close all opened submenus and restore pan for spellbook.  Used directly when context release back button.
    protected void HideSubmenus()
    {
        // Already READY means no submenu is open, so the back-button callback does nothing.
        if (currState == STATE.READY)
        {
            return;
        }

        if (inspectorSubmenu != null)
        {
            inspectorSubmenu.ShowMenu(false);
        }

        if (tribeSelectSubmenu != null)
        {
            tribeSelectSubmenu.ShowMenu(false);
        }

        LevelSelectController.ShowContextMenu(true);
        LevelSelectController.ShowContextBackButton(false);

        LevelSelectController.LockScrolling(false);

        if (mainPanel != null)
        {
            mainPanel.SetActive(true);
        }

        LevelSelectController.AnalyticsReturnToMainPanel();

        currState = STATE.READY;

        // Reveal selling sticker if we enable sell box.
        if (sellBox != null && potentialSellPrice > 0)
        {
            sellBox.BoolPlayTrue(string.Empty);
        }

        // Closing submenus resets the sell box flag.
        showingSellBox = false;
    }

    public override void ExtraCardsShowSellBox()
    {
        base.ExtraCardsShowSellBox();

        // Prevent selling with any unselected valid status.
        if (showingSellBox)
        {
            // SELLING blocks pressing, dragging and panning cards while the sell box is open.
            currState = STATE.SELLING;
        }
    }
    public override void ExtraCardsCloseSell()
    {
        base.ExtraCardsCloseSell();

        // Unlock selling period.
        if (currState == STATE.SELLING)
        {
            currState = STATE.READY;
        }
    }

    // Bounce a dragged card using the target follower back to parent.
    protected void BounceCardBack()
    {
        if (currCard == null)
        {
            return;
        }

        TargetFollower myTF = currCard.GetComponent<TargetFollower>();
        if (myTF != null)
        {
            // Send the card back to its own parent slot.
            myTF.target = myTF.transform.parent.gameObject;
            myTF.StartFollowing();
        }

        if (currCardPosLerper != null)
        {
            currCardPosLerper.StopLerp();
        }

        if (currState == STATE.DRAGGING)
        {
            if (currCard != null)
            {
                currCard.transform.localScale = Vector3.one;
            }

            if (deckGlows != null)
            {
                for (int i = 0; i < deckGlows.Length; ++i)
                {
                    if (deckGlows[i] != null)
                    {
                        deckGlows[i].Reset();
                    }
                }
            }

            if (deckTF != null)
            {
                deckTF.StartFollowing();
                
            }
            if (deckLerper != null)
            {
                deckLerper.StopLerp();
            }
        }

        currCard = null;
        currCardPosLerper = null;

        if (deckBuilderHitboxer != null)
        {
            // Park the hitboxer far off screen so it no longer overlaps any deck slot.
            deckBuilderHitboxer.transform.position = Vector3.one * -100.0f;
        }

        invalidDrag = false;
    }

    // Start up the dragging process for a card.
    protected void StartDrag(CotSUICard card)
    {
        if (currState != STATE.READY)
        {
            return;
        }

        if (card == null)
        {
            return;
        }

        currState = STATE.DRAGGING;

        currCardPosLerper = card.GetComponent<LerpToPos>();

        // Lift the dragged card toward the camera so it renders above the others.
        currDragPos += -Vector3.forward * 5.0f;
        card.transform.localScale = Vector3.one * 1.2f;

        if (deckBuilderHitboxer != null)
        {
            deckBuilderHitboxer.transform.position = currDragPos;
        }

        bool cardUsed = false;
        int cardCountInDeck = 0;
        for (int i = 0; i < activeDeck.Count; ++i)
        {
            if (activeDeck[i] != null && activeDeck[i].cardId == card.GetCard().cardId)
            {
                ++cardCountInDeck;
            }
        }
        // If every owned copy is already in the deck, the drag is marked invalid and the slots
        // holding it glow yellow.
        cardUsed = cardCountInDeck >= PlayerMetaData.GetCardCount(card.GetCard().cardId);

        
        GlowController currGlow = null;
        for (int i = 0; i < deckGlows.Length; ++i)
        {
            currGlow = deckGlows[i];
            if (currGlow == null)
            {
                continue;
            }

            if (cardUsed)
            {
                if (i < activeDeck.Count && activeDeck[i] != null && activeDeck[i].cardId == card.GetCard().cardId)
                {
                    currGlow.SetGlow((int)GlowController.GLOW_TYPE.YELLOW);
                }
            }
            else
            {
                currGlow.SetGlow((int)GlowController.GLOW_TYPE.INACTIVE);
            }
        }
        // While a drag is invalid, hover glows are suppressed and no cyan highlight is shown.
        invalidDrag = cardUsed;

        if (deckTF != null)
        {
            deckTF.StopFollowing(false);
        }
        if (deckLerper != null)
        {
            deckLerper.LerpToTarget(Vector3.zero);
        }

        // Play a sound when picking up a card to add to deck.
        SoundManager.PlayAudio(pickupSound, false);
    }

    // If dragging succeeds, then position at specified index, or last slot if not hitting any specific deck card, and
    // return true.  Otherwise ff no valid card to re-position, return false.  Assumes card in currCard.
    protected bool ProcessReleaseDeckBuilding()
    {
        // Read the hovered slot once and reset the field right away, so a failed release does not
        // leave a stale slot for the next drag.
        int deckIdx = currDeckHitIdx;             // Get current index as int, store on stack.
        currDeckHitIdx = -999;                  // Done with the currently selected deck hit index.

        // -999 (hovering over no slot) rejects the drop. -1, or any index past the last slot,
        // falls back to the last slot.
        if (deckIdx < -1)
        {
            return false;
        }
        else if (deckIdx < 0 || deckIdx > GlobalConsts.deckSize - 1)
        {
            deckIdx = GlobalConsts.deckSize - 1;
        }

        string cardId = currCard.GetCard().cardId;

        // The deck may hold fewer cards than it has slots. An index past the filled range is
        // clamped to the next free position, which appends. For example, with 7 cards and a drop
        // on slot 9, the card goes into slot 7.
        int dckSz = Mathf.Min(activeDeck.Count, currDeckCGO.Count);
        if (deckIdx >= dckSz)
        {
            deckIdx = dckSz;
        }

        CardBase oldCard = null;
        if (deckIdx >= 0 && deckIdx < activeDeck.Count)
        {
            oldCard = activeDeck[deckIdx];
        }

        CardBase newCard = null;
        // Find the first available, unused, card copy.
        PlayerMetaData.InventoryCardData newIcd = null;
        // The deck must point at a specific owned copy. If every copy is already in the deck, the
        // drop fails before anything in the deck changes.
        int newUcid = GetFirstSpare(currCard.GetCard().cardId);
        if (Debug.isDebugBuild) { Debug.Log("CARD ID " + newUcid); }
        if (newUcid >= 0) {
            newIcd = PlayerMetaData.GetInvCardData(newUcid);
        }
        else
        {
            // Failure to assign card because no open copy?  Return false.
            return false;
        }
        newCard = CardDeck.GetCard(newIcd);

        // Only discard the old slot's UI card when that slot exists. When appending, there is
        // nothing to discard.
        if (currDeckCGO.Count > deckIdx)
        {
            currDeckCGO[deckIdx].DiscardMe(false);
        }

        // Replace the deck card used.
        if (activeDeck.Count <= deckIdx)
        {
            activeDeck.Add(newCard);
        }
        else
        {
            activeDeck[deckIdx] = newCard;
        }

        GameObject go = ObjectPooling.S_GetObjFromPool(deckCardPrefab, false);
        go.transform.SetParent(deckCardPos[deckIdx]);
        go.transform.localPosition = go.transform.localEulerAngles = Vector3.zero;
        go.transform.localScale = Vector3.one;

        CotSUICard uiCard = go.GetComponent<CotSUICard>();
        if (uiCard != null)
        {
            uiCard.Init(newCard);
            if (currDeckCGO.Count <= deckIdx)
            {
                currDeckCGO.Add(uiCard);
            }
            else
            {
                currDeckCGO[deckIdx] = uiCard;
            }

            uiCard.AddOnRelease(OnReleaseDeckCard);
            uiCard.AddOnTG(OnPanCard);
        }

        hitIdxList.Clear();
        currDeckHitIdx = -999;

        // The active deck is saved before the cost and spare bookkeeping below, so the saved deck
        // reflects the drop even if those steps are skipped.
        PlayerMetaData.SetActiveDeck(activeDeck.ToArray());

        if (Debug.isDebugBuild) { Debug.Log("SUCCESS add card to deck"); }

        // Averaging of deck cost update.
        if (txtAverageCost != null)
        {
            if (oldCard != null)
            {
                totalCost -= oldCard.cost;
            }
            totalCost += newCard.cost;

            // avgCostTemp divides by the UI slot count while the displayed text divides by
            // activeDeck.Count. Both equal the deck size when every slot has a UI card. For
            // example, a total cost of 23 across 8 cards rounds 2.875 to 3.
            int avgCostTemp = Mathf.RoundToInt(((float)totalCost / currDeckCGO.Count));
            txtAverageCost.text = (Mathf.RoundToInt((float)totalCost / activeDeck.Count).ToString());

            // Only animate when the rounded average actually changes. A swap between cards of
            // equal cost gives no bounce.
            if (animAvgCost != null && deckAverageCost != avgCostTemp)
            {
                animAvgCost.TriggerStart();
            }
            deckAverageCost = avgCostTemp;

            // Update deck avg cost.
            SoundManager.PlayAudio(averageCostSound, false);
        }

        // Resetting deck stats is necessary once the deck composition changes.
        PlayerMetaData.ResetDeckWinLoss(false);
        UpdateDeckInfoText();

        // Switch out any spares that might still exist from the new/old cards. 
        if (oldCard != null)
        {
            // Free the replaced copy's user card id so GetFirstSpare can hand it out again.
            if (deckNums.ContainsKey(oldCard.cardId))
            {
                deckNums[oldCard.cardId].Remove(oldCard.GetUserCardId());
            }

            // The removed copy becomes sellable only when another copy of that card stays in the
            // deck.
            if (deckNums.ContainsKey(oldCard.cardId) && deckNums[oldCard.cardId].Count > 0)
            {
                potentialSellPrice += pricePerCard;
            }
        }
        if (deckNums.ContainsKey(newCard.cardId))
        {
            deckNums[newCard.cardId].Add(newCard.GetUserCardId());
            // A second or later copy of the same card in the deck is one fewer spare to sell.
            if (deckNums[newCard.cardId].Count > 1)
            {
                potentialSellPrice -= pricePerCard;
            }
        }
        else
        {
            deckNums[newCard.cardId] = new List<int> { newCard.GetUserCardId() };
        }

        // Check to see which cards in the list need to greyout.
        // Only check the new card separately if old was different from new.
        if (oldCard != null && oldCard.cardId == newCard.cardId)
        {
            CheckCardsGreyout(oldCard);
        }
        else
        {
            if (oldCard != null)
            {
                CheckCardsGreyout(oldCard);
            }
            CheckCardsGreyout(newCard);
        }

        // Give cash for spare cards only when there is no extra copies of a card.  Add to potential.
        if (sellBox != null)
        {
            if (potentialSellPrice > 0)
            {
                sellBox.BoolPlayTrue(string.Empty);
            }
            else
            {
                sellBox.BoolPlayFalse(string.Empty);
            }
        }

        return true;
    }

    // Update the surface of the tribe's material with the current card.
    protected void UpdateTribePortrait()
    {
        int avatarId = PlayerMetaData.GetCurrAvatarId();

        if (tribePortrait == null)
        {
            return;
        }

        // Invalid avatar ids or missing materials leave the portrait unchanged.
        if (avatarId < 0 || avatarId >= tribePortraitMats.Length)
        {
            return;
        }

        if (tribePortraitMats[avatarId] == null)
        {
            return;
        }

        // Only the second material slot of the portrait mesh is retextured.
        tribePortrait.materials[1].mainTexture = tribePortraitMats[avatarId].mainTexture;

        UpdateDeckInfoText();
        CotSSeasonRewardController.S_UpdateTribePortrait();
    }

    // Update the win/loss deck info.
    protected void UpdateDeckInfoText()
    {
        currDeckInfo = PlayerMetaData.GetDeckInfo();

        if (txtWins != null)
        {
            // A zero count shows "-" instead of 0.
            txtWins.text = ((currDeckInfo.wins == 0) ? "-" : currDeckInfo.wins.ToString());
        }
        if (txtLosses != null)
        {
            txtLosses.text = ((currDeckInfo.losses == 0) ? "-" : currDeckInfo.losses.ToString());
        }
    }

    // Recalculate all deck cards, and check for any deck cards greyout against current Inventory.
    protected void CheckCardsGreyout(CardBase singleCard = null)
    {
        // Count the deck's copies per cardId. When singleCard is given, only that card is counted.
        Dictionary<string, int> dckCount = new Dictionary<string, int>();
        bool insert = false;
        foreach (CardBase cb in activeDeck)
        {
            if (cb != null)
            {
                insert = true;
                if (singleCard != null && singleCard.cardId != cb.cardId)
                {
                    insert = false;
                }

                if (insert)
                {
                    if (dckCount.ContainsKey(cb.cardId))
                    {
                        dckCount[cb.cardId] = dckCount[cb.cardId] + 1;
                    }
                    else
                    {
                        dckCount[cb.cardId] = 1;
                    }
                }
            }
        }

        CotSUICard ctemp = null;
        foreach (KeyValuePair<string, int> kvp in dckCount)
        {
            ctemp = GetUICard(kvp.Key);
            if (ctemp == null)
            {
                continue;
            }

            // All owned copies in use: show the base card greyed. Otherwise show a spare copy.
            if (PlayerMetaData.GetCardCount(kvp.Key) <= kvp.Value)
            {
                ctemp.ResetGlows();
                ctemp.Init(CardDeck.GetCard(kvp.Key));
                ctemp.SetGlow(true);
            }
            else
            {
                int altUcid = GetFirstSpare(kvp.Key);

                ctemp.ResetGlows();
                if (altUcid >= 0)
                {
                    ctemp.Init(CardDeck.GetCard(PlayerMetaData.GetInvCardData(altUcid)));
                }
                else
                {
                    ctemp.Init(CardDeck.GetCard(kvp.Key));
                }
            }

            // Sync up card data dictionary and card list to contain this card backend for organization.
            foreach (KeyValuePair<CardBase, int> kp in cardDict)
            {
                // Replace the dictionary key with the refreshed card. Breaking out right after the
                // change avoids continuing to enumerate a modified dictionary.
                if (kp.Key.cardId == kvp.Key)
                {
                    cardDict[ctemp.GetCard()] = kp.Value;
                    cardDict.Remove(kp.Key);
                    break;
                }
            }
            for (int i = 0; i < cardList.Count; ++i)
            {
                if (cardList[i] != null && cardList[i].cardId == kvp.Key)
                {
                    cardList[i] = ctemp.GetCard();
                    break;
                }
            }
        }
    }

    // Find the first instance of a user owned copy of this cardId that is not used in the deck, or return -1.
    protected int GetFirstSpare(string cardId)
    {
        int[] ucids = PlayerMetaData.GetInvCardUCIDs(cardId);        // All inventory card copies.
        List<int> deckUcids;      // All deck card instances

        // If rudimentary value not found, return the first user-specific copy of this card id.
        if (deckNums == null || !deckNums.TryGetValue(cardId, out deckUcids))
        {
            if (ucids == null || ucids.Length == 0)
            {
                return -1;
            }
            return ucids[0];
        }

        foreach (int ucid in ucids)
        {
            if (!deckUcids.Contains(ucid))
            {
                return ucid;
            }
        }

        return -1;
    }
}
