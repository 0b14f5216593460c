/*
 * Keeps the card board for a two-sided match: each side's player card and a row of minion slot
 * markers. A single static instance is set in Awake and cleared in OnDestroy, so card code can
 * reach the board through static helpers. Start gives each side's markers their owner and board
 * position, and lookups by controller rely on this. Targeting goes through GetTargets and
 * GetValidTargets: they collect candidates from one or both sides, drop SPELLPROOF cards where
 * immunity applies, and cut a side down to its GUARD cards when it has any. Update runs a delegate
 * that lifts chosen cards and later lerps them back to their saved positions, and protected phase
 * steps walk both sides' live minions before calling a completion callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine.UI;

public class MSBoardManager : MonoBehaviour
{
    #region static
    /// <summary>
    /// Number of minion columns per side that the targeting code assumes. GetTargets looks for a
    /// right-hand neighbour only when cardPos is below boardSize - 1, so with 3 columns only at
    /// positions 0 and 1.
    /// </summary>
    public const int boardSize = 3;
    /// <summary>
    /// The active instance, set in Awake and cleared in OnDestroy only while it still points at
    /// that object. Most static helpers return an empty or default result while it is null.
    /// </summary>
    protected static MSBoardManager boardManager;
    public static int resolutionStartPlayer = -1;
    /// <summary>
    /// Scratch list reused by GetTargets. It is cleared at the start of each call and callers
    /// receive a copied array, so later calls do not change earlier results.
    /// </summary>
    protected static List<CardGOController> targettingListTemp;

    #endregion static

    #region member
    /// <summary>
    /// State for one side: its controller, its player card and its ordered minion slots. A slot's
    /// index is its position in minionPosMarker, and Start writes the same index into each non-null
    /// marker's boardPos.
    /// </summary>
    [System.Serializable]
    public class PlayerBoardData
    {
        public MagicSchoolPlayerController mspc;
        public PlayerCardGO playerCard;

        /// <summary>
        /// One marker per board column. The code allows for a minion spanning several adjacent
        /// markers with the same currCGO, which is why several lookups skip or merge repeated
        /// entries.
        /// </summary>
        public BoardMinionPosMarker[] minionPosMarker;

        /// <summary>
        /// Places cgc in slot idx through the marker and returns the Transform that the marker's
        /// SetCGO gives back. A missing array or an out-of-range index returns null and leaves the
        /// board unchanged.
        /// </summary>
        public Transform SetPlayerMinion(CardGOController cgc, int idx)
        {
            if (minionPosMarker == null || idx < 0 || idx >= minionPosMarker.Length)
                return null;
            BoardMinionPosMarker bmpm = minionPosMarker[idx];
            return bmpm.SetCGO(cgc);
        }

        public CardGOController GetPlayerMinion(int idx)
        {
            if (minionPosMarker == null || idx < 0 || idx >= minionPosMarker.Length)
                return null;
            return minionPosMarker[idx].currCGO;
        }

        /// <summary>
        /// Returns the card data of the minion in slot idx, or null for a bad index or an empty
        /// slot. GetTargets relies on this null to fall back from the right neighbour to the left
        /// one.
        /// </summary>
        public CardBase GetMinionCard(int idx)
        {
            if (minionPosMarker == null || idx < 0 || idx >= minionPosMarker.Length)
                return null;
            if (minionPosMarker[idx].currCGO != null)
                return minionPosMarker[idx].currCGO.GetCard();
            return null;
        }

        /// <summary>
        /// Linear scan that returns the first slot holding cgo, so a minion spanning several slots
        /// reports its leftmost one. Returns -1 when the card is absent or the array is missing.
        /// </summary>
        public int GetMinionIdx(CardGOController cgo)
        {
            if (minionPosMarker == null)
                return -1;
            for (int i = 0; i < minionPosMarker.Length; ++i)
            {
                if (minionPosMarker[i].currCGO == cgo)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Matches on the marker object itself, not on its occupant, so a marker from the other
        /// side gives -1.
        /// </summary>
        public int GetBoardIdx(BoardMinionPosMarker bmpm)
        {
            if (minionPosMarker == null)
                return -1;
            for (int i = 0; i < minionPosMarker.Length; ++i)
            {
                if (minionPosMarker[i] == bmpm)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Clears every slot that holds cgo, not only the first, so a spanning minion leaves no
        /// slot behind. With doDestroy, the card's DestroyMe runs for each matching slot before
        /// that slot is emptied. Returns whether any slot matched.
        /// </summary>
        public bool RemoveCard(CardGOController cgo, bool doDestroy = true)
        {
            if (minionPosMarker == null)
                return false;
            bool removed = false;
            for (int i = 0; i < minionPosMarker.Length; ++i)
            {
                if (minionPosMarker[i].currCGO == cgo)
                {
                    if (doDestroy)
                        minionPosMarker[i].currCGO.DestroyMe();
                    minionPosMarker[i].SetCGO(null, true, true);
                    removed = true;
                }
            }
            return removed;
        }

    }



    /// <summary>
    /// Local side. Most lookups compare a controller with one side's mspc and use the other side
    /// when it does not match, so a controller that matches neither side gets the fallback side
    /// rather than null.
    /// </summary>
    public PlayerBoardData playerData;

    public PlayerBoardData opponentData;

    /// <summary>
    /// Start gives these two markers their owner; no other member of this class reads them.
    /// </summary>
    public BoardMinionPosMarker playerBoard;

    public BoardMinionPosMarker opponentBoard;

    public GameObject summoningSicknessPrefab;

    public AnimatorTriggerer deckFinishedAnim;
    

    /// <summary>
    /// Invoked by CheckMinionDeaths when a dead player is found after the integrity checks.
    /// OnDestroy drops every subscriber.
    /// </summary>
    protected GlobalConsts.DelegateVoid onHasDeadPlayer;

    /// <summary>
    /// Start positions of the cards being floated, keyed by card. UpdateCardFloatDown lerps back to
    /// these values, and ResetCardFloat snaps the cards to them and empties the map.
    /// </summary>
    protected Dictionary<CardGOController, UnityEngine.Vector3> cardFloatOriPos;
    /// <summary>
    /// Per-frame float step called from Update. It holds either the upward or the downward step and
    /// becomes null when a float finishes.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateCardFloat;
    /// <summary>
    /// Lerp factor per second: each frame covers deltaTime * 5 of the remaining distance, which is
    /// about 8% per frame at 60 fps.
    /// </summary>
    public float cardFloatLerpSpd = 5f;
    /// <summary>
    /// World y that floated cards rise to. It is an absolute height, not an offset from where each
    /// card starts.
    /// </summary>
    public float cardFloatToPos = 1.2f;

    /// <summary>
    /// Created in Start; until then CheckAddToAttackedList ignores additions.
    /// </summary>
    protected List<CardGOController> tempList;
    /// <summary>
    /// Scratch list shared by GetLeftRightMinions and S_GetAllBoardCards. Each copies it to an
    /// array and clears it before returning.
    /// </summary>
    protected List<CardGOController> retList;

    #endregion member


    #region delegate
    protected CardBase.DelegateCard onMinionSummon;
    
    /// <summary>
    /// Invoked by TriggerOnMinionDead with the dead minion's card data.
    /// </summary>
    protected CardBase.DelegateCard onMinionDead;
    
    /// <summary>
    /// Returns false when there is no board manager yet, so the caller can tell the subscription
    /// was dropped. Unlike the minion callback helpers, it does not reject a null delegate; adding
    /// null to a delegate has no effect.
    /// </summary>
    public static bool AddOnHasDeadPlayer(GlobalConsts.DelegateVoid del)
    {
        if (boardManager == null)
            return false;
        boardManager.onHasDeadPlayer += del;
        return true;
    }

    /// <summary>
    /// Does nothing when there are no subscribers or when the card is not a minion, so player cards
    /// and spells passed in raise nothing.
    /// </summary>
    public static void TriggerOnMinionDead(CardGOController cgo)
    {
        if (boardManager == null || boardManager.onMinionDead == null)
            return;
        if (cgo.GetCardType() != CardBase.CARDTYPE.MINION)
            return;
        boardManager.onMinionDead(cgo.GetCard());
    }

    /// <summary>
    /// Null delegates are ignored. A subscription made while the static instance is still null is
    /// lost.
    /// </summary>
    public static void AddOnMinionDeadCB(CardBase.DelegateCard del)
    {
        if (boardManager == null || del == null)
            return;
        boardManager.onMinionDead += del;
    }

    public static void RemoveOnMinionDeadCB(CardBase.DelegateCard del)
    {
        if (boardManager == null || del == null)
            return;
        boardManager.onMinionDead -= del;
    }

    public static void AddOnMinionSummonCB(CardBase.DelegateCard del)
    {
        if (boardManager == null || del == null)
            return;
        boardManager.onMinionSummon += del;
    }

    public static void RemoveOnMinionSummonCB(CardBase.DelegateCard del)
    {
        if (boardManager == null || del == null)
            return;
        boardManager.onMinionSummon -= del;
    }
    #endregion delegate

    #region static functions
    public static GameObject GetSummoningSicknessPrefab()
    {
        if (boardManager == null || boardManager.summoningSicknessPrefab == null)
            return null;
        return boardManager.summoningSicknessPrefab;
    }

    /// <summary>
    /// Returns positions 0, 1 and 2 as a new array on every call, whatever the arguments.
    /// </summary>
    public static int[] GetTargetPoses(CardBase source, int mainTarg)
    {
        return new int[] { 0, 1, 2 };
    }

    /// <summary>
    /// Resolves the final targets when source aims at mainTarg. The source's target-number setting
    /// chooses one target, the target plus one neighbour, or every valid target. Spells that cannot
    /// target immune cards skip SPELLPROOF cards. Unless skipGuard is set, each side with a GUARD
    /// card among the picks is cut down to its GUARD cards. offset shifts both neighbour lookups by
    /// the same amount.
    /// </summary>
    public static CardGOController[] GetTargets(CardBase source, CardGOController mainTarg, int offset = 0, bool skipGuard = false)
    {
        if (mainTarg == null)
            return new CardGOController[0];

        if (targettingListTemp == null)
            targettingListTemp = new List<CardGOController>();
        targettingListTemp.Clear();
        List<CardGOController> retList = targettingListTemp;

        // Without a board there is nothing to check against, so mainTarg is returned alone, with
        // no immunity or guard filtering.
        if (boardManager == null)
        {
            retList.Add(mainTarg);
            return retList.ToArray();
        }

        // A non-spell source ignores SPELLPROOF in the single and neighbour cases, and so does a
        // spell that reports it can target immune cards.
        bool isSpell = source.GetCardType() == CardBase.CARDTYPE.SPELL;
        bool canTargetImmune = source.CanTargetImmune();
        CardBase nbCard = null;

        // A target-number value that has no case here leaves the list empty, and an empty array is
        // returned.
        switch(source.GetTargetNumEnum())
        {
            case (CardBase.TARGETNUM.ONE_TARGET):
                if(!isSpell || canTargetImmune || !mainTarg.HasStatus(CardBase.EffectsData.EFFECT.SPELLPROOF))
                    retList.Add(mainTarg);
                break;
            case (CardBase.TARGETNUM.ONE_AND_NEIGHBOR_TARGET):
                if (!isSpell || canTargetImmune || !mainTarg.HasStatus(CardBase.EffectsData.EFFECT.SPELLPROOF))
                    retList.Add(mainTarg);
                // no neighbours for player card
                if (mainTarg.IsPlayerCard())
                    break;
                // check the side the target on
                MSBoardManager.PlayerBoardData targOwner = boardManager.GetPlayerBoardData(mainTarg.owner);
                // Prefers the slot just past the target's full width. With offset 0, a one-column
                // minion at 0 checks slot 1 and a two-column minion at 0 checks slot 2. At the
                // last column, or when that slot is empty, slot cardPos - 1 is tried; at position
                // 0 that is -1, and GetMinionCard returns null.
                if (mainTarg.cardPos < MSBoardManager.boardSize - 1)
                    nbCard = targOwner.GetMinionCard(mainTarg.cardPos + mainTarg.GetMinionSizeForPos() + offset);
                if(nbCard == null)
                    nbCard = targOwner.GetMinionCard(mainTarg.cardPos - 1 + offset);
                // The identity check keeps a wide minion from counting as its own neighbour when
                // the looked-up slot is still covered by it.
                if(nbCard != null && nbCard.GetCardGO() != mainTarg)
                {
                    if (!isSpell || canTargetImmune || !nbCard.GetCardGO().HasStatus(CardBase.EffectsData.EFFECT.SPELLPROOF))
                        retList.Add(nbCard.GetCardGO());
                }
                break;
            case (CardBase.TARGETNUM.ALL_TARGETS):
                // Here SPELLPROOF is filtered by canTargetImmune alone, for spells and non-spells
                // alike. GetValidTargets applies its own guard narrowing, and mainTarg need not be
                // in the result.
                retList.AddRange(boardManager.GetValidTargets(source.GetOwner(), source.GetTargetType(), !canTargetImmune, true));
                break;  // end case 2
        }

        // Guard narrowing. A first pass records whether each side, split by matching the source's
        // owner, has a GUARD card among the picks. A second pass removes the non-GUARD cards of
        // each such side. Example: picks are an enemy GUARD minion and the enemy player card;
        // hasOpGuard is set and the player card is removed.
        if(!skipGuard)
        {
            // The loops walk this copy because the second pass removes entries from retList.
            CardGOController[] choices = retList.ToArray();
            bool hasMyGuard = false;
            bool hasOpGuard = false;
            for (int i = 0; i < choices.Length; ++i)
            {
                if (!hasMyGuard && source.GetOwner() == choices[i].owner && choices[i].HasStatus(CardBase.EffectsData.EFFECT.GUARD))
                {
                    hasMyGuard = true;
                }
                else if (!hasOpGuard && source.GetOwner() != choices[i].owner && choices[i].HasStatus(CardBase.EffectsData.EFFECT.GUARD))
                {
                    hasOpGuard = true;
                }
            }

            if (hasMyGuard || hasOpGuard)
            {
                foreach (CardGOController cgo in choices)
                {
                    if (hasMyGuard && source.GetOwner() == cgo.owner && !cgo.HasStatus(CardBase.EffectsData.EFFECT.GUARD))
                    {
                        retList.Remove(cgo);
                    }
                    else if (hasOpGuard && source.GetOwner() != cgo.owner && !cgo.HasStatus(CardBase.EffectsData.EFFECT.GUARD))
                    {
                        retList.Remove(cgo);
                    }
                }
            }
        }

        // Returns a copy of the shared scratch list, so the caller's array stays the same when the
        // next call clears the list.
        return retList.ToArray();
    }

    /// <summary>
    /// Adds cgo only when tempList does not already contain it, so a card appears in tempList at
    /// most once.
    /// </summary>
    public static void CheckAddToAttackedList(CardGOController cgo)
    {
        if (boardManager == null)
            return;
        if(boardManager.tempList != null && !boardManager.tempList.Contains(cgo))
        {
            boardManager.tempList.Add(cgo);
        }
    }

    /// <summary>
    /// Each side is skipped when it has no data or no player card.
    /// </summary>
    public static void SetPlayercardEndParent()
    {
        if (boardManager == null)
            return;
        if (boardManager.playerData != null && boardManager.playerData.playerCard != null)
            boardManager.playerData.playerCard.SetParentToEndAnim();
        if(boardManager.opponentData != null && boardManager.opponentData.playerCard != null)
            boardManager.opponentData.playerCard.SetParentToEndAnim();
    }

    /// <summary>
    /// Drops the reference to a player card whose integrity check fails. GetValidTargets and other
    /// null-checking lookups then stop offering it.
    /// </summary>
    public static void CheckPlayerCardIntegrity()
    {
        if (boardManager == null)
            return;
        MSBoardManager.PlayerBoardData pdata = boardManager.playerData;
        if (pdata != null && pdata.playerCard != null && !pdata.playerCard.CheckCardIntegrity())
        {
            pdata.playerCard = null;
        }
        pdata = boardManager.opponentData;
        if (pdata != null && pdata.playerCard != null && !pdata.playerCard.CheckCardIntegrity())
        {
            pdata.playerCard = null;
        }
    }

    public static MagicSchoolPlayerController GetMainPlayerMSPC()
    {
        if (boardManager == null || boardManager.playerData == null)
            return null;
        return boardManager.playerData.mspc;
    }

    public static MSBoardManager GetBoardManager()
    {
        return boardManager;
    }

    public static PlayerCardGO S_GetOpponentCard(MagicSchoolPlayerController from)
    {
        if (boardManager == null)
            return null;
        return boardManager.GetOpponentCard(from);
    }

    public static PlayerCardGO S_GetPlayerCard(MagicSchoolPlayerController from)
    {
        if (boardManager == null)
            return null;
        return boardManager.GetPlayerCard(from);
    }

    /// <summary>
    /// Defaults checkGuard to true, unlike the instance method it forwards to.
    /// </summary>
    public static CardGOController S_GetClosesOpponentCardFromLane(MagicSchoolPlayerController from, int idx, bool checkGuard = true)
    {
        if (boardManager == null)
            return null;
        return boardManager.GetClosesOpponentCardFromLane(from, idx, checkGuard);
    }

    /// <summary>
    /// Collects the minions beside slot idx on owner's side: slot idx - 1, plus idx + 2 when source
    /// spans more than one column, or idx + 1 otherwise. Example: a two-column source at idx 0
    /// checks slot -1 (nothing there) and slot 2. A lookup that lands on source itself is skipped.
    /// </summary>
    public static CardGOController[] GetLeftRightMinions(MagicSchoolPlayerController owner, int idx, CardGOController source = null)
    {
        if (boardManager.retList == null)
            boardManager.retList = new List<CardGOController>();
        List<CardGOController> retList = boardManager.retList;

        CardGOController cgo = MSBoardManager.S_GetMinion(owner, idx - 1);
        if (cgo != null && cgo != source)
        {
            retList.Add(cgo);
        }
        if (source != null && source.GetMinionSizeForPos() > 1)
        {
            cgo = MSBoardManager.S_GetMinion(owner, idx + 2);
        }
        else
            cgo = MSBoardManager.S_GetMinion(owner, idx + 1);
        if (cgo != null && cgo != source)
        {
            retList.Add(cgo);
        }
        CardGOController[] ret = retList.ToArray();
        retList.Clear();
        return ret;
    }


    public static CardGOController S_GetClosesMyCardFromLane(MagicSchoolPlayerController from, int idx)
    {
        if (boardManager == null)
            return null;
        return boardManager.GetClosesMyCardFromLane(from, idx);
    }

    public static PlayerCardGO GetMainPlayerCard()
    {
        if (boardManager == null || boardManager.playerData == null)
            return null;
        return boardManager.playerData.playerCard;
    }

    /// <summary>
    /// Unlike S_GetMinion, a controller that matches neither side gets null here, not the opposing
    /// side's minion.
    /// </summary>
    public static CardGOController S_GetMyMinion(MagicSchoolPlayerController from, int idx = 0)
    {
        if (boardManager == null)
            return null;
        if (boardManager.playerData != null && boardManager.playerData.mspc == from)
        {
            return boardManager.playerData.GetPlayerMinion(idx);
        }
        else if (boardManager.opponentData != null && boardManager.opponentData.mspc == from)
        {
            return boardManager.opponentData.GetPlayerMinion(idx);
        }
        return null;
    }

    /// <summary>
    /// Requires both sides to exist, and reads the slot on the side opposite from.
    /// </summary>
    public static CardGOController S_GetOppMinion(MagicSchoolPlayerController from, int idx = 0)
    {
        if (boardManager == null)
            return null;
        if (boardManager.playerData != null && boardManager.playerData.mspc == from && boardManager.opponentData != null)
        {
            return boardManager.opponentData.GetPlayerMinion(idx);
        }
        else if (boardManager.opponentData != null && boardManager.opponentData.mspc == from && boardManager.playerData != null)
        {
            return boardManager.playerData.GetPlayerMinion(idx);
        }
        return null;
    }

    /// <summary>
    /// Returns the owner's player card first, then each distinct minion from left to right. A slot
    /// equal to the previous slot is skipped, so slots [A, A, B] give [player, A, B]. The player
    /// card is added even when it is null.
    /// </summary>
    public static CardGOController[] S_GetAllBoardCards(MagicSchoolPlayerController owner)
    {
        if (boardManager == null)
            return null;

        MSBoardManager.PlayerBoardData pbd = boardManager.playerData;
        if(pbd == null || pbd.mspc != owner)
        {
            pbd = boardManager.opponentData;
        }
        if (pbd == null)
            return null;

        if (boardManager.retList == null)
            boardManager.retList = new List<CardGOController>();
        List<CardGOController> retList = boardManager.retList;
        retList.Clear();
        retList.Add(pbd.playerCard);
        CardGOController bf = null;
        CardGOController cardCGO = null;
        for(int i = 0; i < pbd.minionPosMarker.Length; ++i)
        {
            cardCGO = pbd.minionPosMarker[i].currCGO;
            if(cardCGO != bf && cardCGO != null)
                retList.Add(cardCGO);
            bf = cardCGO;
        }
        CardGOController[] ret = retList.ToArray();
        retList.Clear();
        return ret;
    }

    /// <summary>
    /// Uses opponentData for any owner that does not match the local side.
    /// </summary>
    public static CardGOController S_GetMinion(MagicSchoolPlayerController owner, int idx = 0)
    {
        if (boardManager == null)
            return null;
        MSBoardManager.PlayerBoardData pbd = boardManager.playerData;
        if (pbd == null || pbd.mspc != owner)
        {
            pbd = boardManager.opponentData;
        }
        if (pbd == null)
            return null;
        return pbd.GetPlayerMinion(idx);
    }

    public static void S_MoveCardsUp(CardGOController[] cards)
    {
        if (boardManager == null)
            return;

        boardManager.MoveCardsUp(cards);
    }

    public static void S_MoveCardsDown()
    {
        if (boardManager == null)
            return;

        boardManager.MoveCardsDown();
    }

    /// <summary>
    /// Returns 0 when there is no board manager, and -1 when the marker is not on the chosen side.
    /// </summary>
    public static int GetMinionPosIdx(MagicSchoolPlayerController owner, BoardMinionPosMarker bmpm)
    {
        if (boardManager == null)
            return 0;
        MSBoardManager.PlayerBoardData pbd = boardManager.playerData;
        if (pbd.mspc != owner)
        {
            pbd = boardManager.opponentData;
        }
        return pbd.GetBoardIdx(bmpm);
    }

    /// <summary>
    /// Searches the side opposite owner, chosen by comparing owner with the local side.
    /// </summary>
    public static int GetOppMinionPosIdx(MagicSchoolPlayerController owner, CardGOController cgo)
    {
        if (boardManager == null)
            return 0;
        MSBoardManager.PlayerBoardData pbd = boardManager.playerData;
        if (pbd.mspc == owner)
        {
            pbd = boardManager.opponentData;
        }
        return pbd.GetMinionIdx(cgo);
    }

    public static int GetMinionPosIdx(MagicSchoolPlayerController owner, CardGOController cgo)
    {
        if (boardManager == null)
            return 0;
        MSBoardManager.PlayerBoardData pbd = boardManager.playerData;
        if (pbd.mspc != owner)
        {
            pbd = boardManager.opponentData;
        }
        return pbd.GetMinionIdx(cgo);
    }

    /// <summary>
    /// Returns one entry per slot in slot order, so indices match board positions and empty slots
    /// are null. A spanning minion appears in every slot it covers. With checkGuard, minions
    /// without GUARD are also set to null, leaving only guards in place; GetFrontCard uses this to
    /// find a guard.
    /// </summary>
    public static CardGOController[] GetBoardMinions(MagicSchoolPlayerController owner, bool checkGuard = false)
    {
        if (boardManager == null)
            return new CardGOController[0];
        MSBoardManager.PlayerBoardData pbd = boardManager.playerData;
        if (pbd.mspc != owner)
        {
            pbd = boardManager.opponentData;
        }

        CardGOController[] retList = new CardGOController[pbd.minionPosMarker.Length];
        for (int i = 0; i < retList.Length; ++i)
        {
            if (!checkGuard || pbd.minionPosMarker[i].currCGO == null)
            {
                retList[i] = pbd.minionPosMarker[i].currCGO;
            }
            else
            {
                if (pbd.minionPosMarker[i].currCGO.HasStatus(CardBase.EffectsData.EFFECT.GUARD))
                    retList[i] = pbd.minionPosMarker[i].currCGO;
                else
                    retList[i] = null;
            }
        }
        return retList;
    }

    /// <summary>
    /// Uses the source card's own target type and immunity flag, with guard narrowing on. Returns
    /// null, not an empty array, when there is no board or no card.
    /// </summary>
    public static CardGOController[] S_GetValidTargets(CardGOController source)
    {
        if (boardManager == null || source.GetCard() == null)
            return null;
        return boardManager.GetValidTargets(source.owner, source.GetCard().GetTargetType(), !source.CanTargetImmune());
    }

    /// <summary>
    /// Returns the side's own marker array, not a copy, so changes to its elements affect the
    /// board.
    /// </summary>
    public static BoardMinionPosMarker[] GetBoardPosMarkers(MagicSchoolPlayerController owner)
    {
        if (boardManager == null)
            return null;
        MSBoardManager.PlayerBoardData pbd = boardManager.playerData;
        if (pbd.mspc != owner)
        {
            pbd = boardManager.opponentData;
        }
        return pbd.minionPosMarker;
    }

    public static BoardMinionPosMarker[] GetOppBoardPosMarkers(MagicSchoolPlayerController owner)
    {
        if (boardManager == null)
            return null;
        MSBoardManager.PlayerBoardData pbd = boardManager.playerData;
        if (pbd.mspc == owner)
        {
            pbd = boardManager.opponentData;
        }
        return pbd.minionPosMarker;
    }
    #endregion static functions

    #region members functions
    /// <summary>
    /// Starts a float. Any float still running is first snapped back to its saved positions. Then
    /// each card's current position is saved and Update starts lerping the cards up. A card listed
    /// twice makes Dictionary.Add throw.
    /// </summary>
    public void MoveCardsUp(CardGOController[] cards)
    {
        if (cardFloatOriPos == null)
            cardFloatOriPos = new Dictionary<CardGOController, UnityEngine.Vector3>();
        if (cardFloatOriPos.Count > 0)
            ResetCardFloat();
        for (int i = 0; i < cards.Length; ++i)
        {
            cardFloatOriPos.Add(cards[i], cards[i].transform.position);
        }
        updateCardFloat = new GlobalConsts.DelegateVoid(UpdateCardFloatUp);
    }

    /// <summary>
    /// Switches Update to the return lerp, using the positions saved by MoveCardsUp. Without an
    /// earlier MoveCardsUp it does nothing.
    /// </summary>
    public void MoveCardsDown()
    {
        if (cardFloatOriPos == null)
            return;

        updateCardFloat = new GlobalConsts.DelegateVoid(UpdateCardFloatDown);
    }

    /// <summary>
    /// Any from that is not the opposing controller counts as the local side, so its opponent card
    /// comes from opponentData.
    /// </summary>
    public PlayerCardGO GetOpponentCard(MagicSchoolPlayerController from)
    {
        if(opponentData != null && opponentData.mspc == from)
        {
            return playerData.playerCard;
        }
        else
        {
            return opponentData.playerCard;
        }
    }

    public PlayerCardGO GetPlayerCard(MagicSchoolPlayerController from)
    {
        if (opponentData != null && opponentData.mspc == from)
        {
            return opponentData.playerCard;
        }
        else
        {
            return playerData.playerCard;
        }
    }

    /// <summary>
    /// Picks the front card of lane idx on the side opposite from. See GetFrontCard for how
    /// checkGuard changes the choice.
    /// </summary>
    public CardGOController GetClosesOpponentCardFromLane(MagicSchoolPlayerController from, int idx, bool checkGuard = false)
    {
        if (opponentData != null && opponentData.mspc == from)
        {
            return GetFrontCard(playerData, idx, checkGuard);
        }
        else
        {
            return GetFrontCard(opponentData, idx, checkGuard);
        }
    }

    public CardGOController GetClosesMyCardFromLane(MagicSchoolPlayerController from, int idx, bool checkGuard = false)
    {
        if (opponentData != null && opponentData.mspc == from)
        {
            return GetFrontCard(opponentData, idx, checkGuard);
        }
        else
        {
            return GetFrontCard(playerData, idx, checkGuard);
        }
    }

    /// <summary>
    /// Builds the candidates for target as seen from from: minions from live slots only, and player
    /// cards only while still assigned. Then SPELLPROOF cards are removed when checkImmune is set,
    /// and with checkGuard each side that holds a GUARD card keeps only its GUARD cards. A target
    /// value with no case gives an empty array.
    /// </summary>
    public CardGOController[] GetValidTargets(MagicSchoolPlayerController from, CardBase.TARGET target, bool checkImmune = false, bool checkGuard = true)
    {
        List<CardGOController> choices = new List<CardGOController>();

        if (from == null)
            return choices.ToArray();

        MSBoardManager.PlayerBoardData fromPbd;
        MSBoardManager.PlayerBoardData oppPbd;
        // Any controller other than the opposing one, including one that matches neither side,
        // counts as the local side.
        if (opponentData.mspc == from)
        {
            fromPbd = opponentData;
            oppPbd = playerData;
        }
        else
        {
            fromPbd = playerData;
            oppPbd = opponentData;
        }

        switch (target)
        {
            case (CardBase.TARGET.MINIONS):
                choices.AddRange(GetLiveMinions(fromPbd));
                choices.AddRange(GetLiveMinions(oppPbd));
                break;
            case (CardBase.TARGET.PLAYERS):
                if(fromPbd.playerCard != null)
                    choices.Add(fromPbd.playerCard);
                if (oppPbd.playerCard != null)
                    choices.Add(oppPbd.playerCard);
                break;
            case (CardBase.TARGET.OPP_CARDS):
                choices.AddRange(GetLiveMinions(oppPbd));
                if (oppPbd.playerCard != null)
                    choices.Add(oppPbd.playerCard);
                break;
            case (CardBase.TARGET.OPP_MINION):
                choices.AddRange(GetLiveMinions(oppPbd));
                break;
            case (CardBase.TARGET.OPP_PLAYER):
                if (oppPbd.playerCard != null)
                    choices.Add(oppPbd.playerCard);
                break;
            case (CardBase.TARGET.OWN_CARDS):
                choices.AddRange(GetLiveMinions(fromPbd));
                if (fromPbd.playerCard != null)
                    choices.Add(fromPbd.playerCard);
                break;
            case (CardBase.TARGET.OWN_MINION):
                choices.AddRange(GetLiveMinions(fromPbd));
                break;
            case (CardBase.TARGET.OWN_PLAYER):
                if (fromPbd.playerCard != null)
                    choices.Add(fromPbd.playerCard);
                break;
            case (CardBase.TARGET.ALL_CARDS):
                choices.AddRange(GetLiveMinions(fromPbd));
                choices.AddRange(GetLiveMinions(oppPbd));
                if (fromPbd.playerCard != null)
                    choices.Add(fromPbd.playerCard);
                if (oppPbd.playerCard != null)
                    choices.Add(oppPbd.playerCard);
                break;
        }

        // Copy of the candidates, so removal from choices while this array is walked is safe.
        // A SPELLPROOF guard removed by the immunity check does not count as a guard.
        CardGOController[] minions = choices.ToArray();
        bool hasFriendlyGuard = false;
        bool hasOpGuard = false;
        for (int i = 0; i < minions.Length; ++i)
        {
            // immune target check
            if (checkImmune && minions[i].HasStatus(CardBase.EffectsData.EFFECT.SPELLPROOF))
            {
                choices.Remove(minions[i]);
                continue;
            }

            if (!hasFriendlyGuard && minions[i].owner == from && minions[i].HasStatus(CardBase.EffectsData.EFFECT.GUARD))
            {
                hasFriendlyGuard = true;
            }
            else if (!hasOpGuard && minions[i].owner != from && minions[i].HasStatus(CardBase.EffectsData.EFFECT.GUARD))
            {
                hasOpGuard = true;
            }
        }

        // Each side is narrowed separately, so a friendly guard never hides enemy cards. Example:
        // OPP_CARDS with an enemy GUARD minion, a second enemy minion and the enemy player card
        // leaves only the GUARD minion.
        if (checkGuard)
        {
            if (hasFriendlyGuard || hasOpGuard)
            {
                foreach (CardGOController cur in minions)
                {
                    if (hasFriendlyGuard && from == cur.owner && !cur.HasStatus(CardBase.EffectsData.EFFECT.GUARD))
                    {
                        choices.Remove(cur);
                    }
                    else if (hasOpGuard && from != cur.owner && !cur.HasStatus(CardBase.EffectsData.EFFECT.GUARD))
                    {
                        choices.Remove(cur);
                    }
                }
            }
        }

        return choices.ToArray();
    }

    /// <summary>
    /// Lists each living minion once, in slot order. Null markers and empty or dead slots are
    /// skipped, and a minion covering several slots appears only at its first slot. A new list is
    /// built on every call.
    /// </summary>
    public CardGOController[] GetLiveMinions(MSBoardManager.PlayerBoardData pbd)
    {
        List<CardGOController> retList = new List<CardGOController>();
        retList.Clear();
        if (pbd == null || pbd.minionPosMarker == null)
            return retList.ToArray();
        foreach (BoardMinionPosMarker pm in pbd.minionPosMarker)
        {
            if (pm == null)
                continue;
            CardGOController cgo = pm.currCGO;
            if (cgo != null && cgo.GetIsAlive())
            {
                if (!retList.Contains(cgo))
                    retList.Add(cgo);
                else
                    continue;
            }
        }

        CardGOController[] ret = retList.ToArray();
        retList.Clear();
        return ret;
    }

    public void RemoveCardFromBoard(CardBase cb)
    {
        RemoveCardFromBoard(cb, true);
    }

    /// <summary>
    /// Chooses the side by the card object's owner, using opponentData when that owner is not the
    /// local controller, then clears every slot holding the card.
    /// </summary>
    public void RemoveCardFromBoard(CardBase cb, bool doDestroy)
    {
        MSBoardManager.PlayerBoardData pdata;
        if(cb.GetCardGO().owner == playerData.mspc)
        {
            pdata = playerData;
        }
        else
        {
            pdata = opponentData;
        }
        pdata.RemoveCard(cb.GetCardGO(), doDestroy);
    }
    #endregion

    #region unity
    /// <summary>
    /// Clears the static instance only if it still points here, so destroying an older board after
    /// a newer board's Awake keeps the newer one registered.
    /// </summary>
    void OnDestroy()
    {
        if (boardManager == this)
            boardManager = null;
        onHasDeadPlayer = null;
    }

    /// <summary>
    /// Registers this instance; a later board's Awake replaces it.
    /// </summary>
    void Awake()
    {
        boardManager = this;
    }

    // Use this for initialization
    void Start () {
        tempList = new List<CardGOController>();
        // The local side takes its controller from its player card when there is one, and
        // otherwise keeps whatever mspc it already holds. Its markers are wired in either case.
        if (playerData != null)
        {
            if (playerData.playerCard != null)
                playerData.mspc = playerData.playerCard.owner;
            if (playerData.minionPosMarker != null)
            {
                // idx advances only for non-null markers, so after a null entry each later
                // marker's boardPos is one lower than its array index.
                int idx = 0;
                foreach (BoardMinionPosMarker val in playerData.minionPosMarker)
                {
                    if (val != null)
                    {
                        val.AddOnReleaseDelegate(OnReleaseMinionPos);
                        val.SetOwner(playerData.mspc);
                        val.boardPos = idx++;
                    }
                }
            }
            if (playerBoard != null)
            {
                playerBoard.SetOwner(playerData.mspc);
            }
        }

        // The opposing side is wired only when it has a player card; without one, its markers get
        // no owner, board position or release callback.
        if (opponentData != null && opponentData.playerCard != null)
        {
            opponentData.mspc = opponentData.playerCard.owner;
            if (opponentData.minionPosMarker != null)
            {
                int idx = 0;
                foreach (BoardMinionPosMarker val in opponentData.minionPosMarker)
                {
                    if (val != null)
                    {
                        val.AddOnReleaseDelegate(OnReleaseMinionPos);
                        val.SetOwner(opponentData.mspc);
                        val.boardPos = idx++;
                    }
                }
            }
            if (opponentBoard != null)
            {
                opponentBoard.SetOwner(opponentData.mspc);
            }
        }
    }

    // Update is called once per frame
    void Update () {
        // Runs the current float step once per frame; the step clears itself when the float
        // finishes.
        if (updateCardFloat != null)
            updateCardFloat.Invoke();	
	}

    /// <summary>
    /// Returns opponentData for any owner that does not match the local side.
    /// </summary>
    protected MSBoardManager.PlayerBoardData GetPlayerBoardData(MagicSchoolPlayerController owner)
    {
        if (playerData != null && playerData.mspc == owner)
            return playerData;
        else
            return opponentData;
    }

    protected void OnReleaseMinionPos(BoardMinionPosMarker bmpm)
    {

    }

    /// <summary>
    /// Hooks the minion card's destroyed callback to RemoveCardFromBoard, so the board drops the
    /// card. The cast throws when the card is not a CardMinion.
    /// </summary>
    protected void SetOnDestroyCardMinion(CardGOController cardGO)
    {
        if (cardGO == null)
            return;
        CardBase cb = cardGO.GetCard();
        if (cb == null)
            return;

        ((CardMinion)cb).AddOnCardDestroyed(RemoveCardFromBoard);
    }

    /// <summary>
    /// Without checkGuard, returns the minion in lane pos, or the side's player card when that lane
    /// is empty. With checkGuard it prefers, in order: a guard in lane pos, the leftmost guard on
    /// the side, a player card with GUARD, then the unguarded result. Example: lanes [Guard, empty,
    /// B] with pos 2 give the guard in lane 0.
    /// </summary>
    protected CardGOController GetFrontCard(MSBoardManager.PlayerBoardData pdata, int pos, bool checkGuard = false)
    {
        CardGOController ret;
        if(!checkGuard)
        {
            ret = pdata.GetPlayerMinion(pos);
            if (ret != null)
                return ret;
            return pdata.playerCard;
        }

        // Finds the side by its controller, so this relies on the two sides having different
        // controllers.
        CardGOController[] frontRow = GetBoardMinions(pdata.mspc, true);
        // An empty array arises only when the side has no slots.
        if (frontRow == null || frontRow.Length == 0)
        {
            if (pdata.playerCard.HasStatus(CardBase.EffectsData.EFFECT.GUARD))
                return pdata.playerCard;
            return GetFrontCard(pdata, pos);
        }

        if (pos >= 0 && pos < frontRow.Length && frontRow[pos] != null)
            return frontRow[pos];

        for (int i = 0; i < frontRow.Length; ++i)
        {
            if (frontRow[i] != null)
                return frontRow[i];
        }

        if (pdata.playerCard.HasStatus(CardBase.EffectsData.EFFECT.GUARD))
            return pdata.playerCard;
        return GetFrontCard(pdata, pos);

    }

    /// <summary>
    /// Runs the card integrity check, with true, for every occupied slot on both sides; a spanning
    /// minion is checked once per slot it covers. Then raises onHasDeadPlayer if any player is
    /// dead, and calls doneCB without a null check, so doneCB must not be null.
    /// </summary>
    protected void CheckMinionDeaths(GlobalConsts.DelegateVoid doneCB)
    {
        if (Debug.isDebugBuild)
            Debug.Log("CheckMinionDeaths");
        // player A
        MSBoardManager.PlayerBoardData pdata = playerData;
        if (pdata != null)
        {
            CardGOController cgoC;
            foreach (BoardMinionPosMarker m in pdata.minionPosMarker)
            {
                cgoC = m.currCGO;
                if (cgoC != null && cgoC.GetCard() != null)
                {
                    cgoC.GetCard().CheckCardIntegrity(true);
                }
            }
        }
        // player B
        pdata = opponentData;
        if (pdata != null)
        {
            CardGOController cgoC;
            foreach (BoardMinionPosMarker m in pdata.minionPosMarker)
            {
                cgoC = m.currCGO;
                if (cgoC != null && cgoC.GetCard() != null)
                {
                    cgoC.GetCard().CheckCardIntegrity(true);
                }
            }

        }

        if (MagicSchoolPlayerController.HasDeadPlayer(false))
        {
            if (onHasDeadPlayer != null)
                onHasDeadPlayer.Invoke();
        }

        doneCB.Invoke();
    }

    protected void ResetMinionAtkCounts()
    {

    }

    /// <summary>
    /// Notifies the local side first, then the opposing side: each side's player card, then its
    /// live minions in slot order. Each side that is present must have a player card.
    /// </summary>
    protected void DoStartBoardResolution(GlobalConsts.DelegateVoid doneCB)
    {
        // Add start functions for both player
        // player A
        MSBoardManager.PlayerBoardData pdata = playerData;
        if (pdata != null)
        {
            pdata.playerCard.OnStartBoardResolution();
            CardGOController[] minions = GetLiveMinions(pdata);
            foreach (CardGOController m in minions)
            {
                m.OnStartBoardResolution();
            }
        }
        // player B
        pdata = opponentData;
        if (pdata != null)
        {
            pdata.playerCard.OnStartBoardResolution();
            CardGOController[] minions = GetLiveMinions(pdata);
            foreach (CardGOController m in minions)
            {
                m.OnStartBoardResolution();
            }
        }

        if (doneCB != null)
            doneCB.Invoke();
    }

    /// <summary>
    /// The loops take no action for each minion; the step's effect is calling doneCB.
    /// </summary>
    protected void DoEndTurnBoardCards(GlobalConsts.DelegateVoid doneCB)
    {
        // player A
        MSBoardManager.PlayerBoardData pdata = playerData;
        if (pdata != null)
        {
            CardGOController[] minions = GetLiveMinions(pdata);
            foreach (CardGOController m in minions)
            {
                // No endturn update
            }
        }
        // player B
        pdata = opponentData;
        if (pdata != null)
        {
            CardGOController[] minions = GetLiveMinions(pdata);
            foreach (CardGOController m in minions)
            {
                // no end turn update
            }
        }

        if (doneCB != null)
            doneCB.Invoke();

    }

    /// <summary>
    /// Same order as DoStartBoardResolution: each side's player card, then its live minions, each
    /// calling OnEndCastTurn before doneCB runs.
    /// </summary>
    protected void DoEndCastTurnBoardCards(GlobalConsts.DelegateVoid doneCB)
    {
        // player A
        MSBoardManager.PlayerBoardData pdata = playerData;
        if (pdata != null)
        {
            pdata.playerCard.OnEndCastTurn();
            CardGOController[] minions = GetLiveMinions(pdata);
            foreach (CardGOController m in minions)
            {
                m.OnEndCastTurn();
            }
        }
        // player B
        pdata = opponentData;
        if (pdata != null)
        {
            pdata.playerCard.OnEndCastTurn();
            CardGOController[] minions = GetLiveMinions(pdata);
            foreach (CardGOController m in minions)
            {
                m.OnEndCastTurn();
            }
        }

        if (doneCB != null)
            doneCB.Invoke();

    }

    /// <summary>
    /// Adds to list the cards that an attack of width atkSize hits in lanes pos and pos + 1,
    /// keeping only cards for which HasCounterAtkAgainst is true. Width 1, or pos at or past
    /// maxPos, checks only lane pos. Otherwise an empty lane pos adds no player card and lane pos +
    /// 1's front card is checked instead. When lane pos holds a minion, lane pos + 1 adds only a
    /// minion. Example: lanes [A, empty] check only A.
    /// </summary>
    protected void AddAtkTargets(List<CardGOController> list, MSBoardManager.PlayerBoardData targOwner, int pos, int maxPos, int atkSize = 1)
    {
        if (list == null)
            list = new List<CardGOController>();
        CardGOController cardTarg = GetFrontCard(targOwner, pos);

        if (atkSize == 1 || maxPos <= pos)
        {
            if (cardTarg.HasCounterAtkAgainst(atkSize))
                list.Add(cardTarg);
            return;
        }

        bool nextCol = false;
        // Main col target is a minion
        if (cardTarg != targOwner.playerCard)
        {
            if (cardTarg.HasCounterAtkAgainst(atkSize))
                list.Add(cardTarg);
            nextCol = true;
        }

        if (!nextCol)
        {
            cardTarg = GetFrontCard(targOwner, pos + 1);
            if (cardTarg.HasCounterAtkAgainst(atkSize))
                list.Add(cardTarg);
        }
        else
        {
            cardTarg = GetFrontCard(targOwner, pos + 1);
            if (cardTarg != targOwner.playerCard)
            {
                if (cardTarg.HasCounterAtkAgainst(atkSize))
                    list.Add(cardTarg);
            }
        }
    }

    /// <summary>
    /// Moves each saved card's y toward cardFloatToPos, keeping its x and z. Once every card is
    /// within 0.01 units (squared distance 0.0001) the step removes itself, leaving the saved start
    /// positions for MoveCardsDown.
    /// </summary>
    protected void UpdateCardFloatUp()
    {
        if (cardFloatOriPos == null)
            return;

        UnityEngine.Vector3 tempPos;
        bool floating = false;
        UnityEngine.Transform tf;
        foreach (KeyValuePair<CardGOController, UnityEngine.Vector3> kv in cardFloatOriPos)
        {
            tf = kv.Key.gameObject.transform;
            tempPos = tf.position;
            tempPos.y = cardFloatToPos;
            tf.position = UnityEngine.Vector3.Lerp(tf.position, tempPos, UnityEngine.Time.deltaTime * cardFloatLerpSpd);
            if (!floating && (tf.position - tempPos).sqrMagnitude > 0.0001f)
                floating = true;
        }

        if (!floating)
        {
            updateCardFloat -= UpdateCardFloatUp;
        }
    }

    /// <summary>
    /// Lerps active cards back to their saved positions; inactive cards are skipped and do not keep
    /// the float running. Once every active card is within 0.1 units (squared distance 0.01),
    /// ResetCardFloat snaps all cards home, including inactive ones, and ends the float.
    /// </summary>
    protected void UpdateCardFloatDown()
    {
        if (cardFloatOriPos == null)
            return;

        bool floating = false;
        UnityEngine.Transform tf;
        foreach (KeyValuePair<CardGOController, UnityEngine.Vector3> kv in cardFloatOriPos)
        {
            if (!kv.Key.gameObject.activeSelf)
                continue;
            tf = kv.Key.gameObject.transform;
            tf.position = UnityEngine.Vector3.Lerp(tf.position, kv.Value, UnityEngine.Time.deltaTime * cardFloatLerpSpd);
            if (!floating && (tf.position - kv.Value).sqrMagnitude > 0.01f)
                floating = true;
        }

        if (!floating)
        {
            ResetCardFloat();
        }
    }

    /// <summary>
    /// Snaps every saved card to its start position, empties the map and stops the per-frame step.
    /// MoveCardsUp calls it to end a float that is still running.
    /// </summary>
    protected void ResetCardFloat()
    {
        if (cardFloatOriPos == null)
            return;
        foreach (KeyValuePair<CardGOController, UnityEngine.Vector3> kv in cardFloatOriPos)
        {
            kv.Key.gameObject.transform.position = kv.Value;
        }
        cardFloatOriPos.Clear();
        updateCardFloat = null;
    }
    #endregion unity


    #region state functions

    /// <summary>
    /// Starts the deck-finished animation when one is assigned, minimizes the anim manager of
    /// player 0 when present, and then calls doneCB.
    /// </summary>
    protected void ShowDeckFinished(GlobalConsts.DelegateVoid doneCB)
    {
        if (deckFinishedAnim != null)
        {
            deckFinishedAnim.TriggerStart();
        }
        MagicSchoolPlayerController msp1 = MagicSchoolPlayerController.GetPlayer(0, false);
        if (msp1 != null && msp1.animManager != null)
        {
            msp1.animManager.SetMinimized(true);
        }

        if (doneCB != null)
            doneCB.Invoke();
    }
    #endregion state functions
}
