/*
 * Resolver variant that stamps each queued action with an ID and timestamp and can look up a
 * waiting action by ID. Its resolve step handles an empty queue by stopping the cycle directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class CotSActionsResolverStacking : CotSActionsResolver
{
    public CotSStack queueStackManager;

    /// <summary>
    /// Linear search of the waiting actions, returning the first match, or null when none matches
    /// or no resolver exists. The cast throws unless the registered resolver is this subclass.
    /// </summary>
    public static CotSAction S_GetAction(int actId)
    {
        if (s_resolver == null)
            return default(CotSAction);

        List<CotSAction> actionQueue = ((CotSActionsResolverStacking)CotSActionsResolver.s_resolver).actionQueue;

        for (int i = 0; i < actionQueue.Count; i++)
        {
            CotSAction ca = actionQueue[i];

            if (ca.actionId == actId)
                return actionQueue[i];
        }
        return default(CotSAction);
    }

    public override bool AddActionToQueue(CotSAction ga, bool pushFront = false, bool fromServer = false)
    {
        // Only values still at 0 are filled, so actions that already carry an ID or timestamp keep
        // them.
        if (ga.actionId == 0)
            ga.actionId = GetIncrementActionId();

        if (ga.timestamp == 0)
            ga.timestamp = GetCurrTimeStamp();

        if (actionQueue == null)
            actionQueue = new List<CotSAction>();

        if (!pushFront)
            actionQueue.Add(ga);
        else
            actionQueue.Insert(0, ga);

        if (resolveOnAdd && currPhase == PHASE.READY)
        {
            currPhase = PHASE.READY;
            resolveDelegate = UpdateCleanup;
        }
        return true;
    }

    protected override void UpdateResolve()
    {
        if (currPhase != PHASE.RESOLVING)
        {
            // An empty queue returns the resolver to idle without running onDoneResolve or setting
            // doneResolve.
            if (actionQueue.Count == 0)
            {
                currPhase = PHASE.READY;
                resolveDelegate = null;
                return;
            }
            currPhase = PHASE.RESOLVING;
            currAction = actionQueue[0];
            actionQueue.RemoveAt(0);
            ProcessAction(currAction);
        }
    }
}
