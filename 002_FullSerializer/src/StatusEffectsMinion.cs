/*
 * Status effects attached to cards. AddStatusToCard is the entry point: it picks a
 * MinionStatusBase subclass for the effect, gives it to the target card, shifts its turn timer and
 * queues an animation that later calls ApplyFX. Each constructor copies its settings from an
 * EffectsData through CopyInitStuff. ApplyToCard binds a card and runs OnApply. UpdateTimer counts
 * down turn-based statuses and asks the card to remove them. RemoveFromCard marks the status
 * removed, runs OnRemove, then drops the card and any pooled FX. Subclasses put their game effect
 * in OnApply/OnRemove, and some replace ApplyFX.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinionStatusBase {
	protected CardBase.EffectsData.EFFECT effect;
	protected CardBase.EffectsData.DURTYPE type;
	protected CardMinion currCM;
	protected CardBase currCB;
	/// <summary>
	/// Set by RemoveFromCard and cleared by ApplyToCard; UpdateTimer, RemoveFromCard and IsActive
	/// all check it, so the teardown steps run at most once.
	/// </summary>
	protected bool removed;
	
	protected static CardBase.EffectsData.EFFECT[] genericOnStartAttackFx;
	
	protected GameObject fxPrefab;
	/// <summary>
	/// Pooled instance spawned from a prefab that has no StatusFXBaseController; it is the only
	/// object RemoveFX returns to the pool.
	/// </summary>
	protected GameObject usedFx;
	public GameObject effectTriggerFX;
	public float val1,val2;
	public string valStr;
	public float duration;
	protected GlobalConsts.DelegateVoid triggerDel;
	/// <summary>
	/// Remaining time for TURN statuses, set to the duration by CopyInitStuff and counted down by
	/// UpdateTimer.
	/// </summary>
	protected float timer;

	protected StatusFXBaseController sfx;
	/// <summary>
	/// Becomes true when fxPrefab carries a StatusFXBaseController; RemoveFromCard then skips its
	/// last ApplyFX(0) call.
	/// </summary>
	protected bool usingNewFX;

	public MinionStatusBase() {
		timer = 0;
	}

	public void PingSFX() {
		if(sfx != null) {
			sfx.PingFXManual();
		}
	}

	public float GetDurTime() {
		return timer;
	}
	public CardBase GetCurrCB() {
		return currCB;
	}
	public bool IsActive() {
		// A status counts as active only while it is bound to a card and not removed; MinStatAura
		// uses this to skip child statuses that have already gone.
		return !removed && currCB != null;
	}

	/// <summary>
	/// Only TURN statuses tick. With doProcesses false the timer still drops but nothing is
	/// removed; a negative deltaTime adds time, which is how AddStatusToCard applies timeDiff.
	/// </summary>
	public void UpdateTimer(float deltaTime,bool doProcesses = true) {
		if(removed || type != CardBase.EffectsData.DURTYPE.TURN) {
			return;
		}
		timer -= deltaTime;
		if(!doProcesses) {
			return;
		}
		if(timer <= 0) {
			// Remove this status, called routine to update icon deck etcetera
			currCB.RemoveStatus(this);
		}
	}

	public virtual bool ProcChance() {
		return true;
	}

	/// <summary>
	/// Whatever the duration, the returned score is round(5 + 2*val1); for val1 = 3 that is 11, or
	/// -11 when doNegativeForDebuff is set.
	/// </summary>
	public virtual int GetAggregateScore(bool doNegativeForDebuff = false) {
		int score = 0;
		if(duration >= 0) {
			score = Mathf.RoundToInt(duration+1 + val1 + val1);
		}
		score = Mathf.RoundToInt(5 + val1 + val1);
		if(doNegativeForDebuff) {
			return -score;
		}
		return score;
	}

	public virtual string GetDescString() {
		if(type == CardBase.EffectsData.DURTYPE.TURN) {
			return effect.ToString() + " Turns: " + duration;
		}
		return effect.ToString();
	}

	public CardBase.EffectsData.EFFECT GetEffect() {
		return effect;
	}
	public CardBase.EffectsData.DURTYPE GetDurType() {
		return type;
	}
    /// <summary>
    /// Null cards are ignored. currCM is set only for minion cards, so subclasses that use currCM
    /// must allow for it being null.
    /// </summary>
    public void ApplyToCard(CardBase cm) {
		if(cm == null) {
			return;
		}
		currCB = cm;
		if(currCB.type == CardBase.CARDTYPE.MINION) {
			currCM = (CardMinion)currCB;
		}
		removed = false;
		OnApply();
	}

	public void RemoveFromCard() {
		if(removed) {
			return;
		}
		removed = true;
		// This runs if no FX was ever shown. Because removed is already true, ApplyFX runs its
		// spawn path and then reaches its final RemoveFX, so any legacy instance it creates goes
		// straight back to the pool.
		if(!usingNewFX && usedFx == null && sfx == null) {
			ApplyFX(0);
		}
		// OnRemove runs before currCB and currCM are cleared, so overrides can still reach the
		// card they must undo.
		OnRemove();
		currCM = null;
		currCB = null;
		RemoveFX();
	}

	/// <summary>
	/// Called from the animation queued by AddStatusToCard; val is not read here.
	/// </summary>
	public virtual void ApplyFX(int val) { // usually for animation events...
		if(currCB == null) {
			return;
		}
		GameObject objPrefab = fxPrefab;
		CardGOController currCGO = currCB.GetCardGO();
		if(currCGO == null) {
			Debug.Log("currCGO is NULL!");
		}
		else if(objPrefab != null && currCB != null) {
			StatusFXBaseController tSFX = objPrefab.GetComponent<StatusFXBaseController>();
			bool canApply = true;
			if(tSFX == null) {
				// A legacy prefab, one without a controller, is spawned only when the card has no
				// status FX registered for this effect yet, so stacked statuses of one kind share
				// a single visual.
				canApply = !currCB.HasStatusFX(effect);
			}
			else {
				usingNewFX = true;
			}
            
			if(canApply) {
				// Create game object from prefab
				GameObject go = ObjectPooling.S_GetObjFromPool(objPrefab);

				go.transform.SetParent(currCGO.GetStatusFXTransformParent());
				go.transform.localPosition = Vector3.zero;
				go.transform.localEulerAngles = Vector3.zero;
				go.transform.localScale = Vector3.one;
				// Any earlier legacy instance goes back to the pool before the new one is stored,
				// so repeated calls keep at most one in usedFx.
				if(usedFx != null) {
					ObjectPooling.S_ReturnObjToPool(usedFx);
				}
				if(tSFX == null) {
					usedFx = go;
				}
				// The controller is read from the spawned instance, not from the prefab. It gets
				// the card and effect, is registered on the card, and gets either the full
				// duration with the remaining time for TURN statuses or -1/-1 for timeless ones.
				tSFX = go.GetComponent<StatusFXBaseController>();
				if(tSFX != null) {
					sfx = tSFX;
					tSFX.Init(currCB,effect);
					currCB.AddStatusFX(effect,tSFX);
					if(type == CardBase.EffectsData.DURTYPE.TURN) {
						tSFX.SetTimer(duration,timer);
					}
					else {
						tSFX.SetTimer(-1,-1);
					}
				}
			}
		}
		// If the status was removed before this delayed call ran, the FX just made is cleared at
		// once.
		if(removed) {
			RemoveFX();
		}
	}

	public void RemoveFX() {
		if(usedFx != null) {
			ObjectPooling.S_ReturnObjToPool(usedFx);
		}
		usedFx = null;
		sfx = null;
	}

	// Do something here
	public virtual void OnPlaceCardOnBoard() {

	}
	public virtual void OnAttacked(CardGOController source) {

	}
	protected virtual void OnApply() {

	}
	protected virtual void OnRemove() {

	}

	/// <summary>
	/// The result is null for a null target, null effect data or DISPEL. DISPEL strips every status
	/// from the target and creates nothing.
	/// </summary>
	public static MinionStatusBase AddStatusToCard(CardBase source,CardBase target,CardBase.EffectsData effectData,float timeDiff = 0,CotSGameAnimManager.AnimClass preAnim = null) {
		if(target == null || effectData == null) {
			return null;
		}
		CardMinion tgtMinion = null;
		if(target.type == CardBase.CARDTYPE.MINION) {
			tgtMinion = (CardMinion)target;
		}
		MinionStatusBase retBase = null;
		switch(effectData.effect) {
			case CardBase.EffectsData.EFFECT.DISPEL:
				target.RemoveAllStatus();
				return null;
			case CardBase.EffectsData.EFFECT.ADDEQ:
				// The first three cases take a CardMinion, so for a non-minion target their
				// constructors receive null.
				retBase = new MinStatAddEQ(effectData,tgtMinion,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.GRENADE:
				retBase = new MinStatGrenades(effectData,tgtMinion,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.APPLYEFFECT:
				retBase = new MinStatApplyEffect(effectData,tgtMinion,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.SPEEDY:
				retBase = new MinStatSpeedy(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.ALTERSTACKTIMER:
				retBase = new MinStatAlterStackTimer(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.REMOVESTACK:
				retBase = new MinStatRemoveFromStack(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.SUMMON:
				retBase = new MinStatSummoning(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.CONSUMEDEF:
				retBase = new MinStatConsumeDef(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.CONSUMEATK:
				retBase = new MinStatConsumeAtk(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.ADDMAGIC:
				retBase = new MinStatAddMagicPower(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.ADDSTATBUFF:
				retBase = new MinStatAddStatBuff(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.SWAP:
				retBase = new MinStatSwap(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.RETURNTOHAND:
				retBase = new MinStatReturnToHand(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.REDUCEMANACOST:
				retBase = new MinStatReduceManaCosts(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.REDUCEGEMCOL:
				retBase = new MinStatGemReduction(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.AURA:
				retBase = new MinStatAura(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.SCALEMANAGAIN:
				retBase = new MinStatScaleMPGain(effectData,target,source,timeDiff);
				break;
			case CardBase.EffectsData.EFFECT.PANIC:
			// PANIC and any effect not listed fall through to MinStatGeneric.
			default:
				retBase = new MinStatGeneric(effectData,target,source,timeDiff);
				break;
		}
		if(retBase != null) {
			target.AddStatus(retBase);
			// Passing -timeDiff adds timeDiff to a TURN timer: duration 3 with timeDiff 0.5 leaves
			// 3.5.
			retBase.UpdateTimer(-timeDiff,true);
			CotSGameAnimManager.AnimClass ac = null;
			// ApplyFX is passed as the animation callback, so the visual appears when the effect
			// animation plays, not at once; if preAnim is given, the new animation is chained
			// after it.
			ac = CotSGameAnimManager.S_CardEffectAnim(source,target,null,CotSGameAnimManager.AnimClass.ANIMTYPE.EFFECTONTARGET,string.Empty,0,new GlobalConsts.DelegateInt(retBase.ApplyFX));
			if(preAnim != null) {
				CotSGameAnimManager.AddNextAnimClass(preAnim,ac);
			}	
		}
		return retBase;
	}

	/// <summary>
	/// Shared setup for every subclass constructor. An explicit fxPrefab wins over the StatusFXDict
	/// lookup for the effect.
	/// </summary>
	protected virtual void CopyInitStuff(CardBase.EffectsData effData,CardMinion target,CardBase source) {
		effect = effData.effect;
		duration = timer = effData.duration;
		type = effData.type;
		if(effData.fxPrefab != null) {
			fxPrefab = effData.fxPrefab;
		}
		else {
			fxPrefab = StatusFXDict.GetFXPrefab(effect);
		}
		currCM = target;
		currCB = target;
		val1 = effData.val1;
		val2 = effData.val2;
		valStr = effData.valStr;
		// EQ and INHERENT statuses that come from an equipment card are also registered with that
		// equipment through AddInherentStatus.
		if(type == CardBase.EffectsData.DURTYPE.EQ || type == CardBase.EffectsData.DURTYPE.INHERENT) {
			if(source.type == CardBase.CARDTYPE.EQUIPMENT) {
				((CardEquipment)source).AddInherentStatus(this);
			}
		}
	}
	// Use CardBase, used for spell cards etc
	protected virtual void CopyInitStuff(CardBase.EffectsData effData,CardBase target,CardBase source) {
		effect = effData.effect;
		duration = timer = effData.duration;
		type = effData.type;
		if(effData.fxPrefab != null) {
			fxPrefab = effData.fxPrefab;
		}
		else {
			fxPrefab = StatusFXDict.GetFXPrefab(effect);
		}
		// This overload takes any card and sets currCM only when the card is a minion; the
		// CardMinion overload sets both fields to the same object.
		currCB = target;
		if(target.type == CardBase.CARDTYPE.MINION) {
			currCM = (CardMinion)currCB;
		}
		val1 = effData.val1;
		val2 = effData.val2;
		valStr = effData.valStr;
		if(type == CardBase.EffectsData.DURTYPE.EQ || type == CardBase.EffectsData.DURTYPE.INHERENT) {
			if(source.type == CardBase.CARDTYPE.EQUIPMENT) {
				((CardEquipment)source).AddInherentStatus(this);
			}
		}
	}

	/// <summary>
	/// The delegate is stored and then run at once by OnEndTrigger, which clears it afterwards so
	/// it fires only once.
	/// </summary>
	protected virtual void TriggerMe(GlobalConsts.DelegateVoid del) {
		triggerDel = del;
		OnEndTrigger();
	}

	protected virtual void OnEndTrigger() {
		if(triggerDel != null) {
			triggerDel();
		}
		triggerDel = null;
	}
}

/// <summary>
/// Casts equipment cards named in valStr onto the target minion.
/// </summary>
public class MinStatAddEQ : MinionStatusBase {
	protected CardEquipment[] eqs;
	protected CotSPlayerController sourcePlayer;
	protected CardBase sourceCard;
	public MinStatAddEQ(CardBase.EffectsData effData,CardMinion target,CardBase source,float timeDiff = 0) {
		if(target == null) {
			Debug.LogError("Target minion is null!");
		}
		CopyInitStuff(effData,target,source);
		// The source card's owner is cast to CotSPlayerController, and that player supplies ids
		// and card game objects for the new equipment.
		sourcePlayer = (CotSPlayerController)source.GetOwner();
		sourceCard = source;
	}
	
	protected override void OnApply () {
		base.OnApply ();
		// valStr is a comma-separated list of card keys. Keys that CardDeck cannot resolve leave a
		// null slot in eqs, and later steps skip it.
		string[] eqParts = valStr.Split(new char[]{','});
		CardEquipment eq = null;
		eqs = new CardEquipment[eqParts.Length];
		for(int i = 0;i < eqParts.Length;i++) {
			eq = (CardEquipment)CardDeck.GetCard(eqParts[i]);
			eqs[i] = eq;
			if(eq != null) {
				// Each item gets a fresh game id from the source player and a random seed drawn
				// from the source card's generator, so the draws follow the source card's
				// sequence.
				eq.SetCardGameId(sourcePlayer.GetAndIncrementCardIdCounter());
				eq.InitializeRandom(sourceCard.random.Next());
				CardGOController cgo = sourcePlayer.GetInstantiateCGO();
				cgo.Init(eq);
				cgo.SetOwner(sourcePlayer);
				cgo.SetBonus(eq.cost);
				// The card object is moved to (500,500,500) before its cast effect is run on
				// currCM.
				cgo.transform.position = Vector3.one * 500;
				eq.DoCastCardEffect(currCM);
				CardDeck.RegisterStartCards(eq.GetInstanceID());
			}
		}
	}

	/// <summary>
	/// Instead of spawning fxPrefab, this plays the cast animation of each equipment item on the
	/// minion, using its equipment bonus total.
	/// </summary>
	public override void ApplyFX(int val) {
		if(eqs == null) {
			return;
		}
		foreach(CardEquipment eq in eqs) {
			if(eq == null) {
				continue;
			}
			eq.DoCardEffectAnim(eq,currCM,-1,true,null,string.Empty,eq.GetEQBonusTotal(false),0f);
		}
	}

	protected override void OnRemove () {
		base.OnRemove ();
		eqs = null;
	}
}

public class MinStatAddMagicPower : MinionStatusBase {
	public MinStatAddMagicPower(CardBase.EffectsData effData,CardBase target,CardBase source,float timeDiff = 0) {
		CopyInitStuff(effData,target,source);
	}

	/// <summary>
	/// Adds val1 to the owner's current mana and clamps the result to 0..10: 8 mana with val1 = 4
	/// gives 10, and 2 with val1 = -5 gives 0. No OnRemove override exists, so the change is kept
	/// after removal.
	/// </summary>
	protected override void OnApply() {
		MagicSchoolPlayerController owner = currCB.GetOwner();
		if(owner == null) {
			return;
		}
		CotSManaAccumulator maUp = owner.GetComponent<CotSManaAccumulator>();
		if(maUp == null) {
			return;
		}
		float currMana = maUp.GetCurrMana();
		currMana += val1;
		if(currMana < 0) {
			currMana = 0;
		}
		if(currMana > 10) {
			currMana = 10;
		}
		maUp.SetMana(currMana);
	}
}

public class MinStatAddStatBuff : MinionStatusBase {
	public MinStatAddStatBuff(CardBase.EffectsData effData,CardBase target,CardBase source,float timeDiff = 0) {
		CopyInitStuff(effData,target,source);
	}
	/// <summary>
	/// val1 is attack and val2 is defence. Both are cut to int, so 2.7 becomes 2, and OnRemove
	/// subtracts the same cut amounts to undo the buff exactly.
	/// </summary>
	protected override void OnApply() {
		if(currCB == null) {
			return;
		}
		currCB.DoBuff((int)val1,(int)val2);
		if(val1 != 0) {
			// The shown attack and defence change only when the buff part is non-zero.
			currCB.GetCardGO().AddDispAtk((int)val1);
		}
		if(val2 != 0) {
			currCB.GetCardGO().AddDispDef((int)val2,true);
		}
		base.OnApply();
	}

	protected override void OnRemove() {
		if(currCB == null) {
			return;
		}
		currCB.DoBuff(-(int)val1,-(int)val2);
		if(val1 != 0) {
			currCB.GetCardGO().AddDispAtk(-(int)val1);
		}
		if(val2 != 0) {
			currCB.GetCardGO().AddDispDef(-(int)val2,true);
		}
		base.OnRemove();
	}
}

public class MinStatAlterStackTimer : MinionStatusBase {
	public MinStatAlterStackTimer(CardBase.EffectsData effData,CardBase target,CardBase source,float timeDiff = 0) {
		CopyInitStuff(effData,target,source);
	}

	/// <summary>
	/// Adds val1 to the stack token of the card, if it has one, then refreshes the tokens and lets
	/// the card react to its new attack timer.
	/// </summary>
	protected override void OnApply() {
		CotSStackToken tok = CotSStack.GetToken(currCB);
		if(tok == null) {
			return;
		}
		tok.AddTime(val1);
		CotSStack.S_UpdateTokens(false,true);
		currCB.OnAtkTimerChange();
	}
}

// This is a special type of status effect that will add other effects onto a card upon being applied
public class MinStatApplyEffect : MinionStatusBase {
	// These are instanced versions of the ApplyEffect struct inside the EFFECTSDATA struct used by tempStatus passed
	public CardBase.EffectsData[] applyEffects;
	/// <summary>
	/// Each non-null ApplyEffect entry becomes its own EffectsData. The array sized first is
	/// replaced by the list, so its length equals the count of non-null entries.
	/// </summary>
	public MinStatApplyEffect(CardBase.EffectsData effData,CardMinion target,CardBase source,float timeDiff = 0) {
		CopyInitStuff(effData,target,source);
		applyEffects = new CardBase.EffectsData[effData.onAtkApplyEffects.Length];
		List<CardBase.EffectsData> tSEList = new List<CardBase.EffectsData>();
		CardBase.EffectsData ed;
		foreach(CardBase.EffectsData.ApplyEffect ae in effData.onAtkApplyEffects) {
			if(ae == null) {
				continue;
			}
			ed = new CardBase.EffectsData();
			ed = CopyAEintoED(ae,ed);
			tSEList.Add(ed);
		}
		applyEffects = tSEList.ToArray();
	}

	/// <summary>
	/// Copies fields into ed and returns the same object.
	/// </summary>
	public CardBase.EffectsData CopyAEintoED(CardBase.EffectsData.ApplyEffect ae,CardBase.EffectsData ed) {
		ed.effect = ae.effect;
		ed.val1 = ae.val1;
		ed.val2 = ae.val2;
		ed.valStr = ae.valStr;
		ed.duration = ae.duration;
		ed.type = ae.type;
		ed.fxPrefab = ae.fxPrefab;
		return ed;
	}
}

/// <summary>
/// Puts child statuses on every matching card while it is active, including cards whose stack
/// tokens appear later, and removes the children when it goes.
/// </summary>
public class MinStatAura : MinionStatusBase {
	protected CardBase.EffectsData[] auraEffects;
	protected List<MinionStatusBase> activeEffects;
	protected bool hasOwnSide = true,hasOppSide = true;
	protected bool hasCreature = true, hasSpell = true, hasPlayer;
	protected CardBase.CARDTAG[] cardTags;
	protected bool includeSelf;
	public MinStatAura(CardBase.EffectsData effData,CardBase target,CardBase source,float timeDiff = 0) {
		CopyInitStuff(effData,target,source);
		if(effData.onAtkApplyEffects == null) {
			return;
		}
		auraEffects = new CardBase.EffectsData[effData.onAtkApplyEffects.Length];
		CardBase.EffectsData ed;
		CardBase.EffectsData.ApplyEffect ae;
		for(int i = 0;i < auraEffects.Length;i++) {
			// Null entries stay as null slots in auraEffects; OnApply and OnNewToken skip them.
			if(effData.onAtkApplyEffects[i] == null) {
				continue;
			}
			ae = effData.onAtkApplyEffects[i];
			ed = new CardBase.EffectsData();
			ed.effect = ae.effect;
			ed.type = ae.type;
			if(ae.fxPrefab != null) {
				ed.fxPrefab = ae.fxPrefab;
			}
			else {
				// When an entry has no prefab, the fallback comes from the aura's own effect, not
				// from the entry's effect.
				ed.fxPrefab = StatusFXDict.GetFXPrefab(effect);
			}
			ed.val1 = ae.val1;
			ed.val2 = ae.val2;
			ed.valStr = ae.valStr;
			auraEffects[i] = ed;
		}
		
		// Set up the targets...
		if(val1 == 1) {
			hasOwnSide = true;
			hasOppSide = false;
		}
		else if(val1 == 2) {
			hasOwnSide = false;
			hasOppSide = true;
		}
		else {
			hasOwnSide = hasOppSide = true;
		}
		hasPlayer = false;
		float val2Fl = Mathf.Floor(val2);
		// Check if this has Creature or Spell
		if(val2Fl == 1) {
			hasCreature = true;
			hasSpell = false;
		}
		else if(val2Fl == 2) {
			hasCreature = false;
			hasSpell = true;
		}
		else if(val2Fl == 3) {
			hasSpell = false;
			hasCreature = false;
			hasPlayer = true;
		}
		else if(val2Fl == 4) {
			hasPlayer = hasSpell = hasCreature = true;
		}
		else {
			hasSpell = hasCreature = true;
		}
		// A fractional part in val2 leaves out the aura's own card: 1.5 means creatures only and
		// not itself, while 1 means creatures and itself.
		includeSelf = val2 % 1 == 0;
		if(!string.IsNullOrEmpty(valStr)) {
			string[] tags = valStr.Split(new char[]{','});
			CardBase.CARDTAG tag;
			List<CardBase.CARDTAG> tagList = new List<CardBase.CARDTAG>();
			for(int i = 0;i < tags.Length;i++) {
				try {
					// Tags are trimmed and upper-cased before parsing. Unknown names are logged
					// and skipped, and duplicates are dropped; when no tag is left, cardTags stays
					// null and tags do not filter.
					string tagS = tags[i].Trim().ToUpper();
					tag = (CardBase.CARDTAG)System.Enum.Parse(typeof(CardBase.CARDTAG),tagS);
					if(System.Enum.IsDefined(typeof(CardBase.CARDTAG),tagS) && !tagList.Contains(tag)) {
						tagList.Add(tag);
					}
				} catch(System.ArgumentException) {
					Debug.LogWarning("No such tag " + tags[i]);
				}
			}
			if(tagList.Count > 0) {
				cardTags = tagList.ToArray();
			}
		}
	}

	protected override void OnApply() {
		// Apply to everything
		// Get everything that can receive status...
		List<CotSTargetable> fullList = new List<CotSTargetable>();
		// With no aura effects there is nothing to apply, and OnNewToken is never subscribed.
		if(auraEffects == null || auraEffects.Length == 0) {
			return;
		}
		activeEffects = new List<MinionStatusBase>();
		if(hasCreature) {
			if(hasOwnSide) {
				fullList.AddRange(CotSTargetable.GetLiveMinions(currCB.GetOwner(),false));
			}
			if(hasOppSide) {
				fullList.AddRange(CotSTargetable.GetLiveMinions(currCB.GetOwner(),true));
			}
		}
		if(hasSpell) {
			if(hasOwnSide) {
				fullList.AddRange(CotSTargetable.GetSpellTargetables(currCB.GetOwner(),false));
			}
			if(hasOppSide) {
				fullList.AddRange(CotSTargetable.GetSpellTargetables(currCB.GetOwner(),true));
			}
		}
		if(hasPlayer) {
			if(hasOwnSide) {
				fullList.Add(CotSTargetable.GetPlayerAvatarTargetable(currCB.GetOwner(),false));
			}
			if(hasOppSide) {
				fullList.Add(CotSTargetable.GetPlayerAvatarTargetable(currCB.GetOwner(),true));
			}
		}
		for(int i = 0;i < fullList.Count;i++) {
			if(fullList[i] == null) {
				continue;
			}
			// Candidates must pass the HasTagAND check against cardTags, and must not be the
			// aura's own card when includeSelf is false.
			if(cardTags != null && !CardBase.HasTagAND(fullList[i].cgo.GetCard(),cardTags)) {
				continue;
			}
			if(!includeSelf && fullList[i].cgo.GetCard() == currCB) {
				continue;
			}
			for(int j = 0;j < auraEffects.Length;j++) {
				if(auraEffects[j] != null) {
					// The aura's card is the source of each child status. Results are stored even
					// when null, such as from a DISPEL entry, and OnRemove skips those.
					activeEffects.Add(MinionStatusBase.AddStatusToCard(currCB,fullList[i].cgo.GetCard(),auraEffects[j]));
				}
			}
		}
		// Subscribes OnNewToken so cards that get a stack token later also receive the aura's
		// effects; OnRemove unsubscribes it.
		CotSStack.AddOnAddTokenDel(OnNewToken);
	}
	
	/// <summary>
	/// Checks a new token's source card against the same tag, side and kind rules as OnApply.
	/// Equipment is always skipped, and player avatars are not handled on this path.
	/// </summary>
	protected void OnNewToken(CotSStackToken token) {
		if(!IsActive()) {
			return;
		}
		CardBase tSourceCard = token.GetSourceCard();
		if(cardTags != null && !CardBase.HasTagAND(tSourceCard,cardTags)) {
			return;
		}
		// Check if we got spell or minion
		if(tSourceCard.GetOwner() == currCB.GetOwner() && !hasOwnSide) {
			return;
		}
		if(tSourceCard.GetOwner() != currCB.GetOwner() && !hasOppSide) {
			return;
		}
		if(tSourceCard.type == CardBase.CARDTYPE.SPELL && !hasSpell) {
			return;
		}
		if(tSourceCard.type == CardBase.CARDTYPE.MINION && !hasCreature) {
			return;
		}
		if(tSourceCard.type == CardBase.CARDTYPE.EQUIPMENT) {
			return;
		}
		for(int j = 0;j < auraEffects.Length;j++) {
			if(auraEffects[j] != null) {
				activeEffects.Add(MinionStatusBase.AddStatusToCard(currCB,tSourceCard,auraEffects[j]));
			}
		}
	}

	/// <summary>
	/// Unsubscribes first so no new child status is added while removing. Then each child that is
	/// still active is removed through its own card.
	/// </summary>
	protected override void OnRemove() {
		CotSStack.RemoveOnAddTokenDel(OnNewToken);
		if(activeEffects != null) {
			MinionStatusBase mS;
			for(int i = 0;i < activeEffects.Count;i++) {
				mS = activeEffects[i];
				if(mS == null || !mS.IsActive()) {
					continue;
				}
				mS.GetCurrCB().RemoveStatus(mS);
			}
			activeEffects.Clear();
		}
		base.OnRemove();
	}
}

public class MinStatConsumeAtk : MinionStatusBase {
	protected CardBase sourceCard;
	public MinStatConsumeAtk(CardBase.EffectsData effData,CardBase target,CardBase source,float timeDiff = 0) {
		CopyInitStuff(effData,target,source);
		sourceCard = source;
	}

	/// <summary>
	/// Works only when the source is a minion: it adds the target's total attack to the source
	/// minion's attack and display. No OnRemove override exists, so the gain stays after the status
	/// is removed.
	/// </summary>
	protected override void OnApply() {
		CardMinion sourceMinion;
		if(sourceCard.type == CardBase.CARDTYPE.MINION) {
			sourceMinion = (CardMinion)sourceCard;
		}
		else {
			return;
		}
		int val = currCB.GetStat(CardBase.STAT.ATKTOTAL);
		sourceMinion.DoBuff(val,0,false);
		sourceMinion.GetCardGO().AddDispAtk(val);
	}
}
