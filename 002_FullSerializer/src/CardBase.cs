/*
 * Defines the shared base for every card asset: designer data (element, type, cost, gem colour,
 * stat values, target rule, art) plus runtime state that play layers on top. Augments take a
 * one-time snapshot of the original cost, gem colour and cast time, and UpdateStatsWithAugment
 * rebuilds those three from the snapshot. Statuses are tracked together in a list, a per-effect
 * count and a per-effect FX controller, so AddStatus and RemoveStatus keep the three in step.
 * Targeting checks combine targetType, ownership and spellproof, and many virtual hooks return
 * neutral defaults for subclasses to override. Static helpers turn a mana amount and an hrv value
 * into castability through gem thresholds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class CardBase : ScriptableObject {

	protected static int s_cardBaseId;
	
	#region Enums and Delegates
	public enum ELEMENT { NEUTRAL, JOY, FURY, FEAR }
	public enum CARDTYPE { SPELL, MINION, EQUIPMENT, FREE }
	// Spell subtypes that CardSpell.SUBTYPE doesn't hold, numbered after it so that no spell has them.
	public enum CARDSUBTYPE { PROPH = 8, COUNTER = 9 }
	public enum SUBTYPE { MINION_NUDGE = 10 }
	// Target counts as GetTargetNumEnum returns them; the ones that mean the same agree with CardSpell.TARGETNUM.
	public static class TARGETNUM {
		public const int NONE = 0, ONE_TARGET = 0, ONE_AND_NEIGHBOR_TARGET = 1, ALL_ANY = 2, ALL_TARGETS = 2, RANDOM_ANY = 4;
	}
	public enum RARITY { COMMON, UNUSUAL, ARCANE, FORBIDDEN };
	public enum TARGET {  
		ALL_CARDS, PLAYERS, MINIONS, OWN_MINION, OWN_PLAYER, OPP_MINION, OPP_PLAYER,  
		OWN_CARDS, OPP_CARDS, STACK }; 
	public enum STAT { ATK, DEF, ADDATK, ADDDEF, ATKTOTAL, DEFTOTAL, DEFMAX, AGGREGATEBASE, AGGREGATECURR, 
		COST, COSTLEFT, ADDPOWER, HIGHESTSTAT, DEFDEFICIT, ORICASTTIME, ORICOST, ORIGEM, ORIATK, ORIDEF, ORIDURABILITY };
	public enum CARDTAG {
	FEAR, JOY, FURY, MINION, SPELL, EQUIPMENT, CHAMPION, GHOST, WEAPON, ARMOUR
	};
	public enum GEMCOL { WHITE, BLUE, RED, PURPLE };

	public delegate void DelegateCard(CardBase cb);

	[System.Serializable]
	public class EffectsData{
		public enum EFFECT { PANIC, TERRIFY, MERCY, SPELLPROOF, SPEEDY, CHARM, DISPEL, APPLYEFFECT,  
							ADDEQ, GRENADE, ALTERSTACKTIMER, REMOVESTACK, SUMMON, CONSUMEDEF, CONSUMEATK, 
							ADDMAGIC, ADDSTATBUFF, SWAP, RETURNTOHAND, REDUCEMANACOST, AURA, TRAITOR, 
							SCALEMANAGAIN, REDUCEGEMCOL, GUARD};
		/// <summary>
		/// TURN is an alias of CASTED, so anything that tests for CASTED also catches TURN.
		/// </summary>
		public enum DURTYPE{ CASTED, EQ, INHERENT, AURA, TURN = CASTED};
		public EFFECT effect;
		public float val1;
		public float val2;
		public string valStr;
		public float duration;
		public DURTYPE type;
		public GameObject fxPrefab;

		[System.Serializable]
		public class ApplyEffect{
			public EFFECT effect;
			public float val1;
			public float val2;
			public string valStr;
			public float duration;
			public DURTYPE type;
			public GameObject fxPrefab;
		}

		public ApplyEffect[] onAtkApplyEffects;

		public EffectsData(){

		}

		/// <summary>
		/// Copies the scalar fields and the prefab reference; onAtkApplyEffects is not assigned
		/// here, so the copy starts without per-attack effects.
		/// </summary>
		public EffectsData(EffectsData ori){
			effect = ori.effect;
			val1 = ori.val1;
			val2 = ori.val2;
			valStr = ori.valStr;
			duration = ori.duration;
			type = ori.type;
			fxPrefab = ori.fxPrefab;
		}

		public string GetDesc(){
			// Only timed (CASTED/TURN) effects show a duration, e.g. a CASTED SPEEDY with duration
			// 2 reads "Give SPEEDY for 2 turns".
			if(type == DURTYPE.CASTED)
				return "Give " + effect.ToString() + " for "+duration+" turns";
			else
				return "Give " + effect.ToString();
		}
	}
	#endregion

	
	
	#region Identifiers and Names
	public string cardId;
	public string dispName;
	[TextArea(3,10)]public string description; // text used for card drag
	[TextArea(3,10)]public string spellbookDesc; // text used for spell book
	public bool hidden;

	public ELEMENT element;
	public RARITY rarity;
	public CARDTYPE type;
	#endregion

	#region Core Stats
	public float castTime;
	public int cost;
	public GEMCOL gemColor;
	/// <summary>
	/// GetStat reads index 0 as attack, 1 as defence and 2 as durability; missing indexes read as 0
	/// for the ORI stats.
	/// </summary>
	public int[] values;
	public TARGET targetType;
	#endregion 

	#region images and sound
	public string imageId;
	public Texture imageTexture;
	public Texture minionTexture;
	public GameObject txtAtkPrefab;
	public GameObject txtDefPrefab;
	#endregion 

	#region Runtime computed instance variables
	public CardBase.CARDTAG[] cardTags;
	public AugmentStats augments;
	/// <summary>
	/// A value of -1 means the card has not been given a game id yet.
	/// </summary>
	protected int cardGameId = -1;
	protected int minionSizeMod;
	protected int userCardId = -1;
	protected int manaCostDiscount;
	protected int gemReduction;
	/// <summary>
	/// Public defaults of +5 and -5, editable per asset.
	/// </summary>
	public int elementAdvantage = 5;
	public int elementDisadvantage = -5;
	public int minionSize = 1;
	protected float atkSpdMod = 1f;
	/// <summary>
	/// oriCost and oriCastTime stay at -1 until the first augment snapshots the unaugmented values;
	/// oriCost below 0 is the test for "no snapshot yet".
	/// </summary>
	protected int oriCost = -1;
	protected float oriCastTime = -1f;
	#endregion

	#region Runtime transient
	protected int castPower;
	protected MagicSchoolPlayerController owner;
	protected MagicSchoolPlayerController realOwner;
	protected CardGOController currCardGO;
	protected CardBase.ELEMENT opponentEle;
	protected GlobalConsts.DelegateVoid onResolve;
	protected bool destroyed = false;

	// these are all status effects
	protected List<MinionStatusBase> statusList;
	/// <summary>
	/// Counts how many live statuses carry each effect, so two PANIC statuses give a count of 2 and
	/// HasStatus stays true until both are removed.
	/// </summary>
	protected Dictionary<EffectsData.EFFECT, int> statusDict;
	/// <summary>
	/// Holds at most one visual FX controller per effect, however many statuses share that effect.
	/// </summary>
	protected Dictionary<EffectsData.EFFECT, StatusFXBaseController> sfxDict;
	#endregion

	/// <summary>
	/// Per-card generator, null until InitializeRandom seeds it.
	/// </summary>
	public System.Random random { get; private set; }

	/// <summary>
	/// Each card type's audio registration delegate is created once and cached in a static field,
	/// so every call returns the same delegate instance; FREE and any other type get the do-nothing
	/// EmptyFunction.
	/// </summary>
	public static GlobalConsts.DelegateVoid GetRegisterAudioDelegate(CardBase.CARDTYPE cardType){
		switch(cardType){
		case CardBase.CARDTYPE.SPELL: 
			if(s_audioSpell == null){
				s_audioSpell = CardSpell.RegisterSpellsStdAudio;
			}
			return s_audioSpell;
			break;
		case CardBase.CARDTYPE.MINION: 
			if(s_audioMinion == null){
				s_audioMinion = CardMinion.RegisterMinionStdAudio;
			}
			return s_audioMinion;
			break;
		case CardBase.CARDTYPE.EQUIPMENT: 
			if(s_audioEq == null){
				s_audioEq = CardEquipment.RegisterEQAudio;
			}
			return s_audioEq;
			break;
		default:
			if(s_audioEmpty == null){
				s_audioEmpty = CardBase.EmptyFunction;
			}
			return s_audioEmpty;
			break;
		}
	}
	private static GlobalConsts.DelegateVoid s_audioSpell;
	private static GlobalConsts.DelegateVoid s_audioMinion;
	private static GlobalConsts.DelegateVoid s_audioEq;
	private static GlobalConsts.DelegateVoid s_audioEmpty;
	public static void EmptyFunction(){

	}

	#region sound string accessors
	public virtual string GetSoundPlay(){
		return string.Empty;
	}
	public virtual string GetSoundDestroyed(){
		return string.Empty;
	}
	public virtual string GetSoundAlt1(){
		return string.Empty;
	}
	public virtual string GetSoundAlt2(){
		return string.Empty;
	}
	public virtual string GetSoundGetHit(){
		return string.Empty;
	}
	#endregion

	/// <summary>
	/// Lowers the gem colour index by gemReduction and clamps it to 0..3: RED (2) with reduction 1
	/// gives BLUE, reduction 5 gives WHITE, and reduction -2 gives 4, clamped to PURPLE.
	/// </summary>
	public GEMCOL GetGemColor(){
		if(gemReduction == 0){
			return gemColor;
		}else{
			return (GEMCOL)Mathf.Min(3,Mathf.Max(0,(int)gemColor-gemReduction));
		}
	}

	/// <summary>
	/// With a DAMAGE augment the prefab's TextBouncer may supply an alternative text object;
	/// getBase or a missing prefab skips that lookup.
	/// </summary>
	public virtual GameObject GetAtkPrefab(bool getBase = false){
		if(txtAtkPrefab == null || getBase){
			return txtAtkPrefab;
		}
		if(!HasAugment(CardAugments.BOOST.DAMAGE)){
			return txtAtkPrefab;
		}
		TextBouncer tb = txtAtkPrefab.GetComponent<TextBouncer>();
		if(tb.altGO != null){
			return tb.altGO;
		}
		return txtAtkPrefab;
	}

	/// <summary>
	/// Same selection as GetAtkPrefab, keyed on the DEFENCE augment.
	/// </summary>
	public virtual GameObject GetDefPrefab(bool getBase = false){
		if(txtDefPrefab == null || getBase){
			return txtDefPrefab;
		}
		if(!HasAugment(CardAugments.BOOST.DEFENCE)){
			return txtDefPrefab;
		}
		TextBouncer tb = txtDefPrefab.GetComponent<TextBouncer>();
		if(tb.altGO != null){
			return tb.altGO;
		}
		return txtDefPrefab;
	}

	#region tag related functions
	/// <summary>
	/// An empty or null tag list matches every card; otherwise one matching tag is enough.
	/// </summary>
	public static bool HasTagOR(CardBase card, CARDTAG[] tags){
		if(tags == null || tags.Length == 0){
			return true;
		}
		for(int i = 0; i < tags.Length; i++){
			if(card.HasTag(tags[i])){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// An empty or null tag list matches every card; otherwise every tag must match.
	/// </summary>
	public static bool HasTagAND(CardBase card, CARDTAG[] tags){
		if(tags == null || tags.Length == 0){
			return true;
		}
		bool hasTag = true;
		for(int i = 0; i < tags.Length; i++){
			if(!card.HasTag(tags[i])){
				return false;
			}
		}
		return true;
	}
	#endregion

	/// <summary>
	/// Before any augment snapshot, oriCastTime is -1, so the current castTime is reported.
	/// </summary>
	public float GetOriCastTime(){
		if(oriCastTime <= 0f){
			return castTime;
		}else{
			return oriCastTime;
		}
	}

	#region augment functions
	/// <summary>
	/// A boost counts as present when its augment field is non-zero, whatever its sign.
	/// </summary>
	public bool HasAugment(CardAugments.BOOST boost){
		if(augments == null){
			return false;
		}
		switch(boost){
		case CardAugments.BOOST.MANA:
			return augments.mana != 0;
			break;
		case CardAugments.BOOST.GEM:
			return augments.gemMod != 0;
			break;
		case CardAugments.BOOST.DAMAGE:
			return augments.dmg != 0;
			break;
		case CardAugments.BOOST.DEFENCE:
			return augments.def != 0;
			break;
		case CardAugments.BOOST.DURABILITY:
			return augments.durability != 0;
			break;
		case CardAugments.BOOST.CASTTIME:
			return augments.castTime != 0;
			break;
		default:
			return false;
			break;
		}
	}

	public bool HasAugment(){
		if(augments == null){
			return false;
		}
		return augments.HaveBoost();
	}

	public void OnAtkTimerChange(){
		if(sfxDict != null){
			foreach(KeyValuePair<EffectsData.EFFECT, StatusFXBaseController> kvp in sfxDict){
				kvp.Value.SetAtkTimer();
			}
		}
	}

	public virtual void DoBuff(int atk, int def, bool affectDef = false){

	}

	public virtual void ClearAugments(){
		augments = null;
	}

	/// <summary>
	/// Adds every augment without recomputing, then recomputes once at the end, so a batch of N
	/// augments costs one stat update.
	/// </summary>
	public void AddAugments(AugmentData[] addAugmentData){
		if(addAugmentData == null){
			return;
		}
		for(int i = 0; i < addAugmentData.Length; i++){
			AddAugments(addAugmentData[i].GetAugmentObj(), false);
		}
		UpdateStatsWithAugment();
	}

	public void AddAugments(AugmentStats addAugmentData, bool updateStats = true){
		if(augments == null){
			augments = new AugmentStats();
		}
		// The snapshot is taken before the new augment is added, so the ori values are the card's
		// unaugmented stats.
		if(oriCost < 0){
			oriCost = cost;
			oriGem = gemColor;
			oriCastTime = castTime;
		}
		augments.AddStat(addAugmentData);
		if(updateStats){
			UpdateStatsWithAugment();
		}
	}
	#endregion

	/// <summary>
	/// Element tags and CHAMPION are derived from the card's data first and fall back to cardTags
	/// when they do not match; the type tags SPELL, EQUIPMENT, MINION, ARMOUR and WEAPON return
	/// straight from the switch, so cardTags cannot add them.
	/// </summary>
	public bool HasTag(CARDTAG tag){
		switch(tag){
		case CARDTAG.FURY:
			if(element == ELEMENT.FURY){
				return true;
			}
			break;
		case CARDTAG.JOY:
			if(element == ELEMENT.JOY){
				return true;
			}
			break;
		case CARDTAG.FEAR:
			if(element == ELEMENT.FEAR){
				return true;
			}
			break;
		case CARDTAG.CHAMPION:
			if(type == CARDTYPE.MINION && GetSubType() == (int)(CardMinion.SUBTYPE.CHAMPION)){
				return true;
			}
			break;
		case CARDTAG.SPELL:
			return type == CARDTYPE.SPELL;
			break;
		case CARDTAG.EQUIPMENT:
			return type == CARDTYPE.EQUIPMENT;
			break;
		case CARDTAG.MINION:
			return type == CARDTYPE.MINION;
			break;
		case CARDTAG.ARMOUR:
			return type == CARDTYPE.EQUIPMENT && GetSubType() == (int)CardEquipment.SUBTYPE.DEF;
			break;
		case CARDTAG.WEAPON:
			return type == CARDTYPE.EQUIPMENT && GetSubType() == (int)CardEquipment.SUBTYPE.ATK;
			break;
		}
		if(cardTags != null){
			for(int i = 0; i < cardTags.Length; i++){
				if(cardTags[i] == tag){
					return true;
				}
			}
		}
		return false;
	}

	#region member getters / setters
	public int GetManaCostDiscount(){
		return manaCostDiscount;
	}
	public void SetManaCostDiscount(int val){
		manaCostDiscount = val;
	}

	public int GetGemReduction(){
		return gemReduction;
	}
	public void SetGemReduction(int val){
		gemReduction = val;
	}

	public float GetAtkSpdMod(){
		return atkSpdMod;
	}
	public void SetAtkSpdMod(float val){
		// Non-positive multipliers are replaced by 0.1, so the modifier is always positive.
		if(val <= 0f){
			val = 0.1f;
		}
		atkSpdMod = val;
	}
	#endregion

	#region Status FX

	/// <summary>
	/// Returns false when a non-null controller already holds this effect, keeping a single FX per
	/// effect; on success the FX row is re-laid out unless doConsolidate is false.
	/// </summary>
	public bool AddStatusFX(EffectsData.EFFECT eft, StatusFXBaseController sfx, bool doConsolidate = true){
		if(sfx == null){
			return false;
		}
		if(sfxDict == null){
			sfxDict = new Dictionary<EffectsData.EFFECT, StatusFXBaseController>();
		}
		StatusFXBaseController testSfx;
		if(sfxDict.TryGetValue(eft, out testSfx)){ // if value already in dict
			if(testSfx != null){ // if status fx is not null, there is another effect
				return false;
			}
		}
		sfxDict.Add(eft, sfx);
		if(doConsolidate){
			ConsolidateSfxDict();
		}
		return true;
	}
	public bool RemoveStatusFX(EffectsData.EFFECT eft, bool doConsolidate = false){
		// this function should only be called during card destroy animations, OR
		// from the minion status base class, which will clear everything first
		if(sfxDict == null){
			return false;
		}

		StatusFXBaseController testSfx;
		if(!sfxDict.TryGetValue(eft, out testSfx)){
			return false;
		}

		// The controller is destroyed with false before its entry is removed, unlike the true
		// passed by RemoveAllStatus when skipAnim is set.
		testSfx.DestroyMe(false);

		sfxDict.Remove(eft);

		if(doConsolidate){
			ConsolidateSfxDict();
		}

		return true;
	}

	/// <summary>
	/// SPELLPROOF and CHARM controllers are laid out as their own group, numbered 0..specCount-1
	/// out of specCount, and all other effects as a second group out of stdCount. For example, with
	/// SPELLPROOF, PANIC and SPEEDY, SPELLPROOF gets slot 0 of 1 and the other two get slots 0 and
	/// 1 of 2.
	/// </summary>
	protected void ConsolidateSfxDict(){
		int cid = 0;
		int pid, jid, tid;
		pid = jid = tid = cid;

		int specCount = 0;
		if(sfxDict.ContainsKey(EffectsData.EFFECT.SPELLPROOF)){
			specCount++;
		}
		if(sfxDict.ContainsKey(EffectsData.EFFECT.CHARM)){
			specCount++;
		}
		int stdCount = sfxDict.Count-specCount;
		foreach(KeyValuePair<EffectsData.EFFECT, StatusFXBaseController> kvp in sfxDict){ 
			if(kvp.Value != null){
				if(kvp.Key == EffectsData.EFFECT.SPELLPROOF || kvp.Key == EffectsData.EFFECT.CHARM){
					kvp.Value.SetPos(pid++, specCount);
				}else{
					kvp.Value.SetPos(cid++, stdCount);
				}
			}
		}
	}

	/// <summary>
	/// Creates the FX dictionary on first use, so callers may query before any FX exist; a key
	/// whose controller is null counts as absent.
	/// </summary>
	public bool HasStatusFX(EffectsData.EFFECT eft){
		if(sfxDict == null){
			sfxDict = new Dictionary<EffectsData.EFFECT, StatusFXBaseController>();
		}
		if(sfxDict.ContainsKey(eft)){
			if(sfxDict[eft] != null){
				return true;
			}
		}

		return false;
	}
	#endregion

	public bool CheckHasStatusInTime(EffectsData.EFFECT effect, float time){
		// this function is called by minions / equipment during their resolve phase
		// check runtime active statuses to see if we have an active status that will last for more than the provided time
		if(statusList == null){
			return false;
		}
		// A negative time is clamped to 0, so any CASTED status with duration left at or above
		// zero passes.
		if(time < 0f){ // weird time
			time = 0f;
		}
		foreach(MinionStatusBase msb in statusList){
			if(msb.GetEffect() == effect){
				// Statuses that are not CASTED (EQ, INHERENT, AURA) have no timer, so they count
				// however long the asked-for time is.
				if(msb.GetDurType() != EffectsData.DURTYPE.CASTED){ // we are by default only checking for standard statuses
					return true;
				}else if(msb.GetDurTime() >= time){ // or the status lasts longer than the provided time
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// The answer comes from statusDict counts only; sfxDict is used just to optionally ping the
	/// visible FX, with pingType 0 choosing PingFXManual and any other value PingFX.
	/// </summary>
	public bool HasStatus(EffectsData.EFFECT effect, bool doPingEffect = false, int pingType = 0){
		int eftStatus = 0;
		if(statusDict != null){
			statusDict.TryGetValue(effect, out eftStatus);
		}
		if(sfxDict != null){
			if(doPingEffect){ // we are ok with scanning sfxDict even if statusDict is null
				StatusFXBaseController testSfx = null;
				if(sfxDict.TryGetValue(effect, out testSfx)){
					if(testSfx != null){
						if(pingType == 0){
							testSfx.PingFXManual();
						}else{
							testSfx.PingFX();
						}
					}
				}
			}
		}
		return eftStatus>0;
	}

	public void AddStatus(MinionStatusBase msb){
		
		// this function shold only be called by the MinionStatusBase msb when initializing on the type, in its constructor
		if(statusList == null){
			statusList = new List<MinionStatusBase>();
		}
		if(statusDict == null){
			statusDict = new Dictionary<EffectsData.EFFECT, int>();
		}
		if(sfxDict == null){
			sfxDict = new Dictionary<EffectsData.EFFECT, StatusFXBaseController>();
		}
		// The status is recorded and counted before ApplyToCard runs, so the card already reports
		// the effect while the status applies itself.
		statusList.Add(msb);
		int statusMax = 0;
		statusDict.TryGetValue(msb.GetEffect(), out statusMax);
		statusDict[msb.GetEffect()] = statusMax+1;

		msb.ApplyToCard(this);
		
	}

	public bool RemoveStatus(MinionStatusBase msb){
		// this function shold only be called by the MinionStatusBase msb when removing itself from the card
		if(statusList == null || !statusList.Contains(msb)){
			return false;
		}
		msb.RemoveFromCard();

		if(statusDict != null){
			int statusCount = 0;
			statusDict.TryGetValue(msb.GetEffect(), out statusCount);
			// The count is clamped at 0; when the last status with this effect goes, its FX is
			// removed and the remaining FX are re-laid out.
			statusDict[msb.GetEffect()] = Mathf.Max(0, statusCount-1);
			if(statusDict[msb.GetEffect()] == 0){
				RemoveStatusFX(msb.GetEffect(), true);
			}
		}

		return statusList.Remove(msb);
	}

	public virtual void RemoveAllStatus(bool includeEq = false, bool skipAnim = false){ // some times we want to keep EQ status (e.g. with living dead)
		if(statusList != null && statusList.Count > 0){
			// The loop runs over a copy, so it stays valid even if RemoveFromCard changes
			// statusList.
			MinionStatusBase[] asl = statusList.ToArray(); // shallow copy array first
			for(int i = 0; i < asl.Length; i++){
				if(asl[i] != null){
					asl[i].RemoveFromCard();
				}
			}
			statusList.Clear();
		}
		if(statusDict != null){
			// all ints in dict should be ==0 at this point, but we don't need them anymore
			statusDict.Clear(); 
		}
		// FX controllers are destroyed only when skipAnim is true.
		if(skipAnim && sfxDict != null && sfxDict.Count>0){
			foreach(KeyValuePair<EffectsData.EFFECT, StatusFXBaseController> kvp in sfxDict){
				kvp.Value.DestroyMe(true);
			}
		}
	}

	#region score card related

	// scoring a card consists of the function CardGOController.GetScore -> CardBase.GetScore -> GetStatusAggregate
	// the three functions have different variations for different types of cards
	// the function is used in AI planning, or as summaries at the end of the game
	// usually you only need to override GetStatusAggregate
	public virtual int GetStatusAggregate(bool dispellableOnly = false){
		// an aggregate of all status values, used to score power of card
		if(statusList == null || statusList.Count == 0){
			return 0;
		}
		int statusSaggregate = 0;
		for(int i = 0; i < statusList.Count; i++){
			if(!dispellableOnly){
				statusSaggregate += statusList[i].GetAggregateScore(true);
			}else if(statusList[i].GetDurType() != EffectsData.DURTYPE.INHERENT){
				statusSaggregate += statusList[i].GetAggregateScore(true);
			}
		}
		return statusSaggregate;
	}
	#endregion

	public virtual CotSStackToken AddToTokenStack(CotSTargetable target){
		return CotSStack.S_AddToken(this, target);
	}

	public virtual void RegisterNeededAssets(){

	}

	#region Various Getters Setters
	public int GetUserCardId(){
		return userCardId;
	}
	public void SetUserCardId(int val){
		userCardId = val;
	}
	/// <summary>
	/// The id is assigned before the card is registered with CotSGameState, so the registered card
	/// already carries its game id.
	/// </summary>
	public void SetCardGameId(int val){
		cardGameId = val;
		CotSGameState.S_AddCardDict(this);
	}
	
	public int GetCardGameId(){
		return cardGameId;
	}
	#endregion

	#region Casting Functions
	public virtual void DoCastCardEffect(CardBase castTarget, CotSGameAnimManager.AnimClass castAC){

	}
	public virtual bool CastCardMoveToAva(){
		return false;
	}

	public virtual bool IsPlayerCard(){
		return false;
	}

	public virtual bool CanTargetImmune(){
		return true;
	}
	#endregion

	#region targetting card
	public virtual bool CanCastOnMinionPos(){
		return false;
	}
	public int AddMinionSizeMod(int val){
		minionSizeMod += val;
		return minionSizeMod;
	}
	public int GetMinionSizeForPos(){
		return 1;
	}
	/// <summary>
	/// The base size plus any temporary modifier: a size-1 minion after AddMinionSizeMod(1) reports
	/// 2.
	/// </summary>
	public int GetMinionSize(){
		return minionSize + minionSizeMod;
	}
	#endregion

	#region text builder helpers
	public virtual CardBase.EffectsData[] GetAddEffects(){
		return null;
	}
	public virtual int GetTargetNumEnum(){
		return 0;
	}
	#endregion
	public virtual UnityEngine.Texture GetMinionTexture(){
		if(minionTexture == null){
			return imageTexture;
		}else{
			return minionTexture;
		}
	}
	#region virtual Functions to check and move cards through the list
	public virtual bool CanCast(){
		// Base rule: the card can cast once its accumulated cast power reaches its cost.
		return castPower >= cost;
	}
	public virtual int GetSubType(){
		return 0;
	}
	public int GetCastPower(){
		return castPower;
	}

	public TARGET GetTargetType(){
		return targetType;
	}
	public CARDTYPE GetCardType(){
		return type;
	}
	public virtual string GetCastingCostStr(){
		// COSTLEFT is already at least 0, so this always shows a non-negative number.
		return Mathf.Max(0, GetStat(STAT.COSTLEFT)).ToString();
	}
	public virtual string GetATKStr(){
		return GetStat(STAT.ATKTOTAL).ToString();
	}
	public virtual string GetDEFStr(){
		return GetStat(STAT.DEFTOTAL).ToString();
	}
	public virtual void DoneCast(){

	}
	#endregion
	
	#region virtual functions to override
	
	
	
	public virtual bool CheckCardIntegrity(bool doDestroy = true){
		return true;
	}
	
	public CardGOController GetCardGO(){
		return currCardGO;
	}
	public virtual int[] GetValues(){
		return values;
	}
	public virtual CardBase.STAT GetStatToAdd(){
		// Ties go to ATK: a 2/2 card returns ATK.
		if(GetStat(CardBase.STAT.ATK) >= GetStat(CardBase.STAT.DEF)){
			return CardBase.STAT.ATK;
		}else{
			return CardBase.STAT.DEF;
		}
	}
	/// <summary>
	/// With values {3,5}, cost 4, castPower 6 and discount 1: ATKTOTAL 3, DEFTOTAL 5, AGGREGATEBASE
	/// 8, COSTLEFT max(0,4-6-1)=0, ADDPOWER 2, HIGHESTSTAT 5. Stats with no case here, such as
	/// DEFMAX, return 0 unless a subclass overrides this method.
	/// </summary>
	public virtual int GetStat(CardBase.STAT type){
		switch(type){
		case STAT.ATK:
		case STAT.ATKTOTAL:
			if(values.Length > 0){
				return values[0];
			}
			break;
		case STAT.DEF:
		case STAT.DEFTOTAL:
			if(values.Length > 1){
				return values[1];
			}
			break;
		case STAT.AGGREGATEBASE:
		case STAT.AGGREGATECURR:
			return GetStat(STAT.ATK)+GetStat(STAT.DEF);
			break;
		case STAT.COST:
			return cost;
			break;
		case STAT.COSTLEFT:
			return Mathf.Max(0, cost-castPower-manaCostDiscount);
			break;
		case STAT.ADDPOWER:
			return Mathf.Max(0, castPower-cost);
			break;
		case STAT.HIGHESTSTAT:
			if(values.Length > 1 && values[1] >= values[0]){
				return values[1];
			}else{
				return values[0];
			}
		case STAT.DEFDEFICIT:
			// DEFMAX has no case in this base version and yields 0, so here the deficit is the
			// negative of DEFTOTAL unless a subclass supplies DEFMAX.
			return GetStat(STAT.DEFMAX) - GetStat(STAT.DEFTOTAL);
		case STAT.ORICOST:
			// oriCost at or below 0 means no augment snapshot exists, so the live cost is the
			// original.
			if(oriCost <= 0){
				return cost;
			}else{
				return oriCost;
			}
		case STAT.ORIGEM:
			if(oriGem <= 0){
				return (int)gemColor;
			}else{
				return (int)oriGem;
			}
		case STAT.ORIATK:
			if(values.Length >= 1){
				return values[0];
			}else{
				return 0;
			}
		case STAT.ORIDEF:
			if(values.Length >= 2){
				return values[1];
			}else{
				return 0;
			}
		case STAT.ORIDURABILITY:
			if(values.Length >= 3){
				return values[2];
			}else{
				return 0;
			}
		}
		return 0;
	}
	
	public virtual void DiscardMe(bool hasEvents = false){
		// this function should only get called when the card is destroyed or moved into the graveyard (prev: on the card when gui animation get to card)
		// reset unit statuses and discard them gracefully if needed
		RemoveAllStatus(true);
		if(currCardGO != null){
			currCardGO.DiscardMe(hasEvents);
		}
		currCardGO = null;
	}

	public virtual int Damage(int val){
		// just a basic damage,
		// the card will handle its own destruction / hp update
		// returns the amount of damage taken
		return 0;
	}
	public virtual int Heal(int val){
		
		return 0;
	}
	public virtual void DestroyMe(){
		// this function is called when the card is destroyed in the DESTROY phase, just before the card is discarded
		// this function should only be called by player himself!!
		// in many cases you want to override this function (e.g. minions killing champions and trigger their flag)
		if(destroyed){
			return;
		}
		destroyed = true;
		DiscardMe();
	}

	// optional overrides
	public virtual void SetOpponentElement(CardBase.ELEMENT ele){
		opponentEle = ele;
	}


	public virtual void SetCardGO(CardGOController go){
		currCardGO = go;
	}
	
	/// <summary>
	/// realOwner keeps the first owner ever set, while owner follows every later change.
	/// </summary>
	public virtual void SetOwner(MagicSchoolPlayerController val){
		owner = val;
		if(realOwner == null){
			realOwner = val;
		}
	}

	public MagicSchoolPlayerController GetRealOwner(){
		return realOwner;
	}

	public MagicSchoolPlayerController GetOwner(){
		return owner;
	}
	
	public virtual void SetDoneResolveDel(GlobalConsts.DelegateVoid del){
		onResolve = del;
	}

	public virtual void OnStartResolvePhase(){
		
	}

	public virtual bool CheckStillValidResolve(){
		return true;
	}

	public virtual void Reset(){
		// this function is to clear all transient buffs to a card that were applied by other cards (e.g. a 1/1 card given 1 atk is now 2/1, but should not be stuck like that forever)
		// this function is called when a card is discarded
		destroyed = false;
		castPower = 0;
		onResolve = null;
		currCardGO = null;
		minionSizeMod = 0;
		manaCostDiscount = 0;
		atkSpdMod = 1f;
		// we should not remove temp stats! e.g. civilian resolved discard, die from ally boost ally second time, and boost would be gone
	}
	#endregion
	#region overriden functions for each card type
	
	public virtual CotSGameAnimManager.AnimClass DoCardEffectAnim(CardBase eftSource, CardBase target, int targetPos = -1, bool first = true, CotSGameAnimManager.AnimClass castAC = null, string str = "", int valInt = 0, float flags = 0f){
		return null;
	}
	
	
	#region inline attacking sequence
	public virtual bool CanCounterAtk(CardBase atkedFrom){
		return false;
	}
	public virtual CotSAction.SubActions TryDoCounterAtkAction(CardBase atkedFrom){
		return default(CotSAction.SubActions);
	}
	/// <summary>
	/// Builds a COUNTERATK animation and chains it after castAC when given; minions use their alt-1
	/// sound for it.
	/// </summary>
	public CotSGameAnimManager.AnimClass DoCounterAtkAnim(CardBase target, CotSGameAnimManager.AnimClass castAC = null, string str = "", int valInt = 0, float flags = 0f){ // assumes caller is minion, will contain bump animation
		CotSGameAnimManager.AnimClass aclass = null;
		aclass = CotSGameAnimManager.S_CardEffectAnim(this, target, null, CotSGameAnimManager.AnimClass.ANIMTYPE.COUNTERATK, str, valInt, null, string.Empty, flags);
		if(type == CARDTYPE.MINION){
			aclass.activeSound = GetSoundAlt1();
		}
		if(castAC != null){
			CotSGameAnimManager.AddNextAnimClass(castAC, aclass);
		}
		return aclass;
	}
	#endregion
	
	public virtual CotSAction TryDoCardAction(CardBase[] targetCards, int[] targetPos){
		if(Debug.isDebugBuild){
			Debug.LogError("TryDoCardAction in CardBase! Should not be here");
		}
		return default(CotSAction);
	}
	
	
	#endregion
	
	
	/// <summary>
	/// OPP_* target types accept only a player other than the owner, OWN_* types only the owner,
	/// and every other type accepts anyone.
	/// </summary>
	public bool CheckValidTargetOwner(MagicSchoolPlayerController mspc){
		switch(targetType){
		case TARGET.OPP_MINION:
		case TARGET.OPP_PLAYER:
		case TARGET.OPP_CARDS:
			if(mspc != owner){
				return true;
			}
			break;
		case TARGET.OWN_MINION:
		case TARGET.OWN_PLAYER:
		case TARGET.OWN_CARDS:
			if(mspc == owner){
				return true;
			}
			break;
		default:
			return true;
		}
		return false;
	}
	
	public virtual bool CheckValidTarget(CardBase targetCard, bool doEffectPing = false){
		if(targetCard == null){
			return false;
		}
		
		// A target with no owner counts as a test card and passes every ownership check below.
		bool isTestCard = targetCard.owner == null;
		
		// Spellproof is checked before everything else, so a spell that cannot target immune
		// minions is refused even when its target type is ALL_CARDS.
		if(targetCard.type == CARDTYPE.MINION && type == CARDTYPE.SPELL && !CanTargetImmune() &&
		   ((CardMinion)targetCard).HasStatus(EffectsData.EFFECT.SPELLPROOF, doEffectPing)){
			return false;
		}
		
		if(targetType == TARGET.ALL_CARDS){
			return true;
		}else if(type == CARDTYPE.SPELL && targetCard.type == CARDTYPE.SPELL){ // spell vs spell
			return true;
		}else{
			switch(targetType){
			case TARGET.STACK:
				if(!targetCard.IsPlayerCard()){
					return true;
				}
				break;
			case TARGET.PLAYERS:
				if(targetCard.IsPlayerCard()){
					return true;
				}
				break;
			case TARGET.OWN_PLAYER:
				if(targetCard.IsPlayerCard()){
					if(targetCard.owner == owner || isTestCard){
						return true;
					}
				}
				break;
			case TARGET.OPP_PLAYER:
				if(targetCard.IsPlayerCard()){
					if(targetCard.owner != owner || isTestCard){
						return true;
					}
				}
				break;
			case TARGET.MINIONS:
				if(!targetCard.IsPlayerCard() && (targetCard.type == CARDTYPE.MINION)){
					return true;
				}
				break;
			case TARGET.OWN_MINION:
				if(!targetCard.IsPlayerCard() && (targetCard.type == CARDTYPE.MINION)){
					if(targetCard.owner == owner || isTestCard){
						return true;
					}
				}
				break;
			case TARGET.OPP_MINION:
				if(!targetCard.IsPlayerCard() && (targetCard.type == CARDTYPE.MINION)){
					if(targetCard.owner != owner || isTestCard){
						return true;
					}
				}
				break;
			case TARGET.OWN_CARDS:
				if(targetCard.owner == owner || isTestCard){
					return true;
				}
				break;
			case TARGET.OPP_CARDS:
				if(targetCard.owner != owner || isTestCard){
					return true;
				}
				break;
			}
		}
		return false;
	}
	
	public bool CheckValidTarget(CardGOController tc){
		if(tc == null){
			return false;
		}
		// Unlike the CardBase overload, ALL_CARDS returns before the spellproof check here, and
		// the spellproof test applies to any target card, not just minions.
		if(!tc.IsOnBoard()){ // we can only cast on cards that are on board (but not moving), this function is called in TargetterFSM
			return false;
		}
		if(targetType == TARGET.ALL_CARDS){
			return true;
		}
		bool isTestCard = tc.owner == null;
		if(type == CARDTYPE.SPELL && tc.HasStatus(EffectsData.EFFECT.SPELLPROOF)){
			return false;
		}
		switch(targetType){
		case TARGET.PLAYERS:
			if(tc.IsPlayerCard()){
				return true;
			}
			break;
		case TARGET.OWN_PLAYER:
			if(tc.IsPlayerCard()){
				if(tc.owner == owner || isTestCard){
					return true;
				}
			}
			break;
		case TARGET.OPP_PLAYER:
			if(tc.IsPlayerCard()){
				if(tc.owner != owner || isTestCard){
					return true;
				}
			}
			break;
		case TARGET.MINIONS:
		case TARGET.OWN_MINION:
		case TARGET.OPP_MINION:
		// Minion and other card target types are handed to the CardBase overload, which repeats
		// the spellproof and ownership rules on the underlying card.
		default:
			return CheckValidTarget(tc.GetCard());
			break;
		}
		return false;
	}
	
	public virtual bool SetCastPower(int val){
		castPower = val;
		return true;
	}
	
	/// <summary>
	/// Fixed priority values: random seed -10, player cast choice 0, minion attack 10, player
	/// attack 15, end turn 999; only their relative order is fixed here.
	/// </summary>
	public static int GetPriorityRandSeed(){
		return -10;
	}
	
	public static int GetPriorityPlayerChooseCast(){
		return 0; 
	}
	
	public static int GetPriorityMinionAtk(){
		return 10; 
	}

	public static int GetPriorityPlayerAtk(){
		return 15; 
	}
	
	public static int GetPriorityEndTurn(){
		return 999;
	}
	
	public static int GetPriorityCast(CardMinion.SUBTYPE subtype){
		switch(subtype){
		case CardMinion.SUBTYPE.MINION	: return 1;
		case CardMinion.SUBTYPE.SHIELD	: return 1;
		}
		return 1;
	}
	
	public static int GetPriorityCast(CardSpell.SUBTYPE subtype){ 
		switch(subtype){
		case CardSpell.SUBTYPE.AOE		: return 1;
		case CardSpell.SUBTYPE.BUFF		: return 1;
		// DETONATE spells get 5; every other listed or unlisted subtype gets 1.
		case CardSpell.SUBTYPE.DETONATE	: return 5;
		case CardSpell.SUBTYPE.HEAL		: return 1;
		}
		return 1;
	}
	
	public static string GetEqSubtype(CardEquipment.SUBTYPE subtype){
		switch(subtype){
		case CardEquipment.SUBTYPE.ATK	: return "Weapon";
		case CardEquipment.SUBTYPE.DEF	: return "Armor";
		}
		return string.Empty;
	}

	public static string GetTypeDesc(CARDTYPE val){
		switch(val){
		case CARDTYPE.EQUIPMENT:
			return "Weapons & Armor";
			break;
		case CARDTYPE.MINION:
			return "Creature";
			break;
		case CARDTYPE.SPELL:
			return "Spell";
			break;
		}
		return string.Empty;
	}

	public static string GetEleDesc(ELEMENT val){
		switch(val){
		case ELEMENT.NEUTRAL:
			return "Neutral";
			break;
		case ELEMENT.JOY:
			return "Joy";
			break;
		case ELEMENT.FURY:
			return "Fury";
			break;
		case ELEMENT.FEAR:
			return "Fear";
			break;
		}
		return string.Empty;
	}

	public static string GetRarityDesc(RARITY val){
		switch(val){
		case RARITY.COMMON:
			return "Common";
			break;
		case RARITY.UNUSUAL:
			return "Unusual";
			break;
		case RARITY.ARCANE:
			return "Arcane";
			break;
		case RARITY.FORBIDDEN:
			return "Forbidden";
			break;
		}
		return string.Empty;
	}

	public static bool CheckCanCast(CardBase card, float mana, float hrv){
		// Mana is floored before the check, so 2.9 mana counts as 2.
		return CheckCanCast(card, Mathf.FloorToInt(mana), hrv);
	}

	/// <summary>
	/// A card passes when its remaining cost fits the mana and hrv reaches its gem's threshold:
	/// cost 5, castPower 2 and discount 1 leave 2, so 2 mana is enough when the gem allows it.
	/// </summary>
	public static bool CheckCanCast(CardBase card, int mana, float hrv){
		if(card == null){
			return false;
		}
		if(card.GetStat(STAT.COSTLEFT) > mana){
			return false;
		}
		return CheckValidGemColor(card.GetGemColor(), hrv);
	}

	/// <summary>
	/// A new array is returned on each call; thresholds split hrv into WHITE below 0.2, BLUE below
	/// 0.3, RED below 0.6 and PURPLE from 0.6 up.
	/// </summary>
	public static float[] GetGemThresholds(){
		return new float[]{0.2f,0.3f,0.6f};
	}

	public static GEMCOL GetGemCol(float hrv){
		float[] thres = GetGemThresholds();
		// For example, hrv 0.25 is not below 0.2 but is below 0.3, so it gives BLUE.
		if(hrv < thres[0]){
			return GEMCOL.WHITE;
		}else if(hrv < thres[1]){
			return GEMCOL.BLUE;
		}else if(hrv < thres[2]){
			return GEMCOL.RED;
		}else{
			return GEMCOL.PURPLE;
		}
	}

	/// <summary>
	/// The limits here repeat the values in GetGemThresholds, so changing one means changing both;
	/// WHITE needs no hrv at all, and a RED card with hrv 0.45 passes while PURPLE would need 0.6.
	/// </summary>
	public static bool CheckValidGemColor(CardBase.GEMCOL gemCol, float hrv){
		switch(gemCol){
		case GEMCOL.BLUE:
			if(hrv < 0.2f){
				return false;
			}
			break;
		case GEMCOL.RED:
			if(hrv < 0.3f){
				return false;
			}
			break;
		case GEMCOL.PURPLE:
			if(hrv < 0.6f){
				return false;
			}
			break;
		}
		return true;
	}
	#region augments

	protected GEMCOL oriGem;
	/// <summary>
	/// Every run starts from the snapshot, so calling it repeatedly does not stack augments; with
	/// no augments it restores the originals. For example, oriCost 3 with a mana augment of -5
	/// gives max(1,-2)=1, so cost never drops below 1, and cast time never drops below 0.1.
	/// </summary>
	public virtual void UpdateStatsWithAugment(){
		if(oriCost < 0){
			oriCost = cost;
			oriGem = gemColor;
			oriCastTime = castTime;
		}
		if(augments == null){
			cost = oriCost;
			gemColor = oriGem;
			castTime = oriCastTime;
			return;
		}
		if(augments.gemMod != 0){
			// The gem augment shifts the colour index and is clamped to WHITE..PURPLE: PURPLE (3)
			// plus 2 stays PURPLE.
			int colInt = (int)oriGem + augments.GetStat(CardAugments.BOOST.GEM);
			colInt = Mathf.Min(3, Mathf.Max(0, colInt));
			gemColor = (GEMCOL)(colInt);
		}
		if(augments.mana != 0){
			cost = Mathf.Max(1, oriCost + augments.GetStat(CardAugments.BOOST.MANA));
		}
		if(augments.castTime != 0){
			castTime = Mathf.Max(0.1f, oriCastTime + augments.GetStat(CardAugments.BOOST.CASTTIME));
		}
	}
	#endregion
	#region random functions
	/// <summary>
	/// The same seed gives the same sequence, so a card's random choices repeat when it is seeded
	/// identically.
	/// </summary>
	public void InitializeRandom(int randomSeed){
		random = new System.Random(randomSeed);
	}
	#endregion
}
