/*
 * Runs one token on a card stack. Init binds the token to a source card and a target, picks the
 * visual bundle and frame to show, and starts a countdown from the card's cast time. An outside
 * caller ticks DoUpdate, which drains the timer by timerScale and, at zero, runs the static
 * activation path: minions attack through the stack and rearm their timer, and other cards resolve
 * against targets gathered from the stack or from targetables. Owner, card and timer state are
 * mirrored between the token, its CardGOController and its CotSTargetable, so Init, UnlinkCards
 * and ResetAndRemove must change them together. Removal goes through CotSStack.S_RemoveToken, and
 * ResetAndRemove clears the token's links before handing its GameObject to ObjectPooling.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CotSStackToken : MonoBehaviour {
    /// <summary>
    /// One visual variant of the token. Init shows the slot chosen by card type, hides every other
    /// non-null slot, and copies this slot's widgets into the token's protected fields.
    /// </summary>
    [System.Serializable]
    public class TokenAssets
    {
        public GameObject mainGO;
        public Image fillImg;
        public MeshRenderer portrait;
        public TextBouncer txtDef, txtAtk;
        public FillBar fillbar;
        public HRVFrames[] frames;

        /// <summary>
        /// A gem-color frame. Init keeps the one matching the card's gem color and, inside it,
        /// shows the single powFrames entry picked by card cost.
        /// </summary>
        [System.Serializable]
        public class HRVFrames
        {
            public GameObject mainGO;
            public GameObject[] powFrames;
        }
    }

    /// <summary>
    /// Static, so it is shared by every token: while it is true, DoUpdate stops all timers.
    /// </summary>
    public static bool s_gameEnded = false;
    public int tokenId, playerId;
    public MagicSchoolPlayerController owner;
    public Transform fxPos;
    public CotSTargetable targetable;
    public TargetFollower targetFollower;
    public int playerSide;
    public GameObject tempMidPointRef;
    public Transform mainPivot, counterPivot;
    public CotSStack parentStack;
    public AnimEventController anims;
    /// <summary>
    /// Queue slot; UpdateTokenPos and Init offset the follower by width for each slot.
    /// </summary>
    public int idxPos;
    public TokenAssets[] tokenAssets;
    /// <summary>
    /// Spacing between neighbouring slots: slot 3 with a width of 1.1 sits 3.3 units to the right
    /// of the followed target.
    /// </summary>
    public float width = 1.1f;

    /// <summary>
    /// Copied from the chosen TokenAssets in Init, so they are null before Init; ResetAndRemove
    /// clears the text labels and the fill bar.
    /// </summary>
    protected Image fillImg;
    protected MeshRenderer portrait;
    protected TextBouncer txtDef, txtAtk;
    protected FillBar fillbar;
    /// <summary>
    /// The card this token counts down for, and its scene object; UnlinkCards and ResetAndRemove
    /// clear both.
    /// </summary>
    protected CardBase sourceCard;
    protected CardGOController sourceCGO;
    protected CotSTargetable target;

    /// <summary>
    /// currTime drains by timerScale for each real second; maxTime is the full span used for the
    /// fill fraction.
    /// </summary>
    protected float timerScale = 1.0f, maxTime, currTime;
    
    /// <summary>
    /// isActive means the countdown is running; setDestroy marks the token for removal on the next
    /// CheckAndDestroy.
    /// </summary>
    protected bool isActive, setDestroy;

    /// <summary>
    /// A token flagged by SetToDestroy stays unhealthy even if SetTimes turns isActive back on,
    /// because setDestroy is reset only in ResetAndRemove.
    /// </summary>
    public bool IsHealthy()
    {
        return isActive && !setDestroy;
    }

    /// <summary>
    /// Turns the token to face the target card's targetable in the horizontal plane, and returns
    /// with no change if either pivot or that targetable is missing.
    /// </summary>
    public void DoRotate(CardBase target)
    {
        if (mainPivot == null || counterPivot == null) return;

        CotSTargetable targetable = CotSTargetable.GetTargetable(target.GetCardGO());
        if (targetable == null) return;

        Vector3 newTarget = targetable.transform.position;
        // Flattens the target onto the pivot's height so the angle ignores any vertical offset.
        newTarget.y = mainPivot.position.y;

        // The signed angle about up tells targets to the left and right of forward apart. The
        // counter pivot spins the opposite way so the content under it stays upright.
        Vector3 rotVec = new Vector3(0, 0, Vector3.SignedAngle(newTarget - mainPivot.position, Vector3.forward, Vector3.up));
        mainPivot.localEulerAngles = rotVec;
        counterPivot.localEulerAngles = mainPivot.localEulerAngles * -1;
    }

    public void ResetRotate()
    {
        mainPivot.localEulerAngles = counterPivot.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Hands the token to the opponent: the owner flips, the card object (or the bare card if it
    /// has no object) and the targetable take the new owner, and the target is re-aimed before
    /// CotSStack.S_DoSwap runs.
    /// </summary>
    public void DoSwapEffect()
    {
        MagicSchoolPlayerController newOwner = MagicSchoolPlayerController.GetOpp(this.owner);
        this.owner = newOwner;

        if (sourceCGO != null)
        {
            sourceCGO.SetOwner(newOwner);
        }
        else if (sourceCard != null)
        {
            sourceCard.SetOwner(newOwner);
        }

        if (targetable != null)
        {
            targetable.owner = newOwner;
        }

        // newOwner is reused for the old target's owner. A stack target moves to that owner's
        // stack targetable; any other target moves to the card opposite that owner.
        newOwner = target.owner;
        if (target.targetType == CotSTargetable.TARGETABLETYPE.STACK)
        {
            this.target = CotSTargetable.GetStackTargetable(newOwner, true);
        }
        else
        {
            this.target = CotSTargetable.GetTargetable(CotSGameState.S_GetOppCard(newOwner).GetCardGO());
        }

        if (anims != null)
        {
            anims.SetBool("isOpp", !owner.isMainPlayer);
        }

        CotSStack.S_DoSwap(this);
    }

    /// <summary>
    /// Removal waits for CheckAndDestroy, which sees setDestroy, destroys the card object and
    /// removes the token.
    /// </summary>
    public void SetToDestroy()
    {
        Deactivate();
        setDestroy = true;
    }

    /// <summary>
    /// Detaches the card without returning the token. statusFXPos is cleared only while it still
    /// points at this token's fxPos, so a position claimed by another token is left alone.
    /// </summary>
    public void UnlinkCards()
    {
        if(sourceCGO != null)
        {
            sourceCGO.cotsNewAtkAnim = null;
            if (sourceCGO.statusFXPos == fxPos)
                sourceCGO.statusFXPos = null;
        }

        sourceCard = null;
        sourceCGO = null;
    }

    /// <summary>
    /// Scales the remaining time and rebuilds maxTime from castTime. With castTime 4, currTime 2
    /// and val 0.5, the result is currTime 1 and maxTime 2, so a fill fraction of 0.5 is kept when
    /// maxTime equalled castTime.
    /// </summary>
    public void SetAtkSpdMod(float val)
    {
        currTime *= val;
        maxTime = sourceCard.castTime*val;
    }

    public void SetTimerScale(float val)
    {
        timerScale = val;
    }

    public float GetTimerScale()
    {
        return timerScale;
    }

    /// <summary>
    /// Shifts the remaining time, clamped at zero, and mirrors the result to the targetable's
    /// actTimer.
    /// </summary>
    public void AddTime(float val)
    {
        currTime += val;
        if (currTime < 0)
        {
            currTime = 0;
        }

        if (targetable != null)
        {
            targetable.actTimer = currTime;
        }
    }

    public bool IsActive()
    {
        return isActive;
    }

    /// <summary>
    /// Decides whether the token leaves the stack. A flagged token always goes. An unflagged token
    /// goes once its card fails CheckCardIntegrity, with minions going only when their displayed
    /// defence is zero or less. A token with no card but with a parent stack is removed only if
    /// inactive.
    /// </summary>
    public void CheckAndDestroy()
    {
        if(sourceCard != null)
        {

            // A token that fired normally has currTime 0 from DoUpdate, so the destroyed sound
            // plays only for a token stopped with time still left.
            if (!isActive && currTime > 0)
            {
                SoundManager.PlayAudio(sourceCard.GetSoundDestroyed(), false);
            }
            if (setDestroy)
            {
                if(sourceCGO != null)
                {
                    sourceCGO.DestroyMe(false, true);
                }

                CotSStack.S_RemoveToken(this, true);
            }
            else
            {
                if (!sourceCard.CheckCardIntegrity(false))
                {
                    if (sourceCard.type == CardBase.CARDTYPE.MINION)
                    {
                        if (sourceCGO.GetDispDef() <= 0)
                        {
                            sourceCGO.DestroyMe(false, true);
                            CotSStack.S_RemoveToken(this, true);
                        }
                    }
                    else
                    {
                        if (sourceCGO != null)
                        {
                            // Destroys the card object only if it still shows this token's card.
                            if (sourceCGO.GetCard() == sourceCard)
                            {
                                sourceCGO.DestroyMe(false, true);
                            }
                        }
                        CotSStack.S_RemoveToken(this, true);
                    }
                }
            }
        }else if(parentStack != null)
        {
            CheckAndRemove();
        }
    }

    public void CheckAndRemove()
    {
        if (!isActive)
        {
            CotSStack.S_RemoveToken(this, true);
        }
    }

    /// <summary>
    /// Replaces both times. A max of 0 becomes .001 so the fill division in DoUpdate has a non-zero
    /// divisor.
    /// </summary>
    public void SetTimes(float curr, float max, bool reActivate)
    {
        if(max == 0)
        {
            max = .001f;    //never allow max to hit 0
        }

        currTime = curr;
        maxTime = max;

        // UpdateTokens runs both before and after the reactivation, so the stack is refreshed with
        // the new times and again with the new active state.
        parentStack.UpdateTokens(false, false);

        // reActivate can turn a stopped timer back on but never stops a running one.
        if (!isActive)
        {
            isActive = reActivate;
        }

        parentStack.UpdateTokens(false, false);
    }

    public void Deactivate()
    {
        isActive = false;

        if(targetable != null)
        {
            targetable.isActive = false;
        }
    }

    /// <summary>
    /// Converts the scaled countdown to real seconds: currTime 3 at timerScale 2 drains in 1.5
    /// seconds. A scale of 0 returns the raw value instead of dividing by zero.
    /// </summary>
    public float GetCurrTime()
    {
        if(timerScale != 0)
        {
            return currTime / timerScale;
        }

        return currTime;
    }

    public float GetMaxTime()
    {
        if(timerScale != 0)
        {
            return maxTime / timerScale;
        }

        return maxTime;
    }

    /// <summary>
    /// Moves the token to a new slot; the offset grows to the right by width for each slot, and the
    /// follower restarts so it picks up the new offset.
    /// </summary>
    public void UpdateTokenPos(int pos)
    {
        idxPos = pos;
        if (targetFollower != null)
        {
            targetFollower.offset = Vector3.right * pos * width;
            targetFollower.StartFollowing();
        }
    }

    /// <summary>
    /// Sends the card object toward this token. The card's waypoint follower is reused, or one is
    /// added in spline mode if the card has none.
    /// </summary>
    public void DoMove(int param)
    {
        CardGOController cgo = GetSourceCard().GetCardGO();
        if(cgo != null)
        {
            TargetFollowerWaypointed ssp = cgo.GetComponent<TargetFollowerWaypointed>();
            if(ssp == null)
            {
                ssp = cgo.gameObject.AddComponent<TargetFollowerWaypointed>();
                ssp.splineMode = true;
                ssp.distToNextWP = .1f;
                ssp.followRot = true;
            }

            if(ssp != null)
            {
                ssp.followRot = false;

                ssp.ClearWaypoints();
                ssp.target = gameObject;
                ssp.StartFollowing();

                // A minion turns into a token and shows its stats on this token's labels. Any
                // other card is instead sent to tempMidPointRef rather than to the token.
                if (sourceCard.type == CardBase.CARDTYPE.MINION)
                {
                    ((CardMinion)sourceCard).ChangeToToken();
                    cgo.txtTempDef = txtDef;
                    cgo.txtTempAtk = txtAtk;
                }
                else
                {
                    ssp.target = tempMidPointRef;
                }
            }
        }
    }

    public CardGOController GetSourceCGO()
    {
        return sourceCGO;
    }

    public CardBase GetSourceCard()
    {
        return sourceCard;
    }

    /// <summary>
    /// Binds the token to a card and target, queues it at queuePos behind targetToFollow, starts
    /// the timer, mirrors owner and card into the targetable and the card object, and shows the
    /// widgets that fit the card.
    /// </summary>
    public void Init(CardBase sourceCard, CotSTargetable target, GameObject targetToFollow, MagicSchoolPlayerController owner, int queuePos = 0)
    {
        this.target = target;
        this.sourceCard = sourceCard;
        this.owner = owner;

        this.idxPos = queuePos;

        if (targetFollower != null && targetToFollow != null)
        {
            targetFollower.target = targetToFollow;
            targetFollower.StartFollowing();

            targetFollower.offset = Vector3.right * queuePos * width;
        }

        // The timer starts full: with castTime 4 and timerScale 1, it reaches zero after four
        // seconds of DoUpdate.
        currTime = maxTime = sourceCard.castTime;
        isActive = true;

        sourceCGO = sourceCard.GetCardGO();

        if (targetable != null)
        {
            targetable.isActive = true;
            if(sourceCard.type == CardBase.CARDTYPE.MINION)
            {
                targetable.targetType = CotSTargetable.TARGETABLETYPE.MINION;
            }
            else
            {
                targetable.targetType = CotSTargetable.TARGETABLETYPE.SPELL;
            }

            targetable.owner = owner;
            targetable.cgo = sourceCGO;
        }

        if(sourceCGO != null)
        {
            sourceCGO.cotsNewAtkAnim = anims;
            sourceCGO.SetOwner(owner);
        }

        if(anims != null)
        {
            anims.SetBool("isOpp", !owner.isMainPlayer);
        }

        TokenAssets curBinding = null;

        int idx = 0;
        // Minions use tokenAssets slot 2 and every other card type uses slot 0.
        switch(sourceCard.type)
        {
            case CardBase.CARDTYPE.MINION:
                idx = 2;
                break;  
            default:
                idx = 0;
                break;          
        }

        // Hides every non-null slot except the chosen one and remembers the chosen slot, which may
        // itself be null.
        for (int idx2 = 0; idx2 < tokenAssets.Length; idx2++)
        {
            if (idx2 != idx)
            {
                if(tokenAssets[idx2] == null || tokenAssets[idx2].mainGO == null)
                {
                    continue;
                }
                tokenAssets[idx2].mainGO.SetActive(false);
            }
            else
            {
                curBinding = tokenAssets[idx2];
            }
        }

        if (curBinding != null)
        {
            if (curBinding.mainGO != null)
            {
                curBinding.mainGO.SetActive(true);
            }

            this.fillImg = curBinding.fillImg;
            this.portrait = curBinding.portrait;
            this.txtDef = curBinding.txtDef;
            this.txtAtk = curBinding.txtAtk;
            this.fillbar = curBinding.fillbar;

            if (sourceCGO != null)
            {
                sourceCGO.txtTempDef = this.txtDef;
                sourceCGO.txtTempAtk = this.txtAtk;

                sourceCGO.fillbar = this.fillbar;
            }
            if (curBinding.frames != null)
            {
                TokenAssets.HRVFrames curFrames = null;
                int iCol = 0;
                CardBase.GEMCOL cardCol = sourceCard.GetGemColor();
                // White, blue, red and purple map to frames 0 to 3; any other gem color keeps
                // index 0.
                switch (cardCol)
                {
                    case CardBase.GEMCOL.WHITE:
                        iCol = 0;
                        break;
                    case CardBase.GEMCOL.BLUE:
                        iCol = 1;
                        break;
                    case CardBase.GEMCOL.RED:
                        iCol = 2;
                        break;  
                    case CardBase.GEMCOL.PURPLE:
                        iCol = 3;
                        break;          
                }

                for (int idx2 = 0; idx2 < curBinding.frames.Length; idx2++)
                {
                    if (idx2 == iCol)
                    {
                        curFrames = curBinding.frames[idx2];
                    }
                    else
                    {
                        if (curBinding.frames[idx2] == null || curBinding.frames[idx2].mainGO == null)
                        {
                            continue;
                        }

                        curBinding.frames[idx2].mainGO.SetActive(false);
                    }
                }

                if (curFrames != null)
                {
                    if (curFrames.mainGO != null)
                    {
                        curFrames.mainGO.SetActive(true);
                    }

                    // Cost picks the power frame: 0–2 gives 0, 3–5 gives 1, 6–8 gives 2, and 9 or
                    // more gives 3. For example, cost 4 shows frame 1.
                    int iPowFrame = 0;
                    if (sourceCard.cost <= 2)
                    {
                        iPowFrame = 0;
                    }
                    else if (sourceCard.cost <= 5)
                    {
                        iPowFrame = 1;
                    }
                    else if (sourceCard.cost <= 8)
                    {
                        iPowFrame = 2;
                    }
                    else
                    {
                        iPowFrame = 3;
                    }

                    // Exactly one power frame stays active and all the others are turned off.
                    for (int idx2 = 0; idx2 < curFrames.powFrames.Length; idx2++)
                    {
                        curFrames.powFrames[idx2].SetActive(idx2 == iPowFrame);
                    }
                }
            }
        }

        if (portrait != null && sourceCard != null)
        {
            portrait.material.mainTexture = sourceCard.imageTexture;
        }
        // Label text comes from sourceCGO, so a bound label needs the card object to be present.
        if (txtDef != null)
        {
            txtDef.text = sourceCGO.GetDispDef().ToString();
        }

        if (txtAtk != null)
        {
            txtAtk.text = sourceCGO.GetDispAtk().ToString();
        }

        if (fillbar != null)
        {
            fillbar.SetFillBarFrac(1, false);
        }

        // Points the card object's statusFXPos at this token's fxPos; the unlink paths undo this
        // only while it still matches.
        sourceCGO.statusFXPos = fxPos;
    }

    /// <summary>
    /// Returns the token for reuse. It detaches the card object, clears owner, card, labels, timer
    /// and destroy flag, deactivates the targetable with a zero timer, then pools the GameObject.
    /// </summary>
    public void ResetAndRemove(bool force = false)
    {
        if (sourceCGO != null)
        {
            sourceCGO.cotsNewAtkAnim = null;

            if (sourceCGO.statusFXPos == fxPos)
                sourceCGO.statusFXPos = null;
        }

        owner = null;
        sourceCard = null;
        sourceCGO = null;
        isActive = false;

        txtDef = txtAtk = null;

        fillbar = null;

        setDestroy = false;

        currTime = 0;

        if (targetable != null)
        {
            targetable.isActive = false;
            targetable.cgo = null;

            targetable.actTimer = currTime;
        }

        // Zeroes the pivots so a reused token starts unrotated.
        ResetRotate();

        ObjectPooling.S_ReturnObjToPool(gameObject, false, true);
    }

    /// <summary>
    /// Advances the countdown by one frame; the caller must invoke it, because Update is empty.
    /// </summary>
    public void DoUpdate()
    {
        if (!GlobalConsts.gamePause && !s_gameEnded && isActive)
        {
            // With timerScale 2 a four-second cast drains in two real seconds; with timerScale 0
            // it never drains.
            currTime -= Time.deltaTime * timerScale;
            if (currTime < 0)
            {
                currTime = 0;
                isActive = false;

                // isActive is cleared before activation. Creature activation turns it back on
                // through SetTimes, while spell tokens stay inactive until CheckAndDestroy or
                // CheckAndRemove removes them.
                ActivateToken(sourceCard, target, this);
            }

            if (fillImg != null)
            {
                // Fill shows the remaining fraction: castTime 4 with one second elapsed at scale 1
                // gives 0.75.
                fillImg.fillAmount = currTime / maxTime;
            }

            if (targetable != null)
            {
                targetable.actTimer = currTime;
            }
        }
    }

    // Use this for initialization
    void Awake ()
    {
        // Defaults fxPos to the token's own transform so the statusFXPos comparisons always have a
        // value to match.
        if(fxPos == null)
        {
            fxPos = transform;
        }
    }

    void Start()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {
    }

    /// <summary>
    /// Minions go to the creature path and every other card type goes to the spell path.
    /// </summary>
    public static void ActivateToken(CardBase sourceCard, CotSTargetable targetable, CotSStackToken token = null)
    {
        if (sourceCard.type != CardBase.CARDTYPE.MINION)
        {
            ActivateSpellToken(sourceCard, targetable, token);
        }
        else
        {
            ActivateCreatureToken(sourceCard, targetable, token);
        }
    }

    public static void ActivateCreatureToken(CardBase sourceCard, CotSTargetable targetable, CotSStackToken token)
    {
        if (sourceCard.type != CardBase.CARDTYPE.MINION)
            return;

        // The attack aims at the card held by the owner's stack targetable. token must be non-null
        // here, because its owner and SetTimes are used.
        CardMinion c = (CardMinion)sourceCard;

        //pretty sure we should be doing it vs stack first and foremost
        CardBase target = CotSStack.S_GetTargetCard(CotSTargetable.GetStackTargetable(token.owner, true), null);
        c.TryDoAttackAction(target);

        // Rearms a full cast-time cycle and reactivates, so at timerScale 1 a minion token attacks
        // every castTime seconds.
        token.SetTimes(sourceCard.castTime, sourceCard.castTime, true);
    }

    /// <summary>
    /// Collects target cards, checks each one for validity, and runs the card action. If no target
    /// survives and the card is a spell, its card object is destroyed and the token is removed.
    /// </summary>
    public static void ActivateSpellToken(CardBase sourceCard, CotSTargetable targetable, CotSStackToken token)
    {
        bool success = false;

        List<CardBase> targetCards = new List<CardBase>();
        CotSTargetable[] targets = null;

        if (sourceCard.type == CardBase.CARDTYPE.SPELL)
        {
            // Spells that pick targets take every valid target. NONE and RANDOM_ANY spells fall
            // back to the given targetable.
            if (sourceCard.GetTargetNumEnum() != CardBase.TARGETNUM.NONE && sourceCard.GetTargetNumEnum() != CardBase.TARGETNUM.RANDOM_ANY)
            {
                targets = CotSTargetable.S_GetValidTargets(sourceCard, false, ((CardSpell)sourceCard).targetTags, null);
            }
            else
            {
                targets = new CotSTargetable[] { targetable };
                if (token != null)
                {
                    CardPlayer cp = CotSGameState.S_GetPlayerCard(token.owner);
                    // Under PANIC the fallback target is replaced by a random pick from all valid
                    // cards.
                    if(cp.HasStatus(CardBase.EffectsData.EFFECT.PANIC, true, 1))
                    {
                        CotSTargetable[] possibles = CotSTargetable.S_GetValidTargets(CardBase.TARGET.ALL_CARDS, sourceCard.GetOwner(), sourceCard.CanTargetImmune(), false, false, ((CardSpell)sourceCard).targetTags, sourceCard);

                        int tries = 5;
                        CotSTargetable sTarget = null;
                        // Up to five draws are made, redrawing while the pick is the token's own
                        // card object; after the fifth draw the last pick is used as it stands.
                        while(tries-- > 0 && (sTarget == null || sTarget.cgo == token.sourceCGO) && possibles.Length > 0)
                        {
                            sTarget = possibles[token.sourceCard.random.Next(0, possibles.Length)];
                        }

                        if(sTarget != null)
                            targets = new CotSTargetable[] { sTarget };
                    }
                }
            }
        }
        else
        {
            targets = new CotSTargetable[] { targetable };
        }

        // Null becomes an empty array so the loop below runs zero times.
        if(targets == null)
        {
            targets = new CotSTargetable[] { };
        }

        // Stack-targeting cards gather from the stack token lists instead of from targets,
        // skipping duplicates, invalid cards and cards that lack any of the required tags.
        if (sourceCard.targetType == CardBase.TARGET.STACK && sourceCard.GetTargetNumEnum() != CardBase.TARGETNUM.NONE)
        {
            CardBase.CARDTAG[] cardTags = null;
            if (sourceCard.type == CardBase.CARDTYPE.SPELL)
            {
                cardTags = ((CardSpell)sourceCard).targetTags;
            }

            // usePlayer1 comes from the given targetable's owner, so targetable must be non-null
            // on this path.
            bool usePlayer1 = targetable.owner.isMainPlayer;
            CardBase curCard = null;

            foreach(CotSStackToken st in CotSStack.GetStackTokens(usePlayer1))
            {
                curCard = st.sourceCard;
                if(curCard != null && !targetCards.Contains(curCard) && sourceCard.CheckValidTarget(curCard, false))
                {
                    if(CardBase.HasTagAND(curCard, cardTags))
                        targetCards.Add(curCard);
                }
            }

            // ALL_ANY also gathers from the other side's stack.
            if (sourceCard.GetTargetNumEnum() == CardBase.TARGETNUM.ALL_ANY)
            {
                foreach(CotSStackToken st in CotSStack.GetStackTokens(!usePlayer1))
                {
                    curCard = st.sourceCard;
                    if(curCard != null && !targetCards.Contains(curCard) && sourceCard.CheckValidTarget(curCard, false))
                    {
                        if(CardBase.HasTagAND(curCard, cardTags))
                            targetCards.Add(curCard);
                    }
                }
            }
        }
        else
        {
            // Resolves each targetable to its card, skipping nulls, duplicates and invalid cards.
            for(int i = 0; i < targets.Length; ++i)
            {
                CardBase c = CotSStack.S_GetTargetCard(targets[i], null);
                if(c != null && !targetCards.Contains(c))
                {
                    if(sourceCard.CheckValidTarget(c, false))
                    {
                        targetCards.Add(c);
                    }
                }
            }
        }

        if (targetCards.Count == 0)
        {
            success = false;
        }
        else
        {
            // Each chosen card's position is looked up with the flag set to the inverse of whether
            // the caster is the main player.
            int[] intChoices = new int[targetCards.Count];
            for (int idx = 0; idx < targetCards.Count; idx++)
            {
                intChoices[idx] = CotSGameState.S_GetCardPos(targetCards[idx], !sourceCard.GetOwner().isMainPlayer);
            }

            CotSAction ca = sourceCard.TryDoCardAction(targetCards.ToArray(), intChoices);
            // success depends only on having targets, not on the returned action.
            success = true;
        }

        if(!success && sourceCard.type == CardBase.CARDTYPE.SPELL)
        {
            sourceCard.GetCardGO().DestroyMe(false, true);
            CotSStack.S_RemoveToken(token, true);
        }
    }
}
