using UnityEngine;
using System.Collections.Generic;

// AI opponent without networking, driven by the tutorial
public class CotSTutorialPlayerAIController : CotSPlayerAI 
{
	public int tutorialId;
	public int aiAvatarId;
	
	// key to prevent the controller get pushed by the  AI
	protected bool pausePlayer;
	protected bool gatherMana;
	protected bool drawCard = true;
	protected bool canCastCard = true;
	
	protected string[][] tutorialDeck = new string[][]{
		new string[]{"ns_smother", "ns_blazingshot", "ns_fireball", "ns_icebolt"}, 
		new string[]{"ns_moltenbarrage", "ns_blazingshot", "ns_avalanche", "ns_rockslide"},
		new string[]{"ns_blazingshot", "na_iceshield", "nw_clockworkrocket", "nw_bonehammer"},
		new string[]{"ns_flamer", "ns_blazingshot", "nm_flameimp", "nm_hiredsquirrel", "nm_attacksloth", "nm_indraselephant"},
		new string[]{"ns_froststorm", "ns_blazingshot", "jw_brokenblade", "nm_blackshuck", "nm_indraselephant", "fs_mightyblow", "na_whitegiantsskull", "jm_herdleader"}
	};
	
	public void SetDrawCard(bool val)
	{
		drawCard = val;
	}
	
	public void SetGatherMana(bool val)
	{
		gatherMana = val;
		
		// Gathering runs only when unpaused and gatherMana is set; this check is also in
		// SetPausePlayer so either call order ends in the same state.
		if(pausePlayer || !gatherMana)
		{
			if(manaAccumulator != null)
				manaAccumulator.StopGatherMana();
		}
		else
		{
			if(manaAccumulator != null)
				manaAccumulator.StartGatherMana();
		}
	}
	
	public void SetPausePlayer(bool val)
	{
		// Repeating the same value is ignored so the accumulator is not restarted.
		if(pausePlayer == val) return;
		pausePlayer = val;
		
		if(pausePlayer || !gatherMana)
		{
			if(manaAccumulator != null)
				manaAccumulator.StopGatherMana();
		}
		else
		{
			if(manaAccumulator != null)
				manaAccumulator.StartGatherMana();
		}
	}
	
	public override void StartGame()
	{
		updateDelegate = UpdateCotSRunning;
		
		DoStartCards();
		
		if(isMainPlayer)
		{
			CheckCardGlow();
		}
		
		drawCardTimer = CotSPlayerController.s_drawCardMaxTime;
		
		// Starts the AI decision timer, but Update does nothing while the tutorial keeps it
		// paused.
		aiUpdates = UpdateAIWaitAiTimer;
		aiTimer = chooseCardTime;
	}
	
	public void TutDrawCard(int val)
	{
		DrawCard(val, -1);
	}
	
	/**
	 * Awake and Start are called when objects are created (awake first then start).  Before the first update (also awake first then start).  start might not execute if the object is created but not active.
	 * */
	void Start () 
	{
		Init();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(pausePlayer || GlobalConsts.gamePause) return;
		
		if (checkAiMode == true) 
		{
			checkAiMode = false;
			currMode = WeightAIModes();
		}
		
		if(updateDelegate != null)
		{
			updateDelegate();
		}
		
		if(aiUpdates != null)
		{
			aiUpdates();
		}
	}
	
	protected override void UpdateCotSRunning()
	{
		if(currPhase != PlayerPhases.RUNNING)
		{
			currPhase = PlayerPhases.RUNNING;
			if(manaAccumulator != null && !pausePlayer && gatherMana)
			{
				manaAccumulator.StartGatherMana();
			}
		}
		
		if(drawCard) {
			UpdateDrawCard();
		
		}
	}

	
	
	/**
	 * Initializes variables and such.
	 * */
	protected override void Init()
	{
		hrvWrapper = GetComponent(typeof(HRVWrapper)) as HRVWrapper;
		
		maxHealth = health;
		addHealth = 0;
		
		
		if(GlobalConsts.manacurve) {
			manaCurveNum = 0;
		}
		
		if(CotSGameState.s_gameState != null)
		{
			if(isMainPlayer) CotSGameState.s_gameState.p1Ava = playerCard;
			else CotSGameState.s_gameState.p2Ava = playerCard;
		}
		
		if(manaAccumulator != null && isMainPlayer)
		{
			manaAccumulator.onManaChange += CheckCardGlow;
			manaAccumulator.onGlowThresholdChange += CheckCardGlow;
		}

		tempList = new List <CardBase>(); //initialize a list
		validAITargets = new List<CardMinion>(); //initialize the list of valid AI targets
		tempIntList = new List<int>(); //initialize the list of valid AI attacks
			
		SetAIDifficulty(aiLevel);
		
		// tutorialId selects a row of tutorialDeck and must be 0 to 4.
		string[] deck = tutorialDeck[tutorialId];
		InitDeck(deck, aiAvatarId);
		
		if(CotSGameState.s_gameState != null)
		{
			if(isMainPlayer) CotSGameState.s_gameState.p1Ava = playerCard;
			else CotSGameState.s_gameState.p2Ava = playerCard;
		}
	
	}
}
