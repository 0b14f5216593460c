/*
 * Drives a computer-controlled card player, as a subclass of the shared player controller. On
 * Start it rolls a difficulty level from the local player's leaderboard medals and applies that
 * level's tuning and deck. It also picks a weighted-random avatar id for logging and generates a
 * two-word opponent name. In single-player, each frame runs one step of a delegate-based loop:
 * wait, build candidate card sets that fit the mana budget, pick one set for the current
 * aggressive or defensive mode, then cast its cards one by one with randomized pauses. The mode is
 * re-rolled from weighted health conditions only after DoCheckAIMode raises a flag, and all
 * targeting goes through the base controller's select-and-target calls.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class CotSPlayerAI : CotSPlayerController
{
    /// <summary>
    /// Static handle to the most recently awoken AI player. Awake sets it, and OnDestroy clears it
    /// only when it still points at the instance being destroyed.
    /// </summary>
    public static CotSPlayerAI playerAI;

    /// <summary>
    /// Seconds the loop waits before choosing cards. StartGame uses it as the first wait, and later
    /// waits are drawn between 0.8 and 1.2 times it. Each difficulty preset overwrites it.
    /// </summary>
    protected float chooseCardTime = 4.0f;

    /// <summary>
    /// Bounds in seconds for the pause after a successful cast. After a failed choice the pause is
    /// drawn between half the minimum and the minimum instead.
    /// </summary>
    protected float castCardIntervalMin = 1.8f;
    protected float castCardIntervalMax = 2.2f;
    /// <summary>
    /// Fraction of current mana offered as the casting budget, rounded up. Level 1 sets 0.5, so 5
    /// mana gives a budget of ceil(2.5) = 3.
    /// </summary>
    protected float useManaFrac = 1.0f;
    /// <summary>
    /// Name, deck and avatar index are written by SetAIDifficulty, and CheckInitAiLevel passes the
    /// deck and avatar index to InitDeck.
    /// </summary>
    protected string AIname = "na";
    protected string[] SelectedAIdeck;
    protected int AIAvatar;
    /// <summary>
    /// Difficulty level from 0 to 7. CheckInitAiLevel replaces it with a medal-based roll, and
    /// SetAIDifficulty forces it to 2 for -1 or an unknown value.
    /// </summary>
    public int aiLevel = 2;

    /// <summary>
    /// Static, so when a later roll in CheckInitAiLevel picks no index, the id from an earlier
    /// instance stays in place. It indexes aiDecks and selects the logging label.
    /// </summary>
    public static int s_aiAvatarId = 0;
    /// <summary>
    /// Seven preset decks, one per avatar id from 0 to 6, each listing its card ids twice over.
    /// </summary>
    protected static string[][] aiDecks = new string[][]{
        new string[]{
            "ns_flamer", "ns_fireball", "ns_smother",
            "js_peacemaker", "fw_sword", "ja_oakshield",
            "js_compassionoath", "ns_rockslide", "nm_flameimp",
            "nm_frostling",
            "ns_flamer", "ns_fireball", "ns_smother",
            "js_peacemaker", "fw_sword", "ja_oakshield",
            "js_compassionoath", "ns_rockslide", "nm_flameimp",
            "nm_frostling",


        },
        new string[]{
            "ns_flamer", "na_rockhelm", "ns_smother",
            "fs_smash", "fw_sword", "ns_fireball",
            "fs_mightyblow", "fs_shrugitoff", "fm_footsoldier",
            "nm_flameimp", "ns_flamer", "na_rockhelm",
            "ns_smother", "fs_smash", "fw_sword",
            "ns_fireball","fs_mightyblow", "fs_shrugitoff",
            "fm_footsoldier","nm_flameimp"


        },
        new string[]{
            "ns_flamer", "ns_fireball", "rs_panicattack",
            "rs_utterdread", "fw_sword", "fa_shield",
            "ns_icebolt", "ns_smother", "rm_shadowbrood",
            "ns_flamer", "ns_fireball", "rs_panicattack",
            "rs_utterdread", "fw_sword", "fa_shield",
            "ns_icebolt", "ns_smother", "rm_shadowbrood"

        },
        new string[]{
            "ns_flamer", "ns_fireball", "ns_smother",
            "ns_pollinate", "js_compassionoath", "ns_blazingshot",
            "nw_monkeykingsstaff", "ns_meteor", "nm_hiredsquirrel",
            "nm_frostling", "ns_flamer", "ns_fireball",
            "ns_smother", "ns_pollinate", "js_compassionoath",
            "ns_blazingshot", "nw_monkeykingsstaff", "ns_meteor",
            "nm_hiredsquirrel","nm_frostling"

        },
        new string[]{
            "ns_smother", "ns_pollinate", "ns_rockslide",
            "ns_meteor", "ns_avalanche", "fs_mightyblow",
            "na_rockhelm", "ja_oakshield", "nm_blackshuck",
            "nm_dragon", "ns_smother", "ns_pollinate",
            "ns_rockslide","ns_meteor", "ns_avalanche",
            "fs_mightyblow","na_rockhelm", "ja_oakshield",
            "nm_blackshuck","nm_dragon"
        },
        new string[]{
            "js_peacemaker", "js_compassionoath", "ns_froststorm",
            "ns_pollinate", "nw_sevenbranchedblade", "ns_blazingshot",
            "jw_brokenblade", "fa_speedyboots", "nm_blackshuck",
            "nm_indraselephant", "js_peacemaker", "js_compassionoath",
            "ns_froststorm", "ns_pollinate", "nw_sevenbranchedblade",
            "ns_blazingshot", "jw_brokenblade", "fa_speedyboots",
            "nm_blackshuck","nm_indraselephant"

        },
        new string[]{
            "fs_calltoarms", "fs_mightyblow", "fs_smash",
            "nw_clockworkrocket", "fa_dragonscales", "fw_grenades",
            "nw_heavyaxe", "ns_blazingshot", "nm_dragon",
            "nm_rockgolem", "fs_calltoarms", "fs_mightyblow",
            "fs_smash", "nw_clockworkrocket", "fa_dragonscales",
            "fw_grenades","nw_heavyaxe", "ns_blazingshot",
            "nm_dragon","nm_rockgolem",
        }
    };

    /// <summary>
    /// Medal bands for avatar selection. They must be in ascending medalMinThreshold order, because
    /// the scan in CheckInitAiLevel stops at the first band above the player's medals.
    /// </summary>
    public AIAvatars[] aiAvatarSelections;

    /// <summary>
    /// Two word pools: the first supplies the leading word of a generated name and the second the
    /// trailing word.
    /// </summary>
    protected static string[][] aiNames = new string[][]{
        new string[]{"Angry", "Happy", "Joyful", "Scary", "Old", "Tiny",
            "Huge", "Magic", "Lazy", "Nice", "Wise", "Mad", "Little", "Dancing",
            "Hidden", "Bald", "Ice", "Divine", "Laughing", "Jealous", "Sleepy",
            "Sticky", "Bored", "Fire", "Creepy", "Calm", "Agile", "Hungry", "Leaping",
            "Clumsy", "Golden", "Earth", "Young", "Silent", "Rising"},


        new string[]{"Squirrel", "Sloth", "Dragon", "Golem", "Master", "Ghost",
            "General", "Hunter", "Imp", "Dog", "Tiger", "Fox", "Flower",
            "Monkey", "Whale", "Eagle", "Parrot", "Warrior", "Pig", "Mage",
            "Panda", "Mantis", "Crane", "Fish", "Frostling", "Monk", "Snake",
            "Spider", "Lizard", "Goat", "Lotus", "Rooster", "King", "Blade", "Sentry"
        }
    };

    /// <summary>
    /// Mode read by the casting step. It starts as AGGRESSIVE, the first enum member, and changes
    /// only when WeightAIModes runs after DoCheckAIMode.
    /// </summary>
    protected AIMODES currMode;
    /// <summary>
    /// Rules checked by WeightAIModes; each satisfied rule adds its mode weights to the running
    /// totals.
    /// </summary>
    public WeightCondition[] weightConditions;
    /// <summary>
    /// Per-mode totals. Keys persist between rolls because ResetWeights zeroes the values instead
    /// of clearing the dictionary.
    /// </summary>
    protected Dictionary<AIMODES, int> currModeWeights;

    /// <summary>
    /// Current step of the AI loop: UpdateAIWaitAiTimer, then UpdateAIChooseCardsToCast, then
    /// UpdateAICastCards, then back to waiting. Null stops the loop, as before StartGame and after
    /// GameEnd.
    /// </summary>
    protected GlobalConsts.DelegateVoid aiUpdates = null;
    /// <summary>
    /// Scratch lists created in Init and reused by every call, so their contents only last until
    /// the next call; tempList holds the ordered cast attempts of both choosers.
    /// </summary>
    protected List<CardBase> tempList = null;
    protected List<CardMinion> validAITargets = null;
    protected List<int> tempIntList = null;

    protected int beamEndOrder = 0;

    /// <summary>
    /// Countdown in seconds shared by the wait step and the cast step.
    /// </summary>
    protected float aiTimer = 0.0f;
    protected bool checkAiMode = false;

    /// <summary>
    /// Cards still to cast from the chosen set; each cast step removes one.
    /// </summary>
    protected List<CardBase> cardsToCast = null;

    public CotSPlayerAI() : base()
    {
    }

    /// <summary>
    /// Whenever a mana accumulator exists, its score is used and the manaAccum argument is ignored;
    /// otherwise the base class decides.
    /// </summary>
    public override float GetHrvScore(bool manaAccum = false)
    {
        if (manaAccumulator != null) { return manaAccumulator.GetHrvScore(); }
        return base.GetHrvScore(manaAccum);
    }

    public override void StartGame()
    {                                
        // The deck is normally set during Init through CheckInitAiLevel; a random AI deck is used
        // only when none has been set yet.
        if (!HasInitDeck())
        {
            string[] defaultDeck = CotSChestData.GetAIRandomDeck(true);
            InitDeck(defaultDeck, -1, -1, true);
        }

        base.StartGame();

        // Starts the loop with a full chooseCardTime wait before the first choice.
        aiUpdates = UpdateAIWaitAiTimer;        
        aiTimer = chooseCardTime;
    }

    public override void GameEnd()
    {
        base.GameEnd();
        // Clearing the step delegate halts the AI loop, while Update keeps running the base update
        // delegate.
        aiUpdates = null;
    }

    /// <summary>
    /// Heal and Damage pass straight through to the base class and return its result unchanged.
    /// </summary>
    public override int Heal(int val)
    {
        int val2 = base.Heal(val);

        return val2;
    }

    public override int Damage(int val, bool countTempDef = true)
    {
        int val2 = base.Damage(val, countTempDef);

        return val2;
    }

    /// <summary>
    /// The AI has no confirmation input, so every selection is confirmed right after the base
    /// selection.
    /// </summary>
    public override void SelectCard(CardGOController cd)
    {
        base.SelectCard(cd);
        ConfirmSelect();
    }

    /// <summary>
    /// Only raises a flag; the roll happens on the next single-player UpdateAI that is not paused.
    /// </summary>
    public void DoCheckAIMode()
    {
        checkAiMode = true;
    }

    private void OnDestroy()
    {
        // Checks identity first, so destroying an older AI does not wipe a newer instance's
        // handle.
        if(playerAI == this) { playerAI = null; }
        DoOnDestroy();
    }

    private void Awake()
    {
        playerAI = this;
        AwakeInit();
        // Marks this controller as not the main player before Init runs in Start, so Init stores
        // its card as p2Ava.
        isMainPlayer = false;
    }

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        // AI steps run only in single-player mode, while the base update delegate runs in every
        // mode.
        if (ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER) { UpdateAI(); }
        if (updateDelegate != null) { updateDelegate(); }
    }

    protected override void Init()
    {
        // hrvWrapper supplies the HRV value that GetPossibleCastings uses when no mana accumulator
        // exists.
        hrvWrapper = GetComponent<HRVWrapper>();
        base.Init();

        tempList = new List<CardBase>();
        validAITargets = new List<CardMinion>();
        tempIntList = new List<int>();
        // CheckInitAiLevel initializes the deck, which StartGame then tests with HasInitDeck.
        CheckInitAiLevel();
        if (CotSGameState.s_gameState != null)
        {
            if (isMainPlayer) { CotSGameState.s_gameState.p1Ava = playerCard; }
            else { CotSGameState.s_gameState.p2Ava = playerCard; }

        }
    }

    protected void UpdateAI()
    {
        // Nothing advances while paused, timers included, since they count down only inside the
        // step delegates.
        if (GlobalConsts.gamePause) { return; }

        if (checkAiMode)
        {
            // The pending mode roll is consumed before the step runs, so a cast step in the same
            // frame already uses the new mode.
            checkAiMode = false;
            currMode = WeightAIModes();
        }

        if (aiUpdates != null) { aiUpdates(); }

    }

    
    /// <summary>
    /// Builds candidate castings. For each hand card castable within the full budget, a greedy set
    /// is formed by scanning from that card to the end of the hand and adding each card that fits
    /// the remaining budget. If each card passed CheckCanCast exactly when its remaining cost fits,
    /// budget 5 and costs [3, 4, 2] give [3, 2], [4] and [2].
    /// </summary>
    protected CardBase[][] GetPossibleCastings(int budget)
    {
        List<CardBase[]> castings = new List<CardBase[]>();
        List<CardBase> currCasting = new List<CardBase>();

        // A separate list built from handExtra keeps the indices stable while the scan runs.
        List<CardGOController> temp = new List<CardGOController>(handExtra.ToArray());
        List<int> castingLengths = new List<int>();

        // The same HRV value is passed to every CheckCanCast; the accumulator's score overrides
        // the wrapper's when an accumulator exists.
        float hrv = hrvWrapper.HRV;
        if (manaAccumulator != null) { hrv = manaAccumulator.GetHrvScore(); }
        int tmpBudget = budget;

        for (int i = 0; i < temp.Count; i++)
        {
            if (temp[i] == null || CardBase.CheckCanCast(temp[i].GetCard(), budget, hrv) == false) { continue; }
            
            currCasting.Clear();
            // Each start index gets the whole budget again, and since the start card already
            // passed with that budget, it is always the first entry of its casting.
            tmpBudget = budget;

            for (int j = i; j < temp.Count; j++)
            {
                if (temp[j] == null) { continue; }
                if (CardBase.CheckCanCast(temp[j].GetCard(), tmpBudget, hrv))
                {
                    currCasting.Add(temp[j].GetCard());
                    tmpBudget -= temp[j].GetCardCostLeft();
                }
            }

            if (currCasting.Count > 0) {
                castings.Add(currCasting.ToArray());
                castingLengths.Add(currCasting.Count);
            }
        }

        // With two or more castings, only those strictly shorter than the length at sorted index
        // ceil(count / 2) are kept. Lengths [2, 1, 1] sort to [1, 1, 2]; the index is ceil(1.5) =
        // 2, the cutoff is 2, and the two single-card castings remain. If every casting reaches
        // the cutoff, as with [2, 2], the unfiltered array is returned. For any count of two or
        // more, that index stays inside the list.
        if (castingLengths.Count > 1)
        {
            castingLengths.Sort();
            int medLen = 0;
            medLen = castingLengths[Mathf.CeilToInt(castingLengths.Count * 0.5f)];
            CardBase[][] returnCastings = castings.ToArray();

            for (int i = castings.Count - 1; i >= 0; i--)
            {
                if (castings[i].Length >= medLen) { castings.RemoveAt(i); }
            }

            if (castings.Count == 0) { return returnCastings; }
        }


        return castings.ToArray();
    }

    /// <summary>
    /// Rolls the AI mode from the satisfied weight conditions. Weights are summed per mode, then a
    /// random integer from 0 up to but excluding the total picks the mode whose running sum first
    /// exceeds it. With AGGRESSIVE 3 and DEFENSIVE 1, enumerated in that order, rolls 0 to 2 give
    /// AGGRESSIVE and roll 3 gives DEFENSIVE.
    /// </summary>
    protected AIMODES WeightAIModes()
    {
        ResetWeights();
        int totalWeight = 0;

        foreach (WeightCondition wc in weightConditions)
        {
            if (!CheckSatisfiedCondition(wc)) { continue; }            
            foreach (ModeWeights mw in wc.modeWeights)
            {
                if (currModeWeights.ContainsKey(mw.mode)) { currModeWeights[mw.mode] += mw.weight; }
                else { currModeWeights[mw.mode] = mw.weight; }
                totalWeight += mw.weight;
            }
        }

        // A zero total gives every mode already in the dictionary a weight of 1, or both modes if
        // it is empty, so the roll becomes uniform.
        if (totalWeight == 0) {
            if (currModeWeights.Count == 0)
            {
                currModeWeights[AIMODES.AGGRESSIVE] = 1;
                currModeWeights[AIMODES.DEFENSIVE] = 1;
                totalWeight = 2;

            }
            else
            {
                List<AIMODES> modesKeys = new List<AIMODES>(currModeWeights.Keys);
                for (int i = 0; i < modesKeys.Count; i++)
                {
                    currModeWeights[modesKeys[i]] = 1;
                    ++totalWeight;
                }
            }
        }

        int weightToHit = UnityEngine.Random.Range(0,totalWeight);

        int currWeight = 0;
        foreach (KeyValuePair<AIMODES,int> kvp in currModeWeights)
        {
            currWeight += kvp.Value;
            if (weightToHit >= currWeight) { continue; }          

            return kvp.Key;
        }
        // Reached only when the running sum never exceeds the roll, which positive weights alone
        // cannot cause; the mode then falls back to a coin flip.
        Debug.LogWarning("AI choosing mode weight warning... totalweight: " + weightToHit + " currweight: " + currWeight);

        if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
        {
            return AIMODES.AGGRESSIVE;
        }
        else
        {
            return AIMODES.DEFENSIVE;
        }
    }

    /// <summary>
    /// Targets a card for aggressive play. Minions go to this player's stack, and spells go through
    /// DoAITargettingSpell. Any other card is treated as equipment for the own minion with the
    /// highest current aggregate stat lacking that slot, or for the own player card when there is
    /// no minion and its slot is free. Returns false only when the card cannot be placed.
    /// </summary>
    protected bool DoAITargettingAggre(CardBase selCard)
    {        
        if (selCard.type == CardBase.CARDTYPE.MINION)
        {
            return DoAIPositionMinion(selCard);
        }
        else if (selCard.GetCardType() == CardBase.CARDTYPE.SPELL)
        { 
            return DoAITargettingSpell(selCard);
        }
        else
        {
            SelectCard(selCard.GetCardGO());
            CardMinion[] aiMinions = CotSGameState.S_GetPlayerMinions(this);
            CardMinion highestAggreMinion = GetHighestAggregateStatsMinion(true, aiMinions, true, selCard.GetSubType());

            // No non-null own minion exists, so the player card itself takes the equipment unless
            // its slot of this subtype is already filled.
            if (highestAggreMinion == null) {
                if (CotSGameState.S_GetPlayerCard(this as CotSPlayerController).HasEQInSlot(selCard.GetSubType()) == false)
                {
                    SelectChooseCastTarget(CotSGameState.S_GetPlayerCard(this as CotSPlayerController).GetCardGO(), false);
                }
                else { return false; }
            } else
            {
                SelectChooseCastTarget(highestAggreMinion.GetCardGO(), false);
            }

            return true;
        }
    }

    /// <summary>
    /// Defensive counterpart. Minions are placed through SelectChooseCastTarget with no target and
    /// its second flag set, and spells use the same spell targeting. Equipment goes to the own
    /// minion with the lowest aggregate stat. Card types outside these three report success after
    /// only being selected.
    /// </summary>
    protected bool DoAITargettingDef(CardBase selCard)
    {       

        SelectCard(selCard.GetCardGO());

        if (selCard.type == CardBase.CARDTYPE.MINION)
        {
            SelectChooseCastTarget(null, true);
            return true;
        }
        else if (selCard.GetCardType() == CardBase.CARDTYPE.SPELL)
        {
            return DoAITargettingSpell(selCard);
        }
        else if (selCard.GetCardType() == CardBase.CARDTYPE.EQUIPMENT)
        {            
            CardMinion[] aiMinions = CotSGameState.S_GetPlayerMinions(this);
            CardMinion highestAggreMinion = GetHighestAggregateStatsMinion(false, aiMinions, true, selCard.GetSubType());

            if (highestAggreMinion == null) {
                if (CotSGameState.S_GetPlayerCard(this as CotSPlayerController).HasEQInSlot(selCard.GetSubType()) == false)
                {
                    SelectChooseCastTarget(CotSGameState.S_GetPlayerCard(this as CotSPlayerController).GetCardGO(), false);
                }
                else { return false; }
            } else
            {
                SelectChooseCastTarget(highestAggreMinion.GetCardGO(), false);
            }
        }

        return true;
    }

    /// <summary>
    /// Picks a minion by AGGREGATECURR: the maximum when highest is true, the minimum otherwise.
    /// The first non-null minion starts as the pick, and a pick whose eqType slot is filled is
    /// replaced by the next non-null minion regardless of stats. With checkEq, other minions with
    /// that slot filled are skipped. Returns null only when no non-null minion exists; for highest
    /// with sums [5, 8 (slot filled), 7], the pick goes 5, skips 8, then becomes 7.
    /// </summary>
    protected CardMinion GetHighestAggregateStatsMinion(bool highest, CardMinion[] minions, bool checkEq, int eqType)
    {
        CardMinion highestMinion = null;
        int highestAggreSum = 0;

        int tmpAggreSum;
        for (int i = 0; i < minions.Length; i++)
        {
            if (minions[i] == null) { continue; }
            tmpAggreSum = minions[i].GetStat(CardBase.STAT.AGGREGATECURR);

            if (highestMinion == null || highestMinion.HasEQInSlot(eqType))
            {
                highestMinion = minions[i];
                highestAggreSum = tmpAggreSum;
            }
            else
            {
                if (checkEq && minions[i].HasEQInSlot(eqType)) { continue; }
                if (highest && tmpAggreSum > highestAggreSum)
                {
                    highestMinion = minions[i];
                    highestAggreSum = tmpAggreSum;
                }
                else if (!highest && tmpAggreSum < highestAggreSum)
                {
                    highestMinion = minions[i];
                    highestAggreSum = tmpAggreSum;
                }
            }
        }
        return highestMinion;
    }

    /// <summary>
    /// First loop step: counts the timer down and, at zero, hands over to the choosing step on the
    /// next frame.
    /// </summary>
    protected void UpdateAIWaitAiTimer()
    {
        aiTimer -= Time.deltaTime;
        if (aiTimer > 0.0f) { return; }
        aiUpdates = UpdateAIChooseCardsToCast;
    }

    /// <summary>
    /// Second loop step, run once per round. It sets the phase to CAST, turns floored mana into a
    /// budget, picks one casting for the current mode, and zeroes the timer so the first cast is
    /// tried on the next frame. With 7.6 mana and useManaFrac 0.5, the budget is ceil(7 × 0.5) = 4.
    /// </summary>
    protected void UpdateAIChooseCardsToCast()
    {
        aiUpdates = UpdateAICastCards;
        currPhase = PlayerPhases.CAST;
        int mana = Mathf.FloorToInt(manaAccumulator.GetCurrMana());
        CardBase[][] possibleCastings = GetPossibleCastings(Mathf.CeilToInt( mana * useManaFrac));
        if (cardsToCast == null) { cardsToCast = new List<CardBase>(); }
        cardsToCast.Clear();
        cardsToCast.AddRange( GetCardsToCast(possibleCastings, currMode) );

        aiTimer = 0.0f;
    }

    /// <summary>
    /// Third loop step: after each pause, asks the current mode's chooser for a card and removes
    /// one card from the list per pass. A chooser result earns the normal pause between
    /// castCardIntervalMin and castCardIntervalMax. A null result drops a random remaining card and
    /// waits 0.9 to 1.8 seconds with the defaults.
    /// </summary>
    protected void UpdateAICastCards()
    {
        aiTimer -= Time.deltaTime;        

        if (aiTimer > 0.0f) { return; }
        
        if (cardsToCast.Count > 0)
        {
            CardBase toCast = null;

            switch (currMode)
            {
                case AIMODES.AGGRESSIVE:
                    toCast = DoChooseCardAggressive(cardsToCast.ToArray());
                    break;
                case AIMODES.DEFENSIVE:
                    toCast = DoChooseCardDefensive(cardsToCast.ToArray());
                    break;
            }

            if(toCast == null) {
                toCast = cardsToCast[UnityEngine.Random.Range(0, cardsToCast.Count)];
                aiTimer = UnityEngine.Random.Range(0.5f * castCardIntervalMin, castCardIntervalMin);
            } else { aiTimer = UnityEngine.Random.Range(castCardIntervalMin, castCardIntervalMax); }

            cardsToCast.Remove(toCast);
        }
        
        // Also reached on the first pass when the chosen casting was empty; the loop then waits
        // 0.8 to 1.2 times chooseCardTime, which is 3.2 to 4.8 seconds at 4.
        if (cardsToCast.Count == 0)
        {
            aiTimer = UnityEngine.Random.Range(0.8f * chooseCardTime, 1.2f * chooseCardTime);
            aiUpdates = UpdateAIWaitAiTimer;
        }
    }

    /// <summary>
    /// Puts damage spells first, in pool order, and every other card at a random index at or after
    /// that front block, then tries each card in turn until one is successfully targeted.
    /// Non-minions go through DoAITargettingAggre and minions through DoAIPositionMinion. Returns
    /// null when no attempt succeeds.
    /// </summary>
    protected CardBase DoChooseCardAggressive(CardBase[] castPool)
    {        
        CardBase[] temp = castPool;
        tempList.Clear();
        int frontCount = 0;
        int i = 0;
        for (i = 0; i < temp.Length; i++)
        {            
            if (temp[i].GetCardType() == CardBase.CARDTYPE.SPELL && temp[i].GetSubType() == (int)CardSpell.SUBTYPE.DAMAGE) { tempList.Insert(frontCount, temp[i]); frontCount++; }
            else { tempList.Insert(UnityEngine.Random.Range(frontCount, tempList.Count), temp[i]); }
        }
        bool success = false;

        CardBase chosen = null;
        for (i = 0; i < tempList.Count; i++)
        {
            chosen = tempList[i];
            if (chosen == null) { continue; }
            if (chosen.GetCardType() != CardBase.CARDTYPE.MINION) { success = DoAITargettingAggre(chosen); }
            else { success = DoAIPositionMinion(chosen); }
            if (success) { break; }

        }

        if (!success) { return null; }

        return chosen;
    }

    /// <summary>
    /// Same ordering with shield spells in front, and non-minions are also targeted through
    /// DoAITargettingAggre. Unlike the aggressive chooser, it returns the last card tried whether
    /// or not its targeting succeeded, so the caller's null branch is reached only for an empty
    /// pool or a null last card.
    /// </summary>
    protected CardBase DoChooseCardDefensive(CardBase[] castPool)
    {
        CardBase[] temp = castPool;
        tempList.Clear();
        int frontCount = 0;
        int i = 0;
        for (i = 0; i < temp.Length; i++)
        {            
                if (temp[i].GetCardType() == CardBase.CARDTYPE.SPELL && temp[i].GetSubType() == (int)CardSpell.SUBTYPE.SHIELD) { tempList.Insert(frontCount, temp[i]); frontCount++; }
                else { tempList.Insert(UnityEngine.Random.Range(frontCount, tempList.Count), temp[i]); }
        }
        bool success = false;

        CardBase chosen = null;
        for (i = 0; i < tempList.Count; i++)
        {
            chosen = tempList[i];
            if (chosen == null) { continue; }
            if (chosen.GetCardType() != CardBase.CARDTYPE.MINION) { success = DoAITargettingAggre(chosen); }
            else { success = DoAIPositionMinion(chosen); }
            if (success) { break; }
        }

        return chosen;
    }

    /// <summary>
    /// Looks among the stack targetables for the one owned by this player, then selects the card
    /// and releases it onto that stack. Returns false for non-minions or when no owned stack
    /// exists.
    /// </summary>
    protected bool DoAIPositionMinion(CardBase selCard)
    {
        if (selCard.GetCardType() != CardBase.CARDTYPE.MINION) { return false; }

        CotSTargetable[] targetables = CotSTargetable.GetStackTargetables();
        CotSTargetable minionStack = null;
        for (int i = 0; i < targetables.Length; i++)
        {
            if (targetables[i].owner == this) { minionStack = targetables[i]; break; }
        }
        if(minionStack == null) { return false; }

        SelectCard(selCard.GetCardGO());

        TargetReleaseOnTargetable(minionStack);

        return true;
    }

    /// <summary>
    /// Chooses a target from the game state's valid targets for the spell. Offensive spells drop
    /// targets owned by this player, and heal, buff and summoning spells drop targets owned by
    /// anyone else. Other spells with a dispel effect keep every target. A player card left in the
    /// list is remembered for a possible killing blow.
    /// </summary>
    protected bool DoAITargettingSpell(CardBase selCard)
    {
        if (selCard.GetCardType() != CardBase.CARDTYPE.SPELL) { return false; }
        CardSpell selSpell = (CardSpell)selCard;

        if (validAITargets == null) { validAITargets = new List<CardMinion>(); }
        validAITargets.Clear();
        CardMinion[] validTargets = CotSGameState.S_GetValidTargets(selCard);

        if (validTargets == null || validTargets.Length == 0) { return false; }
        validAITargets.AddRange(validTargets);
        CardPlayer vPlay = null;
        bool friendlyFire = true;
        bool inverseSelect = false;
        if (selSpell.subtype == CardSpell.SUBTYPE.HEAL || selSpell.subtype == CardSpell.SUBTYPE.BUFF || selSpell.subtype == CardSpell.SUBTYPE.SUMMONING)
        {
            friendlyFire = false;
            inverseSelect = true;
        } else if (selSpell.HasAddEffect(CardBase.EffectsData.EFFECT.DISPEL)) {
            friendlyFire = false;
            inverseSelect = false;
        }

        for (int i = validAITargets.Count - 1; i >= 0; i--)
        {
            if (friendlyFire && validAITargets[i].GetOwner() == this as CotSPlayerController) {
                validAITargets.RemoveAt(i);
            }
            else if (inverseSelect && validAITargets[i].GetOwner() != this as CotSPlayerController) {
                validAITargets.RemoveAt(i);
            }
            else if (validAITargets[i].IsPlayerCard()) { vPlay = (CardPlayer)validAITargets[i]; }
        }

        // vPlay is only set from entries that stay, so this fails exactly when the filtered list
        // is empty.
        if (vPlay == null && validAITargets.Count == 0) { return false; }

        CardMinion tgt = null;
        int lastHp = 0;
        CardMinion currTarget;

        // The spell's ATKTOTAL is its damage. If the owner of a remaining player card has health
        // at or below it, that player is targeted at once.
        if (selSpell.subtype == CardSpell.SUBTYPE.DAMAGE) {
            int dmg = selSpell.GetStat(CardBase.STAT.ATKTOTAL);

            if (vPlay != null && vPlay.GetOwner().health <= dmg)
            {
                SelectCard(selCard.GetCardGO());
                SelectChooseCastTarget(vPlay.GetCardGO(), false);
                return true;
            }

            // Otherwise the pick is the target with the highest DEFTOTAL that the damage still
            // covers: with 4 damage and DEFTOTAL [2, 5, 4], it takes 2, skips 5, then switches to
            // 4.
            bool first = false;
            int currHp = 0;
            for (int i = 0; i < validAITargets.Count; i++)
            {
                currTarget = validAITargets[i];
                currHp = currTarget.GetStat(CardBase.STAT.DEFTOTAL);
                if (first)
                {
                    // pick the toughest target the spell can still finish off
                    if (currHp <= dmg && currHp > lastHp)
                    {
                        tgt = currTarget;
                        lastHp = currHp;
                    }
                }
                else if (currHp <= dmg)
                {
                    first = true;
                    tgt = currTarget;
                    lastHp = currHp;
                }
            }
        }
        else if (selSpell.subtype == CardSpell.SUBTYPE.HEAL)
        {
            // The spell's DEFTOTAL is the heal amount. Targets whose DEFDEFICIT is at least that
            // amount are preferred, the lowest DEFTOTAL among them winning, and once one is found,
            // partly damaged targets are ignored. With heal 3 and (deficit, DEFTOTAL) of (1, 6),
            // (4, 5), (3, 2), the pick moves from the first to the second to the third. With no
            // damaged target the spell is not cast.
            int healAmount = selSpell.GetStat(CardBase.STAT.DEFTOTAL);
            int deficit = 0;
            bool fullHeal = false;
            for (int i = 0; i < validAITargets.Count; i++)
            {
                currTarget = validAITargets[i];
                deficit = currTarget.GetStat(CardBase.STAT.DEFDEFICIT);
                if (fullHeal)
                {
                    if (deficit >= healAmount && lastHp > currTarget.GetStat(CardBase.STAT.DEFTOTAL))
                    {
                        tgt = currTarget;
                        lastHp = currTarget.GetStat(CardBase.STAT.DEFTOTAL);
                    }
                }
                else if (deficit >= healAmount)
                {
                    fullHeal = true;
                    tgt = currTarget;
                    lastHp = currTarget.GetStat(CardBase.STAT.DEFTOTAL);
                }
                else if (deficit > 0)
                {
                    if (tgt == null)
                    {
                        tgt = currTarget;
                        lastHp = currTarget.GetStat(CardBase.STAT.DEFTOTAL);
                    }
                    else if (tgt.GetStat(CardBase.STAT.DEFTOTAL) <= deficit && currTarget.GetStat(CardBase.STAT.DEFTOTAL) < lastHp)
                    {
                        tgt = currTarget;
                        lastHp = currTarget.GetStat(CardBase.STAT.DEFTOTAL);
                    }
                }
            }

            if (tgt == null) { return false; }
        }

        // Spells left without a preferred target, such as buffs or a damage spell that can finish
        // nothing, fall back to a random remaining target.
        SelectCard(selCard.GetCardGO());

        if (tgt != null)
        {            
            SelectChooseCastTarget(tgt.GetCardGO(), false);
            return true;
        }
        else
        {
            tgt = validAITargets[UnityEngine.Random.Range(0, validAITargets.Count)];
            SelectChooseCastTarget(tgt.GetCardGO(), false);
            return true;
        }
    }

    /// <summary>
    /// Tests one weight condition. The AI conditions compare this player's health with the
    /// threshold, where LESS includes equality. The player conditions use the opponent card's owner
    /// and are false when that card or its owner is missing. AIHPMORETHANPLAYER also holds on equal
    /// health, and an unknown condition is false.
    /// </summary>
    protected bool CheckSatisfiedCondition(WeightCondition wc)
    {
        switch (wc.condition)
        {
            case CONDITIONS.AIHPLESS:
                return health <= wc.threshold;
            case CONDITIONS.AIHPMORE:
                return health > wc.threshold;
            case CONDITIONS.PLAYERHPLESS:
                PlayerCardGO playerCard = MSBoardManager.S_GetOpponentCard(this);
                if (playerCard == null || playerCard.owner == null) { return false; }
                return (playerCard.owner.health <= wc.threshold);
            case CONDITIONS.PLAYERHPMORE:
                PlayerCardGO playerCard2 = MSBoardManager.S_GetOpponentCard(this);
                if (playerCard2 == null || playerCard2.owner == null) { return false; }
                return (playerCard2.owner.health > wc.threshold);
            case CONDITIONS.AIHPLESSTHANPLAYER:
                PlayerCardGO playerCard3 = MSBoardManager.S_GetOpponentCard(this);
                if (playerCard3 == null || playerCard3.owner == null) { return false; }
                return (playerCard3.owner.health  > health);
            case CONDITIONS.AIHPMORETHANPLAYER:
                PlayerCardGO playerCard4 = MSBoardManager.S_GetOpponentCard(this);
                if (playerCard4 == null || playerCard4.owner == null) { return false; }
                return (playerCard4.owner.health <= health);
        }
        return false;
    }

    /// <summary>
    /// Zeroes existing weights rather than removing keys, so modes seen in earlier rolls stay in
    /// the dictionary and join the equal-weight fallback in WeightAIModes.
    /// </summary>
    protected void ResetWeights()
    {
        if (currModeWeights == null) {  currModeWeights = new Dictionary<AIMODES, int>(); }
        else
        {
            List<AIMODES> keys = new List<AIMODES>(currModeWeights.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                currModeWeights[keys[i]] = 0;
            }
        }
    }

    /// <summary>
    /// Picks one casting from the pool. A pool of zero or one castings, or one whose first casting
    /// covers the whole hand, returns the first casting directly, and an empty pool yields an empty
    /// array. Otherwise the candidates are all longest castings plus any casting holding a minion
    /// that is at most one card shorter.
    /// </summary>
    protected CardBase[] GetCardsToCast(CardBase[][] castPool, AIMODES aiMode)
    {
        CardBase[] chosen = null;
        if(castPool.Length <= 1 || castPool[0].Length == handExtra.Count) { if(castPool.Length >= 1) {return castPool[0];} }

        List<CardBase[]> maxPool_1 = new List<CardBase[]>();
        List<CardBase[]> maxPool_2 = new List<CardBase[]>();
        int maxLength = 0;

        // With lengths 3, 2 and 1 where the shorter two hold minions, the candidates are the 3 and
        // the 2, while the single card is two short and left out.
        for(int i = 0; i < castPool.Length; i++)
        {
            if(maxLength < castPool[i].Length) { maxLength = castPool[i].Length; maxPool_1.Clear(); }

            if (maxLength == castPool[i].Length) { maxPool_1.Add(castPool[i]); }

            foreach(CardBase cb in castPool[i])
            {
                if (cb == null || cb.GetCardType() != CardBase.CARDTYPE.MINION) { continue; }
                maxPool_2.Add(castPool[i]);
                break;
            }
        }

        foreach(CardBase[] cbArr in maxPool_2) {
            if(cbArr.Length < (maxLength - 1)) { continue; }
            maxPool_1.Add(cbArr);
        }

        // Aggressive mode drops candidates made only of shield spells, one at a time while more
        // than one candidate is left, then picks at random; defensive mode picks at random from
        // all candidates. A longest casting that holds a minion is listed twice, doubling its
        // chance.
        if (aiMode == AIMODES.AGGRESSIVE)
        {
            if (maxPool_1.Count > 0)
            {
                CardBase[][] tmpMax = null;

                bool defHas = false;

                for (int i = maxPool_1.Count - 1; i >= 0; i--)
                {
                    defHas = false;
                    for (int j = 0; j < maxPool_1[i].Length; j++)
                    {
                        // defHas becomes true as soon as any card is not a shield spell.
                        if (maxPool_1[i][j].GetCardType() != CardBase.CARDTYPE.SPELL) { defHas = true; break; }
                        else if (maxPool_1[i][j].GetSubType() != (int)CardSpell.SUBTYPE.SHIELD) { defHas = true; break; }
                    }

                    if (!defHas && maxPool_1.Count > 1)
                    {
                        if (tmpMax == null) { tmpMax = maxPool_1.ToArray(); }
                        maxPool_1.RemoveAt(i);
                    }
                }

                if (maxPool_1.Count > 0) { chosen = maxPool_1[UnityEngine.Random.Range(0, maxPool_1.Count)]; }
                else if (tmpMax != null) { chosen = tmpMax[UnityEngine.Random.Range(0, tmpMax.Length)]; }
            }
        }
        else if (maxPool_1.Count > 0) { chosen = maxPool_1[UnityEngine.Random.Range(0, maxPool_1.Count)]; }

        // An empty array means nothing is cast this round.
        if (chosen == null) { chosen = new CardBase[0]; }
        return chosen;
    }

    /// <summary>
    /// Applies one of the presets for levels 0 to 7: mana fraction, HRV limits on the AI mana
    /// accumulator, wait before choosing, deck, name and avatar index. -1 means level 2, and any
    /// other unknown value reruns with 2, which also sets aiLevel to 2. The mana accumulator must
    /// be a CotSManaAccumulatorAI for the cast to succeed.
    /// </summary>
    protected void SetAIDifficulty(int level = -1)
    {
        CotSManaAccumulatorAI cman = (CotSManaAccumulatorAI)manaAccumulator;

        if (level == -1)
        {
            level = 2;
        }
        aiLevel = level;

        switch (level)
        {
            case 0:
                useManaFrac = 1.0f;
                cman.maxHrv = 1.0f;
                cman.hrvVarianceUp = 0.0f;
                cman.hrvVarianceDown = -0.2f;
                chooseCardTime = 4.0f;
                SelectedAIdeck = new string[] { "fw_sword", "ns_meteor", "ns_fireball", "ns_pollinate", "ns_smother", "nm_frostling", "nm_flameimp", "ns_stampede"};
                AIname = "Easy Peasy Standard";
                AIAvatar = 0;
                break;
            case 1:
                useManaFrac = 0.5f;
                cman.maxHrv = 1.0f;
                cman.hrvVarianceUp = 0.0f;
                cman.hrvVarianceDown = -0.2f;
                chooseCardTime = 3.0f;
                SelectedAIdeck = new string[]{"ns_flamer", "ns_smother", "nm_flameimp", "rm_shadowbrood", "fs_smash", "fs_calltoarms", "fs_shrugitoff", "ns_rockslide" };
                AIname = "Easy Peasy Cheapskate";
                AIAvatar = 1;
                break;
            case 2:
                useManaFrac = 1.0f;
                cman.maxHrv = 1.0f;
                cman.hrvVarianceUp = 0.5f;
                cman.hrvVarianceDown = 0.0f;
                chooseCardTime = 1.0f;
                SelectedAIdeck = new string[]{ "ns_pollinate", "ns_smother", "ns_flamer", "ns_fireball", "ns_rockslide", "fs_smash", "fs_calltoarms", "fs_shrugitoff"};
                AIname = "Rush Spells speedy";
                AIAvatar = 2;
                break;
            case 3:
                useManaFrac = 1.0f;
                cman.maxHrv = 1.0f;
                cman.hrvVarianceUp = 0.5f;
                cman.hrvVarianceDown = 0.0f;
                chooseCardTime = 1.0f;
                SelectedAIdeck = new string[]{"rm_shadowbrood", "rm_phantom", "rs_risingdead", "nm_frostling", "nm_flameimp", "nm_hiredsquirrel", "rm_skeletonlord", "rs_silentblade"};
                AIname = "Rush creatures speedy";
                AIAvatar = 3;
                break;
            case 4:
                useManaFrac = 1.0f;
                cman.maxHrv = 2.0f;
                cman.hrvVarianceUp = 0.5f;
                cman.hrvVarianceDown = 0.0f;
                chooseCardTime = 3.0f;
                SelectedAIdeck = new string[]{"ns_avalanche", "ns_rockslide", "nw_heavyaxe", "ns_meteor", "ns_stampede", "nm_rockgolem", "nm_indraselephant", "ja_oakshield" };
                AIname = "Big spender slower";
                AIAvatar = 4;
                break;
            case 5:
                useManaFrac = 1.0f;
                cman.maxHrv = 3.0f;
                cman.hrvVarianceUp = 1.0f;
                cman.hrvVarianceDown = 0.2f;
                chooseCardTime = 0.5f;
                SelectedAIdeck = new string[]{"nm_frostling", "nm_flameimp", "nm_hiredsquirrel", "nm_blackshuck", "nm_dragon", "fm_firegolem", "jm_herdleader", "ns_springaura"};
                AIname = "extreme creature rush";
                AIAvatar = 5;
                break;
            case 6:
                useManaFrac = 1.0f;
                cman.maxHrv = 4.0f;
                cman.hrvVarianceUp = 1.0f;
                cman.hrvVarianceDown = 0.2f;
                chooseCardTime = 0.5f;
                SelectedAIdeck = new string[]{"fs_calltoarms", "nw_flamingtouch", "fs_smash", "ns_blazingshot", "ns_flamer", "ns_smother", "ns_fireball", "fw_sword" };
                AIname = "weapons n spells rush";
                AIAvatar = 6;
                break;
            case 7:
                useManaFrac = 1.0f;
                cman.maxHrv = 4.0f;
                cman.hrvVarianceUp = 1.0f;
                cman.hrvVarianceDown = 0.2f;
                chooseCardTime = 3.0f;
                SelectedAIdeck = new string[]{"nw_heavyaxe", "nw_sevenbranchedblade", "jw_brokenblade", "ns_fireball", "ns_meteor", "ns_icebolt", "ns_spellobreakbomb", "fs_mightyblow" };
                AIname = "Spells n weapons big spender";
                AIAvatar = 7;
                break;
            default:
                SetAIDifficulty(2);
                break;
        }
    }

    /// <summary>
    /// Serializable lets Unity store these in the public weightConditions and aiAvatarSelections
    /// arrays.
    /// </summary>
    [Serializable]
    public class ModeWeights
    {
        public AIMODES mode;
        public int weight;
    }

    /// <summary>
    /// One rule: when condition holds against threshold, which defaults to 10, each listed mode
    /// weight is added to the totals.
    /// </summary>
    [Serializable]
    public class WeightCondition
    {
        public CONDITIONS condition;
        public int threshold = 10;
        public ModeWeights[] modeWeights;
    }

    public enum CONDITIONS { AIHPMORE, AIHPLESS, PLAYERHPMORE, PLAYERHPLESS, AIHPMORETHANPLAYER, AIHPLESSTHANPLAYER };
    public enum AIMODES { AGGRESSIVE, DEFENSIVE };

    /// <summary>
    /// Sets up the AI from the player's leaderboard medals. Without leaderboard data, it passes
    /// itself to Leaderboard.AddOnGetLeaderboard and carries on with 0 medals and the current
    /// aiLevel. Medal bands roll integer ranges with exclusive tops: below 2400 gives 0 or 1, below
    /// 6700 gives 2 to 4, and anything higher gives 5 to 7.
    /// </summary>
    protected void CheckInitAiLevel()
    {
            Leaderboard.LeaderBoardData data = Leaderboard.GetPlayerLeaderboardData();
            int medalVal = 0;
            if (data == null) { Leaderboard.AddOnGetLeaderboard(CheckInitAiLevel); }
            else {
                medalVal = data.medals;
                if (medalVal < 2400) { aiLevel = UnityEngine.Random.Range(0, 2); }
                else if (medalVal < 4500) { aiLevel = UnityEngine.Random.Range(2, 5); }
                else if (medalVal < 6700) { aiLevel = UnityEngine.Random.Range(2, 5); }
                else if (medalVal < 10000) { aiLevel = UnityEngine.Random.Range(5, 8); }
                else { aiLevel = UnityEngine.Random.Range(5, 8); }
            }
        SetAIDifficulty(aiLevel);

        // The avatar band is the last entry whose medalMinThreshold does not exceed the medal
        // count, with entry 0 as the default. Its weights drive a roll from 0 to their total, and
        // the first index whose running sum exceeds the roll becomes s_aiAvatarId. Weights [1, 3]
        // with a roll of 2.5 pick index 1, while a roll equal to the total matches no index and
        // keeps the previous id.
        if(aiAvatarSelections != null && aiAvatarSelections.Length > 0)
        {
            AIAvatars selfAvatarAIOptions = aiAvatarSelections[0];
            for (int i = 1; i < aiAvatarSelections.Length; i++)
            {
                if (aiAvatarSelections[i].medalMinThreshold > medalVal) { break; }
                selfAvatarAIOptions = aiAvatarSelections[i];
            }

            if (selfAvatarAIOptions.avatarIdWeights != null)
            {
                float totalWeight = 0f;

                for (int i = 0; i < selfAvatarAIOptions.avatarIdWeights.Length; i++)
                {
                    totalWeight += selfAvatarAIOptions.avatarIdWeights[i];
                }

                float selectorRange = UnityEngine.Random.RandomRange(0f, totalWeight);
                totalWeight = 0f;
                for (int i = 0; i < selfAvatarAIOptions.avatarIdWeights.Length; i++)
                {
                    totalWeight += selfAvatarAIOptions.avatarIdWeights[i];
                    if (selectorRange < totalWeight) { s_aiAvatarId = i; break; }
                }
            }
        }

        string[] selfAIDeck = null;
        
        if(aiDecks != null && aiDecks.Length > 0 && aiDecks.Length > s_aiAvatarId)
        {
            selfAIDeck = aiDecks[s_aiAvatarId];
        }

        if(selfAIDeck == null || selfAIDeck.Length < 5) { selfAIDeck = CotSChestData.GetAIRandomDeck(true); }

        // Deck and avatar come from the difficulty preset applied above.
        InitDeck(SelectedAIdeck, AIAvatar, -1, true);

        // Label logged for the rolled avatar id; ids beyond 6 log "na".
        string intAvataras = "na";
        switch(s_aiAvatarId)
        {
            case 0:
                intAvataras = "joy";
                break;
            case 1:
                intAvataras = "fury";
                break;
            case 2:
                intAvataras = "fear";
                break;
            case 3:
                intAvataras = "herne";
                break;
            case 4:
                intAvataras = "golem";
                break;
            case 5:
                intAvataras = "wisemaster";
                break;
            case 6:
                intAvataras = "madgeneral";
                break;
        }
        CachedDataLogging.SetEventDict("aiAvatar", intAvataras);
        InitializeOpponentName(GenerateAIName());
    }
    
    /// <summary>
    /// Joins one word from each pool with no separator, so "Tiny" and "Fox" give "TinyFox". Returns
    /// "A.I" when the second pool is missing.
    /// </summary>
    public static string GenerateAIName()
    {
        if(aiNames == null || aiNames.Length < 2) { return "A.I"; }

        return aiNames[0][UnityEngine.Random.Range(0, aiNames[0].Length)] + aiNames[1][UnityEngine.Random.Range(0, aiNames[1].Length)];
    }

    /// <summary>
    /// Single-word picks from the first or the second pool, each returning "A.I" when its pool is
    /// missing.
    /// </summary>
    public static string GetRandomFirstName()
    {
        if (aiNames == null || aiNames.Length == 0 || aiNames[0] == null) { return "A.I"; }

        return aiNames[0][UnityEngine.Random.Range(0, aiNames[0].Length)];
    }

    public static string GetRandomLastName()
    {
        if (aiNames == null || aiNames.Length < 2 || aiNames[1] == null) { return "A.I"; }

        return aiNames[1][UnityEngine.Random.Range(0, aiNames[1].Length)];
    }

    /// <summary>
    /// One medal band: it applies once the medal count reaches medalMinThreshold, and
    /// avatarIdWeights holds a relative weight for each avatar id by index.
    /// </summary>
    [Serializable]
    public class AIAvatars
    {
        public int medalMinThreshold;
        public float[] avatarIdWeights;
    }
}
