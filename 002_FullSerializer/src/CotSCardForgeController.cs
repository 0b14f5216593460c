/*
 * Runs a single-player card forge scene: the player drags one card from the active deck into a
 * slot, taps go, and a charging process earns mana that buys stat boosts for that card. Control
 * moves through the STATE values from CARDSELECT to TOCHARGING, CHARGING, SHOWBOOSTGLOWS,
 * DISPLAYING and FINISHED. Touch callbacks, animation end callbacks, the charging controller and a
 * per-frame updateDelegate timer drive each step. Each mana milestone reached adds the current
 * boost to currAugments and prices the next one. When charging ends, the augments are applied to
 * the card, stored in player data and sent to the server, then shown stat by stat and paged
 * through on taps. The main menu loads once both the finishing animation has ended and the server
 * save has reported success.
 */
using UnityEngine;
using System.Collections.Generic;

using TouchScript.Gestures.TransformGestures;

public class CotSCardForgeController : MonoBehaviour{
	////////////////////////////////////
	/// Public exposed vars.
	////////////////////////////////////
	public CotSCardForgeChargingController chargingController;
	public AnimEventController mainAnim;
	public AnimEventController rewardsAnim;
	public AnimEventController cardRewardAnim;
	public AnimEventController slotGlow;
	public AnimEventController boostGlowAtk;
	public AnimEventController boostGlowDef;
	public AnimEventController boostGlowCost;
	public GameObject cardPrefab;
	public Transform[] cardDeckPos;
	public Transform selectedCardTrans;
	public TextBouncer[] boostTexts;
	public TextBouncer[] boostTexts2;
	public CotSDeckHitboxSensor deckBuilderHitboxer;
	public CotSDeckHitbox cardSlotHitbox;
	public GlowController cardSlotGlow;
	public TouchscriptButton goButton;
	public Material[] portraitMats;
	public MeshRenderer portraitMesh;

	public SoundObject soundPlaceCard;
	public SoundObject soundGo;
	public SoundObject soundBoosts;

	////////////////////////////////////
	/// protected vars.
	////////////////////////////////////
	public enum STATE{READY=0,STARTING,CARDSELECT,TOCHARGING,CHARGING,SHOWBOOSTGLOWS,DISPLAYING,FINISHED}
	/// <summary>
	/// Gates nearly every callback below; most handlers return at once unless the scene is in the
	/// state they belong to.
	/// </summary>
	protected STATE currState;
	protected CotSUICard currCard;
	protected LerpToPos currCardPosLerper;
	protected CotSUICard slottedCard;
	protected Vector3 currDragPos = Vector3.zero;
	/// <summary>
	/// Set from the slotted card's user card id when a card is dropped into the slot; -1 until
	/// then.
	/// </summary>
	protected int selectedCardUcId = -1;
	protected List<CardBase> activeDeck;
	protected List<CotSUICard> currDeckCGO;
	/// <summary>
	/// True while the drag sensor overlaps the card slot; read on release to decide between
	/// slotting the card and bouncing it back.
	/// </summary>
	protected bool slotHit;

	/// <summary>
	/// Per-frame hook run by Update; set to UpdateWaitShowBoostGlow while a countdown is pending
	/// and cleared when it fires.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateDelegate;
	protected CardAugments currAugments;
	protected CardAugments.BOOST currBoost;
	protected int currBoostCost;
	/// <summary>
	/// Holds the boost strings of the page being shown, one per text slot; an empty entry means
	/// that slot is hidden by OnDispNext.
	/// </summary>
	protected string[] augDispStr;
	/// <summary>
	/// Cursor into the BOOST enum values that walks past zero stats while filling display pages;
	/// once it reaches GetBoostsNum() there is nothing left to show.
	/// </summary>
	protected int currAugDisp;
	/// <summary>
	/// savingToServer and doneScene form a handshake: whichever of the save success and the
	/// finishing animation end comes second loads the main menu.
	/// </summary>
	protected bool savingToServer;
	protected bool doneScene;
	protected AugmentStats savingAugStat;
	/// <summary>
	/// Queue of stat groups (damage, defence, mana) whose glow animations still have to play, front
	/// first.
	/// </summary>
	protected List<CardAugments.BOOST> boostedList;
	protected float timer;

	////////////////////////////////////
	/// Get set.
	////////////////////////////////////
	public STATE GetCurrState(){return currState;}
	
	////////////////////////////////////
	/// use unity stuff.
	////////////////////////////////////
	void OnDestroy(){
		TrialManagerAnalyticsInterface.CardForgeExit();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}
    void Awake()
    {
        // Keeps the screen awake while the forge is charging or idle in the scene; OnDestroy
        // restores the system setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep; //if we're done awhile, let's persist in the scene a bit. othertimes we'll be recharging and not touched.
    }
	void Start(){
        ConnectionManager.Disconnect();
        ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;
		TrialManagerAnalyticsInterface.CardForgeEnter();

		// augDispStr is sized to boostTexts, so boostTexts2 must not have more entries than
		// boostTexts, or OnTapThroughDisplay writes past its end.
		if(boostTexts != null){
			augDispStr = new string[boostTexts.Length];
		}else{
			augDispStr = new string[]{string.Empty,string.Empty,string.Empty};
		}

		activeDeck = new List<CardBase>();
		currDeckCGO = new List<CotSUICard>();
		InitCurrDeck();

		currState = STATE.CARDSELECT;
		cardSlotHitbox.onEnterDelegate += OnDeckBuilderHitboxEnter;
		cardSlotHitbox.onExitDelegate += OnDeckBuilderHitboxExit;
		if(goButton != null){ goButton.AddOnTap(TryStartForge);}
		if(mainAnim != null){
			mainAnim.AddOnEndCB(OnStartCharge);
		}
		if(chargingController != null){
			chargingController.AddOnDoneCharge(OnDoneCharge);
		}
		// Background presses only act in the DISPLAYING state, where they advance to the next page
		// of boosts.
		PlayerTouchController.GetPTC().AddPressDelegate(OnTapBackground);

		if(portraitMesh != null){
			int id = PlayerMetaData.GetCurrAvatarId();
			// Avatar id 0 and ids outside portraitMats leave the portrait as it is; otherwise the
			// texture goes into the mesh's second material slot.
			if(id > 0 && portraitMats.Length > id){
				portraitMesh.materials[1].mainTexture = portraitMats[id].mainTexture;
			}
		}

		// Boost glow animations report events to OnDispAug, and the card reward animation ending
		// copies the stored page into boostTexts.
		cardRewardAnim.AddOnEndCB(OnDispNext);
		boostGlowAtk.AddOnEndCB(OnDispAug);
		boostGlowDef.AddOnEndCB(OnDispAug);
		boostGlowCost.AddOnEndCB(OnDispAug);
	}

	void Update(){
		if(updateDelegate != null){
			updateDelegate();
		}
		// Escape opens the stop window while charging and leaves to the main menu while choosing a
		// card; it does nothing when chargingController is missing.
		if(Input.GetKey(KeyCode.Escape) && chargingController != null){
			if(currState == STATE.CHARGING){
				chargingController.OpenStopWindow();
			}else if(currState == STATE.CARDSELECT){
				SceneLoader.LoadScene("MainMenu",true,0f);
			}
		}
	}

	////////////////////////////////////
	/// Base funcitons
	////////////////////////////////////
	protected void UpdateWaitShowBoostGlow(){
		timer -= Time.deltaTime;
		if(timer > 0){ return;}
		updateDelegate = null;
		if(currState == STATE.CHARGING){
			currState = STATE.SHOWBOOSTGLOWS;
			if(boostedList.Count > 0){
				DoBoostGlowTriggerStart(boostedList[0]);
				return;
			}
		}
		Debug.Log("UpdateWaitShowBoostGlow "+currState);
		// Keeps a second expiry from replaying the rewards animation once display has begun.
		if(currState == STATE.DISPLAYING){return;}
		//show rewards.
		currState = STATE.DISPLAYING;
		if(rewardsAnim != null){
			rewardsAnim.TriggerStart();
		}
		// With no mana spent there are no boosts, so the display is tapped through at once instead
		// of waiting for the player.
		if(currAugments.totalCost == 0){
			OnTapBackground();
		}
	}

	////////////////////////////////////
	/// Support funcitons
	////////////////////////////////////
	protected void OnTapBackground(){
		if(currState != STATE.DISPLAYING){return;}
		OnTapThroughDisplay();
	}
	protected void OnTapCard(CotSUICard card){
		OnTapBackground();
	}

	/// <summary>
	/// End callback of mainAnim, which plays twice: after go it starts charging, and after FINISHED
	/// it leaves the scene, or only sets doneScene if the save is still pending.
	/// </summary>
	protected void OnStartCharge(int param){
		switch(currState){
		case STATE.TOCHARGING:
			currState = STATE.CHARGING;
			if(chargingController != null){
				chargingController.StartChargeProcess();
				if(chargingController.accumulator != null){
					chargingController.accumulator.SetManaMilestoneReachedDel(OnChargeManaReached);
					// Prices the first boost so the accumulator has a milestone to reach.
					DoNextAugCalculation();
				}
			}
			break;
		case STATE.FINISHED:
			if(!savingToServer){
				SceneLoader.LoadScene("MainMenu",true,0f);
			}
			doneScene = true;
			break;
		}
	}

	/// <summary>
	/// Go button handler; needs the CARDSELECT state and a slotted card, then hands the card to a
	/// follower on selectedCardTrans and waits for mainAnim to end.
	/// </summary>
	protected void TryStartForge(){
		if(currState != STATE.CARDSELECT){ return;}
		if(slottedCard == null){ return;}
		if(mainAnim != null){
			mainAnim.TriggerStart();
		}
		TargetFollower tf = slottedCard.GetComponent<TargetFollower>();
		if(tf != null){
			tf.target = selectedCardTrans.gameObject;
			tf.StartFollowing();
			slottedCard.transform.SetParent(selectedCardTrans);
		}
		if(currCardPosLerper != null){
			currCardPosLerper.StopLerp();
		}
		currCard = null;
		currCardPosLerper = null;
		currState = STATE.TOCHARGING;
		// Fresh augments for this forge run, tied to the card and the user's copy of it.
		currAugments = new CardAugments();
		currAugments.cardId = slottedCard.GetCard().cardId;
		currAugments.userCardId = slottedCard.GetCard().GetUserCardId();
		CardBase cBase = slottedCard.GetCard();
		// Only minion and equipment cards get timeAtkSpd set.
		currAugments.timeAtkSpd = cBase.type == CardBase.CARDTYPE.MINION || cBase.type == CardBase.CARDTYPE.EQUIPMENT;
		SoundManager.PlayAudio(soundGo,false);
	}

	/// <summary>
	/// Charging has ended: the new augments replace any old ones on the card, the first page of
	/// boost texts is filled, the data is saved and a 3 s wait leads into the glow sequence.
	/// </summary>
	protected void OnDoneCharge(){
		if(currState != STATE.CHARGING){return;}
		mainAnim.TriggerStart();
		if(cardRewardAnim != null){
			cardRewardAnim.TriggerStr("Start2");
		}
		CardBase card = slottedCard.GetCard();
		card.ClearAugments();
		card.AddAugments(new AugmentStats(currAugments),true);
		if(currAugments != null){
			currAugDisp = 0;
			currAugDisp = 0;
			// Skips leading boost kinds whose stat is zero so the first text slot shows the first
			// real boost.
			while(currAugDisp < CardAugments.GetBoostsNum()){
				if(currAugments.GetStat((CardAugments.BOOST)currAugDisp) != 0){ break;}
				currAugDisp++;
			}
			// Fills each slot with the next nonzero boost. For example, with three slots and
			// nonzero stats only at indices 1 and 4, the slots show 1 and 4 and the third is
			// hidden; the cursor ends past the last index checked, where the next page starts.
			for(int i=0;i<boostTexts.Length;i++){
				while(currAugDisp < CardAugments.GetBoostsNum()){
					if(currAugments.GetStat((CardAugments.BOOST)currAugDisp) != 0){ break;}
					currAugDisp++;
				}
				if(currAugDisp < CardAugments.GetBoostsNum()){
					string s = currAugments.GetStatBoostString((CardAugments.BOOST)currAugDisp);
					boostTexts[i].text = s;
					augDispStr[i] = s;
				}else{
					boostTexts[i].gameObject.SetActive(false);
					augDispStr[i] = string.Empty;
				}
				currAugDisp++;
			}
		}
		SaveAugmentStuff();
		if(boostedList==null){
			boostedList = new List<CardAugments.BOOST>();
		}
		// Defence covers def or durability, and mana covers mana or gemMod; each group queues one
		// glow.
		if(currAugments.dmg != 0){ boostedList.Add(CardAugments.BOOST.DAMAGE); }
		if(currAugments.def != 0 || currAugments.durability != 0){ boostedList.Add(CardAugments.BOOST.DEFENCE);} 
		if(currAugments.gemMod != 0 || currAugments.mana != 0){ boostedList.Add(CardAugments.BOOST.MANA);} 
		timer = 3;
		updateDelegate = UpdateWaitShowBoostGlow;

		// Puts the card's stat displays back to their original values so the glows can animate the
		// change to the boosted ones.
		BoostGlowTriggerReset();

		// Stops the graph vibration.
		CotSHeartbeatGraph.SetGraphVibrate(false);
	}

	/// <summary>
	/// Boost whose glow has just started, taken from the queue front; CASTTIME is only the value
	/// before any glow runs.
	/// </summary>
	protected CardAugments.BOOST currBoostShown = CardAugments.BOOST.CASTTIME;
	/// <summary>
	/// Glow animation event handler: param 0 dequeues the shown boost and starts the next glow, and
	/// param 1 swaps the card's stat display to the boosted one. Each event restarts the 2 s wait,
	/// so the move to DISPLAYING comes 2 s after the last event.
	/// </summary>
	protected void OnDispAug(int param){
		if(param == 0){
			currBoostShown = boostedList[0];
			boostedList.RemoveAt(0);
			if(boostedList.Count > 0){
				DoBoostGlowTriggerStart(boostedList[0]);
			}
		}else if(param == 1){ 
			ChangeSlottedCardStatGO(currBoostShown);
		}
		timer = 2f;
		updateDelegate = UpdateWaitShowBoostGlow;
	}

	/// <summary>
	/// Replaces the attack, defence and cost display objects with fresh ones showing the ORI
	/// values, the stats before augments.
	/// </summary>
	protected void BoostGlowTriggerReset(){
		Debug.Log("BoostGlowTriggerReset");
		CardBase card = slottedCard.GetCard();
		//-atk
		GameObject prefab = card.GetAtkPrefab(true);
		GameObject go;
		if(slottedCard.txtAtk != null && prefab != null){
			go = ObjectPooling.S_GetObjFromPool(prefab,false);
			go.transform.SetParent(slottedCard.txtAtk.transform.parent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localEulerAngles = Vector3.zero;
			go.transform.localScale = Vector3.one;
			ObjectPooling.S_ReturnObjToPool(slottedCard.txtAtk.gameObject,false,true);
			slottedCard.txtAtk = go.GetComponent<TextBouncer>();
			slottedCard.txtAtk.text = card.GetStat(CardBase.STAT.ORIATK).ToString();
		}
		//-def
		prefab = card.GetDefPrefab(true);
		// Defence is only redrawn for cards with a positive DEF stat.
		if(slottedCard.txtDef != null && prefab != null && card.GetStat(CardBase.STAT.DEF) > 0){
			go = ObjectPooling.S_GetObjFromPool(prefab,false);
			go.transform.SetParent(slottedCard.txtDef.transform.parent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localEulerAngles = Vector3.zero;
			go.transform.localScale = Vector3.one;
			ObjectPooling.S_ReturnObjToPool(slottedCard.txtDef.gameObject,false,true);
			slottedCard.txtDef = go.GetComponent<TextBouncer>();
			slottedCard.txtDef.text = card.GetStat(CardBase.STAT.ORIDEF).ToString();
		}
		//---cost
		int gem = card.GetStat(CardBase.STAT.ORIGEM);
		// Gem color picks the cost prefab by index: white 0, blue 1, red 2, purple 3, if the card
		// has that many prefabs.
		switch((CardBase.GEMCOL)gem){
		case CardBase.GEMCOL.WHITE:
			if(slottedCard.castingCostGemPrefabs.Length >= 1){
				prefab = slottedCard.castingCostGemPrefabs[0];
			}
			break;
		case CardBase.GEMCOL.BLUE:
			if(slottedCard.castingCostGemPrefabs.Length >= 2){
				prefab = slottedCard.castingCostGemPrefabs[1];
			}
			break;
		case CardBase.GEMCOL.RED:
			if(slottedCard.castingCostGemPrefabs.Length >= 3){
				prefab = slottedCard.castingCostGemPrefabs[2];
			}
			break;
		case CardBase.GEMCOL.PURPLE:
			if(slottedCard.castingCostGemPrefabs.Length >= 4){
				prefab = slottedCard.castingCostGemPrefabs[3];
			}
			break;
		}
		go = Instantiate(prefab) as GameObject;
		go.transform.SetParent(slottedCard.txtCast.transform.parent);
		go.transform.localScale = Vector3.one;
		go.transform.localEulerAngles = Vector3.zero;
		go.transform.localPosition = Vector3.zero;
		TextBouncer newBnc = go.GetComponent<TextBouncer>();
		newBnc.text = card.GetStat(CardBase.STAT.ORICOST).ToString();
		ObjectPooling.S_ReturnObjToPool(slottedCard.txtCast.gameObject,false,true);
		slottedCard.txtCast = newBnc;
	}
	/// <summary>
	/// Starts the glow for one stat group and labels it with the change. Defence falls back to
	/// durability when def is 0, and mana falls back to gemMod. The mana glow is driven through
	/// TriggerEnd, the others through TriggerStart.
	/// </summary>
	protected void DoBoostGlowTriggerStart(CardAugments.BOOST enumBoost){
		AnimEventController animEvents = null;
		int val = 0;
		switch(enumBoost){
		case CardAugments.BOOST.DAMAGE:
			val = currAugments.dmg;
			if(boostGlowAtk != null){
				animEvents = boostGlowAtk;
			}
			break;
		case CardAugments.BOOST.DEFENCE:
			val = currAugments.def;
			if(val == 0){ val = currAugments.durability;}
			if(boostGlowDef != null){
				animEvents = boostGlowDef;
			}
			break;
		case CardAugments.BOOST.MANA:
			val = currAugments.mana;
			if(val == 0){ val = currAugments.gemMod;}
			if(boostGlowCost != null){
				animEvents = boostGlowCost;
			}
			break;
		}
		if(enumBoost != CardAugments.BOOST.MANA){
			animEvents.TriggerStart();
		}else{
			animEvents.TriggerEnd();
		}
		TextBouncer tb = animEvents.GetComponent<TextBouncer>();
		if(tb != null){
			// Positive values get a plus sign: 2 shows "+2", while 0 and -1 show as "0" and "-1".
			tb.text = val <= 0 ? val.ToString():"+"+val.ToString();
		}
	}
	/// <summary>
	/// Swaps one stat display on the slotted card for the boosted one. Damage and defence use the
	/// current display's altGO. Mana uses the gem prefab for the card's current color, or that
	/// prefab's altGO when mana itself changed. The new display shows the card's current stat
	/// string.
	/// </summary>
	protected void ChangeSlottedCardStatGO(CardAugments.BOOST pos){
		CardBase card = slottedCard.GetCard();

		//---
		TextBouncer old = null;
		GameObject prefab = null;
		switch(pos){
		case CardAugments.BOOST.DAMAGE:
			old = slottedCard.txtAtk;
			break;
		case CardAugments.BOOST.DEFENCE:
			old = slottedCard.txtDef;
			break;
		case CardAugments.BOOST.MANA:
			switch(card.GetGemColor()){
			case CardBase.GEMCOL.WHITE:
				if(slottedCard.castingCostGemPrefabs.Length >= 1){
					prefab = slottedCard.castingCostGemPrefabs[0];
				}
				break;
			case CardBase.GEMCOL.BLUE:
				if(slottedCard.castingCostGemPrefabs.Length >= 2){
					prefab = slottedCard.castingCostGemPrefabs[1];
				}
				break;
			case CardBase.GEMCOL.RED:
				if(slottedCard.castingCostGemPrefabs.Length >= 3){
					prefab = slottedCard.castingCostGemPrefabs[2];
				}
				break;
			case CardBase.GEMCOL.PURPLE:
				if(slottedCard.castingCostGemPrefabs.Length >= 4){
					prefab = slottedCard.castingCostGemPrefabs[3];
				}
				break;
			}
			//if it's mana, and a prefab is set (nonzero), let's get the prefab's change prefab (if it has one).
			// this lets us handle gems that want to change up their prefab color.
			if(currAugments.mana != 0 && prefab != null){
				TextBouncer tb = prefab.GetComponent<TextBouncer>();
				if(tb != null && tb.altGO != null){
					prefab = tb.altGO;
				}
			}
			break;
		}
		// Nothing to replace when there is neither a current display nor a gem prefab.
		if(old == null && prefab == null){ return;}
		if(prefab == null){
			prefab = old.altGO;
		}else{ old = slottedCard.txtCast; }
		if(prefab == null){ return;}

		//---
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.SetParent(old.transform.parent);
		go.transform.localScale = Vector3.one;
		go.transform.localEulerAngles = Vector3.zero;
		go.transform.localPosition = Vector3.zero;
		TextBouncer newBnc = go.GetComponent<TextBouncer>();
		switch(pos){
		case CardAugments.BOOST.DAMAGE:
			newBnc.text = card.GetATKStr();
			slottedCard.txtAtk = newBnc;
			ObjectPooling.S_ReturnObjToPool(old.gameObject,false,true);
			break;
		case CardAugments.BOOST.DEFENCE:
			newBnc.text = card.GetDEFStr();
			slottedCard.txtDef = newBnc;
			ObjectPooling.S_ReturnObjToPool(old.gameObject,false,true);
			break;
		case CardAugments.BOOST.MANA:
			newBnc.text = card.GetCastingCostStr();
			slottedCard.txtCast = newBnc;
			ObjectPooling.S_ReturnObjToPool(old.gameObject,false,true);
			break;
		}
		SoundManager.PlayAudio(soundBoosts,false);
	}

	/// <summary>
	/// Advances the reward display by one page. The stored page is copied into boostTexts first.
	/// FINISHED is entered when the cursor has run out, or when the next page holds no boost.
	/// Entering FINISHED replays mainAnim, whose end leaves the scene.
	/// </summary>
	protected void OnTapThroughDisplay(){
		if(currState != STATE.DISPLAYING){ return;}
		OnDispNext();
		if(currAugDisp >= CardAugments.GetBoostsNum()){
			currState = STATE.FINISHED;
			mainAnim.TriggerStart();
			rewardsAnim.TriggerEnd();
			cardRewardAnim.TriggerEnd();

		}else{
			bool hasBst = false;
			for(int i=0;i<boostTexts2.Length;i++){
				// Same zero-skipping walk as in OnDoneCharge, continuing from where the last page
				// stopped.
				while(currAugDisp < CardAugments.GetBoostsNum()){
					if(currAugments.GetStat((CardAugments.BOOST)currAugDisp) != 0){ break;}
					currAugDisp++;
				}
				if(currAugDisp < CardAugments.GetBoostsNum()){
					string s = currAugments.GetStatBoostString((CardAugments.BOOST)currAugDisp);
					boostTexts2[i].text = s;
					augDispStr[i] = s;
					hasBst = true;
				}else{
					boostTexts2[i].gameObject.SetActive(false);
					string s;
					augDispStr[i] = s = string.Empty;
					boostTexts2[i].text = s;
				}
				currAugDisp++;
			}
			if(!hasBst){
				currState = STATE.FINISHED;
				mainAnim.TriggerStart();
				rewardsAnim.TriggerEnd();
				cardRewardAnim.TriggerEnd();

			}else{
				// Playing the reward animation again leads, through its end callback, to
				// OnDispNext showing this page in boostTexts.
				cardRewardAnim.TriggerStart();
			}

		}
	}
	/// <summary>
	/// Copies the stored page strings into boostTexts and hides the slots whose entry is empty.
	/// </summary>
	protected void OnDispNext(){
		Debug.Log("BAM ");
		for(int i=0;i<boostTexts.Length;i++){
			if(augDispStr[i] != string.Empty){
				boostTexts[i].text = augDispStr[i];
			}else{
				boostTexts[i].gameObject.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Replaces the card's augments in player data, then sends a snapshot to the server;
	/// savingToServer stays true until OnDoneSaveAugment gets a success result.
	/// </summary>
	protected void SaveAugmentStuff(){
		if(currAugments == null){ return;}
		PlayerMetaData.RemoveCardAugments(currAugments.userCardId);
		PlayerMetaData.InventoryCardData ivcd = PlayerMetaData.GetInvCardData(currAugments.userCardId);
		if(ivcd != null){
			ivcd.ReplaceAugment(currAugments);
		}
		savingToServer = true;
		savingAugStat = new AugmentStats(currAugments);
		DataLogging.S_AddAugment(currAugments.userCardId,1,savingAugStat,OnDoneSaveAugment);
	}

	///////////////////////////////////////////
	/// Deckbuilder Stuffs.
	///////////////////////////////////////////
	protected void InitCurrDeck(){
		if(activeDeck != null){
			activeDeck.Clear();
		}
		int deckSize = GlobalConsts.deckSize;
		PlayerMetaData.InventoryCardData[] aDck = PlayerMetaData.GetActiveDeckObj();
		for(int i=0;i<aDck.Length && i<deckSize;i++){
			CardBase newCard = CardDeck.GetCard(aDck[i]);
			activeDeck.Add(newCard);
		}
		if(currDeckCGO != null && currDeckCGO.Count > 0){
			foreach(CotSUICard sos in currDeckCGO){
				sos.DiscardMe(false);
			}
			currDeckCGO.Clear();
		}
		CotSUICard scg;
		GameObject go;
		Transform tileTrans;
		for(int i=0;i<activeDeck.Count;i++){
			if(activeDeck[i] == null){ continue;}
			tileTrans = cardDeckPos[i];
			go = ObjectPooling.S_GetObjFromPool(cardPrefab,false);
			go.transform.SetParent(tileTrans);
			go.transform.localPosition = Vector3.zero;
			go.transform.localEulerAngles = Vector3.zero;
			go.transform.localScale = Vector3.one;

			scg = go.GetComponent<CotSUICard>();
			if(scg != null){
				scg.Init(activeDeck[i]);
				currDeckCGO.Add(scg);
			}

			scg.AddOnRelease(OnReleaseCard);
			scg.AddOnPress(OnPressCard);
			scg.AddOnTG(OnPanCard);
			// OnTapCard is also attached to release, so releasing a card during DISPLAYING
			// advances the display like a background tap.
			scg.AddOnRelease(OnTapCard);
		}
	}

	//When they DRAG a card over the slot.
	protected void OnDeckBuilderHitboxEnter(int idx){
		if(currState != STATE.CARDSELECT){ return;}
		slotHit = true;
	}
	//When they DRAG a card off the slot.
	protected void OnDeckBuilderHitboxExit(int idx){
		if(currState != STATE.CARDSELECT){ return;}
		slotHit = false;
	}

	//when they press down on a card to select it.
	protected void OnPressCard(CotSUICard cardUI){
		if(currState != STATE.CARDSELECT){ return;}
		if(Debug.isDebugBuild){ Debug.Log("OnPressCard ");}
		currCard = cardUI;
		if(cardUI != null){
			currDragPos = cardUI.transform.position;
		}
	    TargetFollower tf = cardUI.GetComponent<TargetFollower>();
		if(tf != null){
			tf.StopFollowing(false);
		}
		currCardPosLerper = cardUI.GetComponent<LerpToPos>();
		currDragPos = currDragPos + Vector3.back*5f;
		cardUI.transform.localScale = Vector3.one*1.2f;
		if(deckBuilderHitboxer != null){
			Vector3 vec = currDragPos;
			vec.z = 0;
			deckBuilderHitboxer.transform.position = vec;
		}
		if(slotGlow != null){
			slotGlow.BoolPlayTrue(string.Empty);
		}
	}

	//When they let go over/off the card slot.
	protected void OnReleaseCard(CotSUICard cardUI){
		if(currState != STATE.CARDSELECT){ return;}
		if(deckBuilderHitboxer != null){
			deckBuilderHitboxer.transform.position = Vector3.left * 100;
		}
		if(slotGlow != null){
			slotGlow.BoolPlayFalse(string.Empty);
		}
		if(slotHit == false){
			BounceCardBack();
			currCard = null;
			currCardPosLerper = null;
			if(cardUI == slottedCard){
				slottedCard = null;
				if(cardUI != null){
					TrialManagerAnalyticsInterface.CardForgeDeselectCard(cardUI.GetCard().cardId);
				}
			}
			if(slottedCard == null && mainAnim != null){
				mainAnim.TriggerEnd();
			}
		}else{
			//first let's make the card non-normal size.
			currCard.transform.localScale = Vector3.one;
			slotHit = false;
			//if there was a card already in the slot, bounce it back to the hand.
			if(slottedCard != null && slottedCard != cardUI){
				ReturnSlottedCardToPos();
			}
			//Once all the old cards are out of the way, put this one into the slot.
			slottedCard = cardUI;
			currCardPosLerper.LerpToTarget(selectedCardTrans.position);
			TargetFollower tf = slottedCard.GetComponent<TargetFollower>();
			if(tf != null){
				tf.StopFollowing(false);
			}
			//anim stuff.
			if(mainAnim != null){
				// A card that already has augments plays the Conflict animation; otherwise Valid.
				if(currCard.GetCard().HasAugment()){
					mainAnim.TriggerStr("Conflict");
				}else{
					mainAnim.TriggerStr("Valid");
				}
			}
			if(slotGlow != null){
				slotGlow.TriggerEnd();
			}
			selectedCardUcId = cardUI.GetCard().GetUserCardId();
			TrialManagerAnalyticsInterface.CardForgeSelectCard(slottedCard.GetCard().cardId);
			SoundManager.PlayAudio(soundPlaceCard,false);
		}
	}
	//when they pan the finger after picking it up/dropping it.
	protected void OnPanCard(CotSUICard cardUI,TransformGesture tg){
		if(currState != STATE.CARDSELECT){ return;}
		currDragPos = currDragPos + tg.DeltaPosition;
		if(currCardPosLerper != null){
			currCardPosLerper.LerpToTarget(currDragPos);
		}

		if(deckBuilderHitboxer != null){
			deckBuilderHitboxer.transform.position += tg.DeltaPosition;
		}
	}
	/// <summary>
	/// Sends the slotted card back to its deck position by following its parent, moves it 5 units
	/// along -z and empties the slot.
	/// </summary>
	protected void ReturnSlottedCardToPos(){
		if(slottedCard == null){ return;}
		if(currState != STATE.CARDSELECT){ return;}
		TargetFollower tf = slottedCard.GetComponent<TargetFollower>();
		if(tf != null){
			tf.target = tf.transform.parent.gameObject;
			tf.StartFollowing();
		}
		LerpToPos ltp = slottedCard.GetComponent<LerpToPos>();
		if(ltp != null){
			ltp.StopLerp();
		}
		slottedCard.transform.position += Vector3.back*5f;
		slottedCard = null;
	}
	/// <summary>
	/// Scale is reset even outside CARDSELECT; the follow-back and lerp stop only happen while
	/// choosing a card.
	/// </summary>
	protected void BounceCardBack(){
		if(currCard == null){ return;}
		currCard.transform.localScale = Vector3.one;
		if(currState != STATE.CARDSELECT){ return;}
	    TargetFollower tfc = currCard.GetComponent<TargetFollower>();
		if(tfc != null){
			tfc.target = tfc.transform.parent.gameObject;
			tfc.StartFollowing();
		}
		if(currCardPosLerper != null){
			currCardPosLerper.StopLerp();
		}
		currCard = null;
		currCardPosLerper = null;
	}

	/// <summary>
	/// Server save result: nonzero resends the same snapshot; zero ends saving and leaves the scene
	/// if the finishing animation has already ended.
	/// </summary>
	protected void OnDoneSaveAugment(int param){
		if(param != 0){
			DataLogging.S_AddAugment(currAugments.userCardId,1,savingAugStat,OnDoneSaveAugment);
		}else{
			savingToServer = false;
			if(doneScene){
				SceneLoader.LoadScene("MainMenu",true,0f);
			}
		}
	}
	////////////////////////////////////
	/// General augment stuff:
	////////////////////////////////////
	protected void DoNextAugCalculation(){
		//number required;
		//boost to consider.
		bool firstRound = !currAugments.HadFirstBoost();
		bool pickAnother = false;
		if(!firstRound){
			if(!currAugments.CanBoost(slottedCard.GetCard(),currBoost)){
				pickAnother = true;
			}
		}
		
		bool advancing = false;
		if(pickAnother || firstRound || UnityEngine.Random.Range(0f,1f) < 0.5f){
			if(!firstRound){
				advancing = true;
			}
			currBoost = currAugments.GetRandomBoost(slottedCard.GetCard());
		}
		int currStat = currAugments.GetStat(currBoost);
		//next cost
		int nextCost = 0;
		if(firstRound){
			nextCost = 3;
		}else if(advancing){
			nextCost = 16;
		}
		if(advancing){
			if(currStat != 0){
				nextCost += 9;
			}

		}else{
			if(currStat != 0){
				nextCost += (int)((currAugments.totalCost)*1.2f);
			}
		}
		// A zero price, such as keeping a boost whose stat is still 0, is logged and raised to 1
		// so the milestone moves ahead of the current total.
		if(nextCost <= 0){ 
			Debug.LogError("Cost for boost is <= 0!");
			nextCost = 1;
		}
		currBoostCost = nextCost;
		DebugPlayerUI.AddSystemText("Next boost "+currBoost+" from "+currStat+" for "+currBoostCost+ "  currtotal: "+currAugments.totalCost+" Target mana: "+(currAugments.totalCost+currBoostCost));
		if(chargingController != null){
			if(chargingController.accumulator != null){
				chargingController.accumulator.SetManaMilestone(currBoostCost+currAugments.totalCost);
			}
		}
	}
	
	/// <summary>
	/// Milestone callback from the accumulator: pays the price, applies the boost and prices the
	/// next one, so this repeats for every milestone until charging ends.
	/// </summary>
	protected void OnChargeManaReached(){
		DebugPlayerUI.AddSystemText("Boosting "+this.currBoost+" for "+currBoostCost);
		currAugments.totalCost += currBoostCost;
		currAugments.AddStat(currBoost);
		DoNextAugCalculation();
	}
}
