/*
 * Keeps pending card activations as tokens for each side of a scene-wide stack, with one list per
 * player plus a dictionary keyed by token id. The static S_ and lookup methods forward to the
 * instance that Awake stores, and they do nothing or return null or an empty array when there is
 * none. AddToken either activates a card at once or takes a pooled token, parents it under its
 * side, registers it, starts its entry animation and notifies listeners. Reordering is deferred:
 * UpdateTokens usually just raises a flag, and the next Update sorts each list by token time
 * before calling DoUpdate on the tokens through a copy of the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime;

public class CotSStack : MonoBehaviour {

    /// <summary>
    /// Set in Awake, so the last instance to wake wins; OnDestroy clears it only while it still
    /// points at the instance being destroyed.
    /// </summary>
    protected static CotSStack s_cotsStack;
    public delegate void OnAddToken(CotSStackToken token);

    //object references
    public Transform p1StackParent;
    public Transform p2StackParent;
    public GameObject cotsTokenPrefab;
    public GameObject cotsCreatureTokenPrefab;
    public Transform tempMidPoint1;
    public Transform tempMidPoint2;

    /// <summary>
    /// Multicast listeners called by AddToken with the new token after it is in its list and the
    /// dictionary but before any reordering.
    /// </summary>
    protected OnAddToken onAddTokenDelegate;

    /// <summary>
    /// Keyed by tokenId; RemoveToken(CotSStackToken) treats a token as registered only if its id is
    /// a key here.
    /// </summary>
    protected Dictionary<int, CotSStackToken> tokenDict;
    /// <summary>
    /// p1 holds main-player tokens (playerSide 0), p2 the other side (playerSide 1); after a sort,
    /// each token's index in its list is passed to UpdateTokenPos.
    /// </summary>
    protected List<CotSStackToken> p1TokenList;
    protected List<CotSStackToken> p2TokenList;
    /// <summary>
    /// Scratch buffer reused by DoTokenUpdates each frame, so the loop runs over a snapshot rather
    /// than the live list.
    /// </summary>
    protected List<CotSStackToken> tempList;

    /// <summary>
    /// Raised by a non-forced UpdateTokens and consumed by the next Update.
    /// </summary>
    protected bool updateTokensFlag;
    /// <summary>
    /// Sticky: once set it stays true until a forced UpdateTokens has sorted both lists.
    /// </summary>
    protected bool updateTokensForceNeedSortFlag;

    /// <summary>
    /// Starts at 0 and is pre-incremented, so the first token id is 1 and each later one is one
    /// higher.
    /// </summary>
    protected int incrementalTokenId;

    //Static functions
    public static void S_UpdateTokens(bool force = false, bool forceNeedSort = false)
    {
        if (s_cotsStack == null)
            return;
        s_cotsStack.UpdateTokens(force, forceNeedSort);
    }

    public static void AddOnAddTokenDel(OnAddToken del)
    {
        if (s_cotsStack == null)
            return;
        s_cotsStack.onAddTokenDelegate += del;
    }

    public static void RemoveOnAddTokenDel(OnAddToken del)
    {
        if (s_cotsStack == null)
            return;
        s_cotsStack.onAddTokenDelegate -= del;
    }

    public static void S_DoSwap(CotSStackToken token)
    {
        if (s_cotsStack == null || token == null)
            return;
        s_cotsStack.DoSwap(token);
    }

    /// <summary>
    /// Returns only tokens whose IsActive is true, in current list order, as a new array each call.
    /// </summary>
    public static CotSStackToken[] GetStackTokens(bool mainPlayer = true)
    {
        if (s_cotsStack == null)
            return new CotSStackToken[0];

        List<CotSStackToken> tokenList;
        if (mainPlayer)
            tokenList = s_cotsStack.p1TokenList;
        else
            tokenList = s_cotsStack.p2TokenList;
        if (tokenList == null)
            return new CotSStackToken[0];

        List<CotSStackToken> arr = new List<CotSStackToken>();
        for (int i = 0; i < tokenList.Count; i++)
        {
            if (tokenList[i].IsActive())
                arr.Add(tokenList[i]);
        }

        return arr.ToArray();
    }

    /// <summary>
    /// Same filter as GetStackTokens, but also skips tokens with a null targetable and returns the
    /// targetables themselves.
    /// </summary>
    public static CotSTargetable[] GetStackTokenTargetables(bool mainPlayer = true)
    {
        if (s_cotsStack == null)
            return new CotSTargetable[0];

        List<CotSStackToken> tokenList;
        if (mainPlayer)
            tokenList = s_cotsStack.p1TokenList;
        else
            tokenList = s_cotsStack.p2TokenList;
        if (tokenList == null)
            return new CotSTargetable[0];

        List<CotSTargetable> arr = new List<CotSTargetable>();
        for (int i = 0; i < tokenList.Count; i++)
        {
            if (tokenList[i].IsActive() && tokenList[i].targetable != null)
                arr.Add(tokenList[i].targetable);
        }

        return arr.ToArray();
    }

    /// <summary>
    /// Linear scan of the dictionary; returns the first token whose source controller matches, in
    /// dictionary enumeration order, or null.
    /// </summary>
    public static CotSStackToken GetToken(CardGOController cgo)
    {
        if (s_cotsStack == null || s_cotsStack.tokenDict == null)
            return null;

        foreach (KeyValuePair<int, CotSStackToken> kvp in s_cotsStack.tokenDict)
        {
            if (kvp.Value.GetSourceCGO() == cgo)
                return kvp.Value;
        }

        return null;
    }

    public static CotSStackToken GetToken(CardBase cb)
    {
        if (s_cotsStack == null || s_cotsStack.tokenDict == null)
            return null;
        
        foreach (KeyValuePair<int, CotSStackToken> kvp in s_cotsStack.tokenDict)
        {
            if (kvp.Value.GetSourceCard() == cb)
                return kvp.Value;
        }
        
        return null;
    }

    public static void S_RemoveToken(CotSStackToken token, bool doReset = true)
    {
        if (s_cotsStack == null)
            return;
        s_cotsStack.RemoveToken(token, doReset);
    }

    public static void S_RemoveAllTokens()
    {
        if (s_cotsStack == null)
            return;
        s_cotsStack.RemoveAllTokens();
    }

    //Check if the cardbase can attach to the targetable
    public static bool CheckIsValidTarget(CardBase source, CotSTargetable target)
    {
        // target is dereferenced before the type checks, so it must not be null. A basic spell is
        // valid on a stack target or on any card without SPELLPROOF; for example, a basic spell
        // aimed at a SPELLPROOF card gets false. Equipment is valid only on an avatar, and every
        // other spell subtype or card type is rejected.
        CardGOController cgoTarget = target.cgo;
        if (source.type == CardBase.CARDTYPE.SPELL)
        {
            CardSpell cb = (CardSpell)source;
            if (cb.subtype == CardSpell.SPELLTYPE.BASIC)
            {
                if (target.targetType == CotSTargetable.TARGETABLETYPE.STACK)
                    return true;

                if (cgoTarget != null && !cgoTarget.HasStatus(CardBase.EffectsData.EFFECT.SPELLPROOF))
                    return true;

                return false;
            }
        }
        else if (source.type == CardBase.CARDTYPE.EQUIPMENT)
        {
            if (target.targetType == CotSTargetable.TARGETABLETYPE.AVATAR)
                return true;

            return false;
        }

        return false;
    }

    //Get the first instance of CardBase that is represented by a card on the stack
    public static CardBase S_GetTargetCard(CotSTargetable target, CardBase.CARDTAG[] tags = null)
    {
        if (s_cotsStack == null)
            return null;
        return s_cotsStack.GetTargetCard(target, tags);
    }

    //Main function to add stack token
    public static CotSStackToken S_AddToken(CardBase sourceCard, CotSTargetable target)
    {
        if (s_cotsStack == null)
            return null;
        return s_cotsStack.AddToken(sourceCard, target);
    }

    //Instance functions
    public int GetIncrementalTokenId() { return ++this.incrementalTokenId; }

    /// <summary>
    /// For a stack target, picks the list from the target owner's side and returns the source card
    /// of the first active token carrying the tags; since lists are kept sorted by time, that is
    /// the earliest token as of the last sort.
    /// </summary>
    public CardBase GetTargetCard(CotSTargetable target, CardBase.CARDTAG[] tags)
    {
        if (target.targetType == CotSTargetable.TARGETABLETYPE.STACK)
        {
            List<CotSStackToken> targetTokenList = p1TokenList;
            bool mainPlayer = true;
            if (!target.owner.isMainPlayer)
            {
                targetTokenList = p2TokenList;
                mainPlayer = false;
            }

            for (int i = 0; i < targetTokenList.Count; i++)
            {
                if (targetTokenList[i].IsActive() && targetTokenList[i].GetSourceCard() != null && CardBase.HasTagAND(targetTokenList[i].GetSourceCard(), tags))
                    return targetTokenList[i].GetSourceCard();
            }

            // When no token matches, falls back to the player card, index 0 for the main player
            // and 1 for the other side.
            if (mainPlayer)
                return CotSGameState.S_GetPlayerCard(0);
            else
                return CotSGameState.S_GetPlayerCard(1);
        }
        else if (target.cgo != null)
        {
            // For a non-stack target the card comes from its controller; with no controller the
            // result is null.
            return target.cgo.GetCard();
        }

        return null;
    }

    //make instance of new stack token and start it's countdown
    public CotSStackToken AddToken(CardBase sourceCard, CotSTargetable target)
    {
        // Minions use the creature prefab, which Start falls back to the plain token prefab when
        // unset.
        GameObject refPrefab = cotsTokenPrefab;
        if (sourceCard.type == CardBase.CARDTYPE.MINION)
            refPrefab = cotsCreatureTokenPrefab;
        if (refPrefab == null)
            return null;

        if (sourceCard.type == CardBase.CARDTYPE.SPELL && sourceCard.GetSubType() == 0)
            target = CotSTargetable.GetStackTargetable(target.owner); //Reset target to the stack if it is a basic spell

        //if the card is not added to the stack, skip the adding step and activate directly
        if (sourceCard.type != CardBase.CARDTYPE.MINION && sourceCard.castTime <= 0f)
        {
            // Non-minion cards with no cast time never reach the stack; null is returned here,
            // just as when no prefab is set.
            CotSStackToken.ActivateToken(sourceCard, target);
            return null;
        }

        // Pooled objects are reparented and then have local rotation, position and scale reset, so
        // each token starts at its side's origin whatever state it was pooled in.
        GameObject tokenGO = ObjectPooling.S_GetObjFromPool(refPrefab);

        //Determine the player side for stack token. If card type is minion, use the target's owner. Otherwise, use the player who placed the card into the stack
        bool mainPlayer = false;
        if (sourceCard.type == CardBase.CARDTYPE.MINION)
        {
            if (target.owner.isMainPlayer)
                mainPlayer = true;
        }
        else if (sourceCard.GetOwner().isMainPlayer)
        {
            mainPlayer = true;
        }


        Transform currParent = this.p1StackParent;
        if (!mainPlayer)
            currParent = this.p2StackParent;
        tokenGO.transform.SetParent(currParent);
        // The chained assignment zeroes both the local rotation and the local position.
        tokenGO.transform.localEulerAngles = tokenGO.transform.localPosition = Vector3.zero;
        tokenGO.transform.localScale = Vector3.one;

        CotSStackToken token = tokenGO.GetComponent<CotSStackToken>();
        // Without the component the method returns null before any list or dictionary entry is
        // made.
        if (token == null)
        {
            Debug.LogError("Stack token controller not found in token prefab");
            return null;
        }

        if (p1TokenList == null)
            p1TokenList = new List<CotSStackToken>();
        if (p2TokenList == null)
            p2TokenList = new List<CotSStackToken>();

        // The token is appended, so its starting index is the list's last slot; a later sort
        // reassigns it if the times are out of order.
        int idxPos = 0;
        //set owner
        if (mainPlayer)
        {
            p1TokenList.Add(token);
            idxPos = p1TokenList.Count - 1;
            token.playerSide = 0;
        }
        else
        {
            p2TokenList.Add(token);
            idxPos = p2TokenList.Count - 1;
            token.playerSide = 1;
        }
        token.parentStack = this;

        // The owner passed in matches the side chosen above: the card's owner for non-minions, the
        // target's owner for minions.
        if (sourceCard.type != CardBase.CARDTYPE.MINION)
            token.Init(sourceCard, target, currParent.gameObject, sourceCard.GetOwner(), idxPos);
        else
            token.Init(sourceCard, target, currParent.gameObject, target.owner, idxPos);
        // The id is assigned after Init; since ids only grow, the dictionary Add below gets a new
        // key each time.
        token.tokenId = GetIncrementalTokenId();

        //add to dictionary
        if (this.tokenDict == null)
            this.tokenDict = new Dictionary<int, CotSStackToken>();
        this.tokenDict.Add(token.tokenId, token);

        //Setup positioning
        if (mainPlayer)
        {
            // Each side uses its own midpoint object for positioning.
            token.tempMidPointRef = this.tempMidPoint1.gameObject;
        }
        else
        {
            token.tempMidPointRef = this.tempMidPoint2.gameObject;
        }

        //trigger animation
        CotSGameAnimManager.S_CardIntoStackAnim(token.GetSourceCard(), token.DoMove);

        // Listeners see a token that is already listed and registered.
        if (onAddTokenDelegate != null)
        {
            onAddTokenDelegate(token);
        }

        // Non-forced, so the sort and position update happen in the next Update rather than here.
        UpdateTokens(false, false);
        return token;
    }

    //Swaps the player side of card token and reorganizes their respective object parents
    public void DoSwap(CotSStackToken token)
    {
        // The new side comes only from token.owner, so if the owner still matches the current side
        // the token just moves to the end of the same list.
        if (token == null)
            return;

        bool mainPlayer = false;
        if (token.owner.isMainPlayer)
        {
            mainPlayer = true;
        }

        Transform currParent = this.p1StackParent;
        if (!mainPlayer)
            currParent = this.p2StackParent;
        token.gameObject.transform.SetParent(currParent);

        if (p1TokenList == null)
            p1TokenList = new List<CotSStackToken>();
        if (p2TokenList == null)
            p2TokenList = new List<CotSStackToken>();

        //remove token from previous list
        if (p1TokenList.Contains(token))
            p1TokenList.Remove(token);
        else if (p2TokenList.Contains(token))
            p2TokenList.Remove(token);

        int idxPos = 0;
        //set owner
        if (mainPlayer)
        {
            p1TokenList.Add(token);
            idxPos = p1TokenList.Count - 1;
            token.playerSide = 0;
        }
        else
        {
            p2TokenList.Add(token);
            idxPos = p2TokenList.Count - 1;
            token.playerSide = 1;
        }
        token.parentStack = this;

        // AddToken sets the parent through Init; here the follower's target is repointed directly
        // to the new side's parent.
        token.targetFollower.target = currParent.gameObject;

        if (mainPlayer)
        {
            token.tempMidPointRef = this.tempMidPoint1.gameObject;
        }
        else
        {
            token.tempMidPointRef = this.tempMidPoint2.gameObject;
        }
        // Forces a re-sort on the next Update even if times and indices look consistent, so both
        // lists recompute positions after the move.
        UpdateTokens(false, true);
    }

    //Removes all tokens from stack
    public void RemoveAllTokens()
    {
        // A null dictionary means no token was ever added, so there is nothing to destroy.
        if (this.tokenDict == null)
            return;

        CotSStackToken[] tokens;
        if (this.p1TokenList != null)
        {
            // Each list is iterated as an array snapshot, so the loop is unaffected if the list
            // changes while tokens are destroyed.
            tokens = this.p1TokenList.ToArray();
            foreach(CotSStackToken token in tokens)
            {
                token.SetToDestroy();
                token.CheckAndDestroy();
            }
        }
        if (this.p2TokenList != null)
        {
            tokens = this.p2TokenList.ToArray();
            foreach (CotSStackToken token in tokens)
            {
                token.SetToDestroy();
                token.CheckAndDestroy();
            }
        }
    }

    //Remove token from token list, token dictionary, remove token from list, and return token to pool
    //This function breaks dependency between removeToken and the resetAndRemove function
    public void RemoveToken(CotSStackToken token, bool doReset = true)
    {
        // token must not be null; a token whose id is not in the dictionary is ignored, which
        // keeps repeated removal calls harmless.
        if (this.tokenDict == null || !this.tokenDict.ContainsKey(token.tokenId))
            return;

        //remove from active list
        if (this.p1TokenList.Contains(token))
        {
            this.p1TokenList.Remove(token);
        }
        else if (this.p2TokenList.Contains(token))
        {
            this.p2TokenList.Remove(token);
        }

        //Remove from hashmap
        this.tokenDict.Remove(token.tokenId);

        // ResetAndRemove runs only after the token is unregistered from its list and the
        // dictionary.
        if (doReset)
            token.ResetAndRemove(false);

        UpdateTokens(false, false);
    }

    /// <summary>
    /// Looks the token up by id and does nothing if the id is unknown.
    /// </summary>
    public void RemoveToken(int actId, bool doReset = true)
    {
        if (this.tokenDict == null)
            return;

        CotSStackToken token;
        if (!this.tokenDict.TryGetValue(actId, out token))
            return;

        RemoveToken(token);
    }

    //Updates all tokens
    public void UpdateTokens(bool force = false, bool forceNeedSort = false)
    {
        // Logical OR with the stored flag, so a forced-sort request survives any later calls that
        // pass false.
        this.updateTokensForceNeedSortFlag = (this.updateTokensForceNeedSortFlag) ? true : forceNeedSort;
        // Non-forced calls only raise the flag; a forced call clears it, sorts both lists using
        // the accumulated need-sort flag, then clears that flag.
        if (!force)
        {
            this.updateTokensFlag = true;
        }
        else
        {
            this.updateTokensFlag = false;
            SortTokensAndUpdate(this.p1TokenList, updateTokensForceNeedSortFlag);
            SortTokensAndUpdate(this.p2TokenList, updateTokensForceNeedSortFlag);
            this.updateTokensForceNeedSortFlag = false;
        }
    }

    //sorts tokens by their times
    protected void SortTokensAndUpdate(List<CotSStackToken> list, bool forceNeedSort = false)
    {
        // Without a forced sort, a list needs sorting when a time drops below the previous one or
        // a token's idxPos differs from its index. Times [1.0, 0.5] trigger a sort; times [2, 3]
        // with idxPos [0, 1] do not. Since prevTime starts at 0, a negative first time also
        // triggers one.
        bool needSort = forceNeedSort;
        if (!needSort)
        {
            float prevTime = 0f;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].GetCurrTime() < prevTime || list[i].idxPos != i)
                {
                    needSort = true;
                    break;
                }
                prevTime = list[i].GetCurrTime();
            }
        }

        if (!needSort)
            return;

        // Ascending by current time; List.Sort is not stable, so tokens with equal times may
        // change relative order.
        list.Sort(
            (x, y) =>
            {
                return x.GetCurrTime().CompareTo(y.GetCurrTime());
            }
        );

        // Every token gets its new index after a sort, including ones that did not move.
        for (int i = 0; i < list.Count; i++)
        {
            list[i].UpdateTokenPos(i);
        }
    }

    /// <summary>
    /// Clears the static reference only when it still points at this instance, so a newer instance
    /// is not cleared.
    /// </summary>
    private void OnDestroy()
    {
        if (s_cotsStack == this)
            s_cotsStack = null;
    }

    //MonoBehaviour Instance functions
    void Awake()
    {
        // The lists are created here so the static accessors and Update can use them before any
        // token is added.
        CotSStack.s_cotsStack = this;
        if (this.p1TokenList == null)
            this.p1TokenList = new List<CotSStackToken>();
        if (this.p2TokenList == null)
            this.p2TokenList = new List<CotSStackToken>();
        this.tempList = new List<CotSStackToken>();
    }

    void Start()
    {
        if (cotsCreatureTokenPrefab == null)
        {
            // With no creature prefab set, minions use the plain token prefab.
            cotsCreatureTokenPrefab = cotsTokenPrefab; //safe guard
        }
    }
    // Update is called once per frame
    void Update()
    {
        // A pending flag is handled at most once per frame and before the token updates, so
        // DoUpdate runs on sorted lists.
        if (this.updateTokensFlag)
        {
            UpdateTokens(true);
        }

        DoTokenUpdates(this.p1TokenList);
        DoTokenUpdates(this.p2TokenList);
    }

    protected void DoTokenUpdates(List<CotSStackToken> tokenList)
    {
        // A copy of the list is iterated, so the loop is unaffected if tokens are added to or
        // removed from the live list during DoUpdate.
        this.tempList.Clear();
        this.tempList.AddRange(tokenList);
        for (int i = 0; i < this.tempList.Count; i++)
        {
            this.tempList[i].DoUpdate();
        }
    }


}
