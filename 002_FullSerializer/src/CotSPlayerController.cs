/*
 * Runs one player's side of a real-time card match, from deck setup and timed card draws through
 * to mana-gated casting. Every instance registers in a shared static list, so S_StartGame and
 * S_GameEnd reach all players at once. StartGame installs UpdateCotSRunning as the per-frame
 * delegate, which starts mana gathering and then refills the hand on a timer. A cast runs from
 * selection through TargetReleaseOnTargetable to PlayCardWrapper, and OnCardPlayed then queues the
 * action and spends the mana. InitDeckNew builds the deck, shares the seed, avatar and name over
 * Photon RPCs when online, and queues the avatar's tribe effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CotSPlayerController : MagicSchoolPlayerController
{
	/// <summary>
	/// Shared by all instances: AwakeInit adds each controller and DoOnDestroy removes it, so the
	/// static start and end calls reach only live controllers.
	/// </summary>
	protected static List<CotSPlayerController> cotsPlayerList;
	public CotSManaAccumulator manaAccumulator;
	public CardPlayer playerCard;
	public PlayerCardGO playerCardGO;
	public delegate void DelegateCard(CardBase param);
	/// <summary>
	/// Starts as an empty delegate so both DrawCard overloads can invoke it without a null check;
	/// subscribers receive every CardBase that is drawn.
	/// </summary>
	public DelegateCard onDrawCard = delegate(CardBase a)
	{
	};
	public static int s_playerMaxHealth = 25;
	public static int s_maxCardInHand = 5;
	/// <summary>
	/// Seconds between timed draws, shared by every player; UpdateDrawCard counts drawCardTimer
	/// down from this value.
	/// </summary>
	public static float s_drawCardMaxTime = 6f;
	protected float drawCardTimer;
	/// <summary>
	/// Kept here as well as in the accumulator so GetManaScale still answers when no accumulator is
	/// assigned.
	/// </summary>
	protected float magicPowerGainScale = 1f;
	protected AugmentData[] availableAugments;
	/// <summary>
	/// User card ids whose augments were already removed from PlayerMetaData; both
	/// CheckCardAugmentUse overloads check it so each id is removed at most once.
	/// </summary>
	public List<int> ucIdAugChecked;
	private PlayCardWrapper playCardWrapper;
	[SerializeField]
	protected TextBouncer[] playerName;
	[SerializeField]
	protected TextBouncer[] opponentName;
	/// <summary>
	/// Set by InitDeckNew from its argument or from PlayerMetaData, and passed by StartGame to
	/// CheckCardAugmentUse; it stays unset when a debugging or debug deck is used.
	/// </summary>
	protected PlayerMetaData.InventoryCardData[] receivedActiveDeck;
	/// <summary>
	/// Calls GameEnd on each controller in the shared list; does nothing while the base playerList
	/// is null.
	/// </summary>
	public static void S_GameEnd()
	{
		if (MagicSchoolPlayerController.playerList == null)
		{
			return;
		}
		using (List<CotSPlayerController>.Enumerator enumerator = CotSPlayerController.cotsPlayerList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				CotSPlayerController current = enumerator.Current;
				current.GameEnd();
			}
		}
	}
	/// <summary>
	/// Calls StartGame on each registered controller, under the same playerList guard as S_GameEnd.
	/// </summary>
	public static void S_StartGame()
	{
		if (MagicSchoolPlayerController.playerList == null)
		{
			return;
		}
		using (List<CotSPlayerController>.Enumerator enumerator = CotSPlayerController.cotsPlayerList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				CotSPlayerController current = enumerator.Current;
				current.StartGame();
			}
		}
	}
	public void SetManaScale(float val)
	{
		this.magicPowerGainScale = val;
		if (this.manaAccumulator != null)
		{
			this.manaAccumulator.SetManaScale(val);
		}
	}
	public float GetManaScale()
	{
		return this.magicPowerGainScale;
	}
	public override float GetCurrMana()
	{
		if (this.manaAccumulator == null)
		{
			return 0f;
		}
		return this.manaAccumulator.GetCurrMana();
	}
	/// <summary>
	/// With an accumulator this returns its current mana, whether or not this is the main player;
	/// only without one does it use the base value.
	/// </summary>
	public override float GetAccumulatedPowerFrac()
	{
		if (this.isMainPlayer && this.manaAccumulator != null)
		{
			return this.manaAccumulator.GetCurrMana();
		}
		if (this.manaAccumulator != null)
		{
			return this.manaAccumulator.GetCurrMana();
		}
		return base.GetAccumulatedPowerFrac();
	}
	/// <summary>
	/// Tries three sources in order: the accumulator's score when fromAccumulator is set, then the
	/// HRV wrapper, then a tenth of cast power. For example, cast power 40 with neither source
	/// gives 4.
	/// </summary>
	public override float GetHrvScore(bool fromAccumulator = false)
	{
		if (fromAccumulator && this.manaAccumulator != null)
		{
			return this.manaAccumulator.GetHrvScore();
		}
		if (this.hrvWrapper != null)
		{
			return this.hrvWrapper.HRV;
		}
		return this.GetCastPower() * 0.1f;
	}
	/// <summary>
	/// The delegate goes in first so the next update runs UpdateCotSRunning, which sets phase
	/// RUNNING. Init builds only the main player's deck, so the other player's deck is built here.
	/// The opening draw takes three cards starting at mana curve 1. Setting the timer to full
	/// delays the first timed draw by s_drawCardMaxTime seconds.
	/// </summary>
	public virtual void StartGame()
	{
		this.updateDelegate = new GlobalConsts.DelegateVoid(this.UpdateCotSRunning);
		if (!this.HasInitDeck())
		{
            this.InitDeckNew(null, PlayerMetaData.GetCurrAvatarId(), -1, true);
        }
		this.DrawCard(3, 1);
		this.DoStartCards();
		if (this.isMainPlayer)
		{
			this.CheckCardGlow();
		}
		this.drawCardTimer = CotSPlayerController.s_drawCardMaxTime;
		CheckCardAugmentUse(receivedActiveDeck);
	}
	/// <summary>
	/// Phase READY makes CanChooseCast false, and clearing updateDelegate stops timed draws and the
	/// RUNNING switch.
	/// </summary>
	public virtual void GameEnd()
	{
		Debug.Log("COTSPLAYER GAMEEND");
		this.currPhase = MagicSchoolPlayerController.PlayerPhases.READY;
		this.updateDelegate = null;
		if (this.manaAccumulator != null)
		{
			this.manaAccumulator.StopGatherMana();
		}
	}
	public override bool CanChooseCast()
	{
		return this.currPhase == MagicSchoolPlayerController.PlayerPhases.RUNNING;
	}
	public override void ConfirmSelect()
	{
		if (this.CanChooseCast() && this.selectedCard != null && MagicSchoolPlayerController.IsMainPlayer(this))
		{
			this.selectedCard.GetCardGO().SetTargetCursorToMe();
		}
	}
	public bool HasStatus(CardBase.EffectsData.EFFECT effect)
	{
		return !(this.playerCard == null) && this.playerCard.HasStatus(effect, false, 0);
	}
	/// <summary>
	/// Returns true only when the card is handed to PlayCardWrapper; the cast itself completes
	/// later in OnCardPlayed. Any refusal clears the selection and restores the minimized hand.
	/// </summary>
	public override bool TargetReleaseOnTargetable(CotSTargetable targetable)
	{
		if (this.selectedCard == null || !this.CanChooseCast())
		{
			return false;
		}
		CardPlayer cardPlayer = CotSGameState.S_GetPlayerCard(this);
		// Refuses when the accumulator's mana and score cannot pay for the card, or when the
		// player card has TERRIFY status; only this refusal plays the no-mana sound.
		if (!CardBase.CheckCanCast(this.selectedCard, this.manaAccumulator.GetCurrMana(), this.GetHrvScore(true)) || (cardPlayer != null && cardPlayer.HasStatus(CardBase.EffectsData.EFFECT.TERRIFY, true, 0)))
		{
			this.ResetSelectCard();
			this.animManager.UnMinimize();
			SoundManager.PlayAudio(c_soundCardNoMana, false);
			return false;
		}
		bool isValidTarget = CotSTargetable.S_CheckIsValidTarget(this.selectedCard, targetable);
		if (isValidTarget)
		{
			// Any target whose card object is not this player's own card counts as the opponent; a
			// targetable with no card object counts as self.
			bool targetsOpponent = targetable.cgo != null && targetable.cgo != this.playerCardGO;
			this.playCardWrapper.PlayCard(this.selectedCard, targetsOpponent);
			return true;
		}
		this.ResetSelectCard();
		this.animManager.UnMinimize();
		return false;
	}
	/// <summary>
	/// Completes a cast by recovering the card, building a PUTTOSTACKTOKEN action aimed at a player
	/// card and queueing it. It then spends the mana and clears the selection. The card must get
	/// its game id in RecoverPlayedCard before that id is copied into the action.
	/// </summary>
	public void OnCardPlayed(string cardID, bool isTargettingOpponent, int randomSeed, AugmentStats augments, int remoteID = -1)
	{
		Debug.Log(string.Concat(new object[]
		{
			"CARD PLAYED: ",
			cardID,
			" WITH RANDOM SEED: ",
			randomSeed,
			" ON ",
			(!isTargettingOpponent) ? "SELF" : "OPPONENT"
		}));
		CardBase cardBase = this.RecoverPlayedCard(cardID);
		// Augments are added only when remoteID differs from the local Photon player id, so the
		// client that sent the play does not add them a second time.
		if (augments != null && remoteID != PhotonNetwork.player.ID)
		{
			cardBase.AddAugments(augments, true);
		}
		// The seed comes from the caller, so every client given the same seed gets the same random
		// results for this card.
		cardBase.InitializeRandom(randomSeed);
		CardBase targetPlayerCard = CotSGameState.S_GetPlayerCard((!isTargettingOpponent) ? this : MagicSchoolPlayerController.GetOpp(this));
		CotSAction.TargetClass targetClass = new CotSAction.TargetClass
		{
			targetCardId = targetPlayerCard.GetCardGameId()
		};
		CotSAction act = new CotSAction
		{
			actionType = CotSAction.ACTIONTYPE.PUTTOSTACKTOKEN,
			sourceCardGameId = cardBase.GetCardGameId(),
			sourcePlayerId = this.GetPlayerId(),
			sourceCard = cardBase,
			targets = new CotSAction.TargetClass[]
			{
				targetClass
			},
			subActions = new CotSAction.SubActions[0]
		};
		CotSActionsResolver.S_AddActionToQueue(act, false, false);
		this.CheckCardAugmentUse(cardBase);
		// COSTLEFT is read after any augments were added, so an augmented cost is what gets spent
		// and shown as the bonus.
		this.manaAccumulator.UseMana(cardBase.GetStat(CardBase.STAT.COSTLEFT));
		cardBase.GetCardGO().SetBonus((float)cardBase.GetStat(CardBase.STAT.COSTLEFT));
		this.EndChooseCardToCast(false, true, true);
		this.animManager.DeselectCard(false);
		this.animManager.UnMinimize();
		SoundManager.PlayAudio(c_soundCardCast, false);
	}
	/// <summary>
	/// Waits until the game clock reaches timeStamp before replaying the play; a timestamp of 0 or
	/// one already past lets it run at the first check.
	/// </summary>
	public System.Collections.IEnumerator OnCardPlayedWithTimestamp(string cardID, bool isTargettingOpponent, int randomSeed, AugmentStats augments, int remoteID = -1, float timeStamp = 0f)
	{
		yield return new UnityEngine.WaitUntil(() => CotSGameController.S_GetCurrentTime() >= timeStamp);
		OnCardPlayed(cardID, isTargettingOpponent, randomSeed, augments, remoteID);
		yield break;
	}
	/// <summary>
	/// For the local player the card is the one already selected and only gets a fresh game id. For
	/// the remote player it is built from the id, takes the place of a hand object and is selected,
	/// so EndChooseCardToCast removes it. Both paths take one id from the counter.
	/// </summary>
	private CardBase RecoverPlayedCard(string cardID)
	{
		if (this.IsLocalPlayer)
		{
			if (this.selectedCard != null)
			{
				this.selectedCard.SetCardGameId(this.GetAndIncrementCardIdCounter());
			}
			return this.selectedCard;
		}
		CardBase card = CardDeck.GetCard(cardID);
		card.RegisterNeededAssets();
		card.SetCardGameId(this.GetAndIncrementCardIdCounter());
		this.ReplaceCardPlaceholder(card);
		SelectCard(card.GetCardGO());
		return card;
	}
	private void ReplaceCardPlaceholder(CardBase cardBase)
	{
		CardGOController cardGOController;
		// Unity's integer Range excludes its maximum, so an empty hand gives index 0; the Count ==
		// 0 test short-circuits before that index is read.
		int index = UnityEngine.Random.Range(0, this.handExtra.Count);
		if (this.handExtra.Count == 0 || this.handExtra[index] == null)
		{
			// Drawing appends the new object to handExtra, which then takes the recovered card.
			cardGOController = this.DrawCard(1, -1)[0];
		}
		else
		{
			cardGOController = this.handExtra[index];
		}
		cardGOController.Init(cardBase);
		cardGOController.SetOwner(this);
	}
	/// <summary>
	/// This is the direct path for targeting a board object. A minion stores its board slot index
	/// in tempVal, and a negative index means no slot. Other cards use the first target that
	/// carries a CotSTargetable and pass it to TargetReleaseOnTargetable.
	/// </summary>
	public override void SelectChooseCastTarget(CardGOController targ, bool skipGuard = false)
	{
		if (this.selectedCard == null || !this.CanChooseCast())
		{
			return;
		}
		// Compares against fractional mana, so cost 3 with 2.5 mana refuses and clears the
		// selection.
		if (this.selectedCard.GetStat(CardBase.STAT.COSTLEFT) > this.manaAccumulator.GetCurrMana())
		{
			this.ResetSelectCard();
			this.animManager.UnMinimize();
			return;
		}
		bool cardPlayed = false;
		int cardHandPos = this.GetCardHandPos(this.selectedCard.GetCardGO());
		if (this.selectedCard.GetCardType() == CardBase.CARDTYPE.MINION)
		{
			this.selectedCard.GetCardGO().tempVal = MSBoardManager.GetMinionPosIdx(this, targ);
			if (this.selectedCard.GetCardGO().tempVal >= 0)
			{
				cardPlayed = true;
			}
		}
		else
		{
			CardGOController[] targets = MSBoardManager.GetTargets(this.selectedCard, targ, 0, skipGuard);
			if (targets.Length == 0)
			{
				cardPlayed = false;
			}
			else
			{
				CotSTargetable targetable = targets[0].GetComponent<CotSTargetable>();
				if (targetable != null)
				{
					this.TargetReleaseOnTargetable(targetable);
					return;
				}
				CardBase[] targetCards = new CardBase[targets.Length];
				int[] targetsBoardPos = new int[targets.Length];
				for (int i = 0; i < targetCards.Length; i++)
				{
					targetCards[i] = targets[i].GetCard();
					// Board positions are looked up from the perspective flag !isMainPlayer.
					targetsBoardPos[i] = CotSGameState.S_GetCardPos(targetCards[i], !this.isMainPlayer);
				}
				CotSAction act = this.selectedCard.TryDoCardAction(targetCards, targetsBoardPos);
				cardPlayed = true;
			}
		}
		// Because of &&, UseMana runs only when a play happened, and the card leaves the hand only
		// if UseMana reports success.
		if (cardPlayed && this.manaAccumulator.UseMana(this.selectedCard.GetStat(CardBase.STAT.COSTLEFT)))
		{
			this.selectedCard.GetCardGO().SetBonus((float)this.selectedCard.GetStat(CardBase.STAT.COSTLEFT));
			this.EndChooseCardToCast(false, true, true);
			this.animManager.DeselectCard(false);
		}
		if (this.animManager != null)
		{
			this.animManager.UnMinimize();
		}
	}
	/// <summary>
	/// Always returns true. A skipped card only has its selection cleared, while a card that was
	/// not skipped is removed from the hand first; the remaining hand is then moved to the extra
	/// hand.
	/// </summary>
	public override bool EndChooseCardToCast(bool skipped = false, bool addNextPlayer = true, bool doBoardCards = true)
	{
		this.previousSkipped = skipped;
		this.SetHandGlowWhite(false, true, 0);
		if (this.selectedCard != null && skipped)
		{
			this.ResetSelectCard();
		}
		if (this.selectedCard != null && !skipped)
		{
			this.RemoveCardFromHand(this.selectedCard, false, false);
		}
		this.ResetSelectCard();
		this.MoveHandCardsToXtraHand();
		return true;
	}
	/// <summary>
	/// The counter is set before base.AwakeInit runs, so non-main players start their card game ids
	/// at 20000.
	/// </summary>
	protected override void AwakeInit()
	{
		if (!this.isMainPlayer)
		{
			this.SetCardIdCounter(20000);
		}
		base.AwakeInit();
		if (CotSPlayerController.cotsPlayerList == null)
		{
			CotSPlayerController.cotsPlayerList = new List<CotSPlayerController>();
		}
		CotSPlayerController.cotsPlayerList.Add(this);
		if (this.playerCard != null)
		{
			// Clones the assigned card so this controller owns its own copy and can set the owner
			// on it, not on the assigned asset.
			this.playerCard = UnityEngine.Object.Instantiate<CardPlayer>(this.playerCard);
			this.playerCard.SetOwner(this);
			if (this.playerCardGO != null)
			{
				this.playerCardGO.Init(this.playerCard);
			}
		}
		this.playCardWrapper = base.GetComponent<PlayCardWrapper>();
	}
	protected override void DoOnDestroy()
	{
		base.DoOnDestroy();
		if (CotSPlayerController.cotsPlayerList != null)
		{
			CotSPlayerController.cotsPlayerList.Remove(this);
		}
	}
	private void Start()
	{
		this.Init();
	}
	/// <summary>
	/// hrvWrapper is fetched before base.Init runs. The player card is published as p1Ava or p2Ava
	/// on the shared game state. Only the main player subscribes to glow refreshes and builds its
	/// deck here.
	/// </summary>
	protected override void Init()
	{
		this.hrvWrapper = base.GetComponent<HRVWrapper>();
		base.Init();
		if (CotSGameState.s_gameState != null)
		{
			if (this.isMainPlayer)
			{
				CotSGameState.s_gameState.p1Ava = this.playerCard;
			}
			else
			{
				CotSGameState.s_gameState.p2Ava = this.playerCard;
			}
		}
		if (this.manaAccumulator != null && this.isMainPlayer)
		{
			this.manaAccumulator.onManaChange += new GlobalConsts.DelegateVoid(this.CheckCardGlow);
			this.manaAccumulator.onGlowThresholdChange += new GlobalConsts.DelegateVoid(this.CheckCardGlow);
		}
		if (this.isMainPlayer && !this.HasInitDeck())
		{
			this.InitDeckNew(null, PlayerMetaData.GetCurrAvatarId(), -1, true);
		}
	}
	/// <summary>
	/// The first call switches the phase and starts mana gathering; later calls only advance the
	/// draw timer.
	/// </summary>
	protected virtual void UpdateCotSRunning()
	{
		if (this.currPhase != MagicSchoolPlayerController.PlayerPhases.RUNNING)
		{
			this.currPhase = MagicSchoolPlayerController.PlayerPhases.RUNNING;
			if (this.manaAccumulator != null)
			{
				this.manaAccumulator.StartGatherMana();
			}
		}
		this.UpdateDrawCard();
	}
	/// <summary>
	/// Pausing freezes the timer, and a full hand holds it at the maximum so a draw waits a full
	/// interval after a slot frees. Overshoot carries over: with a 6 second interval, a timer at
	/// -0.1 becomes 5.9 after the draw.
	/// </summary>
	protected void UpdateDrawCard()
	{
		if (GlobalConsts.gamePause)
		{
			return;
		}
		if (this.handExtra.Count >= CotSPlayerController.s_maxCardInHand)
		{
			this.drawCardTimer = CotSPlayerController.s_drawCardMaxTime;
			return;
		}
		this.drawCardTimer -= Time.deltaTime;
		if (this.drawCardTimer > 0f)
		{
			return;
		}
		this.drawCardTimer += CotSPlayerController.s_drawCardMaxTime;
		this.DrawCard(1, -1);
		if (this.isMainPlayer)
		{
			this.CheckCardGlow();
		}
	}
	/// <summary>
	/// Drops the oldest objects from the front of handExtra until it is below the limit; with a
	/// limit of 5 and 5 held, the first is destroyed before the new one is added.
	/// </summary>
	public CardGOController DrawCard(CardBase cardBase, bool setAnimStuff = true)
	{
		if (cardBase == null)
		{
			return null;
		}
		if (this.handExtra == null)
		{
			this.handExtra = new List<CardGOController>();
		}
		CardGOController cardGOController = null;
		while (this.handExtra.Count >= CotSPlayerController.s_maxCardInHand)
		{
			cardGOController = this.handExtra[0];
			this.handExtra.RemoveAt(0);
			if (cardGOController != null)
			{
				cardGOController.DestroyMe(false, true);
			}
		}
		cardGOController = this.BuildCardGameObject(cardBase);
		this.onDrawCard(cardBase);
		if (setAnimStuff && this.animManager != null)
		{
			this.animManager.SetDrawCards(this.deck.GetCardNum(), 18);
			this.animManager.SetCardsInXtraHand(this.handExtra.ToArray(), false);
		}
		SoundManager.PlayAudio(c_soundCardDraw, false);
		return cardGOController;
	}
	/// <summary>
	/// A manaCurveNum of -1 draws without a curve. A value of 0 or more rises by one per attempt,
	/// so StartGame's call tries curves 1, 2, 3 and so on until three cards are drawn. Unlike the
	/// CardBase overload, this one never trims the hand.
	/// </summary>
	protected virtual CardGOController[] DrawCard(int cardsToDraw, int manaCurveNum = -1)
	{
		CardGOController[] drawnCards = new CardGOController[cardsToDraw];
		CardBase cardBase;
		int manaCurve = manaCurveNum;
		// Draws stop after cardsToDraw successes or after cardsToDraw * 3 attempts, whichever
		// comes first.
		// Slots for draws that return null stay null in the result; callers that index [0] rely on
		// at least one success.
		int maxAttempts = cardsToDraw * 3;
		int drawnCount = 0;
		int attempts = 0;
		while (drawnCount < cardsToDraw && attempts < maxAttempts)
		{
			attempts++;
			cardBase = this.deck.DrawCard(false, manaCurve, 0, true);
			if (cardBase != null)
			{
				drawnCards[drawnCount] = this.BuildCardGameObject(cardBase);
				this.onDrawCard(cardBase);
				drawnCount++;
			}
			if (manaCurve >= 0)
			{
				manaCurve++;
			}
		}
		this.animManager.SetDrawCards(this.deck.GetCardNum(), 18);
		this.animManager.SetCardsInXtraHand(this.handExtra.ToArray(), false);
		if (cardsToDraw > 1)
		{
			SoundManager.PlayAudio(c_soundCardDraw3, false);
		}
		else
		{
			SoundManager.PlayAudio(c_soundCardDraw, false);
		}
		return drawnCards;
	}
	/// <summary>
	/// Takes a card object from the pool, binds and owns it, appends it to handExtra and places it
	/// at cardStartPosition.
	/// </summary>
	private CardGOController BuildCardGameObject(CardBase cardBase)
	{
		CardGOController component = ObjectPooling.S_GetObjFromPool(this.cardGOPrefab, false).GetComponent<CardGOController>();
		component.Init(cardBase);
		this.handExtra.Add(component);
		component.SetOwner(this);
		this.SetGoToParent(component.gameObject, this.cardStartPosition);
		component.transform.localScale = Vector3.one;
		this.animManager.SetDrawCardPos(component);
		return component;
	}
	/// <summary>
	/// In single-player mode both controllers count as local, so RecoverPlayedCard uses the
	/// selected card for either side.
	/// </summary>
	private bool IsLocalPlayer
	{
		get
		{
			return this.isMainPlayer || ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER;
		}
	}
	/// <summary>
	/// Mana is floored before the cast check, so 2.9 counts as 2. The gem glow uses HRVReader's
	/// score, while the cast check uses GetHrvScore without the accumulator.
	/// </summary>
	protected virtual void CheckCardGlow()
	{
		int currMana = Mathf.FloorToInt(this.manaAccumulator.GetCurrMana());
		if (this.handExtra != null)
		{
			using (List<CardGOController>.Enumerator enumerator = this.handExtra.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					CardGOController current = enumerator.Current;
					if (current != null)
					{
						if (current.GetCard() != null)
						{
							current.SetGemGlow(CardBase.CheckValidGemColor(current.GetCard().GetGemColor(), HRVReader.GetHRVScore()));
							// The HERE glow marks a card that can be cast now and the CANT glow one that
							// cannot; exactly one of the two is on.
							if (CardBase.CheckCanCast(current.GetCard(), currMana, this.GetHrvScore()))
							{
								current.SetGlow(true, CardGOController.GLOW.HERE);
								current.SetGlow(false, CardGOController.GLOW.CANT);
							}
							else
							{
								current.SetGlow(false, CardGOController.GLOW.HERE);
								current.SetGlow(true, CardGOController.GLOW.CANT);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The player card takes its game id before the base deck init runs. Only the main player
	/// applies the tribe effect and its own name. The seed comes from the local Unity RNG and is
	/// not sent to the other client.
	/// </summary>
	public override void InitDeck(string[] activeDeck, int avatarId = -1, int randSeed = -1, bool randomPos = true)
	{
		if (this.playerCard != null)
		{
			this.playerCard.SetCardGameId(this.GetAndIncrementCardIdCounter());
		}
        base.InitDeck(activeDeck, avatarId, randSeed, randomPos);
        if (this.isMainPlayer)
        {
            this.InitTribeEffect(avatarId);

            SetPlayerName();
        }
        InitializePlayerSeed(UnityEngine.Random.Range(0, int.MaxValue));
    }

    /// <summary>
    /// Queues an action that is not played as a card. The player card is its source and its only
    /// target, and one APPLYEFFECT subaction carries the tribe effect. An avatar with no tribe
    /// effect queues nothing.
    /// </summary>
    protected void InitTribeEffect(int avatarId) {
        if (Debug.isDebugBuild)
        {
            Debug.Log("init tribe ability " + avatarId + " " + name);
        }
        CardBase.EffectsData effect = CotSTribeAbilityManager.GetTribeEffect(avatarId);

        if (effect == null)
        {
            return;
        }

        CotSAction act = new CotSAction();
        act.actionType = CotSAction.ACTIONTYPE.CARDACTIONS;
        act.playCard = false;
        act.sourceCard = playerCard;
        act.sourceCardGameId = playerCard.GetCardGameId();
        act.sourcePlayerId = this.GetPlayerId();

        List<CotSAction.TargetClass> targetClasses = new List<CotSAction.TargetClass>();
        targetClasses.Add(new CotSAction.TargetClass { targetCardId = playerCard.GetCardGameId() });

        List<CotSAction.SubActions> subActions = new List<CotSAction.SubActions>();
        subActions.Add(new CotSAction.SubActions { sourceCardGameId = playerCard.GetCardGameId(), targetCardGameId = playerCard.GetCardGameId(), actType = CotSAction.SubActions.TYPE.APPLYEFFECT, cardEffects = new CardBase.EffectsData[]
            {
                effect
            }
        });

        act.targets = targetClasses.ToArray();
        act.subActions = subActions.ToArray();
        act.timestamp = CotSActionsResolver.GetCurrTimeStamp();

        CotSActionsResolver.S_AddActionToQueue(act, false, false);
    }

    /// <summary>
    /// Picks the deck in this order: debuggingDeck, the activeDeck argument, the PlayerMetaData
    /// active deck, then the debug deck when metadata has not been initialised. A randSeed of -1
    /// leaves Unity's RNG as it is.
    /// </summary>
    public void InitDeckNew(PlayerMetaData.InventoryCardData[] activeDeck, int avatarId = -1, int randSeed = -1, bool randomPos = true)
    {
        if (this.playerCard != null)
        {
            this.playerCard.SetCardGameId(this.GetAndIncrementCardIdCounter());
        }
        this.hasInitDeck = true;
        if (randSeed != -1)
        {
            UnityEngine.Random.InitState(randSeed);
        }
        if (this.debuggingDeck != null && this.debuggingDeck.Length > 0)
        {
            this.deck = CardDeck.GenerateDeck(this.debuggingDeck, true, this);
        }
        else
        {
            if (activeDeck != null && activeDeck.Length > 0)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("ACTIVEDECK IS NOT NULL");
                }
                this.deck = CardDeck.GenerateDeck(activeDeck, randomPos, this);

                this.receivedActiveDeck = activeDeck;
            }
            else
            {
                if (!PlayerMetaData.HasInit())
                {
                    this.deck = CardDeck.GetDebugDeck(this);
                }
                else
                {
                    this.receivedActiveDeck = PlayerMetaData.GetActiveDeckObj();
                    this.deck = CardDeck.GenerateDeck(receivedActiveDeck, true, this);
                }
                
            }
        }
        bool allDecksInit = true;
        int playerCount = 0;
        foreach (MagicSchoolPlayerController current in MagicSchoolPlayerController.playerList)
        {
            if (!current.HasInitDeck())
            {
                allDecksInit = false;
            }
            playerCount++;
        }
        if (this.isMainPlayer)
        {
            AvatarLoader.S_SetPlayer1Ava(avatarId);

            // Online, the seed is sent to all clients including this one, so every client seeds
            // this player card the same way; offline it is applied directly.
            int randomSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

            SetPlayerName();

            if (ConnectionSettings.GameMode == GAMEMODE.ONLINEMULTIPLAYER)
            {
                photonView.RPC("InitializePlayerSeed", PhotonTargets.All, new object[] { randomSeed });
                photonView.RPC("InitializePlayerAvatar", PhotonTargets.Others, new object[] { avatarId });
                photonView.RPC("InitializeOpponentName", PhotonTargets.Others, new object[] { PlayerMetaData.GetUsername() });
            }
            else
            {
                InitializePlayerSeed(randomSeed);
            }
        }
        else if (!this.isMainPlayer)
        {
            AvatarLoader.S_SetPlayer2Ava(avatarId);
        }
        // The tribe effect is queued here for the main player, and offline for both players; online,
        // InitializePlayerAvatar queues it for the opponent on the receiving client.
        if (this.isMainPlayer || ConnectionSettings.GameMode != GAMEMODE.ONLINEMULTIPLAYER)
        {
            this.InitTribeEffect(avatarId);
        }
    }

    private void SetPlayerName()
    {
        if (playerName != null)
        {
            foreach (TextBouncer txt in playerName)
            {
                txt.text = PlayerMetaData.GetUsername();
            }
        }
    }

    [PunRPC]
    public void InitializeOpponentName(string receivedName)
    {
        if (opponentName != null)
        {
            foreach (TextBouncer txt in opponentName)
            {
                txt.text = receivedName;
            }
        }
    }

    [PunRPC]
    public void InitializePlayerSeed(int randomSeed)
    {
        playerCard.InitializeRandom(randomSeed);
    }

    [PunRPC]
    public void InitializePlayerAvatar(int id)
    {
        AvatarLoader.S_SetPlayer2Ava(id);
        InitTribeEffect(id);
    }

    /// <summary>
    /// Runs only for the main player. Each id is recorded before its augments are removed, so an id
    /// that repeats in the array is handled once.
    /// </summary>
    protected void CheckCardAugmentUse(PlayerMetaData.InventoryCardData[] cards)
    {
        if (cards == null)
        {
            return;
        }

        if (!isMainPlayer)
        {
            return;
        }

        if (ucIdAugChecked == null)
        {
            ucIdAugChecked = new List<int>();
        }

        foreach (PlayerMetaData.InventoryCardData icd in cards)
        {
            if (ucIdAugChecked.Contains(icd.userCardId))
            {
                continue;
            }

            ucIdAugChecked.Add(icd.userCardId);

            PlayerMetaData.RemoveCardAugments(icd.userCardId);
        }
    }

    /// <summary>
    /// Runs for each played card and shares ucIdAugChecked with the array overload, so a card
    /// already handled at StartGame is skipped.
    /// </summary>
    protected void CheckCardAugmentUse(CardBase card)
    {
        if(card == null)
        {
            return;
        }

        if(ucIdAugChecked == null)
        {
            ucIdAugChecked = new List<int>();
        }


        if (!isMainPlayer)
        {
            return;
        }

        if (ucIdAugChecked.Contains(card.GetUserCardId()))
        {
            return;
        }

        ucIdAugChecked.Add(card.GetUserCardId());

        PlayerMetaData.RemoveCardAugments(card.GetUserCardId());
    }
}
