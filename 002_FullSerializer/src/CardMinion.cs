/*
 * Holds the stats, equipment and attack logic of a minion card, along with its sounds and effect
 * assets. Outside play, stats come from base plus added values. Once isOnBoard is set (by
 * ChangeToToken, SetIsOnBoardForPG or a subclass), the running currAtk, currDef and currMaxDef
 * fields are used instead. TryDoAttackAction builds one CotSAction with its sub-actions: the
 * attack, applied effects, triggers, counter-attack and death triggers. It then queues that action
 * with CotSActionsResolver. Damage, Heal and DoBuff change the running values, and equipment in
 * two slots soaks damage and wears down with attacks. Reset returns the running values to base so
 * the card can be played again.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;


/* -----------
Purpose:  Boilerplate class that contains minion logic
----------- */


/* -----------
Class Name:  CardMinion
Purpose:  Boilerplate class that contains minion logic
----------- */
public class CardMinion : CardBase
{
	public const string c_soundPlay = "CoTS_CreatureCardPlayed";
	public const string c_soundDestroyed = "CoTS_CreatureCardDestroyed";
	public const string c_soundAttack = "CoTS_CreatureCardAttack";
	public const string c_soundGotHit = "CoTS_CreatureCardGotHit";

/* -----------
Enum Name:   SUBTYPE
Purpose:    catagorical type of card
----------- */
	public enum SUBTYPE
	{
		MINION,
		SHIELD,
		PLAYER,
		CHAMPION
	}

	public SUBTYPE subType;
	public CardBase.EffectsData[] addEffects;

	public EffectTriggers[] effectTriggers;
	protected CardEquipment[] equippedEq;
	protected int attack = 0;
	protected int defense = 0;
	protected int addAttack = 0;
	protected int addDefense = 0;
	protected bool isOnBoard = false;
	protected int currAtk;
	protected int currDef;
	protected int currMaxDef;
	protected CardGOController targetL;
	protected CardGOController targetR;
	protected CardGOController counterAtkCGO;
	protected CardBase.DelegateCard onDestroyed;
	protected int attackCount = 0;
	protected GlobalConsts.DelegateDelegateVoid attackDel = null;
	protected bool summoningSickness;
	protected bool hasSetAsToken = false;


/* -----------
Class Name:  CardMinion
Function Name: RegisterMinionStdAudio
Purpose:  Registers the card's audio
----------- */
	public static void RegisterMinionStdAudio()
	{
		// Each of the four shared sound names is loaded once, with a guard that skips any constant
		// left empty.
		if (!string.IsNullOrEmpty(c_soundPlay))
		{
			SoundManager.LoadAudio(c_soundPlay);
		}
		if (!string.IsNullOrEmpty(c_soundDestroyed))
		{
			SoundManager.LoadAudio(c_soundDestroyed);
		}
		if (!string.IsNullOrEmpty(c_soundAttack))
		{
			SoundManager.LoadAudio(c_soundAttack);
		}
		if (!string.IsNullOrEmpty(c_soundGotHit))
		{
			SoundManager.LoadAudio(c_soundGotHit);
		}
	}

	
	
	/// <summary>
	/// Per-instance sound names start from the shared constants, so one card can be given different
	/// audio without touching the others.
	/// </summary>
	public string soundPlay = c_soundPlay;
	public string soundDestroyed = c_soundDestroyed;
	public string soundAttack = c_soundAttack;
	public string soundGotHit = c_soundGotHit;

	public override string GetSoundPlay() { return soundPlay; }
	public override string GetSoundDestroyed() { return soundDestroyed; }
	/// <summary>
	/// The attack sound serves as the first alternate sound, and the got-hit sound serves as both
	/// the second alternate and the get-hit sound.
	/// </summary>
	public override string GetSoundAlt1() { return soundAttack; }
	public override string GetSoundAlt2() { return soundGotHit; }
	public override string GetSoundGetHit() { return soundGotHit; }


/* -----------
Class Name:  CardMinion
Function Name: RegisterNeededAssets
Purpose:  This registers all the needed assets for the minion.
----------- */
	public override void RegisterNeededAssets()
	{
		// Registers the prefab for every effect the card can apply, including the on-attack
		// effects nested inside each one, so they are ready before play. Null entries in either
		// list are skipped.
		base.RegisterNeededAssets();
		if (addEffects != null && addEffects.Length > 0)
		{
			foreach (CardBase.EffectsData ed in addEffects)
			{
				if (ed != null)
				{
					StatusFXDict.RegisterFXPrefab(ed.effect, ed.fxPrefab);
					if (ed.onAtkApplyEffects != null && ed.onAtkApplyEffects.Length > 0)
					{
						foreach (CardBase.EffectsData.ApplyEffect ae in ed.onAtkApplyEffects)
						{
							StatusFXDict.RegisterFXPrefab(ae.effect, ae.fxPrefab);
						}
					}
				}
			}
		}
		// Effects reached through triggers are registered the same way as the directly added
		// effects.
		if (effectTriggers != null && effectTriggers.Length > 0)
		{
			foreach (EffectTriggers et in effectTriggers)
			{
				if (et != null && et.effects != null)
				{
					foreach (CardBase.EffectsData ed in et.effects)
					{
						if (ed != null)
						{
							StatusFXDict.RegisterFXPrefab(ed.effect, ed.fxPrefab);
							if (ed.onAtkApplyEffects != null && ed.onAtkApplyEffects.Length > 0)
							{
								foreach (CardBase.EffectsData.ApplyEffect ae in ed.onAtkApplyEffects)
								{
									StatusFXDict.RegisterFXPrefab(ae.effect, ae.fxPrefab);
								}
							}
						}
					}
				}
			}
		}
	}


/* -----------
Class Name:  CardMinion
Function Name: GetSubType
Purpose:  This gets the subtype of the minion
----------- */
	public override int GetSubType() { return (int)subType; }


	public override bool CanCounterAtk(CardBase atkedFrom)
	{
		// Cards with the same owner never counter-attack each other; a card of any other owner
		// always can.
		if (atkedFrom.GetOwner() == owner)
		{
			return false;
		}
		return true;
	}


	public bool HasEQInSlot(int idx)
	{
		// Out-of-range or negative slot indexes, and a card with no equipment array, count as an
		// empty slot rather than throwing.
		if (equippedEq == null || idx >= equippedEq.Length || idx < 0) { return false; }
		return equippedEq[idx] != null;
	}


	public void OnAttack()
	{
		// Every attacker except the player card takes 1 damage for attacking; that damage can also
		// wear the armor slot through Damage.
		if (subType != SUBTYPE.PLAYER)
		{
			Damage(1);
		}

		// Slot 0 holds the attack equipment, which loses 1 durability per attack.
		if (equippedEq == null || equippedEq.Length == 0) { return; }
		if (equippedEq[0] == null) { return; }
		CardEquipment eq = equippedEq[0];
		eq.CotsPingDurability(1);
	}


	public int PingEQArmor(int val)
	{
		// Slot 1 holds DEF equipment. The returned value is whatever durability the armor
		// absorbed, and 0 when the slot is empty.
		if (equippedEq == null || equippedEq.Length < 2) { return 0; }
		if (equippedEq[1] == null) { return 0; }
		CardEquipment eq = equippedEq[1];

		return eq.CotsPingDurability(val);
	}


	public void CheckEqDispAfterAtk()
	{
		if (equippedEq == null) { return; }
		// Only the slot 0 item is checked; it is removed, with its visuals, once its durability
		// reaches 0 or below.
		CardEquipment eq = equippedEq[0];
		if (eq == null) { return; }
		if (eq.GetCurrDurability() <= 0)
		{
			RemoveEQ(eq);
		}
	}


	public CotSGameAnimManager.AnimClass DoMinionAtkAnim(CardBase target,
		CotSGameAnimManager.AnimClass castAC = null, string str = "", int valInt = 0, float flags = 0)
	{
		CotSGameAnimManager.AnimClass ac = null;
		// Builds a MINIONATK animation from this card to the target that plays the attack sound.
		ac = CotSGameAnimManager.S_CardEffectAnim(
				this,
				target,
				null,
				CotSGameAnimManager.AnimClass.ANIMTYPE.MINIONATK,
				str,
				valInt,
				null,
				soundAttack,
				flags
			);
		// When a cast animation is given, the attack animation is chained to run after it.
		if (castAC != null)
		{
			CotSGameAnimManager.AddNextAnimClass(castAC, ac);
		}

		return ac;
	}


	public virtual void UpdateStatusTimers(float deltaTime)
	{
		if (statusList == null)
		{
			return;
		}
		// Iterating from the end keeps the remaining indices valid if an update removes its own
		// entry.
		for (int i = statusList.Count - 1; i >= 0; i--)
		{
			statusList[i].UpdateTimer(deltaTime, true);
		}
	}


	public override CotSAction.SubActions TryDoCounterAtkAction(CardBase atkedFrom)
	{
		CotSAction.SubActions sa = new CotSAction.SubActions();
		sa.sourceCardGameId = GetCardGameId();
		sa.actType = CotSAction.SubActions.TYPE.COUNTERATK;
		sa.targetCardGameId = atkedFrom.GetCardGameId();
		// The counter-attack uses base plus added attack, not currAtk. With MERCY it is capped one
		// below the attacker's current defense, so a 5-attack counter against 4 defense deals 3.
		// Each cap adds 1 to value2.
		int atkTot = attack + addAttack;
		if (HasStatus(CardBase.EffectsData.EFFECT.MERCY, false, 0) && atkTot >= atkedFrom.GetStat(STAT.DEFTOTAL))
		{
			atkTot = atkedFrom.GetStat(STAT.DEFTOTAL) - 1;
			sa.value2++;
		}

		sa.value = atkTot;
		return sa;
	}


	public virtual CotSAction TryDoAttackAction(CardBase target)
	{
		// A terrified attacker, a missing target or a charmed minion target each yield an empty
		// action, and nothing is queued.
		if (HasStatus(EffectsData.EFFECT.TERRIFY, true, 0))
		{
			return new CotSAction();
		}

		if (target == null || (target.type == CARDTYPE.MINION && ((CardMinion)target).HasStatus(EffectsData.EFFECT.CHARM, true, 0)))
		{
			return new CotSAction();
		}

		bool targetWasPanic = HasStatus(EffectsData.EFFECT.PANIC, false, 0);
		CotSStackToken currToken = CotSStack.GetToken(this);
		CotSTargetable[] validTargets = null;
		// Under PANIC the target is replaced by a random card from all cards. Up to three picks
		// are tried, and if none has a game object the chosen target stays.
		if (targetWasPanic)
		{
			validTargets = CotSTargetable.S_GetValidTargets(
				CardBase.TARGET.ALL_CARDS,
				owner,
				CanTargetImmune(), false, false,
				null, this
			);

			int checksForValid = 3;
			CardBase tempTarg = null;
			while (checksForValid-- > 0 && tempTarg == null)
			{
				int tmpIdx = random.Next(0, validTargets.Length);
				if (validTargets[tmpIdx].cgo != null) { tempTarg = validTargets[tmpIdx].cgo.GetCard(); }
			}
			if (tempTarg != null) { target = tempTarg; }
		}
		else if (HasStatus(EffectsData.EFFECT.TRAITOR, true, 0))
		{
			// Under TRAITOR the attack is redirected to the owner's own player card. The flag is
			// then set so the sub-action gets the same +10 marker as a panic attack.
			target = CotSGameState.S_GetPlayerCard(GetOwner());
			targetWasPanic = true; // HACK borrowing this bools use
		}

		CotSAction aAction = new CotSAction();
		aAction.playCard = false;
		aAction.sourceCardGameId = GetCardGameId();
		aAction.sourcePlayerId = owner.GetPlayerId();
		List<CotSAction.TargetClass> tcArr = new List<CotSAction.TargetClass>();
		CotSAction.TargetClass targClass = new CotSAction.TargetClass();
		targClass.targetCardId = target.GetCardGameId();
		targClass.position = CotSGameState.S_GetCardPos(target, !owner.isMainPlayer);
		tcArr.Add(targClass);

		int dispDmg = 0;
		List<CotSAction.SubActions> saArr = new List<CotSAction.SubActions>();
		CotSAction.SubActions sa;
		bool grenadeAtk = false;
		// A GRENADE status with a grenade in slot 0 lets the grenade build its sub-actions against
		// all valid opposing targets. In that case dispDmg stays 0 and no counter-attack is added.
		if (HasStatus(CardBase.EffectsData.EFFECT.GRENADE, false, 0) && equippedEq != null && equippedEq.Length > 0
			&& equippedEq[0] != null && equippedEq[0] is CardEqGrenade)
		{
			CotSTargetable[] tmpTarget = CotSTargetable.S_GetValidTargets(
				CardBase.TARGET.OPP_CARDS,
				owner,
				CanTargetImmune(), false, false,
				null, this
			);
			CotSAction.SubActions[] sans = ((CardEqGrenade)equippedEq[0]).DoAtkAction(tmpTarget);
			saArr.AddRange(sans);
		}
		else
		{
			sa = new CotSAction.SubActions();
			sa.sourceCardGameId = GetCardGameId();
			sa.actType = CotSAction.SubActions.TYPE.MINIONATK;
			sa.targetCardGameId = target.GetCardGameId();
			// Example: 3 attack plus 2 added attack against a minion with 4 current defense gives
			// 5. MERCY lowers this to 3 and value2 becomes 1; a panic or traitor attack adds 10
			// more, giving 11.
			int atkTot = dispDmg = attack + addAttack;
			if (target.type == CARDTYPE.MINION && HasStatus(CardBase.EffectsData.EFFECT.MERCY, false, 0) && atkTot >= target.GetStat(STAT.DEFTOTAL))
			{
				dispDmg = atkTot = target.GetStat(STAT.DEFTOTAL) - 1;
				sa.value2++;
			}
			if (targetWasPanic)
			{
				sa.value2 += 10f;
			}
			sa.value = atkTot;
			saArr.Add(sa);
			// In the normal branch this flag records whether the target may counter-attack; it is
			// read later to append the counter.
			grenadeAtk = target.CanCounterAtk(this);
		}


		if (statusList != null && statusList.Count > 0)
		{
			MinStatApplyEffect t = null;
			for (int tmpi = 0; tmpi < statusList.Count; tmpi++)
			{
				// Each APPLYEFFECT status that carries effects becomes its own sub-action against
				// the final target.
				if (statusList[tmpi] == null || statusList[tmpi].GetEffect() != EffectsData.EFFECT.APPLYEFFECT) { continue; }
				t = (MinStatApplyEffect)statusList[tmpi];
				if (t != null && t.applyEffects.Length > 0)
				{
					Debug.Log("MinStatApplyEffect apply " + t.applyEffects.Length + t.applyEffects[0].effect);
					sa = new CotSAction.SubActions();
					sa.sourceCardGameId = GetCardGameId();
					sa.targetCardGameId = target.GetCardGameId();
					sa.actType = CotSAction.SubActions.TYPE.APPLYEFFECT;
					sa.cardEffects = t.applyEffects;
					saArr.Add(sa);
				}
			}
		}

		// The attacker's ONATTACK triggers run first, then the target's ONDAMAGED triggers, so
		// sub-actions are queued in that order.
		if (effectTriggers != null)
		{
			foreach (EffectTriggers et in effectTriggers)
			{
				if (et.trigger != EffectTriggers.TRIGGERS.ONATTACK) { continue; }
				EffectTriggers.TriggerEffect(et, this, target, saArr);
			}
		}

		if (target.type == CARDTYPE.MINION && ((CardMinion)target).effectTriggers != null)
		{
			foreach (EffectTriggers et in ((CardMinion)target).effectTriggers)
			{
				if (et.trigger != EffectTriggers.TRIGGERS.ONDAMAGED) { continue; }
				EffectTriggers.TriggerEffect(et, (CardMinion)target, this, saArr);
			}
		}

		// The counter-attack is appended after the damage triggers and before any death triggers.
		if (grenadeAtk)
		{
			saArr.Add(target.TryDoCounterAtkAction(this));
		}

		// The target's ONDEATH triggers are added in advance when the shown damage will reach its
		// current defense. For a grenade attack dispDmg is 0, so they fire only if the target's
		// defense is already 0 or less.
		if (target.type == CARDTYPE.MINION && dispDmg >= target.GetStat(STAT.DEFTOTAL) && ((CardMinion)target).effectTriggers != null)
		{
			foreach (EffectTriggers et in ((CardMinion)target).effectTriggers)
			{
				if (et.trigger != EffectTriggers.TRIGGERS.ONDEATH) { continue; }
				EffectTriggers.TriggerEffect(et, (CardMinion)target, this, saArr);
			}
		}


		// The action is queued for resolution and also returned, so callers can inspect what was
		// built.
		aAction.targets = tcArr.ToArray();
		aAction.subActions = saArr.ToArray();
		CotSActionsResolver.S_AddActionToQueue(aAction, false, false);
		return aAction;
	}


	public virtual void AddEQ(CardEquipment ce)
	{
		if (equippedEq == null)
		{
			// Slot 0 is for any non-DEF equipment and slot 1 is for DEF equipment.
			equippedEq = new CardEquipment[2];
		}

		int idx = 0;
		if (ce.subType == CardEquipment.SUBTYPE.DEF)
		{
			idx = 1;
		}
		// An item already in the chosen slot is destroyed before the new one replaces it.
		if (equippedEq[idx] != null)
		{
			equippedEq[idx].CotsDestroyEq(false, true);
		}

		equippedEq[idx] = ce;
		// A weapon on the player card gives it an attack via the game state, passing the card's
		// attack fill display when a game object exists.
		if (IsPlayerCard() && ce.subType == CardEquipment.SUBTYPE.WEAPON)
		{
			CotSGameState.S_AddMinionAtk(this, currCardGO == null ? null : currCardGO.GetAtkPieFill());
		}
	}


	public virtual void RemoveEQ(CardEquipment ce, bool doVisuals = true, bool doWait = false)
	{
		if (doVisuals)
		{
			// Visuals are removed before the slot is cleared; only the first slot that holds this
			// exact item is emptied.
			GetCardGO().RemoveEQVisual(ce, doWait);
		}
		if (equippedEq != null)
		{
			for (int i = 0; i < equippedEq.Length; i++)
			{
				if (equippedEq[i] == ce)
				{
					equippedEq[i] = null;
					if (ce.subType == CardEquipment.SUBTYPE.WEAPON && subType == SUBTYPE.PLAYER)
					{
						CotSGameState.S_RemoveMinionAtk(this);
					}
				break;
				}
			}
		}
	}


	public override void RemoveAllStatus(bool includeEq = false, bool skipAnim = false)
	{
		if (includeEq && equippedEq != null)
		{
			// When includeEq is set, equipment is destroyed from the last slot to the first before
			// the base status removal runs.
			for (int i = equippedEq.Length - 1; i >= 0; i--)
			{
				if (equippedEq[i] != null)
				{
					equippedEq[i].CotsDestroyEq(false, true);
				}
			}
		}
		base.RemoveAllStatus(includeEq, skipAnim);
	}


	public override bool IsPlayerCard()
	{
		return subType == SUBTYPE.PLAYER;
	}


	public bool GetIsOnBoard()
	{
		return isOnBoard;
	}


	public void SetAttackDel(GlobalConsts.DelegateDelegateVoid del)
	{
		attackDel = del;
	}


	public void RemoveAttackDel(GlobalConsts.DelegateDelegateVoid del)
	{
		// The delegate is cleared only when it matches the one stored; otherwise the stored
		// delegate stays.
		if (attackDel == del) { attackDel -= del; }
	}


	public override bool CanCastOnMinionPos() { return true; }


	public CardGOController GetTargetR() { return targetR; }


	public CardGOController GetTargetL() { return targetL; }


	/// <summary>
	/// Puts the card on the board and recomputes the max defense from base plus added defense,
	/// leaving currDef as it is.
	/// </summary>
	public void SetIsOnBoardForPG(bool val) { isOnBoard = val; currMaxDef = defense + addDefense; }


	public override bool CheckCardIntegrity(bool doDestroy = true)
	{
		// A card at 0 or less current defense fails the check and, unless told otherwise, destroys
		// itself.
		if (currDef <= 0)
		{
			if (doDestroy)
			{
				DestroyMe();
			}
			return false;
		}
		return true;
	}


	public override string GetATKStr()
	{
		// Off the board the base text is used. On the board, attack shows green when it exceeds
		// base plus cast power (for ATK-scaling cards) or when any attack has been added.
		if (!isOnBoard) { return base.GetATKStr(); }

		string ret = GetStat(STAT.ATKTOTAL).ToString();
		if (GetStatToAdd() == CardBase.STAT.ATK)
		{
			if (currAtk > (attack+castPower))
			{
				ret = "<color=green>" + ret + "</color>";
			}
		}
		else if (addAttack > 0)
		{
			ret = "<color=green>" + ret + "</color>";
		}
		return ret;
	}


	public override string GetDEFStr()
	{
		if (!isOnBoard) { return base.GetDEFStr(); }

		string ret = GetStat(STAT.DEFTOTAL).ToString();
		// Damage takes precedence: red whenever current defense is below max, before any green
		// buff highlighting.
		if (currDef < currMaxDef)
		{
			ret = "<color=red>" + ret + "</color>";
		}
		else if (GetStatToAdd() == CardBase.STAT.DEF)
		{
			if (currDef > (defense + castPower))
			{
				ret = "<color=green>" + ret + "</color>";
			}
		}
		else if (addDefense > 0)
		{
			ret = "<color=green>" + ret + "</color>";
		}
		return ret;
	}


	public override void DoBuff(int atk, int def, bool affectDef = false)
	{
		// Buffs raise both the added stats and the running stats. Example: a -2 defense debuff on
		// 5/5 lowers max to 3 and clamps current to 3. With affectDef set, current defense drops
		// by 2 directly instead.
		addAttack += atk;
		addDefense += def;
		currMaxDef += def;
		currAtk += atk;
		if (def > 0 || affectDef)
		{
			currDef += def;
		}
		else if (currMaxDef < currDef)
		{
			currDef = currMaxDef;
		}

		currCardGO.UpdateCardTxt(false);
	}


	public override int[] GetValues()
	{
		// Reports base plus added values, ignoring damage and running changes.
		return new int[] { attack + addAttack, defense + addDefense };
	}


	public virtual void AddOnCardDestroyed(CardBase.DelegateCard del)
	{
		// Destruction callbacks accumulate until Reset clears them.
		onDestroyed += del;
	}


	public override int Damage(int val)
	{
		// Current defense always drops by the full amount. The return value is the part the armor
		// did not absorb: 3 damage with 2 absorbed returns 1.
		currDef -= val;
		int unDisp = val - PingEQArmor(val);
		if (currCardGO != null) { currCardGO.UpdateCardTxt(false); }
		// At 0 or less defense the card's stack token, if it has one, is deactivated.
		if (currDef <= 0)
		{
			CotSStackToken currToken = CotSStack.GetToken(this);
			if (currToken != null)
			{
				currToken.Deactivate();
			}
		}
		return unDisp;
	}


	public override int Heal(int val)
	{
		currDef += val;
		// Healing is clamped to max defense, but the requested amount is returned. Healing 3 at 4
		// of 5 leaves 5 and returns 3.
		if (currDef > currMaxDef) { currDef = currMaxDef; }
		currCardGO.UpdateCardTxt(false);
		return val;
	}


	public override bool SetCastPower(int val)
	{
		// Subtracting the old cast power first means castPower always ends at val plus the mana
		// discount. From 2 with val 5 and discount 1 it becomes 2 + 3 + 1 = 6, the same as from 0.
		if (castPower != 0)
		{
			val -= castPower;
		}
		castPower += val + manaCostDiscount;
		return true;
	}


	public override int GetStat(STAT type)
	{
		// Off the board, totals are computed from base plus added stats.
		if (!isOnBoard)
		{
			switch(type)
			{
				case STAT.ATKTOTAL:
					return attack + addAttack;
				case STAT.DEFTOTAL:
					return defense + addDefense;
				case STAT.ATK:
					return attack;
				case STAT.DEF:
					return defense;
				default:
					return base.GetStat(type);
			}
		}
		else
		{
			switch(type)
			{
				case STAT.ATK:
					return attack;
				case STAT.DEF:
					return defense;
				case STAT.ADDATK:
					return addAttack;
				case STAT.ADDDEF:
					return addDefense;
				case STAT.ATKTOTAL:
					// On the board, running values are used, and total attack never reports below
					// 0.
					return Mathf.Max(0, currAtk);
				case STAT.DEFTOTAL:
					return currDef;
				case STAT.DEFMAX:
					return currMaxDef;

				case STAT.AGGREGATEBASE:
					return (attack + defense);
				case STAT.AGGREGATECURR:
					return (currAtk + currDef);

				default:
					return base.GetStat(type);
			}
		}
	}


	public override CotSStackToken AddToTokenStack(CotSTargetable target)
	{
		CotSStackToken ret = base.AddToTokenStack(target);

		// Every added effect is placed as a status on this card itself when it enters the stack.
		for (int i = 0; i < addEffects.Length; i++)
		{
			MinionStatusBase.AddStatusToCard(this, this, addEffects[i], 0f, null);
		}
		if (effectTriggers != null)
		{
			List<CardBase> targNow;
			foreach (EffectTriggers et in effectTriggers)
			{
				// ONCAST triggers resolve their targets now and apply each of their effects to
				// every non-null target.
				if (et.trigger != EffectTriggers.TRIGGERS.ONCAST) { continue; }
				targNow = EffectTriggers.GetTargets(et.target, et.targetNum, et.targetTags, this, this);
				for (int i = 0; i < targNow.Count; i++)
				{
					if (targNow[i] != null)
					{
						for (int j = 0; j < et.effects.Length; j++)
						{
							MinionStatusBase.AddStatusToCard(this, targNow[i], et.effects[j], 0f, null);
						}
					}
				}
			}
		}
		return ret;
	}


	public void ChangeToToken()
	{
		// The first time, this puts the card on the board with full defense from base plus added
		// defense.
		if (!isOnBoard)
		{
			currCardGO.SetOnBoard(false);
			isOnBoard = true;
			currMaxDef = currDef = defense + addDefense;
		}
		// Glow reset and mesh hiding happen only once per play, until Reset clears the flag.
		if (!hasSetAsToken)
		{
			hasSetAsToken = true;
			currCardGO.ResetGlows();
			currCardGO.HideCardMeshes();
		}
	}


	public override void Reset()
	{
		base.Reset();
		// Running stats go back to base and added stats go to zero. The card leaves the board and
		// its delegates and counter target are dropped.
		currAtk = attack;
		currMaxDef = currDef = defense;
		addDefense = addAttack = 0;
		isOnBoard = false;
		counterAtkCGO = null;
		onDestroyed = null;
		attackDel = null;
		hasSetAsToken = false;
	}


	void OnEnable()
	{
		type = CARDTYPE.MINION;
		// Base attack and defense, and their running copies, are seeded from the first two entries
		// of values when present.
		if (values != null)
		{
			if (values.Length > 0)
			{
				currAtk = attack = values[0];
			}
			if (values.Length > 1)
			{
				currMaxDef = currDef = defense = values[1];
			}
		}
	}


	public override void UpdateStatsWithAugment()
	{
		if (augments == null) { return; }
		base.UpdateStatsWithAugment();
		// Base stats are rebuilt from values plus the augment boosts; the running values currAtk
		// and currDef are not changed here.
		if (values.Length > 0)
		{
			attack = values[0] + augments.GetStat(CardAugments.BOOST.DAMAGE);
		}
		if (values.Length > 1)
		{
			defense = values[1] + augments.GetStat(CardAugments.BOOST.DEFENCE);
		}
	}
}
