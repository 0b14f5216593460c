/*
 * Models an equipment card that is either a weapon (subtype ATK) or armour (subtype DEF). Casting
 * it on a minion card buffs that minion and attaches the card; the visual attach runs once, later,
 * through the animation callback or on the first durability ping. Each ping wears durability down,
 * and armour also strips the defence it absorbed from the minion. At zero durability the card
 * unbuffs the minion, detaches, and is destroyed. Base stats come from the inherited values array
 * (attack, defence, durability) in OnEnable and Reset, and augments can raise them.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardEquipment : CardBase
{
    public const string c_soundCardArmPlay = "CoTS_ArmorEquipped";
    public const string c_soundCardArmDestroyed = "CoTS_ArmorDestroyed";
    public const string c_soundCardWpnPlay = "CoTS_WeaponEquiped";
    public const string c_soundCardWpnDestroyed = "CoTS_WeaponDestroyed";
    /// <summary>
    /// WEAPON and ARMOUR are aliases of ATK (0) and DEF (1), so (int)subType gives the same number
    /// whichever name is used.
    /// </summary>
    public enum SUBTYPE
    {
        ATK = 0,
        DEF,
        WEAPON = ATK,
        ARMOUR = DEF
    }
    public SUBTYPE subType;
    public GameObject txtEQAtkPrefab;
    public GameObject txtEQDefPrefab;
    public Texture eqIconTexture;
    public GameObject spawnGlowFX;
    public GameObject pingDurabilityFX;
    public CardBase.EffectsData[] addEffects = null;
    /// <summary>
    /// attack, defense and durability are base stats plus augments; the add* fields hold buffs
    /// gained later through DoBuff.
    /// </summary>
    protected int attack;
    protected int defense;
    protected int durability = 1;
    protected int addAttack;
    protected int addDefense;
    /// <summary>
    /// Remaining uses left; starts equal to durability and counts down in CotsPingDurability.
    /// </summary>
    protected int currDurability = 1;
    protected bool isOnBoard;
    protected CardMinion equippedCM;
    /// <summary>
    /// Total damage consumed by pings so far; GetEQBonusTotal subtracts it from the armour total
    /// unless getBase is set.
    /// </summary>
    protected int lostDef;
    /// <summary>
    /// Guards CotSDoEquipVisuals so the attach visuals run once, whether triggered by the cast
    /// animation, a ping or destruction.
    /// </summary>
    protected bool doneVisuals;
    /// <summary>
    /// Statuses granted to the wearer; CotsDestroyEq removes each one from the minion and then
    /// clears the list.
    /// </summary>
    protected List<MinionStatusBase> msbList;
    protected string playSound;
    protected string destroyedSound;

    /// <summary>
    /// Each helper loads a sound only when its constant is non-empty.
    /// </summary>
    public static void RegisterEQAudio()
    {
        RegisterEQArmAudio();
        RegisterEQWpnAudio();
    }
    public static void RegisterEQArmAudio()
    {
        if (!string.IsNullOrEmpty(c_soundCardArmPlay))
        {
            SoundManager.LoadAudio(c_soundCardArmPlay);
        }
        if (!string.IsNullOrEmpty(c_soundCardArmDestroyed))
        {
            SoundManager.LoadAudio(c_soundCardArmDestroyed);
        }
    }
    public static void RegisterEQWpnAudio()
    {
        if (!string.IsNullOrEmpty(c_soundCardWpnPlay))
        {
            SoundManager.LoadAudio(c_soundCardWpnPlay);
        }
        if (!string.IsNullOrEmpty(c_soundCardWpnDestroyed))
        {
            SoundManager.LoadAudio(c_soundCardWpnDestroyed);
        }
    }

    public override string GetSoundPlay()
    {
        return playSound;
    }

    public override string GetSoundDestroyed()
    {
        return destroyedSound;
    }

    /// <summary>
    /// With getBase, or with no prefab, the plain prefab is returned. A weapon with a DAMAGE
    /// augment swaps to the TextBouncer's altGO when one is set; armour always gets the plain
    /// prefab.
    /// </summary>
    public override GameObject GetAtkPrefab(bool getBase = false)
    {
        if (txtAtkPrefab == null || getBase)
        {
            return txtAtkPrefab;
        }

        if(subType == SUBTYPE.ATK)
        {
            if (!HasAugment(CardAugments.BOOST.DAMAGE))
            {
                return txtAtkPrefab;
            }

            TextBouncer tb = txtAtkPrefab.GetComponent<TextBouncer>();
            if(tb.altGO != null)
            {
                return tb.altGO;
            }
        }

        return txtAtkPrefab;
    }

    /// <summary>
    /// A weapon picks the alternate prefab on a DURABILITY augment and armour on a DEFENCE augment;
    /// each falls back to the plain prefab when altGO is null.
    /// </summary>
    public override GameObject GetDefPrefab(bool getBase = false)
    {
        if (txtDefPrefab == null || getBase)
        {
            return txtDefPrefab;
        }
        
        if(subType == SUBTYPE.ATK)
        {
            if (!HasAugment(CardAugments.BOOST.DURABILITY))
            {
                return txtDefPrefab;
            }

            TextBouncer tb = txtDefPrefab.GetComponent<TextBouncer>();
            if (tb.altGO != null)
            {
                return tb.altGO;
            }
        }
        else
        {
            if (!HasAugment(CardAugments.BOOST.DEFENCE))
            {
                return txtDefPrefab;
            }

            TextBouncer tb = txtDefPrefab.GetComponent<TextBouncer>();
            if (tb.altGO != null)
            {
                return tb.altGO;
            }
        }

        return txtDefPrefab;
    }

    /// <summary>
    /// Only one axis applies: a weapon takes atk into addAttack and ignores def, while armour takes
    /// def into addDefense and also extends durability and currDurability by the same amount.
    /// affectDef is not used here.
    /// </summary>
    public override void DoBuff(int atk, int def, bool affectDef = false)
    {
        if(subType == SUBTYPE.ATK)
        {
            addAttack += atk;
        }
        else if (subType == SUBTYPE.DEF)
        {
            addDefense += def;

            durability += def;
            currDurability += def;
        }
        currCardGO.UpdateCardTxt();
    }
    
     public override void RegisterNeededAssets()
    {
        base.RegisterNeededAssets();

        // Null entries in addEffects are skipped, so sparse arrays from the inspector are
        // tolerated.
        if(addEffects != null && addEffects.Length > 0)
        {
            foreach(EffectsData ed in addEffects)
            {
                if(ed != null)
                {
                    StatusFXDict.RegisterFXPrefab(ed.effect, ed.fxPrefab);
                }
            }
        }
    }

    public CardMinion GetEquippedCM()
    {
        return equippedCM;
    }

    public bool GetDoneVisuals()
    {
        return doneVisuals;
    }

    /// <summary>
    /// A weapon's total is attack plus buffs. Armour subtracts lostDef unless getBase is set.
    /// Example: defense 3, addDefense 1, lostDef 2 gives 2, or 4 with getBase.
    /// </summary>
    public int GetEQBonusTotal(bool getBase = false)
    {
        if (subType == SUBTYPE.ATK)
        {
            return addAttack + attack;
        }
        else
        {
            if(!getBase)
            {
                return addDefense + defense - lostDef;
            }
            return addDefense + defense;
        }
    }

    public void AddInherentStatus(MinionStatusBase msb)
    {
        if(msbList == null)
        {
            msbList = new List<MinionStatusBase>();
        }

        msbList.Add(msb);
    }

    /// <summary>
    /// Example for armour with currDurability 2 hit by dmg 3: currDurability becomes -1 and
    /// consumedDef is 3 - 1 = 2. The minion loses 2 defence, the card is destroyed, and 2 is
    /// returned. A weapon loses exactly one durability however large dmg is, yet still returns dmg
    /// and adds it to lostDef.
    /// </summary>
    public virtual int CotsPingDurability(int dmg = 1)
    {
        // if no more durability, leave!
        if(currDurability <= 0)
        {
            return 0;
        }

        // The visuals must be attached before the display counters on the minion's card object are
        // adjusted below.
        if(!doneVisuals)
        {
            CotSDoEquipVisuals(GetEQBonusTotal(true));
        }

        int consumedDef = dmg;
        if(subType == SUBTYPE.DEF) // armour
        {
            currDurability -= dmg;
            if(currDurability < 0)
            {
                // Only the part of the damage that durability could actually absorb counts as
                // consumed; the overflow beyond zero is left out.
                consumedDef -= Mathf.Abs(currDurability);
            }
            equippedCM.GetCardGO().AddDispArmDur(-consumedDef);
        }
        else // weapon
        {
            currDurability--;
            equippedCM.GetCardGO().AddDispDur(-1);
        }
        
        // visual changes (up here for weapons)
        if(currDurability == 1)
        {
            if(currCardGO != null)
            {
                currCardGO.TryUpdateShieldThreshold((int)subType, 2); // 2 : warn player low durab
            }
        }
        else if(currDurability == (durability - 1))
        {
            if (currCardGO != null)
            {
                currCardGO.TryUpdateShieldThreshold((int)subType, 1); // 1 : warn player min durab
            }
        }

        // Armour passes its loss on to the minion right away, so the unbuff in CotsDestroyEq later
        // removes only what is left of addDefense.
        if(subType == SUBTYPE.DEF && consumedDef > 0)
        {
            addDefense -= consumedDef;
            equippedCM.DoBuff(0, -consumedDef);
        }

        if(currDurability <= 0)
        {
            if (currCardGO != null)
            {
                currCardGO.UpdateCardTxt();
            }
            // Runs after the text update, so the card shows its final durability before it is
            // destroyed.
            CotsDestroyEq();
        }

        lostDef += consumedDef;
        return consumedDef;
    }

    /// <summary>
    /// Returns early once destroyed is set. Otherwise it ensures the visuals exist, reverses the
    /// whole attack and defence buff on the wearer, detaches, drops the granted statuses and plays
    /// the destroyed sound. timed is passed to both RemoveEQ and DestroyMe.
    /// </summary>
    public void CotsDestroyEq(bool timed = true, bool doVisuals = true)
    {
        if (destroyed == true)
        {
            return;
        }

        if(!doneVisuals)
        {
            int eqBonus = GetEQBonusTotal(false);
            CotSDoEquipVisuals(eqBonus);
        }

        if (equippedCM != null)
        {
            // Negates exactly what DoCastCardEffect added, less any armour defence already removed
            // by pings.
            equippedCM.DoBuff(-attack - addAttack, -defense - addDefense, true);
            equippedCM.RemoveEQ(this, doVisuals, timed);

            if (msbList != null && msbList.Count > 0)
            {
                for (int i = 0; i < msbList.Count; ++i)
                {
                    if (msbList[i] != null)
                    {
                        msbList[i].RemoveFX();
                        equippedCM.RemoveStatus(msbList[i]);
                    }
                }
                msbList.Clear();
            }

            SoundManager.PlayAudio(GetSoundDestroyed(), false); 
        }
        // Cleared before the card object is destroyed so nothing later reaches a minion it has
        // left.
        equippedCM = null;
        currCardGO.DestroyMe(timed);
    }
    
    /// <summary>
    /// Builds an EFFECTONTARGET animation. CotSDoEquipVisuals is its callback, given valInt (the
    /// bonus total at cast), so the attach happens when the animation fires. If castAC is given,
    /// this animation is chained to run after it.
    /// </summary>
    public override CotSGameAnimManager.AnimClass DoCardEffectAnim(CardBase eftSource, CardBase target, int targetPos = -1, bool first = true, CotSGameAnimManager.AnimClass castAC = null, string str = "", int valInt = 0, float flags = 0f)
    {
        CotSGameAnimManager.AnimClass eqAC = null;
        if(eftSource == null)
        {
            eftSource = this; // for now no need to copy this class
        }
        eqAC = CotSGameAnimManager.S_CardEffectAnim(eftSource, target, null,
            CotSGameAnimManager.AnimClass.ANIMTYPE.EFFECTONTARGET,
            str, valInt, CotSDoEquipVisuals, string.Empty, flags);

        if(castAC != null)
        {
            CotSGameAnimManager.AddNextAnimClass(castAC, eqAC);
        }
        return eqAC;
    }
    
    /// <summary>
    /// Only a minion target has any effect; other card types, or null, leave the card off the board
    /// with no buff.
    /// </summary>
    public void DoCastCardEffect(CardBase castTarget, CotSGameAnimManager.AnimClass castAC, bool doAnim)
    {
        if(castTarget != null && castTarget.GetCardType() == CARDTYPE.MINION)
        {
            CardMinion cardMin = (CardMinion)castTarget;
            isOnBoard = true;
            equippedCM = cardMin;
            equippedCM.AddEQ(this);

            // The minion gets the full attack and defence totals at once, before the animation
            // attaches the visuals.
            equippedCM.DoBuff(attack + addAttack, defense + addDefense);

            if (currCardGO != null)
            {
                currCardGO.UpdateCardTxt();
            }

            if (doAnim)
            {
                DoCardEffectAnim(this, equippedCM, -1, true, castAC, string.Empty
                    , GetEQBonusTotal(), 0f);
            }
        }
    }

    /// <summary>
    /// The override always requests the animation.
    /// </summary>
    public override void DoCastCardEffect(CardBase castTarget, CotSGameAnimManager.AnimClass castAC = null)
    {
        DoCastCardEffect(castTarget, castAC, true);
    }
    
    /// <summary>
    /// Builds a queued play action rather than applying the equip right away; the resolver runs the
    /// subactions later.
    /// </summary>
    public override CotSAction TryDoCardAction(CardBase[] targetCards, int[] targetPos)
    {
        CotSAction cAction;
        cAction = new CotSAction();

        cAction.actionType = CotSAction.ACTIONTYPE.CARDACTIONS;
        cAction.playCard = true;

        cAction.sourceCard = this;
        cAction.sourceCardGameId = GetCardGameId();
        cAction.sourcePlayerId = owner.GetPlayerId();

        // targets
        List<CotSAction.TargetClass> actionTargetList = new List<CotSAction.TargetClass>();
        CotSAction.TargetClass targetHelper;
        // The target count is the longer of the two arrays. Example: one card and two positions
        // give two TargetClass entries, and the second has a position but no card id.
        int numOfTargets = 0;
        if(targetCards != null)
        {
            numOfTargets = targetCards.Length;
        }
        if(targetPos != null && numOfTargets < targetPos.Length)
        {
            numOfTargets = targetPos.Length;
        }
        for(int i = 0; i < numOfTargets; ++i)
        {
            targetHelper = new CotSAction.TargetClass();
            if(targetCards != null && targetCards.Length > i && targetCards[i] != null)
            {
                targetHelper.targetCardId = targetCards[i].GetCardGameId();
            }
            if(targetPos != null && targetPos.Length > i)
            {
                targetHelper.position = targetPos[i];
            }
            actionTargetList.Add(targetHelper);
        }

        // subActions
        List<CotSAction.SubActions> actionList = new List<CotSAction.SubActions>();
        CotSAction.SubActions sa;
        // Each non-null target card gets an EQUIP subaction carrying attack + addAttack (armour
        // included), plus an APPLYEFFECT subaction when addEffects is non-empty.
        foreach(CardBase targ in targetCards ?? new CardBase[0])
        {
            if(targ != null)
            {
                sa = new CotSAction.SubActions();
                sa.sourceCardGameId = GetCardGameId();
                sa.actType = CotSAction.SubActions.TYPE.EQUIP;
                sa.targetCardGameId = targ.GetCardGameId();
                sa.value = attack + addAttack;
                actionList.Add(sa);
            }

            if(targ != null && addEffects != null && addEffects.Length > 0)
            {
                sa = new CotSAction.SubActions();
                sa.sourceCardGameId = GetCardGameId();
                sa.targetCardGameId = targ.GetCardGameId();
                sa.actType = CotSAction.SubActions.TYPE.APPLYEFFECT;
                sa.cardEffects = addEffects;
                actionList.Add(sa);
            }
        }

        cAction.targets = actionTargetList.ToArray();
        cAction.subActions = actionList.ToArray();

        CotSActionsResolver.S_AddActionToQueue(cAction, false, false);

        return cAction;
    }

    public override EffectsData[] GetAddEffects()
    {
        return addEffects;
    }

    /// <summary>
    /// Totals of zero or less are both shown as "0".
    /// </summary>
    public override string GetATKStr()
    {
        int intHelper = GetStat(CardBase.STAT.ATKTOTAL);
        if(intHelper <= 0)
        {
            return ("0");
        }
        return ("" + intHelper);
    }

    public override string GetDEFStr()
    {
        int intHelper = GetStat(CardBase.STAT.DEFTOTAL);
        if(intHelper <= 0)
        {
            return ("0");
        }
        return ("" + intHelper);
    }

    public override CardBase.STAT GetStatToAdd()
    {
        if(subType == SUBTYPE.DEF)
        {
            return (CardBase.STAT.DEF);
        }
        return (CardBase.STAT.ATK);
    }

    public int GetCurrDurability()
    {
        return currDurability;
    }

    public override void DestroyMe()
    {
        if(destroyed)
        {
            return;
        }
        destroyed = true;
        
        // The discard is timed only when the card is leaving the board because its durability ran
        // out; other removals are immediate.
        bool isTimed = isOnBoard && currDurability <= 0;
        DiscardMe(isTimed);

        isOnBoard = false;
    }

	public override int GetSubType()
	{
		return (int)subType;
	}

    /// <summary>
    /// On the board, every attack or defence stat reports the remaining durability, so the card
    /// face shows uses left. Off the board, a weapon shows durability in place of defence. All
    /// other cases read the fields, and unknown stats fall through to the base class.
    /// </summary>
    public override int GetStat(STAT type)
    {
        if (isOnBoard)
        {
            switch (type)
            {
                case STAT.ATK:
                    return currDurability;
                case STAT.DEF:
                    return currDurability;
                case STAT.ADDATK:
                    return currDurability;
                case STAT.ADDDEF:
                    return currDurability;
                case STAT.ATKTOTAL:
                    return currDurability;
                case STAT.DEFTOTAL:
                    return currDurability;
                case STAT.ORIDEF:
                    return base.GetStat(STAT.ORIDURABILITY);
                default:
                    break;
            }
        }

        if(subType == SUBTYPE.ATK)
        {
            switch(type)
            {
                case STAT.DEF:
                    return currDurability;
                case STAT.ADDDEF:
                    return currDurability;
                case STAT.DEFTOTAL:
                    return currDurability;
                case STAT.DEFMAX:
                    return currDurability;
                case STAT.ORIDEF:
                    return base.GetStat(STAT.ORIDURABILITY);
                default:
                    break;
            }
        }

        switch(type)
        {
            case STAT.ATK:
                return attack;
            case STAT.ADDATK:
                return addAttack;
            case STAT.DEF:
                return defense;
            case STAT.ADDDEF:
                return addDefense;
            case STAT.ATKTOTAL:
                return (attack + addAttack);
            case STAT.DEFTOTAL:
                return (defense + addDefense);
            case STAT.DEFMAX:
                return (defense + addDefense);
            case STAT.AGGREGATEBASE:
                // AGGREGATEBASE uses base durability, while AGGREGATECURR uses remaining
                // durability plus buffs.
                return (attack + defense + durability);
            case STAT.AGGREGATECURR:
                return (attack + defense + addAttack + addDefense + currDurability);
            default:
                return base.GetStat(type);
        }
    }

    /// <summary>
    /// Reloads base stats from values, where index 0 is attack, 1 defence and 2 durability. It
    /// clears buffs, losses and the visual flag, then lets augments raise the stats again. Missing
    /// indices keep their previous values.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        doneVisuals = false;
        equippedCM = null;
        if (values != null && values.Length > 0)
        {
            attack = values[0];
            if(values.Length > 1)
            {
                defense = values[1];
            }
            if (values.Length > 2)
            {
                currDurability = durability = values[2];
            }
        }
        lostDef = 0;
        addAttack = 0;
        addDefense = 0;
        destroyed = false;
        UpdateStatsWithAugment();
    }

    /// <summary>
    /// Besides loading the same values as Reset, this fixes the card type and picks weapon or
    /// armour sounds by subtype, so subType must be set before the object is enabled.
    /// </summary>
    void OnEnable()
    {
        isOnBoard = false;
        type = CARDTYPE.EQUIPMENT;
        if (values != null && values.Length > 0)
        {
            attack = values[0];
            if (values.Length > 1)
            {
                defense = values[1];
            }
            if (values.Length > 2)
            {
                currDurability = durability = values[2];
            }
        }

        if(subType == SUBTYPE.ATK)
        {
            playSound = c_soundCardWpnPlay;
            destroyedSound = c_soundCardWpnDestroyed;
        }
        else
        {
            playSound = c_soundCardArmPlay;
            destroyedSound = c_soundCardArmDestroyed;
        }
    }

    /// <summary>
    /// The result is always val + manaCostDiscount, whatever castPower held before. Example:
    /// castPower 3, val 5: val becomes 2, castPower becomes 3 + 2 + discount. It always returns
    /// true.
    /// </summary>
    public override bool SetCastPower(int val)
    {
        if (castPower != 0)
        {
            val -= castPower;
        }

        castPower += (val + manaCostDiscount);

        return true;
    }

    /// <summary>
    /// Does nothing without a wearer or once it has already run. Otherwise it reparents this card's
    /// object under the minion's card, registers the bonus display and hides this card's own
    /// meshes.
    /// </summary>
    protected void CotSDoEquipVisuals(int val)
    {
        if(equippedCM == null || doneVisuals)
        {
            return;
        }
        
        doneVisuals = true;
        
        GetCardGO().transform.SetParent(equippedCM.GetCardGO().transform);

        equippedCM.GetCardGO().AddEQVisual(this, val);
        
        GetCardGO().cardMeshes.SetActive(false);

        GetCardGO().ResetGlows();

        SoundManager.PlayAudio(GetSoundPlay());
    }

    /// <summary>
    /// Does nothing without augments. A weapon adds DAMAGE to attack and DURABILITY to durability.
    /// Armour adds the DEFENCE boost to both defense and durability. Each assignment also resets
    /// currDurability to the new full durability.
    /// </summary>
    public override void UpdateStatsWithAugment()
    {
        if(augments == null)
        {
            return;
        }

        base.UpdateStatsWithAugment();

        if(subType == SUBTYPE.ATK)
        {
            if(values.Length > 0)
            {
                attack = values[0] + augments.GetStat(CardAugments.BOOST.DAMAGE);
            }
            if(values.Length > 1)
            {
                defense = values[1];
            }
            if (values.Length > 2)
            {
                currDurability = durability = values[2] + augments.GetStat(CardAugments.BOOST.DURABILITY);
            }
        }
        if(subType == SUBTYPE.DEF)
        {
            if (values.Length > 0)
            {
                attack = values[0];
            }
            if(values.Length > 1)
            {
                defense = values[1] + augments.GetStat(CardAugments.BOOST.DEFENCE);
            }
            if (values.Length > 2)
            {
                currDurability = durability = values[2] + augments.GetStat(CardAugments.BOOST.DEFENCE);
            }
        }
    }
}
