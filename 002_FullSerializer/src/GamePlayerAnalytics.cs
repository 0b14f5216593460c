/*
 * Forwards one duelist's health, card draws and mana to both analytics interfaces, labelled as
 * player or opponent by the controller's isMainPlayer. It hooks events on the assigned player
 * controller and mana accumulator in Start, and sends the current health straight away.
 */
using UnityEngine;

//------------------------------------------------------------------------------
// Send specific in-game analytics 
//------------------------------------------------------------------------------

public class GamePlayerAnalytics : MonoBehaviour 
{

	public CotSPlayerController player;
	public CotSManaAccumulator manaAccumulator;
	HRVWrapper hrvWrapper;
	
	protected bool isPlayer;
	protected float analyticsTimer;
	protected bool doAnalytics = true;

	/// <summary>
	/// With no player assigned the component disables itself. Unity then skips Start, so no events
	/// are hooked.
	/// </summary>
	void Awake()
	{
		doAnalytics = true;
		
		if(player == null || doAnalytics == false)
		{
			enabled = false;
			return;
		}
	}

	void Start () 
	{
		hrvWrapper = GetComponent<HRVWrapper>();
		
		if( player != null)
		{
			// Read once in Start, so every later event uses the player or opponent label decided
			// here.
			isPlayer = player.isMainPlayer;
			
			player.onHealthChange += SendHealthAnalytics;
			player.onDrawCard += OnDrawCard;
			
			// Sends the starting health right away rather than waiting for the first change.
			SendHealthAnalytics();
		}

		if (manaAccumulator != null) {
			manaAccumulator.onManaChange += SendManaAnalytics;
		}

	}
	
	void Update () 
	{	
		if(player != null)
		{	
		}
	}
	
	protected void OnDrawCard(CardBase card)
	{
		if(doAnalytics == false || card == null)
			return;
			
		GameAnalyticsInterface.DuelPlayerDrawCard(isPlayer,card.cardId);
		TrialManagerAnalyticsInterface.DuelPlayerDrawCard(isPlayer,card.cardId);
	}
	
	protected void OnPlayCard(string val)
	{
		if(doAnalytics == false)
			return;
			
		GameAnalyticsInterface.DuelPlayerPlayCard(isPlayer,val);
		TrialManagerAnalyticsInterface.DuelPlayerPlayCard(isPlayer,val);
	}
	
	protected void SendHealthAnalytics()
	{
		if(doAnalytics == false)
			return;
			
		GameAnalyticsInterface.DuelPlayerDefence(isPlayer,player.health);
		TrialManagerAnalyticsInterface.DuelPlayerDefence(isPlayer, player.health);
	}
	
	protected void SendManaAnalytics()
	{
		if(doAnalytics == false)
			return;
			
		// Mana is rounded down before sending, so 3.7 is reported as 3.
		GameAnalyticsInterface.DuelPlayerMagicPower(isPlayer,Mathf.FloorToInt(manaAccumulator.GetCurrMana()));
		TrialManagerAnalyticsInterface.DuelPlayerMagicPower(isPlayer, Mathf.FloorToInt(manaAccumulator.GetCurrMana()));
	}
	
	/// <summary>
	/// Counts down in unscaled time, so a paused timeScale does not stop it. When the timer reaches
	/// zero, 2 seconds is added instead of resetting it, which keeps a steady cadence. Example:
	/// timer 0.01 with a 0.03 frame gives -0.02, so HRV is sent and the timer becomes 1.98.
	/// </summary>
	protected void UpdateAnalytics()
	{
		analyticsTimer -= Time.unscaledDeltaTime;

		if(analyticsTimer > 0)
			return;

		analyticsTimer += 2.0f;

		GameAnalyticsInterface.DuelPlayerHRV(hrvWrapper.HRV);
	}
}
