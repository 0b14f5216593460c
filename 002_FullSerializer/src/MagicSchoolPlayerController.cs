/*
 * Base controller for a player in a two-player card game built on Photon. Awake, through
 * AwakeInit, adds instances to a static playerList with the main player at index 0, and static
 * helpers answer questions across players: the opponent, highest or lowest mana, a dead player,
 * deck initialisation. Each instance owns a deck, a hand list of pooled card objects, and health
 * with temporary defence and bonus maximum health. Many hooks (GetCurrMana, CanChooseCast,
 * EndChooseCardToCast, SelectChooseCastTarget) are virtual with neutral defaults. Casting flows
 * from SelectCard to StartPanTargetting, then to a target-release method or
 * ServerChooseCastTarget, then to EndChooseCardToCast, and StopPanTargetting clears the glows.
 * Per-frame work is a swappable updateDelegate that is skipped while the game is paused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class MagicSchoolPlayerController : Photon.MonoBehaviour {
    /// <summary>
    /// Only WAITMULL is tested in this class: SelectCard ignores every selection while the player
    /// is in that phase.
    /// </summary>
    public enum PlayerPhases { READY, DRAW, WAITMULL, CHOOSING, WAIT, CAST, CHARGES, TARGETTING, RESOLUTION, RUNNING}
    public bool isMainPlayer = true;
    /// <summary>
    /// Shared by all instances. AwakeInit puts the main player at index 0 and DoOnDestroy removes
    /// entries. The static helpers return null, -1 or false while the list has not been created.
    /// </summary>
    protected static List<MagicSchoolPlayerController> playerList;
    public MSPlayerAnimManager animManager;

    public int health = 20;
    /// <summary>
    /// Init resets this to health. AddDefBuff raises it together with addHealth, so maxHealth minus
    /// addHealth is the unbuffed maximum.
    /// </summary>
    protected int maxHealth = 20;
    public int addHealth;
    public GameObject cardGOPrefab;
    public GlobalConsts.DelegateInt onAddTempDefense;
    public Transform cardStartPosition;
    public CardBase[] startWithCards;

    /// <summary>
    /// Absorbs damage before health does. AddTempDefence adds to it, and Damage uses it up first.
    /// </summary>
    protected int tempDefence;
    protected CardDeck deck;
    protected PlayerPhases currPhase;
    protected int selectedCardIdx = -1;
    /// <summary>
    /// The player's hand. AwakeInit creates it, and its size is capped at GlobalConsts.xtraHandMax
    /// by dropping the oldest card at index 0.
    /// </summary>
    protected List<CardGOController> handExtra;
    /// <summary>
    /// Run by Update each frame unless the game is paused; the hourglass methods add and remove
    /// themselves here to move between stages.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateDelegate;
    protected GlobalConsts.DelegateVoid loggingDelegate;
    protected CardBase selectedCard;
    protected float sideThreshold = 0.5f;
    protected float timer;
    protected bool confirmedSelect;
    protected Vector3 dragDelta;
    protected Vector3 oriDragPos;
    public int addPower;
    protected int manaCurveNum = -1;
    protected static bool canIncrementPlayer;
    protected bool previousSkipped;
    public GameObject hourglass;
    protected CardGOController lastBeamCard;
    protected bool hasInitDeck;
    /// <summary>
    /// Issued by GetAndIncrementCardIdCounter. It starts at 10000 unless SetCardIdCounter replaces
    /// it.
    /// </summary>
    protected int cardIdCounter = 10000;
    /// <summary>
    /// Filled by StartPanTargetting, checked by IsValidTarget and un-glowed by StopPanTargetting.
    /// </summary>
    protected CotSTargetable[] validTargetables;
    public CardBase[] debuggingDeck;
    
    public GlobalConsts.DelegateVoid onHealthChange;
    public HRVWrapper hrvWrapper;

    protected const string c_soundCardCast = "CoTS_CardDragOut";
    protected const string c_soundCardNoMana = "CoTS_InsufficientMP";
    protected const string c_soundCardDraw3 = "CoTS_StartingCardDeal";
    protected const string c_soundCardDraw = "CoTS_AddCardtoDeck";

    //STATIC FUNCTIONS

    public static void ResetPrevSkipped() {
        if (playerList == null) {
            return;
        }
        foreach (MagicSchoolPlayerController mspc in playerList) {
            mspc.previousSkipped = false;
        }
    }

    public static MagicSchoolPlayerController GetPlayerHighestPow() {
        if (playerList == null) {
            return null;
        }
        MagicSchoolPlayerController returnV = null;
        // The value -1 marks "no pick yet", so the first player is always taken. After each step
        // the threshold becomes the chosen player's mana: with mana 3 then 5, the pick moves to
        // the second player.
        float currPowerMax = -1;
        foreach (MagicSchoolPlayerController mspc in playerList) {
            if (currPowerMax == -1 || currPowerMax < mspc.GetCurrMana()) {
                returnV = mspc;
            } else if (currPowerMax == mspc.GetCurrMana()) {
                if (mspc == GetPlayer(0, true)) {
                    returnV = mspc;
                }
            }
            currPowerMax = returnV.GetCurrMana();
        }
        return returnV;
    }

    public static MagicSchoolPlayerController GetPlayerLowestPow() {
        if (playerList == null) {
            return null;
        }
        MagicSchoolPlayerController returnV = null;
        // Mirrors GetPlayerHighestPow with the comparison reversed: with mana 5 then 3, the pick
        // moves to the second player.
        float currPowerMax = -1;
        foreach (MagicSchoolPlayerController mspc in playerList) {
            if (currPowerMax == -1 || currPowerMax > mspc.GetCurrMana()) {
                returnV = mspc;
            } else if (currPowerMax == mspc.GetCurrMana()) {
                if (mspc == GetPlayer(0, true)) {
                    returnV = mspc;
                }
            }
            currPowerMax = returnV.GetCurrMana();
        }
        return returnV;
    }

    public static MagicSchoolPlayerController GetOpp(MagicSchoolPlayerController player) {
        if (playerList == null) {
            return null;
        }
        // Needs at least two entries. It returns playerList[1] for the player at index 0 and
        // playerList[0] for anyone else.
        return (player == playerList[0]) ? playerList[1] : playerList[0];
    }

    public static MagicSchoolPlayerController GetPlayer(int id = 0, bool networkId = false) {
        if (playerList == null) {
            return null;
        }
        // id is used directly as a list index, where 0 is the main player once one has registered.
        return playerList[id];
    }

    public static int GetMainPlayerId() {
        if (playerList == null) {
            return -1;
        }
        foreach (MagicSchoolPlayerController mspc in playerList) {
            if (mspc.isMainPlayer) {
                return mspc.GetPlayerId();
            }
        }
        return -1;
    }

    public static int GetPlayerID(MagicSchoolPlayerController mspcIN, bool networkId = false) {
        if (playerList == null || mspcIN == null) {
            return -1;
        }
        // The ID comes from the isMainPlayer flag, not from the player's list position.
        return mspcIN.isMainPlayer ? 0 : 1;
    }

    
    public static MagicSchoolPlayerController[] GetPlayerList() {
        if (playerList == null) {
            return null;
        }
        return playerList.ToArray();
    }

    public static bool HasDeadPlayer(bool doSetParent = false) {
        if (playerList == null) {
            return false;
        }
        bool retV = false;
        foreach (MagicSchoolPlayerController mspc in playerList) {
            if (mspc.health <= 0) {
                retV = true;
                break;
            }
        }
        if (retV) {
            if (doSetParent) {
                // The board is reparented only when a dead player exists and the caller asked for
                // it.
                MSBoardManager.SetPlayercardEndParent();
            }
        }
        return retV;
    }

    public static bool IsMainPlayer(MagicSchoolPlayerController mspc) {
        return mspc.isMainPlayer;
    }

    /// <summary>
    /// Returns true only when no player has flagged its deck as initialised.
    /// </summary>
    public static bool NoPlayerDeckHasInit() {
        if (playerList == null) {
            // With no list yet, this reports false rather than true.
            return false;
        }
        foreach (MagicSchoolPlayerController mspc in playerList) {
            if (mspc.HasInitDeck()) {
                return false;
            }
        }
        return true;
    }

    public virtual void SetCardIdCounter(int val) {
        cardIdCounter = val;
    }

    public int GetAndIncrementCardIdCounter() {
        int returnV;
        // Returns the current value and then advances it: the first call returns 10000 and leaves
        // 10001.
        cardIdCounter = (returnV = cardIdCounter) + 1;
        return returnV;
    }

    public virtual float GetCurrMana() {
        // The base mana is always 0. Subclasses override it, and the highest and lowest power
        // lookups compare these values.
        return 0;
    }

    public int GetPlayerId() {
        if (isMainPlayer) {
            return 0;
        }
        
        return 1;
    }

    public int GetDeckCardNum() {
        if (deck == null) {
            return 0;
        }
        return deck.GetCardNum();
    }

    public bool HasInitDeck() {
        return hasInitDeck;
    }

    public virtual void InitDeck(string[] activeDeck, int avatarId = -1, int randSeed = -1, bool randomPos = true) {
        // Set before building, so NoPlayerDeckHasInit sees this player as initialised whichever
        // source below supplies the deck.
        hasInitDeck = true;
        if (randSeed != -1) {
            // Seeds UnityEngine.Random before the deck is generated; -1 leaves the generator
            // unseeded.
            Random.InitState(randSeed);
        }
        // Deck source, in priority order: the inspector debuggingDeck, then the activeDeck
        // argument, then a debug deck when PlayerMetaData has not initialised, otherwise the saved
        // active deck.
        if (debuggingDeck != null && debuggingDeck.Length > 0) {
           deck = CardDeck.GenerateDeck(debuggingDeck, true, this);
        } else if (activeDeck != null && activeDeck.Length > 0) {
            deck = CardDeck.GenerateDeck(activeDeck, randomPos, this);
        } else if (!PlayerMetaData.HasInit()) {
            deck = CardDeck.GetDebugDeck(this);
        } else {
            deck = CardDeck.GenerateDeck(PlayerMetaData.GetActiveDeck(), true, this);
        }
        if (isMainPlayer) {
            AvatarLoader.S_SetPlayer1Ava(avatarId);
        } else {
            // The second player's avatar is set only in single-player mode.
            if (ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER
                && !isMainPlayer) {
                AvatarLoader.S_SetPlayer2Ava(avatarId);
            }
        }
    }

    public bool HasPrevSkipped() {
        return previousSkipped;
    }

    public bool HasCardToCast(int offset = 0) {
        int cardsLeftToCast = 0;
        // Counts hand cards that are non-null, castable and active. The offset is then subtracted:
        // with 2 such cards, an offset of 1 gives true and an offset of 2 gives false.
        for (int i = 0; i < handExtra.Count; ++i) {
            if (handExtra[i] != null) {
                if (handExtra[i].CanCast() && handExtra[i].gameObject.activeSelf) {
                    ++cardsLeftToCast;
                }
            }
        }
        return cardsLeftToCast-offset > 0;
    }

    public bool IsSelectedCard(CardGOController cgo) {
        if (selectedCard == null || selectedCard.GetCardGO() == null) {
            return false;
        }
        return selectedCard.GetCardGO() == cgo;
    }

    public void AddDefBuff(int val) {
        maxHealth += val;
        addHealth += val;
    }

    public int GetMaxHealth(bool baseMax = false) {
        if (baseMax) {
            // Unbuffed maximum: maxHealth 25 with addHealth 5 gives 20.
            return maxHealth - addHealth;
        }
        return maxHealth;
    }

    public string GetHealthString() {
        // Rich-text colour: red below maximum, green at maximum while buffs are active, plain
        // otherwise. For example, health 18 of 20 shows red.
        if (health < maxHealth) {
            return "<color=red>"+health+"</color>";
        } else if (addHealth > 0) {
            return "<color=green>"+health+"</color>";
        }
        return ""+health;
    }

    public void RemoveCardFromHand(CardBase cb, bool destroyCard = false, bool doAnim = false) {
        if (cb == null) {
            return;
        }
        // Walks backwards so RemoveAt does not skip entries. Every slot holding this card's object
        // is removed.
        for (int i = handExtra.Count - 1; i >= 0; --i) {
            if (handExtra[i] == cb.GetCardGO()) {
                handExtra.RemoveAt(i);
            }
        }
        if (destroyCard) {
            // Destroys the card's game object when it has one, otherwise the card itself.
            if (cb.GetCardGO() != null) {
                cb.GetCardGO().DestroyMe(false, true);
            } else {
                cb.DestroyMe();
            }
        }
        if (doAnim) {
            MoveHandCardsToXtraHand();
        }
    }

    public void RemoveCardFromDiscard(CardBase cb) {
        if (deck != null) {
            deck.RemoveCardFromDiscard(cb);
        }
    }

    public void PutCardIntoDiscard(CardBase cb) {
        if (deck != null) {
            deck.PutIntoDiscard(cb);
        }
    }

    public int GetTempDef() {
        return tempDefence;
    }

    public virtual int Heal(int val) {
        int start = health;
        // Clamped at maxHealth, and the return value is the amount actually healed: health 18, max
        // 20 and val 5 give 20 and return 2.
        health = Mathf.Min(maxHealth, health + val);

        if (onHealthChange != null) {
            onHealthChange();
        }

        return health-start;
    }

    public virtual int Damage(int val, bool countTempDef = true) {
        int retv = val;
        // Temporary defence absorbs first. With val 7 and tempDefence 3, health loses 4 and
        // defence becomes 0; with val 2, defence drops to 1 and health is untouched.
        if (val > tempDefence) {
            val -= tempDefence;
            tempDefence = 0;
        } else {
            tempDefence -= val;
            val = 0;
        }
        // Health can go below zero; HasDeadPlayer treats anything at or below 0 as dead.
        health -= val;

        if (onHealthChange != null) {
            onHealthChange();
        }

        // Returns the damage requested, not the part that got past defence.
        return retv;
    }

    public CardGOController[] GetCardsInHand() {
        if (handExtra == null) {
            // Returns an empty array rather than null, so callers can iterate at once.
            return (new CardGOController[0]);
        }
        return handExtra.ToArray();
    }

    public void AddTempDefence(int val) {
        tempDefence += val;
        if (onAddTempDefense != null) {
            onAddTempDefense(val);
        }
    }

    public PlayerPhases GetPhase() {
        return currPhase;
    }

    public virtual Vector3 GetPos() {
        return transform.position;
    }

    public virtual bool HasCardInHand(int idx) {
        if (idx < 0 || handExtra == null || idx >= handExtra.Count) {
            return false;
        }
        return handExtra[idx] != null;
    }

    public virtual void SelectChooseCastTarget(CardGOController targ, bool skipGuard = false) { }

    public virtual bool TargetReleaseOnTargetable(CotSTargetable targetable) {
        return false;
    }


    public virtual void TargetReleaseMinionPosMarker(BoardMinionPosMarker bmpm) {
        if (!CanChooseCast() || selectedCard == null) {
            return;
        }

        //CHOOSE MINION NUDGES
        if (selectedCard.GetCardType() == CardBase.CARDTYPE.MINION
                || selectedCard.CanCastOnMinionPos()) {
            TargetReleaseMinionPosMarker(MSBoardManager.GetMinionPosIdx(this, bmpm), bmpm.GetNudgeDirection());
        } else { //NO NUDGEs
            SelectChooseCastTarget(bmpm.currCGO);
        }
    }

    public virtual void TargetReleaseMinionPosMarker(int pos, int subVal = 0) {//used by network
        if (!CanChooseCast() || selectedCard == null) {
            return;
        }

        //CHOOSE POS TO PUT MINION
        if (selectedCard.GetCardType() == CardBase.CARDTYPE.MINION) {
            // The chosen slot is stored on the card object, and the cast ends only for a
            // non-negative slot.
            selectedCard.GetCardGO().tempVal = pos;
            if (selectedCard.GetCardGO().tempVal >= 0) {
                EndChooseCardToCast(false);
            }
        } else if (selectedCard.GetCardType() == CardBase.CARDTYPE.SPELL
                && selectedCard.GetSubType() == (int)CardBase.SUBTYPE.MINION_NUDGE) {
            CardSpell cs = (CardSpell)selectedCard;
            // Nudge spells get their target positions from the board manager for this slot and
            // then end the cast; other card types do nothing here.
            cs.targetPos = MSBoardManager.GetTargetPoses(cs, pos);
            EndChooseCardToCast(false);
        }
    }

    public int GetCardHandPos(CardGOController cgo) {
        for (int i = 0; i < handExtra.Count; ++i) {
            if (handExtra[i] != null && handExtra[i] == cgo) {
                return i;
            }
        }
        return -1;
    }

    public virtual bool ResetSelectCard() {
        selectedCard = null;
        selectedCardIdx = -1;
        // The selection is always cleared. The result is false when there is no animManager,
        // otherwise whatever its reset returns.
        return (animManager != null && animManager.ResetChooseCard());
    }

    public virtual void SelectCard(CardGOController cd) {
        if (!handExtra.Contains(cd)) {
            return;
        }
        if (currPhase == PlayerPhases.WAITMULL) {
            return;
        }
        // Clicking the already confirmed card again points the target cursor at it; any other
        // selection clears the confirmation.
        if (selectedCard == cd.GetCard() && confirmedSelect) {
            selectedCard.GetCardGO().SetTargetCursorToMe();
        } else {
            confirmedSelect = false;
        }
        dragDelta = Vector3.zero;
        selectedCard = cd.GetCard();
        oriDragPos = cd.transform.position;

        // The index stays -1 without an animManager, because it is only found inside that loop.
        selectedCardIdx = -1;
        if (animManager != null) {
            for (int i = 0; i < handExtra.Count; ++i) {
                if (handExtra[i] == cd) {
                    animManager.ChooseCard(i);
                    selectedCardIdx = i;
                }
            }
        }
    }

    public bool IsValidTarget(CotSTargetable val) {
        if (validTargetables == null || validTargetables.Length == 0) {
            return false;
        }
        foreach (CotSTargetable cst in validTargetables) {
            if (cst == val) {
                return true;
            }
        }
        return false;
    }

    public virtual void SelectedCardToViewCardPos() {
        if (animManager != null) {
            animManager.SetSelectedCardToViewPos();
        }
    }

    public virtual void StartPanTargetting() {
        validTargetables = null;
        if (selectedCard == null) {
            return;
        }
        bool canCast = true;
        CardPlayer pc = CotSGameState.S_GetPlayerCard(this);
        // A player whose card is terrified gets an empty target list. That list is not null, so
        // the card still moves to the cast position with nothing glowing.
        if (pc != null && pc.HasStatus(CardBase.EffectsData.EFFECT.TERRIFY, true, 0)) {
            canCast = false;
        }
        if (canCast) {
            validTargetables = CotSTargetable.S_GetValidTargets(selectedCard, true, null, null);
        } else {
            validTargetables = new CotSTargetable[0];
        }
        if (validTargetables == null) {
            return;
        }
        foreach (CotSTargetable cst in validTargetables) {
            if (cst != null) {
                cst.SetGlow(true, 0);
            }
        }
        if (animManager != null) {
            animManager.SetSelectedCardToCastPos();
        }
    }

    public virtual void StopPanTargetting() {
        if (validTargetables != null) {
            foreach (CotSTargetable cst in validTargetables) {
                if (cst != null) {
                    cst.SetGlow(false, 0);
                }
            }
        }
        // Also clears the glow on this player's board position markers.
        BoardMinionPosMarker[] bargs = MSBoardManager.GetBoardPosMarkers(this);
        if (bargs != null) {
            foreach (BoardMinionPosMarker bmpm in bargs) {
                if (bmpm != null) {
                    bmpm.SetGlow(false, 0, 1);
                }
            }
        }

        if (animManager != null) {
            animManager.SetSelectedCardToAnimPos();
        }


    }

    public bool CanMinimize() {
        return true;
    }

    public void SetHandResetGlows() {
        if (handExtra != null) {
            foreach (CardGOController cgo in handExtra) {
                if (cgo != null) {
                    cgo.ResetGlows();
                }
            }
        }
    }

    public void SetHandGlowWhite(bool val, bool extraHand = false, int color = 0) {
        if (handExtra != null) {
            foreach (CardGOController cgo in handExtra) {
                if (cgo != null) {
                    cgo.SetGlow(val, color);
                }
            }
        }
    }

    // Used by network AI only

    public int ServerChooseCastTarget(int handIdx, int targetPos, int subVal) {
        if (!CanChooseCast()) {
            return 1;
        }
        CardGOController cgo = GetCardInHand(handIdx);
        if (cgo == null) {
            return 2;
        }
        SelectCard(cgo);
        if (cgo.GetCardType() == CardBase.CARDTYPE.MINION) {
            // Minion positions may arrive offset by 11, so 13 becomes slot 2.
            if (targetPos > 10) {
                targetPos -= 11;
            }

            // A non-zero subVal, or a multi-slot minion placed away from slot 2, nudges the marker
            // by subVal units to the right. At slot 2, a multi-slot minion is nudged one unit
            // right.
            if (subVal != 0
                    || (targetPos != 2 && cgo.GetMinionSizeForPos() > 1)) {
                BoardMinionPosMarker[] bargs = MSBoardManager.GetBoardPosMarkers(this);
                if (bargs == null || targetPos < 0 || targetPos >= bargs.Length) {
                    return 3;
                }
                bargs[targetPos].OnEnterNudge(bargs[targetPos].transform.position + Vector3.right * subVal, cgo.GetMinionSizeForPos(), null);
            } else if (targetPos == 2 && cgo.GetMinionSizeForPos() > 1) {
                BoardMinionPosMarker[] bargs = MSBoardManager.GetBoardPosMarkers(this);
                if (bargs == null || targetPos < 0 || targetPos >= bargs.Length) {
                    return 3;
                }
                bargs[targetPos].OnEnterNudge(bargs[targetPos].transform.position + Vector3.right, cgo.GetMinionSizeForPos(), null);
            }
            TargetReleaseMinionPosMarker(targetPos);
        } else {
            CardGOController targCGO;
            BoardMinionPosMarker[] bargs; //only used for minion target

            bool opp = false;
            // Encoding for other cards: values of 20 and above are opponent slots less 21, lower
            // values are own slots less 11. A negative result means the player card itself, so 10
            // and 20 both give -1.
            if (targetPos >= 20) { // is an oppnent thing
                bargs = MSBoardManager.GetOppBoardPosMarkers(this);
                targetPos -= 21;
                opp = true;
            } else {
                bargs = MSBoardManager.GetBoardPosMarkers(this);
                targetPos -= 11;
            }
            if (targetPos < 0) {  // target neg 11 is the player/opp
                targCGO = opp
                    ? MSBoardManager.S_GetOpponentCard(this)
                    : MSBoardManager.S_GetPlayerCard(this);
            } else {
                if (bargs == null || targetPos < 0 || targetPos >= bargs.Length) {
                    return 3;
                }
                targCGO = bargs == null ? null : bargs[targetPos].currCGO;
            }

            // Nudge spells use only the position; every other card needs an occupant to target.
            if (selectedCard.GetCardType() == CardBase.CARDTYPE.SPELL 
                    && selectedCard.GetSubType() == (int)CardBase.SUBTYPE.MINION_NUDGE) { //Minion nudge
                TargetReleaseMinionPosMarker(targetPos);
            } else {
                if (targCGO == null) {
                    return 3;
                }
                SelectChooseCastTarget(targCGO, false);
            }
        }

        // A cast that completed leaves CanChooseCast false, which is reported as success.
        if (!CanChooseCast()) {
            return 0;
        }
        return 4;
    }

    public virtual void ConfirmSelect() { }

    public CardBase GetSelectedCard() {
        return selectedCard;
    }

    public virtual bool CanChooseCast() {
        return true;
    }

    public virtual float GetHrvScore(bool fromAccum=false) {
        if (isMainPlayer) {
            return hrvWrapper.HRV;
        }
        // Other players derive the score from cast power, so power 7 gives 0.7; with the base
        // accumulated fraction of 0 the score is 0.
        return GetCastPower() * 0.1f;
    }

    public virtual float GetAccumulatedPowerFrac() {
        return 0f;
    }

    public int GetBreathingPowerResult() {
        return 0;
    }
    
    public int GetCastPower() {
        // Rounded down, so an accumulated 3.8 gives a cast power of 3.
        return Mathf.FloorToInt(GetAccumulatedPowerFrac());
    }

    public CardGOController GetCardInHand(int idx) {
        if (handExtra == null) {
            return null;
        }
        // Indices at or beyond the hand size return null.
        if (idx < handExtra.Count) {
            return handExtra[idx];
        }
        return null;
    }

    public virtual bool EndChooseCardToCast(bool skipped = false, bool addNextPlayer = true, bool doBoardCards = true) {
        return true;
    }

    public CardGOController GetInstantiateCGO() {
        CardGOController cgoc = ObjectPooling.S_GetObjFromPool(cardGOPrefab, false).GetComponent<CardGOController>();
        return cgoc;
    }

    public CardGOController AddCardToHand(CardBase cb, bool doInstantiate = false) {
        if (doInstantiate) {
            // Instantiate clones the card, so the hand works on its own copy rather than on the
            // passed asset.
            cb = Instantiate(cb);
        }

        CardGOController cgoc = ObjectPooling.S_GetObjFromPool(cardGOPrefab, false).GetComponent<CardGOController>();

        cgoc.Init(cb);
        cgoc.SetOwner(this);
        if (handExtra == null) {
            handExtra = new List<CardGOController>();
        }
        handExtra.Add(cgoc);
        // At most one card is dropped per add: with xtraHandMax 7, adding an eighth card destroys
        // the oldest at index 0.
        if (handExtra.Count > GlobalConsts.xtraHandMax) {
            handExtra[0].DestroyMe(false, true);
            handExtra.RemoveAt(0);
        }
        cgoc.RemoveGemCastTxt();

        animManager.SetCardsInXtraHand(handExtra.ToArray(), true);

        return cgoc;
    }

    void OnDestroy() {
        DoOnDestroy();
    }

    protected virtual void DoOnDestroy() {
        if (playerList != null) {
            // Unregistering keeps the static lookups from returning destroyed players.
            playerList.Remove(this);
        }
    }

    void Awake() {
        AwakeInit();
    }

    void Start() {
        hrvWrapper = GetComponent<HRVWrapper>();
        Init();
    }

    void Update () {
        // While paused, no per-frame stage runs and timers held in updateDelegate stop counting.
        if (GlobalConsts.gamePause) {
            return;
        }
        if (updateDelegate != null) {
            updateDelegate();
        }
	}

	protected virtual void AwakeInit () {
        if (playerList == null) {
            playerList = new List<MagicSchoolPlayerController>();
        }
        // The main player is inserted at index 0 whatever the Awake order, which GetPlayer(0),
        // GetOpp and the power tie rule depend on.
        if (isMainPlayer) { // HACKS
            playerList.Insert(0, this);
        } else {
            playerList.Add(this);
        }

        handExtra = new List<CardGOController>();
    }

    protected virtual void Init() {
        // The inspector health becomes the maximum, and buff tracking restarts at zero.
        maxHealth = health;
        addHealth = 0;
        if (GlobalConsts.manacurve) {
            // manaCurveNum becomes 0 only when the mana curve is on; otherwise it stays -1.
            manaCurveNum = 0;
        }
    }

    protected void SetGoToParent(GameObject go, Transform targParent) {
        if (go == null || targParent == null) {
            return;
        }
        go.transform.SetParent(targParent);
        // reset transform values
        go.transform.localEulerAngles = Vector3.zero;
        // Zeroing the local rotation and position places the object at the new parent's origin.
        go.transform.localPosition = Vector3.zero;
    }

    protected void MoveHandCardsToXtraHand() {
        // Null slots from destroyed cards are removed first; the oldest cards are then dropped
        // until the hand fits xtraHandMax.
        for (int i = handExtra.Count - 1; i >= 0; --i) {
            if (handExtra[i] == null) {
                handExtra.RemoveAt(i);
            }
        }
        while (handExtra.Count > GlobalConsts.xtraHandMax) {
            handExtra[0].DestroyMe(false, true);
            handExtra.RemoveAt(0);
        }
        animManager.SetCardsInXtraHand(handExtra.ToArray(), true);
    }

    public void DoStartCards() {
        if (startWithCards == null || startWithCards.Length == 0) {
            return;
        }
        for (int i = 0; i < startWithCards.Length; ++i) {
            if (startWithCards == null) {
                break;
            }
            if (startWithCards[i] == null) {
                continue;
            }
            CardBase cb = Instantiate(startWithCards[i]);
            if (cb != null) {
                CardGOController cgoc = ObjectPooling.S_GetObjFromPool(cardGOPrefab, false).GetComponent<CardGOController>();
                cgoc.Init(cb);
                cgoc.SetOwner(this);
                handExtra.Add(cgoc);
                // Each starting card's instance ID is registered with CardDeck.
                CardDeck.RegisterStartCards(cgoc.GetCard().GetInstanceID());
                cb.RegisterNeededAssets();
            }
        }
        animManager.SetCardsInXtraHand(handExtra.ToArray(), true);
        // Cleared so a later call returns at once and the starting cards are dealt only once.
        startWithCards = null;
    }

    protected void UpdateWaitShowHourGlass() {
        // First stage: counts down the timer set by whoever added this method. On expiry it swaps
        // itself for UpdateWaitHourglass and shows the hourglass for 10.9 seconds.
        timer -= Time.deltaTime;
        if (timer > 0) {
            return;
        }
        updateDelegate -= UpdateWaitShowHourGlass; updateDelegate += UpdateWaitHourglass;
        timer = 10.9f;
        if (hourglass != null) {
            hourglass.SetActive(true);
        }
    }

    protected void UpdateWaitHourglass() {
        timer -= Time.deltaTime;
        if (timer > 0) {
            return;
        }
        // Second stage: removes itself once the 10.9 seconds run out, leaving updateDelegate
        // without a waiting stage.
        updateDelegate -= UpdateWaitHourglass;
    }

    protected void DiscardHand() {
        if (handExtra == null) {
            return;
        }
        for (int i = 0; i < handExtra.Count; ++i) {
            if (handExtra[i] != null) {
                handExtra[i].DestroyMe(false, true);
            }
            // Each slot is nulled after its card is destroyed; the cleared list is then passed to
            // the animManager as an empty hand.
            handExtra[i] = null;
        }
        handExtra.Clear();
        if (animManager != null) {
            animManager.SetCardsInXtraHand(handExtra.ToArray(), true);
        }
    }

    
}
