/*
 * Player controller for the tutorial: flags set by the tutorial script decide whether the player
 * updates, gathers mana, draws, selects or casts, and which side may be targeted. A successful
 * cast raises onCastCard so the script can advance. hrvMod is added to the heart-rate score and
 * the result clamped to 0 to 1, and card glow is recomputed with that boosted score, so the
 * tutorial can make a card castable.
 */
using UnityEngine;

public class CotSTutorialPlayerController : CotSPlayerController 
{
	public GlobalConsts.DelegateVoid onCastCard;
	
	/// <summary>
	/// 0 means no boost; GetHrvScore then returns the base score unchanged.
	/// </summary>
	protected float hrvMod;
	
	// key to prevent the controller get pushed by the  AI
	protected bool pausePlayer = true;
	protected bool gatherMana = true;
	protected bool drawCard = true;
	protected bool canCastCard = true;
	protected bool canSelectCard = true;
	public bool canTargetSelf = true;
	public bool canTargetOpp = true;
	
	public void SetHrvMod(float mod)
	{
		hrvMod = mod;
		
		// Card glow depends on GetHrvScore, so it is refreshed as soon as the modifier changes.
		CheckCardGlow();
	}
	
	public void SetCanSelectCard(bool val)
	{
		canSelectCard = val;
	}
	
	public void SetCanCastCard(bool val)
	{
		canCastCard = val;
	}
	
	public void SetDrawCard(bool val)
	{
		drawCard = val;
		// A short timer means the next draw comes almost at once instead of after a full draw
		// interval.
		if(val) drawCardTimer = 0.1f; 
	}
	
	public void SetGatherMana(bool val)
	{
		gatherMana = val;
		
		// Mana is gathered only when the player is not paused and gathering is on; SetPausePlayer
		// applies the same rule, so the calls may come in either order.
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
		// Repeating the current value returns early and doesn't restart or stop the accumulator.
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
		
		// A release with no target clears any selection left from before the game started.
		TargetReleaseOnTargetable(null);
		
		DoStartCards();
		
		if(isMainPlayer)
		{
			CheckCardGlow();
		}
		
		drawCardTimer = CotSPlayerController.s_drawCardMaxTime;
		CheckCardAugmentUse(receivedActiveDeck);
		if(Debug.isDebugBuild) Debug.Log("CotsPlayer Start Game");
	
	}
	
	
	
	public override bool TargetReleaseOnTargetable(CotSTargetable targetable)
	{		
		// terminate any player cast action
		if(!canCastCard ||
			(!canTargetSelf && targetable != null && targetable.owner == (CotSPlayerController)this) ||
			(!canTargetOpp && targetable != null && targetable.owner != (CotSPlayerController)this))
		{
			ResetSelectCard();
			animManager.UnMinimize();
			
			return false;
		}

		bool cast = base.TargetReleaseOnTargetable(targetable);
		// Only a cast the base method reports as made fires onCastCard; cancelled or rejected
		// releases don't.
		if(cast && onCastCard != null) onCastCard();
		
		return cast;
	}
	
	public void TutMoveCardToExtraHand()
	{
		MoveHandCardsToXtraHand();
	}
	
	public void TutDrawCard(int val)
	{
		DrawCard(val, -1);
	}
	
	// destroys the extra hand and moves the current hand cards into it
	public void TutDiscardHand()
	{
		// in case something selected in the player hand
		if(selectedCard != null)
		{
			TargetReleaseOnTargetable(null);
			StopPanTargetting();
			if(TargettingCursor.tc != null)
				TargettingCursor.tc.OnTargettingRelease();
		}
		
		// clear all the extra
		int c;
		CardGOController handCardGo;
		// The list is walked backwards so RemoveAt doesn't shift entries still to be visited.
		for(c=handExtra.Count-1; c>=0; c--)
		{
			handCardGo = handExtra[c];
			handExtra.RemoveAt(c);
			
			if(handCardGo != null)
			{
				handCardGo.DestroyMe();
			}
		}
		
		// With the old extra hand destroyed, the current hand cards are moved into it.
		MoveHandCardsToXtraHand();
	}
	
	// lets the tutorial boost the heart rate score
	public override float GetHrvScore(bool fromAccumulator = false) 
	{
		if(hrvMod == 0) return base.GetHrvScore(fromAccumulator);
		
		// The sum is clamped, e.g. base 0.9 plus 0.25 gives 1, and a negative sum gives 0.
		return Mathf.Max(0, Mathf.Min(1, base.GetHrvScore(fromAccumulator) + hrvMod));
	}
	
	// Use this for initialization
	void Start () 
	{
		Init();
	}

	// Update is called once per frame
	void Update () 
	{
		// While paused, updateDelegate doesn't run, so no drawing and no switch to RUNNING happen.
		if(GlobalConsts.gamePause || pausePlayer) return;
		if(updateDelegate != null)
		{
			updateDelegate();
		}
		
	}
	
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


	// if the tutorial disables card selection, do nothing
	public override void SelectCard(CardGOController cd)
	{
		// Blocks the selection itself, before targeting can start.
		if(!canSelectCard) return;
		
		base.SelectCard(cd);
	}
	
	
	// glow effect on the cards in the player's hand
	protected override void CheckCardGlow()
	{
		// Mana is floored, so 2.9 counts as 2 for castability.
		int currMana = Mathf.FloorToInt(manaAccumulator.GetCurrMana());
		
		if(handExtra != null)
		{
			foreach(CardGOController card in handExtra)
			{
				if(card != null && card.GetCard() != null)
				{
					// The gem glow uses the boosted HRV score, which is why SetHrvMod calls this
					// method.
					card.SetGemGlow(CardBase.CheckValidGemColor(card.GetCard().GetGemColor(), GetHrvScore()));

					if(CardBase.CheckCanCast(card.GetCard(), currMana, GetHrvScore()))
					{
						card.SetGlow(true, CardGOController.GLOW.HERE); card.SetGlow(false, CardGOController.GLOW.CANT);
					}
					else
					{
						card.SetGlow(false, CardGOController.GLOW.HERE); card.SetGlow(true, CardGOController.GLOW.CANT);
					}
				}
			}
			
		}
	}
}
