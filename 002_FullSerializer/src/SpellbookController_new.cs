/*
 * Builds a paged card browser. InitCards merges the two card arrays, drops repeats and, if
 * hideUnearned is set, unearned added cards, then sorts them. DivideCardsToPages packs the result
 * into pages of title rows and card rows in bookRows. UpdateCardsDisplayed clears the previous
 * slots and lays out page currPage from cardFirstPos using pooled objects. A flip runs through the
 * phase machine: FlipToOffset enters SCROLLOUT and starts the scroll animation, and AnimCB, its
 * end callback, swaps the page and returns to READY. Tapping a card in READY zooms it, the faded
 * background sends it back, and inventoryCards counts cards per id.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class SpellbookController_new : MonoBehaviour {

    [System.Serializable]
    protected class RowData {
        public CardBase[] cards;
        public string rowTxt = string.Empty;
    }

    /// <summary>
    /// One displayed entry of the current page: posGO is the spawned anchor for a card, cgo is the
    /// card on it (null while that card is zoomed), and textGO is a pooled title object.
    /// </summary>
    protected class CardSlot {
        public GameObject posGO;
        public CardGOController cgo;
        public GameObject textGO;
    }

    /// <summary>
    /// READY accepts taps; SCROLLOUT and SCROLLIN are the two halves of a page flip, each advanced
    /// by AnimCB; ZOOMING holds while one card is enlarged.
    /// </summary>
    public enum FLIPPHASE {
        READY,
        SCROLLOUT,
        SCROLLIN,
        ZOOMING
    }

    /// <summary>
    /// maxColumns caps the cards per row; a page is maxRows card rows tall, measured in distYCard
    /// steps.
    /// </summary>
    public int maxColumns = 3;
    public int maxRows = 4;

    public CardBase[] cardList;
    public CardBase[] addCards;
    public GameObject cardPrefab;
    public GameObject titlePrefab;

    public AnimEventController cardsScrolling;
    public AnimEventController greyFade;
    public AnimEventController leftBtn;
    public AnimEventController rightBtn;

    public Transform zoomPos;
    public Transform zoomGlow;

    public TouchscriptButton backBtn;
    public TouchscriptButton fadeBGBtn;

    /// <summary>
    /// Overwritten at runtime with the anchor a zoomed card came from, so ResetZoomedCard can send
    /// the card back there.
    /// </summary>
    public Transform zoomPrevPos;
    public Text chargeText;

    public GameObject unlockText;
    public Text cardDescText;
    public Text elementText;
    public Text cardNumText;

    /// <summary>
    /// When true, InitCards leaves out cards whose id is not in cardList and that the player has
    /// not earned.
    /// </summary>
    public bool hideUnearned = true;

    protected CardGOController zoomedCard;

    /// <summary>
    /// Deduplicated, filtered and sorted list that DivideCardsToPages reads from.
    /// </summary>
    protected List<CardBase> cardListReal;

    protected List<CardSlot> currCards;
    protected FLIPPHASE currPhase;
    protected int cardNum;
    protected bool flipping;
    /// <summary>
    /// Index into bookRows of the page shown or being flipped to.
    /// </summary>
    protected int currPage;

    /// <summary>
    /// One array of rows per page.
    /// </summary>
    protected RowData[][] bookRows;
    protected int page;

    public GameObject cardFirstPos;

    /// <summary>
    /// Layout steps in local units: vertical per card row, horizontal per card, vertical per title
    /// row.
    /// </summary>
    protected float distYCard = 0.86f;
    protected float distXCard = 0.67f;
    protected float distYTitle = 0.4f;

    /// <summary>
    /// Count per card id. InitCards seeds it only while it is still null, so an entry added earlier
    /// through RestoreCardToInventory skips that seeding.
    /// </summary>
    protected Dictionary<string, int> inventoryCards;
    protected CardBase.ELEMENT currEle;

    /// <summary>
    /// Adds num to an existing count, or creates the entry at num.
    /// </summary>
    public void RestoreCardToInventory( string cardId, int num = 1 ) {
        if (inventoryCards == null) {
            inventoryCards = new Dictionary<string, int>();
        }

        if (inventoryCards.ContainsKey( cardId )) {
            inventoryCards[cardId] += num;
            return;
        }
        inventoryCards[cardId] = num;
    }

    /// <summary>
    /// Subtracts only when the entry exists and holds at least num; otherwise nothing changes and
    /// false is returned, e.g. a count of 2 with num 3 stays 2.
    /// </summary>
    public bool DecreaseCardFromInventory( string cardId, int num = 1 ) {
        if (inventoryCards == null) {
            return false;
        }
        if (!inventoryCards.ContainsKey( cardId )) {
            return false;
        }
        if (inventoryCards[cardId] < num) {
            return false;
        }
        inventoryCards[cardId] -= num;
        return true;
    }

    public void ReturnToMain() {
        SceneLoader.LoadScene( "ChooseGame", true );
    }

    /// <summary>
    /// The button's press animation plays even on page 0, where the method then returns without
    /// flipping.
    /// </summary>
    public void FlipLeft() {
        if (leftBtn != null) {
            leftBtn.TriggerStart();
        }

        if (currPage == 0) {
            return;
        }

        FlipToOffset( currPage - 1 );

        // currPage already holds the new page here, so reaching the first page ends the button
        // animation.
        if (leftBtn && currPage <= 0) {
            leftBtn.TriggerEnd();
        }
    }

    public void FlipRight() {
        if (rightBtn != null) {
            rightBtn.TriggerStart();
        }

        // The last valid page index is bookRows.Length - 1.
        if (currPage + 1 >= bookRows.Length) {
            return;
        }

        FlipToOffset( currPage + 1 );

        if (rightBtn && currPage + 1 >= bookRows.Length) {
            rightBtn.TriggerEnd();
        }
    }

    /// <summary>
    /// val is not range checked; FlipLeft and FlipRight keep it within bookRows.
    /// </summary>
    public void FlipToOffset( int val ) {
        if (currPage == val) {
            return;
        }

        // If an earlier flip has not reached its SCROLLOUT callback yet, its target page, still in
        // currPage, is drawn at once before currPage moves on.
        if (flipping) {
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
    /// End callback of cardsScrolling. At the end of SCROLLOUT the page for currPage is built while
    /// off view and the scroll-in starts; at the end of SCROLLIN the phase returns to READY and the
    /// buttons are refreshed.
    /// </summary>
    public void AnimCB() {
        if (currPhase == FLIPPHASE.SCROLLOUT) {
            UpdateCardsDisplayed();
            currPhase = FLIPPHASE.SCROLLIN;
            if (cardsScrolling != null) {
                cardsScrolling.TriggerEnd();
            }
            flipping = false;

            return;
        }
        if (currPhase == FLIPPHASE.SCROLLIN) {
            currPhase = FLIPPHASE.READY;
            CheckButtons();
        }
    }

    /// <summary>
    /// InitCards must run first, since UpdateCardsDisplayed and CheckButtons both read bookRows.
    /// </summary>
    void Start() {
        if (cardsScrolling != null) {
            cardsScrolling.AddOnEndCB( AnimCB );
        }

        InitCards();
        UpdateCardsDisplayed();
        CheckButtons();

        TouchscriptButton bntTS;
        if (leftBtn != null) {
            bntTS = leftBtn.GetComponent<TouchscriptButton>();
            if (bntTS != null) {
                bntTS.AddOnTap( FlipLeft );
            }
        }
        if (rightBtn != null) {
            bntTS = rightBtn.GetComponent<TouchscriptButton>();
            if (bntTS != null) {
                bntTS.AddOnTap( FlipRight );
            }
        }

        if (backBtn != null) {
            backBtn.AddOnTap( ReturnToMain );
        }

        if (fadeBGBtn != null) {
            fadeBGBtn.AddOnTap( ResetZoomedCard );
        }
    }

    void Update() {

    }

    /// <summary>
    /// Registered on every card by UpdateCardsDisplayed. A tap while zoomed goes to
    /// TryAddCardToDeck, and taps during a flip are ignored.
    /// </summary>
    protected void OnTapCard( CardGOController card ) {
        if (currPhase == FLIPPHASE.ZOOMING) {
            TryAddCardToDeck( card );
            return;
        }
        if (currPhase != FLIPPHASE.READY) {
            return;
        }
        currPhase = FLIPPHASE.ZOOMING;

        // Detaching the card from its slot means a page redraw will not discard it, and its anchor
        // is remembered for the return trip.
        for (int i = 0; i < currCards.Count; i++) {
            if (currCards[i].cgo == card) {
                zoomPrevPos = currCards[i].posGO.transform;
                currCards[i].cgo = null;
            }
        }

        zoomedCard = card;
        // Reparenting next to zoomPos lets the card move there independently of its slot anchor.
        card.transform.SetParent( zoomPos.parent );
        // A missing follower is added with the same settings UpdateCardsDisplayed uses.
        TargetFollower tf = card.GetComponent<TargetFollower>();
        if (tf == null) {
            tf = card.gameObject.AddComponent<TargetFollower>();
            tf.lerpSpeed = 5f;
            tf.followY = true;
        }
        tf.target = zoomPos.gameObject;
        tf.StartFollowing();

        // The glow is attached to the card at its origin so it moves with it; CheckButtons hides
        // it again.
        if (zoomGlow != null) {
            zoomGlow.gameObject.SetActive( true );
            zoomGlow.SetParent( card.transform );
            zoomGlow.localEulerAngles = zoomGlow.localPosition = Vector3.zero;
            zoomGlow.localScale = Vector3.one;
        }

        if (greyFade != null) {
            greyFade.BoolPlayTrue( "Fade" );
        }

        // The flip buttons stay hidden while zoomed, and CheckButtons brings them back.
        if (leftBtn != null) {
            leftBtn.gameObject.SetActive( false );
        }
        if (rightBtn != null) {
            rightBtn.gameObject.SetActive( false );
        }

        if (unlockText != null) {
            if (IsAddCard( zoomedCard.GetCard().cardId ) &&
                !PlayerMetaData.CheckHasEarnedCard( zoomedCard.GetCard().cardId )) {
                unlockText.SetActive( true );
            } else {
                unlockText.SetActive( false );
            }
        }

        // Cards from addCards that the player has not earned show the unlock prompt instead of
        // their description.
        if (IsAddCard( zoomedCard.GetCard().cardId ) &&
            !PlayerMetaData.CheckHasEarnedCard( zoomedCard.GetCard().cardId )) {
            cardDescText.text = "Unlock cards by winning matches";
        } else {
            cardDescText.text = card.GetCard().spellbookDesc;
        }

        if (cardNumText != null) {
            // Shows "0" for ids that have no inventory entry.
            cardNumText.text = !inventoryCards.ContainsKey( zoomedCard.GetCardId() ) ? "0" : inventoryCards[zoomedCard.GetCardId()].ToString();
        }
    }

    /// <summary>
    /// Bound to fadeBGBtn and acts only in ZOOMING. The card is reparented to its remembered anchor
    /// and reattached to the matching slot, so the next page redraw discards it like the others.
    /// </summary>
    protected void ResetZoomedCard() {
        if (currPhase != FLIPPHASE.ZOOMING) {
            return;
        }
        currPhase = FLIPPHASE.READY;
        if (greyFade != null) {
            greyFade.BoolPlayFalse( "Fade" );
        }
        if (zoomedCard == null) {
            return;
        }

        TargetFollower tf = zoomedCard.GetComponent<TargetFollower>();
        tf.target = zoomPrevPos.gameObject;
        zoomedCard.transform.SetParent( zoomPrevPos );
        tf.StartFollowing();

        CheckButtons();
        zoomPrevPos.gameObject.SetActive( true );
        for (int i = 0; i < currCards.Count; i++) {
            if (currCards[i].posGO != null && currCards[i].posGO.transform == zoomPrevPos) {
                currCards[i].cgo = zoomedCard;
            }
        }
        zoomedCard.SetOnBoard( false );
    }

    protected void InitCards() {
        // Arrays from DebugPlayerUI, when non-null, replace the ones set on the component.
        CardBase[] cl = DebugPlayerUI.GetDebugCards();
        if (cl != null) {
            cardList = cl;
        }
        cl = DebugPlayerUI.GetAddCards();
        if (cl != null) {
            addCards = cl;
        }

        cardListReal = new List<CardBase>( cardList );
        cardListReal.AddRange( addCards );

        // The prevCard check skips adjacent repeats cheaply, and Contains catches any that remain.
        // Unearned cards count as added when their id is not in cardList.
        List<CardBase> noDupesTempList = new List<CardBase>();
        CardBase prevCard = null;
        for (int i = 0; i < cardListReal.Count; i++) {
            if (prevCard == cardListReal[i]) {
                continue;
            }
            prevCard = cardListReal[i];
            if (hideUnearned && IsAddCard( prevCard ) && !PlayerMetaData.CheckHasEarnedCard( prevCard.cardId )) {
                continue;
            }
            if (!noDupesTempList.Contains( prevCard )) {
                noDupesTempList.Add( prevCard );
            }
        }
        cardListReal.Clear();
        cardListReal = noDupesTempList;

        // Nulls sort last, then by element, type, ascending cost, highest stat and aggregate base
        // stat; e.g. with element and type equal, a card of cost 2 comes before one of cost 3.
        cardListReal.Sort( (x, y) =>
        {
            if (x == null && y == null) {
                return 0;
            }
            if (x == null) {
                return 1;
            }
            if (y == null) {
                return -1;
            }
            if (x.element != y.element) {
                return x.element.CompareTo( y.element );
            }
            if (x.type != y.type) {
                return x.type.CompareTo( y.type );
            }
            if (x.cost > y.cost) {
                return 1;
            } else if (x.cost < y.cost) {
                return -1;
            }
            if (x.GetStat( CardBase.STAT.HIGHESTSTAT ) != y.GetStat( CardBase.STAT.HIGHESTSTAT )) {
                return x.GetStat( CardBase.STAT.HIGHESTSTAT ).CompareTo( y.GetStat( CardBase.STAT.HIGHESTSTAT ) );
            }
            return x.GetStat( CardBase.STAT.AGGREGATEBASE ).CompareTo( y.GetStat( CardBase.STAT.AGGREGATEBASE ) );
        } );

        // Needs the sorted order, because a new title row starts whenever element or type changes.
        DivideCardsToPages();

        // Each earned id is counted per occurrence, e.g. [a, a, b] gives a=2, b=1; then every
        // cardList id is set to 5, overwriting any earned count.
        if (inventoryCards == null) {
            inventoryCards = new Dictionary<string, int>();
            string[] earnedCards = PlayerMetaData.GetEarnedCards();
            for (int j = 0; j < earnedCards.Length; j++) {
                if (inventoryCards.ContainsKey( earnedCards[j] )) {
                    inventoryCards[earnedCards[j]]++;
                    continue;
                }
                inventoryCards[earnedCards[j]] = 1;
            }
            for (int i = 0; i < cardList.Length; i++) {
                inventoryCards[cardList[i].cardId] = 5;
            }
        }
    }

    /// <summary>
    /// Searches addCards only and returns null when the id is not there.
    /// </summary>
    protected CardBase GetCardById( string cardId ) {
        for (int i = 0; i < addCards.Length; i++) {
            if (addCards[i].cardId == cardId) {
                return addCards[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Left shows only when a previous page exists and right only when a next one does; the zoom
    /// glow is hidden either way.
    /// </summary>
    protected void CheckButtons() {
        if (currPage <= 0) {
            leftBtn.gameObject.SetActive( false );
        } else {
            if (!leftBtn.gameObject.activeSelf) {
                leftBtn.gameObject.SetActive( true );
            }
        }

        if (currPage + 1 >= bookRows.Length) {
            rightBtn.gameObject.SetActive( false );
        } else {
            if (!rightBtn.gameObject.activeSelf) {
                rightBtn.gameObject.SetActive( true );
            }
        }

        if (zoomGlow != null && zoomGlow.gameObject.activeSelf) {
            zoomGlow.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Tears down the current slots, then rebuilds page currPage.
    /// </summary>
    protected void UpdateCardsDisplayed() {
        if (currCards == null) {
            currCards = new List<CardSlot>();
        }
        CardGOController cgo;
        GameObject go;
        TargetFollower tf;
        int ct = 0;
        bool isadd;
        Color newColor;
        // Tint for locked cards.
        Color greyedColor = new Color( 0.15f, 0.15f, 0.15f, 1f );
        MeshRenderer[] mrs;
        Material[] mats;

        RowData[] rowData = bookRows[currPage];
        RowData rd;
        CardBase[] currCardList;

        // Cards stop following and go back to the pool, titles go back to the pool, and anchors
        // are destroyed.
        foreach (CardSlot cs in currCards) {
            if (cs == null) {
                continue;
            }
            if (cs.textGO != null) {
                ObjectPooling.S_ReturnObjToPool( cs.textGO, false );
            }
            if (cs.cgo != null) {
                cs.cgo.GetComponent<TargetFollower>().StopFollowing( false );
                cs.cgo.DiscardMe( false );
            }
            if (cs.posGO != null) {
                Destroy( cs.posGO );
            }
        }
        currCards.Clear();

        // Grows by distYCard per card row and distYTitle per title row; e.g. a title at 0 puts its
        // cards at 0.4 and the next row at 1.26.
        float yoffset = 0f;

        for (int j = 0; j < rowData.Length; j++) {
            rd = rowData[j];
            if (rd == null) {
                continue;
            }

            currCardList = rd.cards;
            if (currCardList != null) {
                int i2 = 0;
                foreach (CardBase currCB in currCardList) {
                    CardSlot cs = new CardSlot();
                    currCards.Add( cs );
                    cs.posGO = go = new GameObject();
                    go.transform.SetParent( cardFirstPos.transform.parent );
                    // Rows move by yoffset along down, cards by distXCard along right; the third
                    // card of a row sits 2 * 0.67 = 1.34 to the right.
                    Vector3 pos = cardFirstPos.transform.localPosition + (Vector3.down * yoffset) + (Vector3.right * i2 * distXCard);
                    go.transform.localPosition = pos;
                    go.transform.localScale = cardFirstPos.transform.localScale;
                    go.transform.localEulerAngles = cardFirstPos.transform.localEulerAngles;
                    i2++;

                    // The card is placed at its anchor's local origin, so the anchor alone decides
                    // where it sits.
                    go = ObjectPooling.S_GetObjFromPool( cardPrefab, false );
                    cs.cgo = cgo = go.GetComponent<CardGOController>();

                    cgo.Init( currCB );

                    cgo.transform.SetParent( cs.posGO.transform );
                    cgo.transform.localPosition = Vector3.zero;
                    cgo.transform.localEulerAngles = Vector3.zero;
                    cgo.transform.localScale = Vector3.one;
                    cgo.AddOnTapCB( OnTapCard );
                    cgo.spellbookMode = true;
                    isadd = IsAddCard( currCB );
                    cgo.SetOnBoard( false );
                    tf = cgo.GetComponent<TargetFollower>();
                    if (tf == null) {
                        tf = cgo.gameObject.AddComponent<TargetFollower>();
                        tf.lerpSpeed = 5f;
                        tf.followY = true;
                    }

                    // Locked cards get dark grey on every material and others are set back to
                    // white, since pooled objects are reused.
                    if (isadd && !PlayerMetaData.CheckHasEarnedCard( currCB.cardId )) {
                        newColor = greyedColor;
                    } else {
                        newColor = Color.white;
                    }
                    mrs = cgo.GetComponentsInChildren<MeshRenderer>( false );
                    Debug.Log( newColor );
                    foreach (MeshRenderer mr in mrs) {
                        if (mr == null || mr.material == null) {
                            continue;
                        }
                        mats = mr.materials;
                        foreach (Material mat in mats) {
                            if (mat != null) {
                                mat.color = newColor;
                            }
                        }
                    }
                }
                yoffset += distYCard;
            } else {
                // A title row gets a slot with only textGO, showing rowTxt.
                CardSlot cs = new CardSlot();
                currCards.Add( cs );
                if (titlePrefab != null) {
                    cs.textGO = go = ObjectPooling.S_GetObjFromPool( titlePrefab, false );
                    TextBouncer tb = go.GetComponent<TextBouncer>();
                    if (tb != null) {
                        tb.text = rd.rowTxt;
                    }
                    go.transform.SetParent( cardFirstPos.transform.parent );
                    go.transform.localEulerAngles = cardFirstPos.transform.localEulerAngles;
                    go.transform.localScale = cardFirstPos.transform.localScale;
                    Vector3 pos = cardFirstPos.transform.localPosition + (Vector3.down * yoffset);
                    go.transform.localPosition = pos;
                }
                yoffset += distYTitle;
            }
        }
    }

    /// <summary>
    /// True for any non-null card whose id is not in cardList; it does not look at addCards.
    /// </summary>
    protected bool IsAddCard( CardBase currCB ) {
        if (currCB == null) {
            return false;
        }
        for (int i = 0; i < cardList.Length; i++) {
            if (cardList[i].cardId == currCB.cardId) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True only when the id is in addCards, so the two overloads can disagree for a card found in
    /// both arrays or in neither.
    /// </summary>
    protected bool IsAddCard( string cardId ) {
        for (int i = 0; i < addCards.Length; i++) {
            if (addCards[i].cardId == cardId) {
                return true;
            }
        }
        return false;
    }

    protected void DivideCardsToPages() {
        DivideCardsToPages( null, null );
    }

    /// <summary>
    /// rdHeight tracks the height of the page being filled, and a new page starts when the next row
    /// would not fit. With the defaults maxRdHeight = 0.86 * 4 = 3.44. A card row breaks the page
    /// past 3.44 - 0.86 = 2.58, and a title breaks it past 3.44 - 1.26 = 2.18, so a heading always
    /// has room for one card row under it.
    /// </summary>
    protected void DivideCardsToPages( CardBase.ELEMENT[] eleFilter, CardBase.CARDTYPE[] typeFilter ) {
        List<RowData[]> rowsToDisp = new List<RowData[]>();
        List<RowData> tempRows = new List<RowData>( maxRows );
        List<CardBase> sliceCards = new List<CardBase>( maxColumns );

        RowData rd = null;
        CardBase curCB;
        CardBase.CARDTYPE type = CardBase.CARDTYPE.MINION;
        CardBase.ELEMENT ele = CardBase.ELEMENT.NEUTRAL;
        float rdHeight = 0f;
        float maxRdHeight = distYCard * maxRows;
        float maxRdHeightCards = distYCard + distYTitle;

        if (Debug.isDebugBuild) {
            if (cardListReal != null) {
                Debug.Log( "Cardlist real count " + cardListReal.Count );
            }
        }
        for (int i = 0; i < cardListReal.Count; i++) {
            curCB = cardListReal[i];
            if (curCB == null) {
                continue;
            }
            if (eleFilter != null || typeFilter != null) {
                if (!CheckCardFilter( curCB, eleFilter, typeFilter )) {
                    continue;
                }
            }
            // i == 0 forces a heading for the first card even when its type and element match the
            // initial defaults; a partial row still open is closed first.
            if (i == 0 || curCB.GetCardType() != type || curCB.element != ele) {
                if (rd != null) {
                    rd.cards = sliceCards.ToArray();
                    sliceCards.Clear();
                    if (rdHeight > maxRdHeight - distYCard) {
                        rowsToDisp.Add( tempRows.ToArray() );
                        tempRows.Clear();
                        rdHeight = 0f;
                    }
                    tempRows.Add( rd );
                    rdHeight += distYCard;
                }
                rd = new RowData();
                type = curCB.GetCardType();
                ele = curCB.element;
                rd.rowTxt = CardBase.GetTypeDesc( type );

                if (rdHeight > maxRdHeight - maxRdHeightCards) {
                    rowsToDisp.Add( tempRows.ToArray() );
                    tempRows.Clear();
                    rdHeight = 0f;
                }
                tempRows.Add( rd );
                rdHeight += distYTitle;

                rd = null;
            }

            // E.g. four cards of one type and element with maxColumns 3 give a title (0.4), a row
            // of three (1.26) and a row of one (2.12).
            if (rd == null) {
                rd = new RowData();
            }

            sliceCards.Add( curCB );
            // A row also closes at the last index of cardListReal; when filtering skips that
            // index, the open row is still in rd after the loop.
            if (sliceCards.Count >= maxColumns || cardListReal.Count - 1 == i) {
                rd.cards = sliceCards.ToArray();
                sliceCards.Clear();
                if (rdHeight > maxRdHeight - distYCard) {
                    rowsToDisp.Add( tempRows.ToArray() );
                    tempRows.Clear();
                    rdHeight = 0f;
                }
                tempRows.Add( rd );
                rdHeight += distYCard;
                rd = null;
            }
            Debug.Log( "Page " + rowsToDisp.Count + " " + (rd == null) + " " + curCB.dispName );
        }

        // Remaining rows become the last page.
        if (rd == null && tempRows.Count > 0) {
            rowsToDisp.Add( tempRows.ToArray() );
            tempRows.Clear();
        }

        // A pending row goes onto the current page if it fits, or else onto a page of its own.
        if (rd != null) {
            if (rdHeight > maxRdHeight - distYCard) {
                rowsToDisp.Add( tempRows.ToArray() );
                tempRows.Clear();
                rdHeight = 0f;
                tempRows.Add( rd );
                rowsToDisp.Add( tempRows.ToArray() );
            } else {
                tempRows.Add( rd );
                rowsToDisp.Add( tempRows.ToArray() );
            }
        }

        bookRows = rowsToDisp.ToArray();
        if (Debug.isDebugBuild) {
            Debug.Log( "pages " + bookRows.Length + " " + rowsToDisp.Count );
        }
    }

    protected void TryAddCardToDeck( CardGOController card ) {
    }

    /// <summary>
    /// A null or empty filter accepts everything; otherwise the card must match one entry of each
    /// non-empty filter.
    /// </summary>
    protected bool CheckCardFilter( CardBase cb, CardBase.ELEMENT[] eleFilter, CardBase.CARDTYPE[] typeFilter ) {
        if (cb == null) {
            return false;
        }

        bool elePass = false;
        bool typePass = false;

        if (eleFilter != null && eleFilter.Length > 0) {
            foreach (CardBase.ELEMENT ele in eleFilter) {
                if (ele == cb.element) {
                    elePass = true;
                    break;
                }
            }
            if (!elePass) {
                return false;
            }
        }
        if (typeFilter != null && typeFilter.Length > 0) {
            foreach (CardBase.CARDTYPE t in typeFilter) {
                if (t == cb.type) {
                    typePass = true;
                    break;
                }
            }
            if (!typePass) {
                return false;
            }
        }

        return true;
    }
}
