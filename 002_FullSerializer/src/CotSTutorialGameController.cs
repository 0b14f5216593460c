/*
 * Tutorial game controller: the match starts only through DoStart while still READY, Init forces
 * single-player mode, and on game end the result counts as a win only when the opponent is dead
 * and the player is not, which is reported both to the chest scene and to onGameEnd.
 */
using UnityEngine;

public class CotSTutorialGameController : CotSGameController 
{	
	public GlobalConsts.DelegateBool onGameEnd;

	
	public void DoStart()
	{		
		if(currPhase != PHASE.READY) return;
		
		InitStart();
	}
	
	protected override void Init()
	{
		timer = 1f;
		
		MSBoardManager.AddOnHasDeadPlayer(OnDeadPlayer);
		CotSGameState.AddOnDeadPlayerDel(OnDeadPlayer);
		
		CachedDataLogging.SetEventDict("InGame", 1f);
		
		GameAnalyticsInterface.DuelEnter();
		TrialManagerAnalyticsInterface.DuelEnter();
		
		ConnectionManager.Disconnect();
		ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;		
	}

	protected override void DoGameEnd()
	{
		CotSPlayerController.S_GameEnd();
		CotSGameState.S_GameEnd();

		MagicSchoolPlayerController[] players = MagicSchoolPlayerController.GetPlayerList();

		playerDead = false;
		oppDead = false;

		foreach (MagicSchoolPlayerController p in players) 
		{
			if (p.health <= 0) 
			{
				if (!p.isMainPlayer)
					oppDead = true;
				else
					playerDead = true;
			}
			if (p.animManager != null) 
			{
				p.animManager.SetMinimized(true);
			}
		}
		
		// If both sides reach 0 health together, this is a loss.
		bool win = (oppDead && !playerDead);
		CotSWinChestSceneController.SetSendingResultFlag(true, win);
		if(onGameEnd != null) onGameEnd(win);

	}
}
