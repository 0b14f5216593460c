/// <summary>
/// One queued game action: a card play, a minion attack or a stack token, with the targets it
/// was aimed at and the sub-actions that CotSActionsResolver applies in order.
/// </summary>
public class CotSAction
{
    public enum ACTIONTYPE { CARDACTIONS, PUTTOSTACKTOKEN }

    // Legacy name of the default action type: actions that never set actionType resolve as a cast.
    public static class ACTION
    {
        public const ACTIONTYPE CAST = ACTIONTYPE.CARDACTIONS;
    }

    public class TargetClass
    {
        public int targetCardId;
        // 10/20 for an avatar, plus the board slot for a minion.
        public int position;
    }

    public class SubActions
    {
        public enum TYPE { DAMAGE, HEAL, EQUIP, MINIONATK, MINIONFB, APPLYEFFECT, COUNTERATK }

        public TYPE actType;
        public int sourceCardGameId;
        public int targetCardGameId;
        public float value;
        // Flags: ones digit counts a hit capped by MERCY, tens digit marks a PANIC/TRAITOR attack.
        public float value2;
        public int pos;
        public CardBase.EffectsData[] cardEffects;
    }

    // 0 means unset: the resolver fills actionId and timestamp when the action is queued.
    public int actionId;
    public float timestamp;
    // The queue is sorted by ascending priority.
    public int priority;
    public ACTIONTYPE actionType;
    public bool playCard;
    public CardBase sourceCard;
    public int sourceCardGameId;
    public int sourcePlayerId;
    public TargetClass[] targets;
    public SubActions[] subActions;
}
