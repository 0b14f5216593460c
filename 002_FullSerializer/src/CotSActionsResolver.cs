/*
 * Resolves queued CotSAction objects one at a time. Update calls a swappable resolveDelegate that
 * switches between a cleanup step (UpdateCleanup) and a resolve step (UpdateResolve). The cycle
 * starts from StartResolve, or from AddActionToQueue when resolveOnAdd is set. UpdateCleanup hands
 * off to UpdateResolve while actions remain, UpdateResolve pops the front action into
 * ProcessAction, and ProcessAction ends with DoneResolve to return to cleanup. When the queue is
 * empty, the cycle stops, runs the one-shot onDoneResolve callback and sets doneResolve, which
 * callers poll through the delegate StartResolve returns. Static wrappers reach the last awakened
 * instance through s_resolver and do nothing, or return 0 or false, when none exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class CotSActionsResolver : MonoBehaviour
{
    protected enum PHASE { READY, RESOLVING, CLEANUP }

    /// <summary>
    /// Single instance used by every static wrapper. It is set in Awake and cleared in OnDestroy
    /// only while it still points at this object, so destroying an older instance does not
    /// unregister a newer one.
    /// </summary>
    protected static CotSActionsResolver s_resolver;

    protected List<CotSAction> actionQueue;
    /// <summary>
    /// Starts at 1, so the IDs handed out are 1, 2, 3 and so on, and a returned 0 comes only from
    /// the no-resolver path. The first call returns 1 and leaves the counter at 2.
    /// </summary>
    protected int actIdCounter = 1;

    /// <summary>
    /// When set, adding an action while the phase is READY starts the cleanup/resolve cycle without
    /// a StartResolve call.
    /// </summary>
    public bool resolveOnAdd;

    protected PHASE currPhase;

    /// <summary>
    /// Step run on each Update; null means idle. StartResolve refuses to start while this is
    /// non-null.
    /// </summary>
    protected GlobalConsts.DelegateVoid resolveDelegate;
    protected GlobalConsts.DelegateVoid onDoneResolve;

    /// <summary>
    /// Set false by StartResolve and true when cleanup finds the queue empty. AddActionToQueue does
    /// not reset it when resolveOnAdd starts a cycle.
    /// </summary>
    protected bool doneResolve;
    
    protected CotSAction currAction;
    /// <summary>
    /// Delay counted down by UpdateCleanup before it checks the queue. It is zeroed when cleanup
    /// starts on an empty queue.
    /// </summary>
    protected float postResolveWaitTime;

    /// <summary>
    /// Seconds accumulated in Update while the game is not paused. The stacking resolver stamps
    /// this value onto new actions.
    /// </summary>
    protected float currTimeStamp;

    public static int GetIncrementActionId()
    {
        if (s_resolver == null)
            return 0;

        return s_resolver.actIdCounter++;
    }

    public static float GetCurrTimeStamp()
    {
        if (s_resolver == null)
            return 0;

        return s_resolver.currTimeStamp;
    }

    public static void SortActionQueue()
    {
        if (s_resolver == null)
            return;

        // Sorts by ascending priority. Actions added later are appended unsorted until this or
        // StartResolve runs again.
        s_resolver.CheckOrder();
    }

    public static bool S_AddActionToQueue(CotSAction ga, bool pushFront = false, bool fromServer = false)
    {
        if (s_resolver == null)
            return false;

        return s_resolver.AddActionToQueue(ga, pushFront, fromServer);
    }

    public static bool RemoveActionFromQueue(CotSAction ga)
    {
        if (s_resolver == null)
            return false;

        if (s_resolver.actionQueue == null || !s_resolver.actionQueue.Contains(ga))
            return false;


        // Only affects actions still waiting; the action already popped into currAction is no
        // longer in the list.
        s_resolver.actionQueue.Remove(ga);

        return true;
    }

    public static void ClearActionQueue()
    {
        if (s_resolver == null)
            return;

        if (s_resolver.actionQueue == null)
            return;

        s_resolver.actionQueue.Clear();
    }

    public virtual bool AddActionToQueue(CotSAction ga, bool pushFront = false, bool fromServer = false)
    {
        if (actionQueue == null)
            actionQueue = new List<CotSAction>();

        // pushFront places the action first so it resolves next, unless a later sort moves it.
        if (!pushFront)
            actionQueue.Add(ga);
        else
            actionQueue.Insert(0, ga);

        // Only starts a cycle when idle. During RESOLVING or CLEANUP the action waits in the queue
        // and the running cycle picks it up.
        if (resolveOnAdd && currPhase == PHASE.READY)
        {
            currPhase = PHASE.READY;
            resolveDelegate = UpdateCleanup;
        }
        return true;
    }

    public void SetOnDoneResolve(GlobalConsts.DelegateVoid del)
    {
        // Stores the callback to run once the queue has been emptied.
        onDoneResolve = del;
    }

    /// <summary>
    /// Returns null when a cycle is already running. Otherwise it sorts the queue, clears
    /// doneResolve and returns IsResolverDone for polling; the work begins on the next Update.
    /// </summary>
    public GlobalConsts.BoolDelegateVoid StartResolve()
    {
        if (resolveDelegate != null)
        {
            return null;
        }

        currPhase = PHASE.READY;
        resolveDelegate = UpdateCleanup;

        CheckOrder();

        doneResolve = false;
        return (IsResolverDone);
    }

    public bool IsResolverDone()
    {
        return doneResolve;
    }

    void OnDestroy()
    {
        if(s_resolver == this)
        {
            s_resolver = null;
        }
    }

    void Awake()
    {
        if (actionQueue == null)
            actionQueue = new List<CotSAction>();

        s_resolver = this;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Steps run even while paused; only the timestamp respects GlobalConsts.gamePause.
        if (resolveDelegate != null)
            resolveDelegate();

        if (!GlobalConsts.gamePause)
            currTimeStamp += Time.deltaTime;
    }

    /// <summary>
    /// Pops and processes exactly one action, then does nothing until ProcessAction's DoneResolve
    /// switches the step back to cleanup. It expects a non-empty queue, because UpdateCleanup only
    /// hands off here when items remain.
    /// </summary>
    protected virtual void UpdateResolve()
    {
        if (currPhase != PHASE.RESOLVING)
        {
            currPhase = PHASE.RESOLVING;
            currAction = actionQueue[0];
            actionQueue.RemoveAt(0);
            ProcessAction(currAction);
        }
    }

    /// <summary>
    /// Takes at least two calls. The first only enters CLEANUP; the next counts down
    /// postResolveWaitTime and then either finishes or hands off to UpdateResolve. With a
    /// non-positive wait, each action costs three Update calls (cleanup entry, handoff, resolve),
    /// so two queued actions finish on the eighth frame after StartResolve.
    /// </summary>
    protected void UpdateCleanup()
    {
        if (currPhase != PHASE.CLEANUP)
        {
            currPhase = PHASE.CLEANUP;
            if (actionQueue == null || actionQueue.Count == 0)
                postResolveWaitTime = 0;
            return;
        }

        postResolveWaitTime -= Time.deltaTime;
        if (postResolveWaitTime > 0)
            return;

        if (actionQueue == null || actionQueue.Count == 0)
        {
            currPhase = PHASE.READY;
            resolveDelegate = null;
            // The callback is cleared after one call, so SetOnDoneResolve must be called again for
            // each cycle.
            if(onDoneResolve != null)
            {
                onDoneResolve();
                onDoneResolve = null;
            }
            doneResolve = true;
        }
        else
        {
            resolveDelegate = UpdateResolve;
        }
    }

    /// <summary>
    /// Ignored unless an action is resolving, so a call made outside the resolve step does not
    /// restart cleanup.
    /// </summary>
    protected void DoneResolve()
    {
        if (currPhase != PHASE.RESOLVING)
            return;
        
        resolveDelegate = UpdateCleanup;
    }

    protected void CheckOrder()
    {
        if (actionQueue == null)
            return;

        // List.Sort is not stable, so actions with equal priority may not keep their insertion
        // order.
        actionQueue.Sort((x, y) => { return x.priority.CompareTo(y.priority); });
    }

    /// <summary>
    /// Validates targets and removes a played card from its owner's hand. It then starts the cast
    /// or token-stack step and applies each sub-action's damage, heal, equip, attack or status,
    /// queuing their animations as one group. Finally it checks for player deaths and ends the
    /// resolve step through DoneResolve.
    /// </summary>
    protected virtual void ProcessAction(CotSAction ca)
    {
        CotSGameState gs = CotSGameState.GetGameState();

        if (gs == null)
            return;

        bool valid = true;

        bool opponent = (ca.sourcePlayerId != MagicSchoolPlayerController.GetMainPlayerId());

        // Prefers the card object carried by the action and falls back to a lookup by
        // sourceCardGameId.
        CardBase sourceCard = ca.sourceCard != null ? ca.sourceCard : CotSGameState.S_GetCardFromDict(ca.sourceCardGameId);

        string cardId = string.Empty;
        bool friendlyCard = false;

        // cardId stays empty unless a card is being played, which later suppresses the analytics
        // calls.
        if (sourceCard != null && ca.playCard)
        {
            cardId = sourceCard.cardId;
            if (sourceCard.GetOwner() != null)
                friendlyCard = sourceCard.GetOwner().isMainPlayer;
        }

        //check for validity and set up some basic thing ;)
        CardBase targetCard;
        CardBase firstTarget = null;

        int firstTargetPos = -1;
        int firstTargetId = -1;

        if (ca.targets == null)
            valid = false;
        else foreach (CotSAction.TargetClass cc in ca.targets)
        {
            targetCard = CotSGameState.S_GetCardFromDict(cc.targetCardId);

            // Only CAST actions check each target against the source card. An invalid target fails
            // the whole action, but the loop goes on to record the first target.
            if (ca.actionType == CotSAction.ACTION.CAST)//this is LEGACY for trap boys
            {
                if (!sourceCard.CheckValidTarget(targetCard))
                {
                    Debug.LogError("Invalid Target " + targetCard + " " + cc.targetCardId);
                    valid = false;
                }
            }

            // Captures the first element of targets. If that element's card lookup returns null
            // and its position is -1, the next element is captured instead.
            if (firstTarget == null && firstTargetPos == -1)
            {
                firstTargetId = cc.targetCardId;
                firstTarget = CotSGameState.S_GetCardFromDict(cc.targetCardId);
                firstTargetPos = cc.position;
            }
        }

        // Non-CAST actions need an actual target card, because they put the source card on that
        // target's token stack.
        if (ca.actionType != CotSAction.ACTION.CAST && firstTarget == null)
            valid = false;

        // An invalid action is dropped without leaving the hand or producing animations;
        // DoneResolve still moves the cycle on.
        if (!valid)
        {
            DoneResolve();
            return;
        }

        // Runs after validation, so a rejected play keeps the card in hand.
        if ((sourceCard != null && ca.playCard && sourceCard.GetOwner() != null))
        {
            sourceCard.GetOwner().RemoveCardFromHand(sourceCard);
        }

        float dTime = ca.timestamp - currTimeStamp;
        dTime = 0f;

        CotSGameAnimManager.AnimClass mainCast = null;
        // A CAST that does not play a card leaves mainCast null for the sub-actions below.
        if (ca.actionType == CotSAction.ACTION.CAST)
        {
            CotSGameAnimManager.AnimClass castingAc = null;
            if (ca.playCard)
            {
                bool equipMode = false;

                // Equipment passes false as the last S_CastCard argument and every other card type
                // passes true. With no target card, the recorded position is used instead.
                if (sourceCard.GetCardType() == CardBase.CARDTYPE.EQUIPMENT)
                    equipMode = true;

                if (firstTarget != null)
                    castingAc = CotSGameAnimManager.S_CastCard(sourceCard, firstTarget, !equipMode);
                else
                    castingAc = CotSGameAnimManager.S_CastCard(sourceCard, firstTargetPos, !equipMode);
            }
            mainCast = castingAc;
        }
        else
        {
            CotSTargetable target = CotSTargetable.GetTargetable(firstTarget.GetCardGO());

            // STACK-targeting cards go on the stack targetable of the target's owner rather than
            // the target card's own targetable.
            if (sourceCard.targetType == CardBase.TARGET.STACK)
                target = CotSTargetable.GetStackTargetable(target.owner, false);

            sourceCard.AddToTokenStack(target);
        }


        bool first = true;

        CardBase currCard = null;
        CardBase currTargetCard = null;
        // amount is declared outside the loop, so a DAMAGE or HEAL sub-action with no target card
        // passes on the previous sub-action's amount.
        int amount = 0;
        // Most recent minion attack animation. Later APPLYEFFECT and COUNTERATK sub-actions attach
        // to it instead of mainCast.
        CotSGameAnimManager.AnimClass lastAtkAnim = null;
        CotSGameAnimManager.AnimGroup anims = CotSGameAnimManager.AnimGroup.GetInstance();
        foreach (CotSAction.SubActions sub in ca.subActions)
        {
            CotSAction.SubActions ga = sub;
            CotSGameAnimManager.AnimClass final = null;

            currCard = CotSGameState.S_GetCardFromDict(ga.sourceCardGameId);

            first = true;
            currTargetCard = CotSGameState.S_GetCardFromDict(ga.targetCardGameId);

            switch (ga.actType)
            {
                case CotSAction.SubActions.TYPE.DAMAGE:
                    if (currTargetCard != null)//sourceid may only exist if, say, a trap deals base damage
                        amount = currTargetCard.Damage((int)ga.value);
                    final = currCard.DoCardEffectAnim(currCard, currTargetCard, ga.pos, first, null, ga.value + "", amount, ga.value2);
                    break;
                case CotSAction.SubActions.TYPE.HEAL:
                    if (currTargetCard != null)//sourceid may only exist if, say, a trap deals base damage
                        amount = currTargetCard.Heal((int)ga.value);
                    final = currCard.DoCardEffectAnim(currCard, currTargetCard, ga.pos, first, mainCast, amount + "", amount, ga.value2);
                    break;
                case CotSAction.SubActions.TYPE.EQUIP:
                    currCard.DoCastCardEffect(currTargetCard, mainCast);
                    break;
                case CotSAction.SubActions.TYPE.MINIONATK:
                    ((CardMinion)currCard).OnAttack();
                    amount = currTargetCard.Damage((int)ga.value);
                    final = lastAtkAnim = ((CardMinion)currCard).DoMinionAtkAnim(currTargetCard, mainCast, ga.value + "", amount, ga.value2);
                    break;
                case CotSAction.SubActions.TYPE.MINIONFB:
                    ((CardMinion)currCard).OnAttack();
                    amount = currTargetCard.Damage((int)ga.value);
                    final = lastAtkAnim = CardEqGrenade.S_DoGrenadeAnim(currCard, currTargetCard, ga.pos, false, mainCast, ga.value + "", amount, ga.value2);
                    break;
                case CotSAction.SubActions.TYPE.APPLYEFFECT:
                    if (ga.cardEffects != null && ga.cardEffects.Length > 0)
                    {
                        CotSGameAnimManager.AnimClass ac = mainCast;
                        if (lastAtkAnim != null)
                            ac = lastAtkAnim;
                        
                        for(int i = 0; i < ga.cardEffects.Length; i ++)
                        {
                            if (ga.cardEffects[i] != null)
                            {
                                // Statuses are applied with the action's source card, not this
                                // sub-action's source card.
                                MinionStatusBase.AddStatusToCard(sourceCard, currTargetCard, ga.cardEffects[i], dTime, ac);
                            }
                        }
                    }
                    break;
                case CotSAction.SubActions.TYPE.COUNTERATK:
                    amount = currTargetCard.Damage((int)ga.value);
                    CotSGameAnimManager.AnimClass ac1 = mainCast;
                    if (lastAtkAnim != null)
                        ac1 = lastAtkAnim;
                    final = currCard.DoCounterAtkAnim(currTargetCard, ac1, ga.value + "", amount, ga.value2);
                    break;
            }
            first = false;
            // Each sub-action adds its result here, including the null that EQUIP and APPLYEFFECT
            // leave in final.
            anims.AddAnimClass(final);
        }

        // The group goes to the animation manager only when it holds entries.
        if (anims.animClassList != null && anims.animClassList.Count > 0)
            CotSGameAnimManager.AddAnimGroup(anims);

        // Deaths are checked once, after all damage in the action has been applied.
        gs.CheckPlayerDeaths();

        DoneResolve();

        // Analytics fire only for played cards that passed validation; the friendly flag comes
        // from the owner's isMainPlayer.
        if (ca.playCard && !string.IsNullOrEmpty(cardId))
        {
            GameAnalyticsInterface.DuelPlayerPlayCard(friendlyCard, cardId);
            TrialManagerAnalyticsInterface.DuelPlayerPlayCard(friendlyCard, cardId);
        }
    }
}
