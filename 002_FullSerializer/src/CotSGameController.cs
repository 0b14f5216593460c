/*
 * Runs one duel's lifecycle for a scene-wide singleton reached through static wrappers: a timed
 * countdown, a running phase, and then the game end. Unity's Update calls whatever method
 * updateDelegate holds, so the phase methods move the match on by swapping that delegate
 * (countdown, then running) or by clearing it. During the countdown, scheduled animator triggers
 * fire at their computed times. The end comes from a dead-player notification, the opponent
 * leaving or the local client disconnecting. Each of these paths stops updates, tells the player
 * controller and the game state, and records win or loss, rating, rewards, analytics and
 * leaderboard counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class CotSGameController : Photon.MonoBehaviour {
    /// <summary>
    /// Singleton set in Awake and cleared in OnDestroy; the static accessors check it and fall back
    /// to a default when no controller exists.
    /// </summary>
    protected static CotSGameController cotsg;

    public bool useBreathCountdown;
    public WinLoseScreen gameEndGO;
    public AnimEventController gameEndAnim;

    public AnimTrigTiming[] countdownAnims;
    public bool singlePlayerDebugMode;

    /// <summary>
    /// Working copy of countdownAnims; CheckTrigTiming removes each entry once it fires.
    /// </summary>
    protected List<AnimTrigTiming> currentTrigTimings;

    /// <summary>
    /// Seconds of pre-game countdown; InitStart replaces it with one beat length when
    /// useBreathCountdown is set.
    /// </summary>
    public float countdownTime = 5.0f;
    private bool gameStarted = false;

    protected PHASE currPhase;
    protected float timer = 0;

    protected GlobalConsts.DelegateVoid updateDelegate;

    /// <summary>
    /// Largest realTiming among the unfired triggers. CheckTrigTiming skips its scan while the
    /// countdown timer is still above this value. It stays -1 until InitStart sets it.
    /// </summary>
    protected float nextTrigTiming = -1; 

    protected float currDeltaTime = 0;
    protected float currentGameTime = 0;
    
    /// <summary>
    /// Outcome flags set by the end paths and read by DoGameEndProcesses, ArePlayersAlive and
    /// DoGameEndAnim.
    /// </summary>
    protected bool playerDead = false;
    protected bool oppDead = false;

    private float timeWhenMatchStarted = 0;

    #region Statics 
    public static void TryCheckSurrender() {
        if (cotsg == null) return;
    }

    /// <summary>
    /// Reports READY when no controller exists, the same value a new controller starts in.
    /// </summary>
    public static PHASE GetCurrPhase() {
        if (cotsg == null) return PHASE.READY;

        return cotsg.currPhase;
    }

    public static bool CotSGameMode() {
        return (cotsg != null);
    }

    public static float GetDeltaTime() {
        return 0;
    }

    public static void S_DoGameEndAnim() {
        if (cotsg != null) {
            cotsg.DoGameEndAnim();
        }
    }

    /// <summary>
    /// Seconds since InitStart when a controller exists, else raw Time.time.
    /// </summary>
    public static float S_GetCurrentTime() {
        if (cotsg != null) {
            return cotsg.GetCurrentTime();
        }

        return Time.time;
    }

    /// <summary>
    /// Before InitStart the start mark is 0, so this equals Time.time.
    /// </summary>
    private float GetCurrentTime() {
        return Time.time - timeWhenMatchStarted;
    }

    #endregion

    #region GameStates 
    /// <summary>
    /// Proceeds only from READY, so later calls return. Example: with BPM 120 and breath countdown
    /// on, countdownTime becomes 60 / 120 = 0.5 seconds.
    /// </summary>
    public virtual void InitStart() {
        if (currPhase != PHASE.READY) return;

        timeWhenMatchStarted = Time.time;

        currPhase = PHASE.COUNTDOWN;
        if (useBreathCountdown) {
            countdownTime = 60.0f / GlobalConsts.BPM * 1.0f;
        }
        timer = countdownTime;
        updateDelegate = UpdateCountdown;

        if (countdownAnims != null && countdownAnims.Length > 0) {
            currentTrigTimings = new List<AnimTrigTiming>(countdownAnims);

            // Starting the next trigger time at the full countdown makes the first CheckTrigTiming
            // call scan the list.
            nextTrigTiming = timer;

            foreach (var anim in countdownAnims) {
                if (anim != null) {
                    // Each entry converts its authored timing into a countdown-timer threshold
                    // before any frame runs.
                    anim.ProcessRealTiming(timer);
                }
            }
        }
    }

    public void OnlyDisconnect() {
        if (ConnectionSettings.GameMode == GAMEMODE.MULTIPLAYER) {
            ConnectionManager.Disconnect();
        } 
    }

    /// <summary>
    /// Undoes the scene-wide settings made by Awake and DoGameEnd so they don't carry into a later
    /// scene.
    /// </summary>
    void OnDestroy() {
        // The instance check keeps a newer controller's registration if one has replaced this one.
        if (cotsg == this) cotsg = null;
        GameAnalyticsInterface.DuelExit(); //For proper duel analytics logging.
        TrialManagerAnalyticsInterface.DuelExit();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        CotSStackToken.s_gameEnded = false;
    }

	void Awake () {
        cotsg = this;
        // Keeps the screen awake for the duel; OnDestroy restores the system setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void Start() {
        timer = 1.0f;
        Init();

        // Debug mode forces single-player after Init, so ResolveMMR then uses the single-player
        // rating step.
        if (singlePlayerDebugMode) {
            ConnectionManager.Disconnect();
            ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;
        }
    }

    /// <summary>
    /// Registers OnDeadPlayer with both death sources; the END check in OnDeadPlayer makes a second
    /// notification return early.
    /// </summary>
    protected virtual void Init() {
        timer = 1.0f;

        updateDelegate = null;
        
        MSBoardManager.AddOnHasDeadPlayer(OnDeadPlayer); //Used to detect when someone loses.
        CotSGameState.AddOnDeadPlayerDel(OnDeadPlayer); //Used to detect when someone loses (Card-based)

        //For analytics
        CachedDataLogging.SetEventDict("InGame", 1);

        //For local project analytics.
        GameAnalyticsInterface.DuelEnter();
        TrialManagerAnalyticsInterface.DuelEnter();
    }

    protected void UpdateWaitNetworkSetup() { //If in Multiplayer, we wait until both Players' SetupNet() is done, then InitStart. Else just do InitStart.
		
		// Consumes the 1-second timer set in Start and Init before starting the countdown.
		timer -= Time.deltaTime;
		if (timer > 0) return;

		InitStart();
    }

    void Update () {
        if (updateDelegate != null) updateDelegate();
    }

    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus == true) {
            ConnectionManager.Disconnect();
        } 
    }
    #endregion

    #region Update (Core)
    protected void UpdateCountdown() { //Manage the final countdown before game.
        timer -= Time.deltaTime;
        CheckTrigTiming();
        // CheckTrigTiming runs before the timeout check, so triggers due on the last countdown
        // frame still fire.
        if (timer > 0) return;
        
        updateDelegate = UpdateRunning;
    }

    protected void UpdateRunning() { //Manage the actual game over here, such as enabling controls for the player.
        if (currPhase != PHASE.RUNNING) {
            if (Debug.isDebugBuild) Debug.LogWarning("UpdateRunning GAME STARTED " + gameStarted);
            // gameStarted makes the start calls happen once; CotSGameState.S_GameStart begins the
            // minion attack and status updates.
            if (!gameStarted) {
                gameStarted = true;
                currPhase = PHASE.RUNNING;
                
                CotSPlayerController.S_StartGame();
                CotSGameState.S_GameStart();
            }
        }

        // While paused the phase still advances, but game time stops accumulating.
        if (GlobalConsts.gamePause) return;

        currDeltaTime = Time.deltaTime;
        currentGameTime += Time.deltaTime;
    }

    protected void UpdateDone() { //Manage poststate here.
        if (currPhase != PHASE.END) {
            currPhase = PHASE.END; 
        }
    }

    /// <summary>
    /// Positive timing fires that many seconds after the countdown starts; negative timing fires
    /// that many seconds before it ends. Example: a 5-second countdown with timings 1 and -2 gives
    /// realTimings 4 and 2. nextTrigTiming becomes 4 after the first scan, the first trigger fires
    /// once timer drops below 4, and the second fires below 2.
    /// </summary>
    protected void CheckTrigTiming() {
		if (nextTrigTiming < timer) return;

		float newNextTiming = 0;
		// Fired and null entries are collected and removed after the loop, because the list can't
		// change while foreach walks it.
		List<AnimTrigTiming> animsToRemove = new List<AnimTrigTiming>();

		foreach (var anim in currentTrigTimings) {
			if (anim != null) {
				if (anim.realTiming > timer) {
					animsToRemove.Add(anim);

                    if(anim.animTriggerer != null) {
                        switch (anim.trigger) {
                            case (AnimTrigTiming.TRIGGER.START):
                                anim.animTriggerer.TriggerStart();
                                break;
                            case (AnimTrigTiming.TRIGGER.END):
                                anim.animTriggerer.TriggerEnd();
                                break;
                            case (AnimTrigTiming.TRIGGER.BOOLTRUE):
                                anim.animTriggerer.BoolPlayTrue(string.Empty);
                                break;
                            case (AnimTrigTiming.TRIGGER.BOOLFALSE):
                                anim.animTriggerer.BoolPlayFalse(string.Empty);
                                break;
                        }
                    }
				}
				else if (anim.realTiming > newNextTiming) {
					newNextTiming = anim.realTiming;
				}
			}
			else {
				animsToRemove.Add(anim);
			}
		}
        
		if (animsToRemove.Count > 0) {
			foreach (var anim in animsToRemove) {
				currentTrigTimings.Remove(anim);
			}
		}

		nextTrigTiming = newNextTiming;
    }
    #endregion
    #region GameEnd 
    /// <summary>
    /// Returns once the phase is END, so only the first death notification ends the match.
    /// </summary>
    protected void OnDeadPlayer() {
        if (currPhase == PHASE.END) return;

        MagicSchoolPlayerController.HasDeadPlayer(true);

        currPhase = PHASE.END;
        // Clearing the delegate stops the countdown or running update before the end processes
        // run.
        updateDelegate = null;
        DoGameEnd();
    }

    public void OpponentQuit() {
        // Only a running match ends this way; the opponent leaving counts as a win unless
        // playerDead was already set.
        if (currPhase != PHASE.RUNNING) return;

        updateDelegate = null;
        currPhase = PHASE.END;

        oppDead = true;

        CotSPlayerController.S_GameEnd();
        CotSGameState.S_GameEnd();

        DoGameEndProcesses((oppDead && !playerDead));

        CotSGameAnimManager.SetDoGameEnd(true);
    }

    public void Disconnect() {
        if (currPhase != PHASE.RUNNING) return;

        updateDelegate = null;
        currPhase = PHASE.END;
        // Marking the local player dead makes the recorded result a loss.
        playerDead = true;

        CotSPlayerController.S_GameEnd();
        CotSGameState.S_GameEnd();

        DoGameEndProcesses((oppDead && !playerDead));

        CotSGameAnimManager.SetDoGameEnd(true);
    }

    public bool ArePlayersAlive() {
        return (oppDead == false && playerDead == false);
    }

    /// <summary>
    /// The flags are reset, then recomputed from health: an opponent at 0 or less sets oppDead, and
    /// the main player at 0 or less sets playerDead. A draw, with both set, is recorded as a loss.
    /// </summary>
    protected virtual void DoGameEnd() {
        CotSPlayerController.S_GameEnd();
        CotSGameState.S_GameEnd();

        MagicSchoolPlayerController[] players = MagicSchoolPlayerController.GetPlayerList();
        playerDead = oppDead = false;

        foreach (var player in players) {
            if (player.health <= 0) {
                if (!player.isMainPlayer) oppDead = true;
                else playerDead = true;
            }

            if (player.animManager != null) {
                player.animManager.SetMinimized(true); //Kinda hacky way to put away the avatars for now.
            }
        }

        bool playerWin = (oppDead && !playerDead);
        DoGameEndProcesses(playerWin);

        CotSStackToken.s_gameEnded = true;
    }

    protected void DoGameEndProcesses(bool win) {
        // Stores the result for the reward screen before the claim request, whose callback is
        // OnDoneSendResult.
        CotSWinChestSceneController.SetSendingResultFlag(true, win);

        if (win) {
            PlayerMetaData.IncrementDeckWin(1);
            TimerPointsUI.AddMSWin();
        }
        else {
            PlayerMetaData.IncrementDeckLoss(1);
        }

        ResolveMMR(win);
        DataLogging.S_GameEndClaimReward(win, CotSWinChestSceneController.OnDoneSendResult);

        GameAnalyticsInterface.DuelWinLose(win); //For local project analytics.
        TrialManagerAnalyticsInterface.DuelWinLose(win);

        Leaderboard.LeaderBoardData playerLbd = Leaderboard.GetPlayerLeaderboardData();
        // Local leaderboard counters change only when leaderboard data exists.
        if (playerLbd != null) {
            if (win) playerLbd.wins++;
            else playerLbd.losses++;
        }    
    }

    /// <summary>
    /// Rating moves by the same amount up or down, and any mode other than single-player uses the
    /// multiplayer step. Example: with a gain of 20, a loss adds -20.
    /// </summary>
    private void ResolveMMR(bool win) {
        if (ConnectionSettings.GameMode == GAMEMODE.SINGLEPLAYER) {
            if (win) {
                PlayerMetaData.AddPlayerMMR(ConnectionSettings.MMRGainSingleplayer);
            }
            else {
                PlayerMetaData.AddPlayerMMR(-ConnectionSettings.MMRGainSingleplayer);
            }
        }
        else {
            if (win) {
                PlayerMetaData.AddPlayerMMR(ConnectionSettings.MMRGainMultiplayer);
            }
            else {
                PlayerMetaData.AddPlayerMMR(-ConnectionSettings.MMRGainMultiplayer);
            }
        }

        DataLogging.S_MMRUpdate(PlayerMetaData.GetPlayerMMR(), DoneUpdatingMMR);
    }

    /// <summary>
    /// A zero result ends the exchange. Any other result is sent back through S_MMRUpdate with this
    /// method as the callback again, so the exchange repeats until zero comes back.
    /// </summary>
    protected void DoneUpdatingMMR(int result) { //For mmr
        if (result == 0) {
        }
        else {
            DataLogging.S_MMRUpdate(result, DoneUpdatingMMR);
        }
    }

    /// <summary>
    /// Any case without oppDead, including neither flag set, shows the loss screen; on a draw both
    /// death triggers fire.
    /// </summary>
    protected void DoGameEndAnim() {
        if (gameEndGO != null) {
            if (oppDead && playerDead) {
                gameEndGO.ShowScreen(WinLoseScreen.RESULT.DRAW, "DRAW!!", "You and your foe eliminated each other!");
            }
            else if (oppDead) {
                gameEndGO.ShowScreen(WinLoseScreen.RESULT.WIN, "Congratulations!", "You have vanquished your foe in a duel of magic!");
            }
            else {
                gameEndGO.ShowScreen(WinLoseScreen.RESULT.LOSE, "You Lost!", "You have been bested by your foe in magic.");
            }
        }

        if (gameEndAnim != null) {
            if (playerDead) {
                gameEndAnim.TriggerStr("Die_P");
            }
            if (oppDead) {
                gameEndAnim.TriggerStr("Die_O");
            }
        }
    }
    #endregion

    #region Network 
    /// <summary>
    /// Photon callback when another player leaves the room.
    /// </summary>
    void OnPhotonPlayerDisconnected() {
        OpponentQuit();
    }

    /// <summary>
    /// Photon callback when this client loses its connection; Disconnect treats it as a loss.
    /// </summary>
    void OnDisconnectedFromPhoton() {
        Disconnect();
    }
    #endregion

    /// <summary>
    /// READY is the enum's default value, so a new controller starts there.
    /// </summary>
    public enum PHASE {
        READY, COUNTDOWN, RUNNING, END, 
    }

    /// <summary>
    /// Serialized per-trigger settings; ProcessRealTiming must run before realTiming is read.
    /// </summary>
    [System.Serializable]
    public class AnimTrigTiming {
        public enum TRIGGER {
            START, END, BOOLTRUE, BOOLFALSE,
        }

        public AnimatorTriggerer animTriggerer;
        public TRIGGER trigger;

        public float timing;
        protected float m_realTiming;

        /// <summary>
        /// Converts timing into the countdown-timer value at which the trigger fires; the sign of
        /// timing chooses whether it counts from the start or from the end.
        /// </summary>
        public void ProcessRealTiming(float totalTime) {
            if (timing < 0) {
                m_realTiming = -timing;
            }
            else {
                m_realTiming = totalTime - timing;
            }
        }

        public float realTiming {
            get {
                return m_realTiming;
            }
            set {
                m_realTiming = value;
            }
        }

    }
}
