/*
 * Holds the card board for a duel and exposes it through static wrappers over one instance set in
 * Awake; the wrappers return null, 0 or -1 when no instance exists. Each side has an avatar card,
 * three minion slots and eight hand slots, and p1 is the main player's side. Cards are looked up
 * by game id, by owner, or by a position code in which 10 and 20 are the avatars and 11–13 and
 * 21–23 are the minion slots. Between S_GameStart and S_GameEnd, each frame counts down every
 * registered minion's attack timer, attacks the opposing avatar when it runs out, and advances the
 * avatars' status timers.
 */
using UnityEngine;
using System.Collections.Generic;

public class CotSGameState : MonoBehaviour {
    /// <summary>
    /// Base seconds between minion attacks; AddMinionAtk scales it per minion, and
    /// S_SetMinionAtkMaxtimeFrac scales it by a fraction.
    /// </summary>
    public static float s_minionAtkRate = 2.5f;

    public static CotSGameState s_gameState;
    /// <summary>
    /// Created on first add; S_AddCardDict uses Dictionary.Add, which throws on a repeated game id.
    /// </summary>
    protected Dictionary<int, CardBase> s_cardDict;
    //Track basic game state information.
    public CardPlayer p1Ava;
    public CardPlayer p2Ava; //Avatars.

    protected CardBase[] p1HandCards;
    protected CardBase[] p2HandCards; //Handsize 8 for now.


    protected CardMinion[] p1Minions;
    protected CardMinion[] p2Minions;

    /// <summary>
    /// Death handlers added through AddOnDeadPlayerDel and run by CheckPlayerDeaths.
    /// </summary>
    protected GlobalConsts.DelegateVoid onDeadPlayer;

    protected GlobalConsts.DelegateVoid updateDelegate;

    /// <summary>
    /// Attack timers keyed by minion; a minion attacks only while it has an entry here.
    /// </summary>
    protected Dictionary<CardMinion, MinionAtkTiming> minionAtks;

    #region Statics 
    public static void S_CheckPlayerDeaths() {
        if (s_gameState == null) return;

        s_gameState.CheckPlayerDeaths();
    }

    public static void S_AddCardDict(CardBase card) {
        if (s_gameState == null) return;
        if (s_gameState.s_cardDict == null) {
            s_gameState.s_cardDict = new Dictionary<int, CardBase>();
        }

        s_gameState.s_cardDict.Add(card.GetCardGameId(), card);
    }

    public static CardBase S_GetCardFromDict(int id) {
        if (s_gameState == null) return null;
        if (s_gameState.s_cardDict == null) return null;

        CardBase ret = null;
        if (s_gameState.s_cardDict.TryGetValue(id, out ret)) {
            return ret;
        }
        else {
            return null;
        }
    }

	public static void S_GameStart() {
		if (s_gameState == null) return;
		// Assigning first and then adding puts both updates into one multicast delegate, and
		// attacks run before status timers each frame.
		s_gameState.updateDelegate = s_gameState.UpdateMinionAttack;
		s_gameState.updateDelegate += s_gameState.UpdateMinionStatuses;
	}

	public static void S_GameEnd() {
		if (s_gameState == null) return;
		s_gameState.updateDelegate = null;
	}

    /// <summary>
    /// The registration is dropped when no game state exists yet, so this must run after this
    /// component's Awake.
    /// </summary>
    public static void AddOnDeadPlayerDel(GlobalConsts.DelegateVoid del) {
        if (s_gameState == null) return;

        s_gameState.onDeadPlayer += del;
    }

    /// <summary>
    /// Picks p1Ava whenever it belongs to another owner; otherwise it falls back to p2Ava without
    /// checking that avatar's owner.
    /// </summary>
    public static CardPlayer S_GetOppCard(MagicSchoolPlayerController player) {
        if (s_gameState == null) return null;

        if (s_gameState.p1Ava != null && s_gameState.p1Ava.GetOwner() != player) {
            return s_gameState.p1Ava;
        }

        return s_gameState.p2Ava;
    }

    public static CardPlayer S_GetPlayerCard(MagicSchoolPlayerController player) {
        if (s_gameState == null) return null;

        if (s_gameState.p1Ava != null && s_gameState.p1Ava.GetOwner() == player) {
            return s_gameState.p1Ava;
        }

        return s_gameState.p2Ava;
    }

    public static CardPlayer S_GetPlayerCard(CotSPlayerController player) {
        if (s_gameState == null) return null;

        if (s_gameState.p1Ava != null && s_gameState.p1Ava.GetOwner() == player) {
            return s_gameState.p1Ava;
        }

        return s_gameState.p2Ava;
    }

    /// <summary>
    /// Returns a new array copied slot by slot, null slots included, so writing to it leaves the
    /// board unchanged.
    /// </summary>
    public static CardMinion[] S_GetPlayerMinions(CotSPlayerController player) {
        if (s_gameState == null) return null;

        CardMinion[] pos = new CardMinion[3];

        CardMinion[] refArr; //Ref array.
        if (s_gameState.p1Ava != null && s_gameState.p1Ava.GetOwner() == player) {
            refArr = s_gameState.p1Minions;
        }
        else {
            refArr = s_gameState.p2Minions;
        }

        pos = new CardMinion[refArr.Length];
        for (int i = 0; i < refArr.Length; i++) {
            pos[i] = refArr[i];
        }

        return pos;
    }

    public static CardBase S_GetPlayerCard(int playerGameId) {
        if (s_gameState == null) return null;

        if (s_gameState.p1Ava != null && s_gameState.p1Ava.GetOwner().GetPlayerId() == playerGameId) {
            return s_gameState.p1Ava;
        }

        return s_gameState.p2Ava;
    }

    /// <summary>
    /// An avatar maps to its side's base, and a minion maps to base plus slot index plus 1; invert
    /// swaps the bases. Example: p1's second minion (index 1) gives 12, or 22 with invert. A card
    /// found nowhere falls back to its owner's side.
    /// </summary>
    public static int S_GetCardPos(CardBase card, bool invert = false) {
        if (s_gameState == null) return -1;

        int p1Pos = 10;
        int p2Pos = 20;
        if (invert) {
            p1Pos = 20;
            p2Pos = 10;
        }

        if (s_gameState.p1Ava == card) return p1Pos;
        else if (s_gameState.p2Ava == card) return p2Pos;

        for (int i = 0; i < s_gameState.p1Minions.Length; i++) {
            if (s_gameState.p1Minions[i] == card) {
                return p1Pos + i + 1;
            }
        }

        for (int j = 0; j < s_gameState.p2Minions.Length; j++) {
            if (s_gameState.p2Minions[j] == card) {
                return p2Pos + j + 1;
            }
        }

        if (card.GetOwner().isMainPlayer) {
            return p1Pos; //Return our avatar pos if the card is our own (Return 10). Else return invert.
        }

        return p2Pos;
    }

    public static CotSGameState GetGameState() {
        return s_gameState;
    }

    /// <summary>
    /// Immune cards are excluded unless the source can target them, and Guard filtering is always
    /// applied.
    /// </summary>
    public static CardMinion[] S_GetValidTargets(CardBase source) {
        if (s_gameState == null || source == null) return null;

        return s_gameState.GetValidTargets(source.GetOwner(), source.GetTargetType(), !source.CanTargetImmune(), true);
    }

    public static void S_AddMinionAtk(CardMinion cm, UnityEngine.UI.Image pieFill = null) {
        if (s_gameState == null) return;

        s_gameState.AddMinionAtk(cm, pieFill);
    }

    public static void S_RemoveMinionAtk(CardMinion cm) {
        if (s_gameState == null) return;
        s_gameState.RemoveMinionAtk(cm);
    }

    /// <summary>
    /// Rescales an existing entry and leaves minions without one alone. Example: base 2.5 and frac
    /// 0.5 give a maxTime of 1.25; a timer at 2.0 becomes 1.0, then is clamped to maxTime.
    /// </summary>
    public static void S_SetMinionAtkMaxtimeFrac(CardMinion cm, float frac = 1.0f) {
        if (s_gameState == null) return;
        if (s_gameState.minionAtks == null) s_gameState.minionAtks = new Dictionary<CardMinion, MinionAtkTiming>();

        MinionAtkTiming mt = null;
        if (!s_gameState.minionAtks.TryGetValue(cm, out mt)) return;

        mt.maxTime = s_minionAtkRate * frac;
        mt.timer = mt.timer * frac;
        if (mt.timer > mt.maxTime) mt.timer = mt.maxTime;
    }

    public static float S_GetMinionAtkTimer(CardMinion cm) {
        if (s_gameState == null) return 0;
        if (s_gameState.minionAtks == null) return 0;

        MinionAtkTiming mt = null;
        if (!s_gameState.minionAtks.TryGetValue(cm, out mt)) return 0;

        return mt.timer;
    }

    public static float S_GetMinionAtkMaxTimer(CardMinion cm) {
        if (s_gameState == null) return 0;
        if (s_gameState.minionAtks == null) return 0;

        MinionAtkTiming mt = null;
        if (!s_gameState.minionAtks.TryGetValue(cm, out mt)) return 0;

        return mt.maxTime;
    }
    #endregion

    #region Instance Methods  
    public void RemoveMinionAtk(CardMinion cm) {
        if (minionAtks == null) return;

        minionAtks.Remove(cm);
    }

    public void AddMinionAtk(CardMinion cm, UnityEngine.UI.Image pieFill = null) {
        if (minionAtks == null) minionAtks = new Dictionary<CardMinion, MinionAtkTiming>();

        // Adding a minion that is already tracked keeps its running timer.
        if (minionAtks.ContainsKey(cm)) return;

        MinionAtkTiming mt = new MinionAtkTiming();
        // The first attack waits a full interval. Example: base 2.5 and a speed modifier of 0.8
        // give 2.0 seconds.
        mt.timer = mt.maxTime = s_minionAtkRate * cm.GetAtkSpdMod();
        mt.cm = cm;
        mt.pieFill = pieFill;

        minionAtks.Add(cm, mt);
    }

    /// <summary>
    /// A main-player caller is on the p1 side. Avatars go into the same list as minions, which
    /// means CardPlayer is a CardMinion; a TARGET value not listed here yields no targets.
    /// </summary>
    public CardMinion[] GetValidTargets(MagicSchoolPlayerController from, CardBase.TARGET target, bool checkImmune = false, bool checkGuard = true) {
        if (from == null) return new CardMinion[0];

        List<CardMinion> validTargets = new List<CardMinion>();

        CardPlayer ownPlayer;
        CardPlayer otherPlayer;
        if (from.isMainPlayer) {
            ownPlayer = p1Ava;
            otherPlayer = p2Ava;
        }
        else {
            ownPlayer = p2Ava;
            otherPlayer = p1Ava;
        }

        switch (target) {
            case CardBase.TARGET.MINIONS: // All minions on the field.
                validTargets.AddRange(GetLiveMinions(ownPlayer.GetOwner()));
                validTargets.AddRange(GetLiveMinions(otherPlayer.GetOwner()));
                break;
            case CardBase.TARGET.PLAYERS:
                validTargets.Add(ownPlayer);
                validTargets.Add(otherPlayer);
                break;

            case CardBase.TARGET.OPP_CARDS: // All opponent cards on the field.
                validTargets.AddRange(GetLiveMinions(otherPlayer.GetOwner()));
                validTargets.Add(otherPlayer);
                break;
            case CardBase.TARGET.OPP_MINION: // All opponent minions on the field.
                validTargets.AddRange(GetLiveMinions(otherPlayer.GetOwner()));
                break;
            case CardBase.TARGET.OPP_PLAYER: // Just the player.
                validTargets.Add(otherPlayer);
                break;

            case CardBase.TARGET.OWN_CARDS: // Own cards.
                validTargets.AddRange(GetLiveMinions(ownPlayer.GetOwner()));
                validTargets.Add(ownPlayer);
                break;
            case CardBase.TARGET.OWN_MINION: // All your minions on the field.
                validTargets.AddRange(GetLiveMinions(ownPlayer.GetOwner()));
                break;
            case CardBase.TARGET.OWN_PLAYER: // Just player.
                validTargets.Add(ownPlayer);
                break;

            case CardBase.TARGET.ALL_CARDS: //All cards.
                validTargets.AddRange(GetLiveMinions(ownPlayer.GetOwner()));
                validTargets.AddRange(GetLiveMinions(otherPlayer.GetOwner()));
                validTargets.Add(ownPlayer);
                validTargets.Add(otherPlayer);
                break;
        }

        // Iterating a snapshot lets validTargets shrink inside the loops.
        CardMinion[] toVerify = validTargets.ToArray();

        bool ownGuard = false;
        bool otherGuard = false;
        // Spellproof cards are dropped before the Guard scan, so they can't switch on Guard for
        // their side.
        foreach (CardMinion cm in toVerify) {
            if (checkImmune && cm.HasStatus(CardBase.EffectsData.EFFECT.SPELLPROOF)) {
                validTargets.Remove(cm);
                continue;
            }
            if (!ownGuard && cm.GetOwner() == from && cm.HasStatus(CardBase.EffectsData.EFFECT.GUARD)) {
                ownGuard = true;
            }
            else if (!otherGuard && cm.GetOwner() != from && cm.HasStatus(CardBase.EffectsData.EFFECT.GUARD)) {
                otherGuard = true;
            }
        }

        // On a side with any Guard card, only that side's Guard cards stay, and this includes
        // avatars. Example: an opponent with one Guard minion, checked with OPP_CARDS, leaves just
        // that minion; the opponent avatar is filtered out.
        if (checkGuard && (otherGuard || ownGuard)) { //Only filter out if at least one of the players has a card with Guard.
            foreach (CardMinion cm in toVerify) { //Eliminate non-guard cards if needed
                if (ownGuard && cm.GetOwner() == from && !cm.HasStatus(CardBase.EffectsData.EFFECT.GUARD)) {
                    validTargets.Remove(cm);
                }
                else if (otherGuard && cm.GetOwner() != from && !cm.HasStatus(CardBase.EffectsData.EFFECT.GUARD)) {
                    validTargets.Remove(cm);
                }
            }
        }

        return validTargets.ToArray();
    }

    /// <summary>
    /// The main player's minions are the p1 slots; any other owner reads the p2 slots.
    /// </summary>
    public CardMinion[] GetLiveMinions(MagicSchoolPlayerController owner) {
        if (owner == null) return new CardMinion[0];

        if (owner.isMainPlayer) {
            return GetLiveMinions(p1Minions);
        }
        return GetLiveMinions(p2Minions);
    }

    public CardMinion[] GetLiveMinions(CardMinion[] pool) {
        if (pool == null) return new CardMinion[0];

        List<CardMinion> liveMinions = new List<CardMinion>();

        foreach (CardMinion cm in pool) {
            // Empty slots and minions whose DEFTOTAL stat is 0 or less are skipped, and slot order
            // is kept.
            if (cm != null && cm.GetStat(CardBase.STAT.DEFTOTAL) > 0) {
                liveMinions.Add(cm);
            }
        }
        return liveMinions.ToArray();
    }

    /// <summary>
    /// Checks only the avatar owners' health. On any death the handlers run and
    /// the pending action queue is cleared.
    /// </summary>
    public void CheckPlayerDeaths() {
        // Both avatars are checked before notifying, so a double death runs the handlers once.
        bool anyDead = false;
        if (p1Ava != null && p1Ava.GetOwner().health <= 0) {
            anyDead = true;
        }
        if (p2Ava != null && p2Ava.GetOwner().health <= 0) {
            anyDead = true;
        }

        if (anyDead) {
            MagicSchoolPlayerController.HasDeadPlayer(false);

            if (onDeadPlayer != null) {
                onDeadPlayer();
            }

            CotSActionsResolver.ClearActionQueue();
            CotSGameAnimManager.SetDoGameEnd(true);
        }
    }

    /// <summary>
    /// Inverse of S_GetCardPos. With invert, codes at 20 or above drop by 10 and the rest rise by
    /// 10, so 22 reads p1's second minion. A slot index past the array end returns null.
    /// </summary>
    public CardBase GetCardOnBoard(int pos, bool invert) { //p2 = invert
        if (invert) {
            if (pos >= 20) {
                pos -= 10;
            }
            else if (pos < 20) {
                pos += 10;
            }
        }

        if (pos == 10) return p1Ava;
        if (pos == 20) return p2Ava;
        if (pos > 20) { //pos2
            pos -= 21;
            // Minion code offset 1 maps to index 0 here, matching S_GetCardPos which uses index+1.
            if (pos < p2Minions.Length) return p2Minions[pos];
            return null;
        }
        if (pos > 10) { //pos1
            pos -= 11;
            if (pos < p1Minions.Length) return p1Minions[pos];
            return null;
        }
        return null;
    }
    #endregion
    //Tracking who's the player (p1 or p2), as well as their minions.

    void OnDestroy() {
        if (s_gameState == this) s_gameState = null;
    }

    void Awake () {
        // Allocated here so the static wrappers work from the first frame: three minion slots per
        // side and eight hand slots.
        minionAtks = new Dictionary<CardMinion, MinionAtkTiming>();

        s_gameState = this;

        p1Minions = new CardMinion[3];
        p2Minions = new CardMinion[3];

        p1HandCards = new CardBase[8];
        p2HandCards = new CardBase[8];
    }

    void Start () {
		
	}
	
    /// <summary>
    /// updateDelegate is null before S_GameStart and after S_GameEnd, so nothing ticks outside a
    /// match.
    /// </summary>
    void Update() {
		if (updateDelegate != null) updateDelegate();
	}

    /// <summary>
    /// Skipped entirely while paused, so the timers freeze.
    /// </summary>
    protected void UpdateMinionAttack() {
        if (GlobalConsts.gamePause) return;

        CardMinion target;
        MinionAtkTiming mat;
        foreach (KeyValuePair<CardMinion, MinionAtkTiming> kv in minionAtks) {
            mat = kv.Value;
            // The pie fill shows the fraction of the interval left, clamped at 0.
            mat.timer -= Time.deltaTime;

            if (mat.pieFill != null && mat.maxTime > 0) {
                mat.pieFill.fillAmount = Mathf.Max(0.0f, mat.timer / mat.maxTime);
            }

            if (mat.timer > 0) continue;

            // Adding maxTime instead of resetting keeps the frame's overshoot, which holds the
            // average attack rate. Example: maxTime 2.5 and timer -0.03 give 2.47.
            mat.timer += mat.maxTime;
            // A minion attacks the avatar of the side it doesn't belong to, found by comparing its
            // owner with p1Ava's owner.
            if (mat.cm.GetOwner() == p1Ava.GetOwner()) {
                target = p2Ava;
            }
            else {
                target = p1Ava;
            }

            mat.cm.TryDoAttackAction(target);
        }

    }

    /// <summary>
    /// Advances the status timers of the two avatar cards only.
    /// </summary>
    protected void UpdateMinionStatuses() {
        if (GlobalConsts.gamePause) return;

        p1Ava.UpdateStatusTimers(Time.deltaTime);
        p2Ava.UpdateStatusTimers(Time.deltaTime);
    }

    /// <summary>
    /// Per-minion countdown state; maxTime starts at the base rate until AddMinionAtk overwrites
    /// it.
    /// </summary>
    protected class MinionAtkTiming {
        public CardMinion cm;
        public float timer;
        public UnityEngine.UI.Image pieFill;
        public float maxTime = CotSGameState.s_minionAtkRate;
    }
}
