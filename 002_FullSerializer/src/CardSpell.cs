/*
 * Models a spell card that takes its base attack and defense from values[0] and values[1] when
 * enabled and from augment boosts afterwards, keeping temporary buffs apart so Reset can clear
 * them. Its subtype decides most behavior: DAMAGE spells use attack, HEAL spells use defense, and
 * other subtypes mostly skip the damage or heal step. TryDoCardAction turns a cast into one queued
 * CotSAction holding target entries, damage or heal sub-actions, effect applications and minion
 * trigger results, while DoCardEffectAnim plays the matching projectile. The card has one hit
 * point: any Damage call uses it up and CheckCardIntegrity then destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardSpell : CardBase {
    public enum SUBTYPE {
        DAMAGE,
        BUFF,
        HEAL,
        DEBUFF,
        SUMMONING,
        SHIELD,
        AOE,
        DETONATE,
        /// <summary>
        /// Alias with the same value as DAMAGE, so every switch on subtype treats it as DAMAGE.
        /// </summary>
        ATTACK = DAMAGE
    }
    // Basic spells are subtype 0.
    public static class SPELLTYPE {
        public const SUBTYPE BASIC = SUBTYPE.DAMAGE;
    }
    public enum TARGETNUM {
        SINGLE,
        AOE2,
        ALL,
        ALLINSINGLESTACK
    }
    
    public const string c_soundPlay = "CoTS_SpellCardPlay";
    public const string c_soundDestroyed = "CoTS_SpellCardDestroyed";

    public SUBTYPE subtype;
    public TARGETNUM targetNum;
	public CardBase.CARDTAG[] targetTags;
    public GameObject fireballPrefab;
    public GameObject onCastFX;
    public CardBase.EffectsData[] addEffects;
    public int[] targetPos;

    protected int attack;
    protected int defense;
    protected int addAttack;
    protected int addDefense;
    protected List<MSCardProjWrapper> projectiles;

    public string soundPlay = c_soundPlay;
    public string soundDestroyed = c_soundDestroyed;
    /// <summary>
    /// Damage takes one point whatever the amount, so a single hit leaves the card failing
    /// CheckCardIntegrity.
    /// </summary>
    protected int cardHP = 1;   //if card health manipulation not available

    /// <summary>
    /// Loads only the two shared default sounds; per-card soundPlay and soundDestroyed values are
    /// not loaded here.
    /// </summary>
    public static void RegisterSpellsStdAudio() {
        if(!string.IsNullOrEmpty(c_soundPlay))
            SoundManager.LoadAudio(c_soundPlay, false);
        if(!string.IsNullOrEmpty(c_soundDestroyed))
            SoundManager.LoadAudio(c_soundDestroyed, false);
    }

    public override string GetSoundPlay() {
        return soundPlay;
    }
    
    public override string GetSoundDestroyed() {
        return soundDestroyed;
    }
	
	/// <summary>
	/// Only one side of the buff applies, chosen by subtype; other subtypes ignore both but still
	/// refresh the card text, which needs currCardGO.
	/// </summary>
	public override void DoBuff(int atk, int def, bool affectDef = false) {
		if (subtype == CardSpell.SUBTYPE.DAMAGE) {	//only atk for damage card
			addAttack += atk;
		} else if (subtype == CardSpell.SUBTYPE.HEAL) {	// only def for heal card
			addDefense += def;
		}
		currCardGO.UpdateCardTxt();
	}

    public override bool CanCounterAtk(CardBase atkedFrom) {
        // Only the unbuffed attack decides whether a counterattack happens, while
        // TryDoCounterAtkAction deals attack plus addAttack.
        if(attack > 0 && atkedFrom.GetOwner() != owner)
            return true;
        return false;
    }

    public override bool CheckCardIntegrity(bool doDestroy = true) {
        if(cardHP <= 0) {
            if(doDestroy) DestroyMe();
            return false;
        }

        if(currCardGO == null) {
            if(doDestroy) DestroyMe();
            return false;
        }
        return true;
    }

    /// <summary>
    /// The amount is ignored: the spell's stack token, if any, is deactivated first and then its
    /// single hit point is spent.
    /// </summary>
    public override int Damage(int val) {
        CotSStackToken stackedToken = CotSStack.GetToken(this);
        if(stackedToken != null) stackedToken.Deactivate();
        cardHP--;
        return 1;
    }

    public override void RegisterNeededAssets() {
        base.RegisterNeededAssets();
        if(addEffects != null && addEffects.Length > 0) {
            for(int i = 0; i < addEffects.Length; i++) {
                if(addEffects[i] != null)
                    StatusFXDict.RegisterFXPrefab(addEffects[i].effect, addEffects[i].fxPrefab);
            }
        }
    }

    public override CotSGameAnimManager.AnimClass DoCardEffectAnim(CardBase eftSource, CardBase target, int targetPos = -1, bool first = true, CotSGameAnimManager.AnimClass castAC = null, string str = "", int valInt = 0, float flags = 0) {
        CotSGameAnimManager.AnimClass anim = null;
        if(eftSource == null)
            eftSource = CotSGameState.S_GetPlayerCard(owner);
        // Only DAMAGE and HEAL spells produce an animation; other subtypes leave it null. Without
        // a target card the projectile goes to targetPos instead.
        switch(subtype) {
            case SUBTYPE.DAMAGE:
                if(target != null)
                    anim = CotSGameAnimManager.S_CardEffectAnim(eftSource, target, fireballPrefab, CotSGameAnimManager.AnimClass.ANIMTYPE.PROJECTILEDAMAGE, str, valInt, null, string.Empty, flags);
                else
                    anim = CotSGameAnimManager.S_CardEffectAnim(eftSource, targetPos, fireballPrefab, CotSGameAnimManager.AnimClass.ANIMTYPE.PROJECTILEDAMAGE, str, valInt, null, string.Empty, flags);
                break;
            case SUBTYPE.HEAL:
                if(target != null)
                    anim = CotSGameAnimManager.S_CardEffectAnim(eftSource, target, fireballPrefab, CotSGameAnimManager.AnimClass.ANIMTYPE.PROJECTILEHEAL, str, valInt, null, string.Empty, flags);
                else
                    anim = CotSGameAnimManager.S_CardEffectAnim(eftSource, targetPos, fireballPrefab, CotSGameAnimManager.AnimClass.ANIMTYPE.PROJECTILEHEAL, str, valInt, null, string.Empty, flags);
                break;
        }

        if(castAC != null) CotSGameAnimManager.AddNextAnimClass(castAC, anim);
        return anim;
	}

    public override bool CastCardMoveToAva() {
        return subtype == SUBTYPE.DAMAGE;
    }

    public override CotSAction.SubActions TryDoCounterAtkAction(CardBase atkedFrom) {
        CotSAction.SubActions r = new CotSAction.SubActions();
        r.sourceCardGameId = GetCardGameId();
        r.actType = CotSAction.SubActions.TYPE.COUNTERATK;
        r.targetCardGameId = atkedFrom.GetCardGameId();
        int dmg = attack + addAttack;
        r.value = dmg;
        return r;
    }

    public override CotSAction TryDoCardAction(CardBase[] targetCards, int[] targetPos) {
        CotSAction action = new CotSAction();
        action.actionType = CotSAction.ACTIONTYPE.CARDACTIONS;
        action.playCard = true;
        action.sourceCard = this;
        action.sourceCardGameId = GetCardGameId();
        action.sourcePlayerId = owner.GetPlayerId();

        List<CotSAction.TargetClass> targets = new List<CotSAction.TargetClass>();
        CotSAction.TargetClass targ;
        int maxIdx = 0;
        if(targetCards != null) maxIdx = targetCards.Length;
        // Target entries are paired by index up to the longer array. Example: one card and three
        // positions give three entries, only the first with a card id; the rest keep the default
        // id.
        if(targetPos != null && maxIdx < targetPos.Length) maxIdx = targetPos.Length;
        for(int i = 0; i < maxIdx; i++) {
            targ = new CotSAction.TargetClass();
            if(targetCards != null && targetCards.Length > i && targetCards[i] != null)
                targ.targetCardId = targetCards[i].GetCardGameId();
            if(targetPos != null && targetPos.Length > i)
                targ.position = targetPos[i];
            targets.Add(targ);
        }

        List<CotSAction.SubActions> subacts = new List<CotSAction.SubActions>();
        CotSAction.SubActions subact;
        // MERCY is read from the owning player, cast to CotSPlayerController; with no owner it is
        // off.
        bool hasMercy = owner != null ? ((CotSPlayerController)owner).HasStatus(CardBase.EffectsData.EFFECT.MERCY) : false;
        // Overwritten for each DAMAGE target, so after the loop it holds the value for the last
        // non-null target, and that one value is compared with every minion's DEFTOTAL in the
        // trigger pass.
        float appliedDmg = 0;
        foreach(CardBase target in targetCards ?? new CardBase[0]) {
            if(target != null) {
                subact = new CotSAction.SubActions();
                subact.sourceCardGameId = GetCardGameId();
                switch(subtype) {
                    case SUBTYPE.DAMAGE:
                        subact.actType = CotSAction.SubActions.TYPE.DAMAGE;
                        subact.targetCardGameId = target.GetCardGameId();
						appliedDmg = subact.value = attack + addAttack;
                        // Example: attack 3 against DEFTOTAL 2 becomes 1 with value2 set to 1;
                        // against DEFTOTAL 5 it stays 3.
                        if(hasMercy && subact.value >= target.GetStat(CardBase.STAT.DEFTOTAL)) {
                            appliedDmg = subact.value = target.GetStat(CardBase.STAT.DEFTOTAL) - 1;   //mercy, -1 dmg, min 0 (set to 0 if dmg < def)
                            subact.value2++;
                        }
                        break;
                    case SUBTYPE.HEAL:
                        subact.actType = CotSAction.SubActions.TYPE.HEAL;
                        subact.targetCardGameId = target.GetCardGameId();
                        subact.value = defense + addDefense;
                        break;
                }
                subacts.Add(subact);
            }
			// Each non-null target gets its effect sub-action right after its damage or heal one,
			// carrying the whole addEffects array.
			if(target != null && addEffects != null && addEffects.Length > 0) {
				subact = new CotSAction.SubActions();
				subact.sourceCardGameId = GetCardGameId();
				subact.targetCardGameId = target.GetCardGameId();
				subact.actType = CotSAction.SubActions.TYPE.APPLYEFFECT;
				subact.cardEffects = addEffects;
				subacts.Add(subact);
			}
        }

        // Trigger results are appended after all target sub-actions. ONDAMAGED fires for each
        // targeted minion, ONDEATH only when appliedDmg reaches its DEFTOTAL, so a MERCY-reduced
        // hit of DEFTOTAL - 1 never fires it.
        if(subtype == SUBTYPE.DAMAGE) {
            bool vis;
            CardBase teammate, ene = CotSGameState.S_GetPlayerCard(owner);
            for(int i = 0; targetCards != null && i < targetCards.Length; i++) {
                teammate = targetCards[i];
                if(teammate != null && teammate.type == CardBase.CARDTYPE.MINION && ((CardMinion)teammate).effectTriggers != null) {
                    vis = appliedDmg >= teammate.GetStat(CardBase.STAT.DEFTOTAL);
                    foreach(EffectTriggers et in ((CardMinion)teammate).effectTriggers) {
                        if(et.trigger == EffectTriggers.TRIGGERS.ONDAMAGED || (vis && et.trigger == EffectTriggers.TRIGGERS.ONDEATH))
                            EffectTriggers.TriggerEffect(et, (CardMinion)teammate, ene, subacts);
                    }
                }
            }
        }

        action.targets = targets.ToArray();
        action.subActions = subacts.ToArray();
        // The action is stamped and queued here; the returned object is the same instance that was
        // queued.
        action.timestamp = CotSActionsResolver.GetCurrTimeStamp();
        CotSActionsResolver.S_AddActionToQueue(action);

        return action;
    }

    public override bool CanTargetImmune() {
        // A spell without addEffects never gets past immunity, even a summoning spell, because
        // this check runs first.
        if(addEffects == null || addEffects.Length == 0) return false;
        if(subtype == SUBTYPE.SUMMONING) return true;
        for(int i = 0; i < addEffects.Length; i++) {
            if(addEffects[i].effect == CardBase.EffectsData.EFFECT.DISPEL) //targets cannot use immunity defensives against dispels
                return true;
        }
        return false;
    }
    public override bool CanCastOnMinionPos() {
        return subtype == SUBTYPE.SUMMONING;
    }
    public override CardBase.EffectsData[] GetAddEffects() {
        return addEffects;
    }
    public override int GetTargetNumEnum() {
        return (int)targetNum;
    }
    public override int GetSubType() {
        return (int)subtype;
    }
    public override string GetATKStr() {
        if(subtype == SUBTYPE.HEAL) return string.Empty;
        return GetStat(CardBase.STAT.ATKTOTAL).ToString();
    }
    public override int GetStat(STAT type) {
        switch(type) {
            case STAT.ATK:              return attack;
            case STAT.DEF:              return defense;
            case STAT.ADDATK:           return addAttack;
            case STAT.ADDDEF:           return addDefense;
            case STAT.ATKTOTAL:         return attack + addAttack;
            case STAT.DEFTOTAL:         return defense + addDefense;
            // DEFMAX has no separate cap on spells and equals DEFTOTAL; AGGREGATEBASE leaves buffs
            // out.
            case STAT.DEFMAX:           return defense + addDefense;
            case STAT.AGGREGATEBASE:    return attack + defense;
            case STAT.AGGREGATECURR:    return attack + addAttack + defense + addDefense;
            default:                return base.GetStat(type);
        }
    }
    

    public bool HasAddEffect(CardBase.EffectsData.EFFECT effect) {
        if(addEffects == null || addEffects.Length == 0)
            return false;
        for(int i = 0; i < addEffects.Length; i++) {
            if(addEffects[i].effect == effect)
                return true;
        }
        return false;
    }
    public CardBase.EffectsData.EFFECT GetMainEffect() {
        if(addEffects == null || addEffects.Length == 0 || addEffects[0] == null)
            return CardBase.EffectsData.EFFECT.DISPEL; //default
        return addEffects[0].effect;
    }
    
    void OnEnable() {
        type = CARDTYPE.SPELL;
        // Missing entries in values leave attack or defense at their previous value.
        if(values != null) {
            if(values.Length > 0) attack = values[0];
            if(values.Length > 1) defense = values[1];
        }
    }


    /// <summary>
    /// Both branches end with castPower equal to val + manaCostDiscount. Example with a discount of
    /// -1: a first call with 3 gives 2; a later call with 5 turns val into 3 and castPower into 2 +
    /// 3 - 1 = 4.
    /// </summary>
    public override bool SetCastPower(int val) {
        if(castPower != 0) val -= castPower;
        castPower += val + manaCostDiscount;
        return true;
    }

    /// <summary>
    /// Buffs, projectiles, cast positions and hit point return to their starting state; attack and
    /// defense from values and augments are kept.
    /// </summary>
    public override void Reset() {
        base.Reset();
        addAttack = addDefense = 0;
        if(projectiles != null) projectiles.Clear();
        targetPos = null;
        cardHP = 1;
    }

    public override void UpdateStatsWithAugment() {
        // With no augments nothing is recomputed, not even the base part.
        if(augments == null) return;
        base.UpdateStatsWithAugment();
        // Only the stat this subtype uses is rebuilt from values plus the matching boost, which
        // also replaces any earlier augment result for it.
        if(subtype == SUBTYPE.DAMAGE) {	// atk
			if (values.Length > 0) {
				attack = values[0] + augments.GetStat (CardAugments.BOOST.DAMAGE);
			}
        } else if(subtype == SUBTYPE.HEAL) {	// def
			if (values.Length > 1) {
				defense = values[1] + augments.GetStat (CardAugments.BOOST.DEFENCE);
			}
        }
    }
}
