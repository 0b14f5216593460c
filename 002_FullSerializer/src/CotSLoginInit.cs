/*
 * Runs a Unity scene's login sequence as a chain of callbacks. The first Update starts a server
 * auth check, and each finished remote call starts the next step: a school sensor list, privacy
 * policy acceptance, a version check, card id mapping, social or generated-id login, user creation
 * or session start, inventory and deck checks, then chest, season, leaderboard, rank and sensor
 * data. At the end the login objects are swapped for the post-login ones. All stages share one
 * retries counter, and one updateDelegate runs whichever per-frame timer is active. The login type
 * and any generated external id persist in PlayerPrefs between runs.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

public class CotSLoginInit : MonoBehaviour {

    [SerializeField]
    protected bool hasNSLogin = true;
    [SerializeField]
    protected string slPlatform = "Google Play";

    /// <summary>
    /// Seconds UpdateRetrySocialLogin waits before a failed social login is tried again.
    /// </summary>
    public float retryTimer = 5f;
    /// <summary>
    /// Retry budget copied into retries at Start and at several stage resets; debug builds force it
    /// to 1.
    /// </summary>
    public int retryTimes = 2;

    /// <summary>
    /// Enables both the 10 second social login timeout and the connecting and retrying notices.
    /// </summary>
    public bool doSocialLoginTimeout;

    protected string external_id = "nsl8.059853E+14";
    protected string uname = String.Empty;
    protected string email = String.Empty;
    /// <summary>
    /// Generated external id for the non-social account, loaded from PlayerPrefs by
    /// CheckPreviousLoginType or created by GenerateNSLEid; empty means none exists yet.
    /// </summary>
    protected string nslEid = string.Empty;

    /// <summary>
    /// One counter shared by every stage of the chain. Some stages reset it before starting and
    /// some do not, so a stage can start with whatever an earlier stage left.
    /// </summary>
    protected int retries = 2;
    /// <summary>
    /// Counts down only while UpdateWaitSocialLoginTimeout is the active updateDelegate.
    /// </summary>
    protected float slTimeoutTimer = -1f;

    /// <summary>
    /// PlayerPrefs keys: the stored int is 1 (NOSOCIAL) after a generated-id login and 2 after a
    /// successful social login.
    /// </summary>
    protected const string c_prevLoginType = "settings_prevLoginType";
    protected const string c_nslEid = "settings_nslEid";

    /// <summary>
    /// Static, so other code can read it after this object is gone; Start resets it and only
    /// GetInventoryCB sets it.
    /// </summary>
    public static bool tutorialMode = false; 

    /// <summary>
    /// Cleared on devices whose model matches the markers in Start; it suppresses the social login
    /// notices there.
    /// </summary>
    protected bool showFailSL = true;

    public SocialWrapper socialWrapper;

    public UISpinner loginSpinner;
    public FillBar autologinFillbar;
    public UIPromptController loginPrompt;

    /// <summary>
    /// Objects shown while logging in; OnDoneLogin hides them and shows doneLoginEnable.
    /// </summary>
    public GameObject[] loginGOs;
    public GameObject[] doneLoginEnable;

    /// <summary>
    /// Static, so the chosen type survives scene reloads and can be read through GetLoginType.
    /// </summary>
    protected static LOGINTYPE currLoginType = LOGINTYPE.SOCIAL;

    public CotSLoginTutorialHook tutorialHook;

    public bool debugDoStartTutorial = false;
    public bool skipVersionCheck = false;

    public PrivatePolicy privatePolicy;

    public CloseAppTimer quitPanel;

    public DialogBubbleController notification;
    public DialogBubbleController notificationBlue;

    /// <summary>
    /// Set only when a quitPanel closing starts; from then on both DoQuit overloads return at once.
    /// </summary>
    protected bool doingQuit = false;

    /// <summary>
    /// Set when the policy menu is accepted during this run; TryLoginResult and LoginCreateUserCB
    /// use it to skip a second prompt and to record the terms.
    /// </summary>
    protected bool donePrivatePolicy = false;

    protected HRVReader hrvReader;
    /// <summary>
    /// doingLogin makes Update start the chain only once; slTimedOut makes any social login reply
    /// that arrives after the timeout be ignored.
    /// </summary>
    protected bool doingLogin = false, slTimedOut = false;

    /// <summary>
    /// Shared countdown for the social retry delay and the quit wait, which never run together
    /// because both are driven through updateDelegate.
    /// </summary>
    protected float timer;

    /// <summary>
    /// updateDelegate runs every frame from Update. onOkPrivatePolicy is the step resumed after the
    /// policy is accepted. onCheckExists and onCheckNoExists are the branches CheckUserExistCB
    /// picks between.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateDelegate, onOkPrivatePolicy, onCheckExists, onCheckNoExists;

    /// <summary>
    /// One shared generator for GenerateNSLEid; SecureRange locks on it before use.
    /// </summary>
    protected static readonly RandomNumberGenerator s_nslRng = RandomNumberGenerator.Create();

    /// <summary>
    /// Cast to int for PlayerPrefs, so the values are 0, 1 and 2; DoLoginTypes has no branch for
    /// SHORTLEASH.
    /// </summary>
    public enum LOGINTYPE {
        SOCIAL,
        NOSOCIAL,
        SHORTLEASH
    }

    /// <summary>
    /// Resets game-start and tutorial flags, restores the previous login type and shows the login
    /// objects. It does not start any network call; Update does that on the first frame.
    /// </summary>
    protected void Start() {
        HRVReader.s_canStartGame = false;

        tutorialMode = false;

        // Must run before Update starts the chain, because DoLoginTypes and DoNonSocialLogin read
        // the currLoginType and nslEid it restores.
        CheckPreviousLoginType();

        SetFillbar(0f);

        hrvReader = HRVReader.GetInstance();

        if (loginGOs != null) {
            foreach (GameObject go in loginGOs) {
                go.SetActive(true);
            }
        }

        if (doneLoginEnable != null) {
            foreach (GameObject go in doneLoginEnable) {
                go.SetActive(false);
            }
        }

        // With retryTimes 1, the first failed social login falls straight back to non-social
        // login.
        if (Debug.isDebugBuild) {
            retryTimes = 1;
        }
        retries = retryTimes;

        // Falls back to the main bubble so later code only has to check notificationBlue for null.
        if (notificationBlue == null) {
            notificationBlue = notification;
        }

        // Upper-cases the model and disables social failure notices when it contains the first or
        // third marker or starts with the second.
        string dm = SystemInfo.deviceModel;
        //AMAZON
        //KF
        //KINDLE FIRE
        if ((!string.IsNullOrEmpty(dm) && (dm.ToUpper().IndexOf("AMAZON") >= 0 || dm.ToUpper().IndexOf("KF") == 0)) || dm.ToUpper().IndexOf("KINDLE FIRE") >= 0) {
            showFailSL = false;
        }
    }

    public static LOGINTYPE GetLoginType() {
        return currLoginType;
    }

    /// <summary>
    /// Stores the id and marks the login type as NOSOCIAL, so the next Start resumes that account.
    /// </summary>
    public static void S_SetNSLExternId(string exId) {
        SaveNSLEid(exId);
    }

    /// <summary>
    /// The first frame sets doingLogin and starts the chain. Every frame after that only runs the
    /// active timer, if there is one.
    /// </summary>
    protected void Update() {
        if (!doingLogin) {
            doingLogin = true;
            CheckServerConnection();
        }

        if (updateDelegate != null) {
            updateDelegate();
        }
    }

    /// <summary>
    /// Lets a tap quit early, but only while the 10 second wait after a connection error is
    /// running.
    /// </summary>
    public void TapQuitDialog() {
        if (updateDelegate != UpdateWaitClose) { return; }

        if (doingQuit) { return; }

        DoQuit(false);
    }

    /// <summary>
    /// Sets the id and name used by the next OnTryLogin or DoCreateUser, and clears the email.
    /// </summary>
    public void SetData(string exId, string un) {
        external_id = exId;
        uname = un;
        email = String.Empty;
    }

    /// <summary>
    /// Callback from socialWrapper. Success stores login type 2 and logs in with external_id.
    /// Failure spends a retry; with retries at 2, the first failure schedules a retry after
    /// retryTimer and the second falls back or quits.
    /// </summary>
    protected void SocialWrapperLoginReturn(bool ret) {
        // The timeout already switched to non-social login, so a late reply must not start a
        // second login path.
        if (slTimedOut) { return; }

        // Cancels the timeout only if it is still the active updateDelegate, so a pending retry
        // delay is left alone.
        StopWaitSLTimeout();

        if (ret) {
            SetSLLoginType();
            OnTryLogin();
        }
        else {
            retries--;
            if (retries <= 0) {
                DebugPlayerUI.AddSystemText("Reached maximum retries");
                if (hasNSLogin) {
                    DoNonSocialLogin();
                }
                else {
                    if (Debug.isDebugBuild) {
                        if (notification != null) {
                            notification.ShowText("Debug mode", true, 2f);
                        }
                        Debug.Log("SocialWrapperLoginReturn " + ret);
                        OnTryLogin();
                    }
                    else {
                        DoQuit(true);
                    }
                }
            }
            else {
                if (doSocialLoginTimeout && showFailSL && notificationBlue != null) {
                    notificationBlue.ShowText("Failed " + slPlatform + " Authentication.\n Retrying...", true, 2f);
                }

                DebugPlayerUI.AddSystemText("Social Login failed. Retrying");

                // The retry starts from Update once timer has counted down from retryTimer.
                updateDelegate = UpdateRetrySocialLogin;
                timer = retryTimer;
            }
        }
    }

    /// <summary>
    /// Rough version check.
    /// </summary>
    protected void DoVersionCheck() {
        DebugPlayerUI.AddSystemText("Version check");

        // Without a reply the retry count is spent in GetVersioningRet. Debug builds still go on
        // to card mapping after the last failure.
        DataLogging.S_GetVersion(GetVersioningRet);
        if (autologinFillbar != null) {
            autologinFillbar.SetFillBarFrac(0.1f);
        }
    }

    /// <summary>
    /// A null reply counts as a failed request. Otherwise the store page is opened and a quit
    /// starts when the remote build is newer. Card mapping is requested in both cases.
    /// </summary>
    protected void GetVersioningRet(DataLogging.GetVersioning ret) {
        if (ret == null) {
            retries--;
            if (retries <= 0) {
                DebugPlayerUI.AddSystemText("Reached maximum retries");
                if (Debug.isDebugBuild) {
                    Debug.Log("GetVersioningRet " + ret);
                    DataLogging.S_InitCardIdMapper(CardIdMapperCB);
                }
                else {
                    DoQuit(true);
                }
            }
            else {
                DebugPlayerUI.AddSystemText("Version check failed. Retrying");
                DataLogging.S_GetVersion(GetVersioningRet);
            }
            return;
        }

        Debug.Log("bundle identifier " + Application.identifier);

        // CompareVersion returns false only when the remote android_build is newer than
        // Application.version.
        if (!CompareVersion(ret.android_build)) {
            Application.OpenURL("market://details?id=com.welratro.cots");
            DoQuit(false);
        }

        DataLogging.S_InitCardIdMapper(CardIdMapperCB);
        if (autologinFillbar != null) {
            autologinFillbar.SetFillBarFrac(0.1f);
        }
    }

    /// <summary>
    /// Result 0 moves on to choosing the login type. Any other value spends a retry from the same
    /// shared counter the version check used.
    /// </summary>
    protected void CardIdMapperCB(int ret) {
        if (Debug.isDebugBuild) {
            Debug.Log("CardIdMapperCB " + ret);
        }
        if (ret == 0) {
            DoLoginTypes();
        }
        else {
            retries--;
            if (retries <= 0) {
                DebugPlayerUI.AddSystemText("Reached maximum retries");
                DoQuit(true);
            }
            else {
                DataLogging.S_InitCardIdMapper(CardIdMapperCB);
            }
        }
    }

    /// <summary>
    /// Looks up the player by external_id. TryLoginResult gets 0 for a known user, 1 for none and
    /// -1 for an error.
    /// </summary>
    protected void OnTryLogin() {
        DebugPlayerUI.AddSystemText("Logging in " + uname + " " + external_id);
        DataLogging.S_InitPlayerData(external_id, TryLoginResult);
        if (autologinFillbar != null) {
            autologinFillbar.SetFillBarFrac(0.2f);
        }
    }

    /// <summary>
    /// Other results than 0, 1 and -1 leave the chain stalled.
    /// </summary>
    protected void TryLoginResult(int ret) {

        if (Debug.isDebugBuild) {
            Debug.Log("TryLoginResult " + ret);
        }

        if (ret == 0) {
            DebugPlayerUI.AddSystemText("Login success");

            // A known user is asked about the policy only if PlayerMetaData shows the terms were
            // not accepted; otherwise the session starts directly.
            if (privatePolicy == null || PlayerMetaData.GetAcceptedTerms()) {
                DoStartSession();
            }
            else {
                onOkPrivatePolicy = DoStartSession;
                privatePolicy.ShowMenu(OnDonePrivatePolicy, true);
            }

        }
        else if (ret == 1) {
            DebugPlayerUI.AddSystemText("Login Failed. No User");
            // A new user is prompted unless the policy was already accepted in this run.
            if (donePrivatePolicy || privatePolicy == null) {
                DoCreateUser();
            }
            else {
                onOkPrivatePolicy = DoCreateUser;
                privatePolicy.ShowMenu(OnDonePrivatePolicy);
            }
        }
        else if (ret == -1) {
            DoQuit(true);
        }
    }

    /// <summary>
    /// Creates the account from external_id, uname and email. LoginCreateUserCB then starts the
    /// session.
    /// </summary>
    protected void DoCreateUser() {
        DebugPlayerUI.AddSystemText("Creating User " + uname);
        DataLogging.S_CreateUser(external_id, "android", uname, email, LoginCreateUserCB);
        if (autologinFillbar != null) {
            autologinFillbar.SetFillBarFrac(0.25f);
        }
    }

    protected void DoStartSession() {
        DebugPlayerUI.AddSystemText("Starting session");
        CachedDataLogging.TryStartSession(DoneStartSession);
        if (autologinFillbar != null) {
            autologinFillbar.SetFillBarFrac(0.4f);
        }
    }

    /// <summary>
    /// A non-zero result quits with the connection error. On success the session starts, and a
    /// policy accepted during this run is saved locally and sent to the server.
    /// </summary>
    protected void LoginCreateUserCB(int ret) {
        if (ret != 0) {
            DoQuit(true);
        }
        else {
            DebugPlayerUI.AddSystemText("Starting session");
            CachedDataLogging.TryStartSession(DoneStartSession);
            if (donePrivatePolicy) {
                PlayerMetaData.SetPlayerTerms(1);
                DataLogging.S_TermsUpdateOK(null);
            }
            if (autologinFillbar != null) {
                autologinFillbar.SetFillBarFrac(0.3f);
            }
        }
    }

    /// <summary>
    /// Retries while retries stays at 0 or more. With retries at 2 that means up to three attempts
    /// in total. After that, any failure other than -1 is treated as a success by calling itself
    /// with 0.
    /// </summary>
    protected void DoneStartSession(int param) {
        if (param != 0) {
            DebugPlayerUI.AddSystemText("Failed to start session. Retries left " + retries);
            retries--;
            if (retries >= 0) {
                CachedDataLogging.TryStartSession(DoneStartSession);
            }
            else {
                if (param != -1) {
                    DoneStartSession(0);
                }
                else {
                    DoQuit(true);
                }
            }
            return;
        }

        //start session success, try get inventory
        retries = retryTimes;

        // A fresh retry budget was set just above, so the inventory and deck stages start with
        // full retries.
        DebugPlayerUI.AddSystemText("Retrieving Inventory");
        DataLogging.S_GetInventory(GetInventoryCB);

        SetFillbar(0.35f);
    }

    /// <summary>
    /// -1 quits as a connection error and 0 quits at once. Any other value marks the policy
    /// accepted and runs the stored step once before clearing it.
    /// </summary>
    protected void OnDonePrivatePolicy(int accepted) {
        if (accepted == -1) {
            DoQuit(true);
        }
        else if (accepted == 0) {
            DoQuit(false);
        }
        else {
            donePrivatePolicy = true;
            privatePolicy.SetDonePrivatePolicy(1);
            if (onOkPrivatePolicy != null) {
                onOkPrivatePolicy();
            }
            onOkPrivatePolicy = null;
        }
    }

    /// <summary>
    /// Fewer than 8 unique cards means a new player. Such a player enters the tutorial when a hook
    /// exists, or otherwise gets the default deck added and this check repeated. 8 matches the deck
    /// size built in DoneGetDeck.
    /// </summary>
    protected void GetInventoryCB(int ret) {
        if (ret == -1) {
            DoQuit(true);
        }
        else {
            // The tutorial branches return early, so the fill bar update below runs only for the
            // add-card and deck paths.
            if (PlayerMetaData.GetUniqueCardsNum() < 8) {
                if (tutorialHook != null) {
                    tutorialMode = true;
                    if (CotSTutorialPanel.GetCurrTutorialPhase() == TutorialData.PHASE.INTRO) {
                        DoStartTutorial();
                    }
                    else {
                        OnDoneLogin();
                    }
                    return;
                }
                else {
                    //add cards
                    DebugPlayerUI.AddSystemText("Adding default cards");
                    DataLogging.S_AddCardToInventory(PlayerMetaData.GetDefaultDeck(), DoneAddCard);
                }
            }
            else {
                // The debug flag forces tutorial mode unless the tutorial is finished. Without it,
                // tutorialMode is still false from Start at this point.
                if (debugDoStartTutorial && CotSTutorialPanel.GetCurrTutorialPhase() != TutorialData.PHASE.FINISHED) {
                    tutorialMode = true;
                }
                
                if (tutorialMode && tutorialHook != null) {
                    tutorialMode = true;
                    // Reaching the MISSIONS phase finishes login normally; any other phase
                    // restarts the tutorial.
                    if (CotSTutorialPanel.GetCurrTutorialPhase() != TutorialData.PHASE.MISSIONS) {
                        DoStartTutorial();
                    }
                    else {
                        OnDoneLogin();
                    }
                    return;
                }
                else {
                    DebugPlayerUI.AddSystemText("Retrieving player deck");
                    DataLogging.S_GetDecks(DoneGetDeck);
                }
            }

            if (autologinFillbar != null) {
                autologinFillbar.SetFillBarFrac(0.4f);
            }
        }
    }

    protected void DoneAddCard(int ret) {
        // Each add uses up a retry, so a failed add, or one the local inventory doesn't show,
        // quits once none are left; otherwise the inventory check is repeated.
        retries--;
        if (retries < 0) {
            DoQuit(true);
            return;
        }
        // Passes 0 so GetInventoryCB checks the local card count again without a new inventory
        // request.
        GetInventoryCB(0);
        if (autologinFillbar != null) {
            autologinFillbar.SetFillBarFrac(0.45f);
        }
    }

    /// <summary>
    /// 0 continues to chest data. 1 and 2 build an 8-card deck from the first 8 inventory cards and
    /// then return through GetInventoryCB, which asks for the decks again. -1 quits.
    /// </summary>
    protected void DoneGetDeck(int ret) {
        if (ret == 0) {

            if (autologinFillbar != null) {
                autologinFillbar.SetFillBarFrac(0.6f);
            }

            DebugPlayerUI.AddSystemText("Retrieving chest data");

            //initialize chest data
            retries = retryTimes;
            // Multicast delegate: the chest store is updated first, then DoneGetShopData continues
            // the chain, and both get the same array.
            DataLogging.DelegateChestDataRetArr chestCB = CotSChestData.UpdateChestsData;
            chestCB += DoneGetShopData;
            DataLogging.S_DoGetChestsInfo(chestCB);
            SetFillbar(0.7f);
            // The budget is reset a second time after the request; a callback that runs
            // synchronously inside the call would still see the first reset.
            retries = retryTimes;
        }
        else if (ret == 1) {
            DebugPlayerUI.AddSystemText("No deck found. Creating deck with default cards");

            // Assumes at least 8 inventory entries, which the unique-card check in GetInventoryCB
            // is there to ensure.
            PlayerMetaData.InventoryCardData[] invCardData = PlayerMetaData.GetInventoryCardData(8);
            int[] deckCardArr = new int[8];
            for (int n = 0; n < deckCardArr.Length; n++) {
                deckCardArr[n] = invCardData[n].userCardId;
            }

            DataLogging.S_CreateDeck(deckCardArr, GetInventoryCB);
            if (autologinFillbar != null) {
                autologinFillbar.SetFillBarFrac(0.5f);
            }
        }
        else if (ret == 2) {
            //wrong deck len
            DebugPlayerUI.AddSystemText("Wrong deck length. Replacing deck with default cards");
            PlayerMetaData.InventoryCardData[] invCardData = PlayerMetaData.GetInventoryCardData(8);
            int[] deckCardArr = new int[8];
            for (int n = 0; n < deckCardArr.Length; n++) {
                deckCardArr[n] = invCardData[n].userCardId;
            }
            DataLogging.S_UpdateDeck(PlayerMetaData.GetDeckInfo().deckId, deckCardArr, GetInventoryCB);
            if (autologinFillbar != null) {
                autologinFillbar.SetFillBarFrac(0.5f);
            }
        }

        // Checked apart from the chain above, since -1 matches none of 0, 1 or 2.
        if (ret == -1) {
            DoQuit(true);
        }
    }

    /// <summary>
    /// A null array counts as a failure. Once retries goes below 0, the failure is passed over and
    /// the chain moves on to season data.
    /// </summary>
    protected void DoneGetShopData(DataLogging.ChestDataRet[] data) {
        if (data == null) {
            DebugPlayerUI.AddSystemText("Failed to retrieve chest data. Retries left " + retries);
            retries--;
            if (retries >= 0) {
                //get data again
                DataLogging.DelegateChestDataRetArr chestCB = CotSChestData.UpdateChestsData;
                chestCB += DoneGetShopData;
                DataLogging.S_DoGetChestsInfo(chestCB);
                return;
            }
        }

        DebugPlayerUI.AddSystemText("Retrieving season data");

        retries = retryTimes;
        DataLogging.S_DoGetSeasonCurr(DoneGetSeasonData);
        SetFillbar(0.8f);
    }

    /// <summary>
    /// Same pattern as the chest stage: retry while retries stays at 0 or more, then continue even
    /// if the last attempt failed.
    /// </summary>
    protected void DoneGetSeasonData(int param) {
        if (param != 0) {
            DebugPlayerUI.AddSystemText("Failed to retrieve season data. Retries left " + retries);
            retries--;
            if (retries >= 0) {
                DataLogging.S_DoGetSeasonCurr(DoneGetSeasonData);
                return;
            }
        }

        DebugPlayerUI.AddSystemText("Retrieving player season data");

        retries = retryTimes;
        DataLogging.S_DoGetPlayerLeaderboardData(PlayerMetaData.GetPlayerId(), DoneGetPlayerLBD);
        SetFillbar(0.85f);
    }

    /// <summary>
    /// After the last failed attempt, param is still null when it is passed to the leaderboard.
    /// </summary>
    protected void DoneGetPlayerLBD(DataLogging.GetLeaderboardData param) {
        if (param == null) {
            DebugPlayerUI.AddSystemText("Failed to retrieve player season data. Retries left " + retries);
            retries--;
            if (retries >= 0) {
                DataLogging.S_DoGetPlayerLeaderboardData(PlayerMetaData.GetPlayerId(), DoneGetPlayerLBD);
                return;
            }
        }

        Leaderboard.S_SetPlayerLeaderboardData(param);

        retries = retryTimes;
        SetFillbar(0.9f);

        DebugPlayerUI.AddSystemText("Retrieving rank data");
        DataLogging.S_GetRankMedalMap(DoneGetRankData);
    }

    /// <summary>
    /// Rank data failures follow the same retry-then-continue rule, without resetting retries
    /// first.
    /// </summary>
    protected void DoneGetRankData(int param) {
        if (param != 0) {
            DebugPlayerUI.AddSystemText("Failed to retrieve rank data. Retries left " + retries);
            retries--;
            if (retries >= 0) {
                DataLogging.S_GetRankMedalMap(DoneGetRankData);
                return;
            }
        }
        SetFillbar(0.95f);

        DebugPlayerUI.AddSystemText("Retrieving preferred sensor data");
        DataLogging.S_SensorsGet(DoneGetSensorData);
    }

    /// <summary>
    /// Last data stage. Whatever the sensor result, once retries are spent it checks season rewards
    /// and finishes login.
    /// </summary>
    protected void DoneGetSensorData(int param) {
        if (param != 0) {
            DebugPlayerUI.AddSystemText("Failed to get preferred sensor. Retries left " + retries);
            retries--;
            if (retries >= 0) {
                DataLogging.S_SensorsGet(DoneGetSensorData);
                return;
            }
        }

        // Runs after season, leaderboard and rank data are loaded, which this stage order
        // guarantees.
        CotSSeasonRewardController.CheckSeasonReward();


        DebugPlayerUI.AddSystemText("Done login process");
        OnDoneLogin();
    }

    /// <summary>
    /// Null-safe helper; most other stages repeat the same check inline.
    /// </summary>
    protected void SetFillbar(float frac) {
        if (autologinFillbar != null) {
            autologinFillbar.SetFillBarFrac(frac);
        }
    }

    /// <summary>
    /// SHORTLEASH, or any other value, does nothing here, so the chain stops.
    /// </summary>
    protected void DoLoginTypes() {
        switch (currLoginType) {
            case LOGINTYPE.SOCIAL: {
                    DoSocialLogin();
                    break;
                }
            case LOGINTYPE.NOSOCIAL: {
                    DoNonSocialLogin();
                    break;
                }
        }
    }

    /// <summary>
    /// When the timeout is enabled, it starts before authentication, so a reply that never comes
    /// still leads to fallback after 10 seconds.
    /// </summary>
    protected void DoSocialLogin() {
        if (doSocialLoginTimeout) {
            if (notificationBlue != null && showFailSL) {
                notificationBlue.ShowText("Connecting to " + slPlatform, true, 2f);
            }

            StartWaitSLTimeout();
        }

        DebugPlayerUI.AddSystemText("Do social login");
        socialWrapper.TryAuthenticate(SocialWrapperLoginReturn);
    }

    /// <summary>
    /// Switches to the generated-id path. force, or having no stored id, makes a new id and name
    /// and checks that the id is unused. Otherwise the stored id is checked and must already exist.
    /// </summary>
    protected void DoNonSocialLogin(bool force = false) {
        currLoginType = LOGINTYPE.NOSOCIAL;
        DebugPlayerUI.AddSystemText("Do non-social login");

        if (String.IsNullOrEmpty(nslEid) || force) {
            // The name is a generated AI name plus a number from 10 to 98, since the upper bound
            // of the int Random.Range is excluded.
            uname = CotSPlayerAI.GenerateAIName() + UnityEngine.Random.Range(10, 99).ToString();
            DebugPlayerUI.AddSystemText("Generating new user " + uname);

            external_id = nslEid = GenerateNSLEid();
            // Reversed branches: if the new id is taken, another is generated; if it is free, it
            // is saved and the login goes on.
            CheckUserExist(nslEid, GenerateNewNSLAccount, CheckNSLEIDAvailabilityDone);
        }
        else {
            DebugPlayerUI.AddSystemText("User found");
            external_id = nslEid;
            // If the stored account no longer exists on the server, a new one is generated through
            // force.
            CheckUserExist(nslEid, CheckNSLEIDAvailabilityDone, GenerateNewNSLAccount);
        }
    }

    /// <summary>
    /// Allows the game to start, fills the bar, swaps the two object groups (skipping null entries)
    /// and refreshes the reader.
    /// </summary>
    protected void OnDoneLogin() {
        HRVReader.s_canStartGame = true;

        if (autologinFillbar != null) {
            autologinFillbar.SetFillBarFrac(1f);
        }

        if (loginGOs != null) {
            foreach (GameObject go in loginGOs) {
                if (go != null) {
                    go.SetActive(false);
                }
            }
        }

        if (doneLoginEnable != null) {
            foreach (GameObject go in doneLoginEnable) {
                if (go != null) {
                    go.SetActive(true);
                }
            }
        }

        if (hrvReader != null) {
            hrvReader.OnTapRefresh();
        }
    }

    /// <summary>
    /// Return false if the remote version is newer than the local one.
    /// </summary>
    protected bool CompareVersion(string versionString) {
        // An exact match or the skip flag passes at once. Otherwise the parts are compared in
        // order. Remote 1.2.10 against local 1.2.9 compares 1 and 1, then 2 and 2, then 10 and 9,
        // and returns false.
        if (versionString == Application.version) {
            return true;
        }

        if (skipVersionCheck) {
            DebugPlayerUI.AddSystemText("Skipping version check");
            return true;
        }

        string[] splitRemote = versionString.Split('.');
        string[] splitLocal = Application.version.Split('.');

        for (int n = 0; n < splitRemote.Length; n++) {
            // A remote version with more parts, such as 1.2.1 against 1.2, counts as newer. A
            // longer local version ends the loop and passes.
            if (splitLocal.Length <= n) {
                return false;
            }
            int comp = CompareStringVersionNum(splitRemote[n], splitLocal[n]);

            Debug.Log(String.Format("Compare {0} to {1} is {2}", splitRemote[n], splitLocal[n], comp.ToString()));
            if (comp == 1) {
                return false;
            }
            else if (comp == -1) {
                return true;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns 0 for equal strings. Two whole numbers compare by value. Otherwise the leading
    /// digits of each are compared, then the rest.
    /// </summary>
    protected int CompareStringVersionNum(string str1, string str2) {
        if (str1.CompareTo(str2) == 0) {
            return 0;
        }

        int str1Val = 0, str2Val = 0;
        int num;

        //check if this is just a number
        if (int.TryParse(str1, out str1Val) && int.TryParse(str2, out str2Val)) {
            // Numeric compare makes 10 rank above 9, where a string compare would not.
            return str1Val.CompareTo(str2Val);
        }

        str1Val = 0; str2Val = 0;

        int symbolIndex1 = -1, symbolIndex2 = -1;

        // Builds the value of the leading digits and records where the first non-digit is; 3b
        // gives value 3 and index 1.
        for (int n = 0; n < str1.Length; n++) {
            char c = str1[n];
            if (!int.TryParse(c.ToString(), out num)) {
                symbolIndex1 = n;
                break;
            }
            str1Val = str1Val * 10 + num;
        }

        for (int n = 0; n < str2.Length; n++) {
            char c = str2[n];
            if (!int.TryParse(c.ToString(), out num)) {
                symbolIndex2 = n;
                break;
            }
            str2Val = str2Val * 10 + num;
        }

        int versionComp = str1Val.CompareTo(str2Val);

        // For 3 against 3b the leading values tie. The side without a suffix ranks lower, so 3
        // comes before 3b.
        if (versionComp != 0) {
            return versionComp;
        }

        //first version has no symbols
        if (symbolIndex1 == -1) {
            return -1;
        }

        //second version has no symbols
        if (symbolIndex2 == -1) {
            return 1;
        }

        // Both have suffixes after equal numbers, so the suffix strings, such as b and a, are
        // compared as text.
        return str1.Substring(symbolIndex1).CompareTo(str2.Substring(symbolIndex2));
    }

    /// <summary>
    /// Lets the game start, then gives control to the tutorial hook instead of OnDoneLogin.
    /// </summary>
    protected void DoStartTutorial() {
        if (tutorialHook == null) { return; }

        HRVReader.s_canStartGame = true;

        tutorialHook.DoStartTutorial();
    }

    /// <summary>
    /// Stored value 1 resumes the non-social account when an id is saved and that path is allowed.
    /// Value 2, written after a successful social login, forces social login and turns off the
    /// non-social fallback. Anything else means social.
    /// </summary>
    protected void CheckPreviousLoginType() {
        int temp = PlayerPrefs.GetInt(c_prevLoginType, (int)LOGINTYPE.SOCIAL);
        switch (temp) {
            case (int)LOGINTYPE.NOSOCIAL: {
                    nslEid = PlayerPrefs.GetString(c_nslEid, string.Empty);
                    if (nslEid != string.Empty && hasNSLogin) {
                        currLoginType = LOGINTYPE.NOSOCIAL;
                    }
                    else {
                        currLoginType = LOGINTYPE.SOCIAL;
                    }
                    break;
                }
            case 2: {
                    currLoginType = LOGINTYPE.SOCIAL;
                    hasNSLogin = false;
                    break;
                }
            default: {
                    currLoginType = LOGINTYPE.SOCIAL;
                    break;
                }
        }
    }

    /// <summary>
    /// Resets retries and stores the two branches. The lookup's 0 or 1 result selects which branch
    /// CheckUserExistCB runs.
    /// </summary>
    protected void CheckUserExist(string exId, GlobalConsts.DelegateVoid existDel = null, GlobalConsts.DelegateVoid noExistDel = null) {
        retries = retryTimes;
        onCheckExists = existDel;
        onCheckNoExists = noExistDel;
        // The third argument is false here, unlike the lookup in OnTryLogin.
        DataLogging.S_InitPlayerData(exId, CheckUserExistCB, false);
    }

    protected void GenerateNewNSLAccount() {
        DoNonSocialLogin(true);
    }

    /// <summary>
    /// Clears both branches before running the chosen one, because that branch can call
    /// CheckUserExist again and store new ones.
    /// </summary>
    protected void CheckUserExistCB(int res) {
        if (res == 0) {
            GlobalConsts.DelegateVoid del = onCheckExists;
            onCheckExists = onCheckNoExists = null;
            if (del != null) {
                del();
            }
        }
        else if (res == 1) {
            GlobalConsts.DelegateVoid del = onCheckNoExists;
            onCheckNoExists = onCheckExists = null;
            if (del != null) {
                del();
            }
        }
        else {
            retries--;
            if (retries < 0) {
                DoQuit(true);
                return;
            }
            else {
                // Retries reuse the same id and callbacks and keep the current retry count.
                DataLogging.S_InitPlayerData(nslEid, CheckUserExistCB, false);
            }
        }
    }

    /// <summary>
    /// Reached when the id is confirmed: saves it as the non-social account, then runs the normal
    /// login with external_id.
    /// </summary>
    protected void CheckNSLEIDAvailabilityDone() {
        SaveNSLEid(nslEid);
        OnTryLogin();
    }

    /// <summary>
    /// Builds nsl followed by three zero-padded five-digit groups, so the id always has 18
    /// characters.
    /// </summary>
    protected string GenerateNSLEid() {
        return "nsl" + SecureRange(99999).ToString("00000") + SecureRange(99999).ToString("00000") + SecureRange(99999).ToString("00000");
    }

    /// <summary>
    /// Returns a value from 0 to max - 1; with max 99999 the largest is 99998.
    /// </summary>
    protected static int SecureRange(int max) {
        byte[] buf = new byte[4];
        lock (s_nslRng) {
            s_nslRng.GetBytes(buf);
        }
        return (int)(BitConverter.ToUInt32(buf, 0) % (uint)max);
    }

    protected static void SaveNSLEid(string exid) {
        PlayerPrefs.SetString(c_nslEid, exid);
        PlayerPrefs.SetInt(c_prevLoginType, (int)LOGINTYPE.NOSOCIAL);
    }

    /// <summary>
    /// Stores 2 as the previous login type; CheckPreviousLoginType reads this back on the next
    /// Start.
    /// </summary>
    protected static void SetSLLoginType() {
        PlayerPrefs.SetInt(c_prevLoginType, 2);
    }

    /// <summary>
    /// Counts timer down from retryTimer, then clears itself and tries social login again.
    /// </summary>
    protected void UpdateRetrySocialLogin() {
        timer -= Time.deltaTime;
        if (timer > 0f) {
            return;
        }

        updateDelegate = null;
        DoSocialLogin();
    }

    /// <summary>
    /// Replaces any active updateDelegate with a 10 second countdown.
    /// </summary>
    protected void StartWaitSLTimeout() {
        updateDelegate = UpdateWaitSocialLoginTimeout;
        slTimeoutTimer = 10f;
    }

    protected void StopWaitSLTimeout() {
        if (updateDelegate != UpdateWaitSocialLoginTimeout) { return; }
        updateDelegate = null;
    }

    /// <summary>
    /// On expiry it sets slTimedOut so a late reply is ignored, then falls back to non-social login
    /// or quits.
    /// </summary>
    protected void UpdateWaitSocialLoginTimeout() {
        slTimeoutTimer -= Time.deltaTime;
        if (slTimeoutTimer > 0f) { return; }

        updateDelegate = null;
        slTimedOut = true;
        if (hasNSLogin) {
            if (notificationBlue != null && showFailSL) {
                notificationBlue.ShowText("Error connecting to\n" + slPlatform, true, 2f);
            }
            DoNonSocialLogin();
        }
        else {
            DoQuit(true);
        }
    }

    /// <summary>
    /// First step of the chain, started once from Update; only -1 counts as failure.
    /// </summary>
    protected void CheckServerConnection() {
        DataLogging.S_GetNewAuthHeader(DoneCheckServerConnection);
    }

    protected void DoneCheckServerConnection(int res) {
        if (res == -1) {
            DoQuit(true);
        }
        else {
            DebugPlayerUI.AddSystemText("Retrieving school MT list");
            DataLogging.S_GetSchoolSensorsList(OnDoneGetSchoolMT);
        }
    }

    /// <summary>
    /// Failures retry until retries goes below 0. Success resets retries to a fixed 2, not to
    /// retryTimes, before the policy check.
    /// </summary>
    protected void OnDoneGetSchoolMT(int res) {
        if (res != 0) {
            DebugPlayerUI.AddSystemText("Failed to get school MT list. Retries left " + retries);
            retries--;
            if (retries < 0) {
                DoQuit("Failed to get School MT list");
            }
            else {
                DataLogging.S_GetSchoolSensorsList(OnDoneGetSchoolMT);
            }
        }
        else {
            retries = 2;
            DoCheckPrivatePolicy();
        }
    }

    /// <summary>
    /// The version check runs now if no policy menu exists or the stored preference shows it was
    /// accepted; otherwise it runs after acceptance.
    /// </summary>
    protected void DoCheckPrivatePolicy() {
        if (privatePolicy == null || privatePolicy.CheckDonePrivatePolicyPlayerPref()) {
            DoVersionCheck();
        }
        else {
            onOkPrivatePolicy = DoVersionCheck;
            privatePolicy.ShowMenu(OnDonePrivatePolicy);
        }
    }

    /// <summary>
    /// After the 10 second error wait, quits without showing the message again.
    /// </summary>
    protected void UpdateWaitClose() {
        timer -= Time.deltaTime;
        if (timer > 0f) {
            return;
        }

        updateDelegate = null;
        DoQuit(false);
    }

    /// <summary>
    /// With a notification bubble, a connection error shows its message and starts a 10 second wait
    /// instead of quitting. Otherwise it closes through quitPanel, or quits the app when there is
    /// none.
    /// </summary>
    protected void DoQuit(bool noInternet) {
        if (doingQuit) {
            return;
        }

        if (notification != null) {
            if (noInternet) {
                notification.ShowText("Error connecting to server", true, 0f);
                // No quit has started yet, so a later call can still go through before the wait
                // ends.
                updateDelegate = UpdateWaitClose;
                timer = 10f;
                return;
            }
        }

        if (quitPanel != null) {
            doingQuit = true;
            quitPanel.StartClose();
        }
        else {
            Application.Quit();
        }
    }

    /// <summary>
    /// Shows the given message when possible. Unlike the bool overload, it does this for every
    /// call, not only for connection errors.
    /// </summary>
    protected void DoQuit(string msg) {
        if (doingQuit) {
            return;
        }

        if (notification != null) {
            notification.ShowText(msg, true, 0f);
            updateDelegate = UpdateWaitClose;
            timer = 10f;
            return;
        }

        if (quitPanel != null) {
            doingQuit = true;
            quitPanel.StartClose();
        }
        else {
            Application.Quit();
        }
    }
}
