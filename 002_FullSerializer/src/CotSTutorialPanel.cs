/*
 * Stores tutorial progress and drives the tutorial menu screen. The static part keeps one
 * TutorialData per process, serialized with FullSerializer into PlayerPrefs under the username
 * plus "_tutorial". Each static accessor loads it lazily on first use, and most mutators save
 * right away. Progress moves from INTRO to MISSIONS, where currMission counts finished missions,
 * and on to FINISHED. The component's Start sends players still in INTRO to the "TutorialStart"
 * scene. Otherwise it shows mission and chest state, wires the find-duel button and the
 * tribe-select submenu, and the find-duel tap picks a game scene from the mission index.
 */
using UnityEngine;
using System.Collections.Generic;

public class CotSTutorialPanel : MonoBehaviour {

    public AnimEventController missionAnim;
    public TouchscriptButton playerPanel;
    public CotSLeaderboardEntry playerSeasonDataPanel;
    public TouchscriptButton findDuelBtn;

    public ImageToggle missionSplashes;

    public ImageToggle [] tutMissionSplashes; //[0]==mission 0, [1]==mission1
    public ImageToggle [] chests;

    public CotSTribeSelect tribeSelect;

    public SubMenu tribeSelectSubmenu;

    public GameObject mainPanel;

    /// <summary>
    /// Appended to the username to form the PlayerPrefs key, so each username has its own record.
    /// </summary>
    protected const string tutorialPPPost = "_tutorial";
    /// <summary>
    /// Shared by every instance and kept across scene loads; null until the first load.
    /// </summary>
    protected static TutorialData tutorialData;


    public ButtonSceneLoader bsl;

    protected int currMissionIdx = 0;
    protected bool hasInit = false;
    protected bool sceneLoading = false;

    /// <summary>
    /// Replaces the record with fresh defaults (phase INTRO, mission 0, avatarId -1) plus the
    /// default deck, and saves it.
    /// </summary>
    public static void ResetTutorialData()
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        tutorialData = new TutorialData();
        tutorialData.cards = new List<string>(PlayerMetaData.GetDefaultDeck());
        SaveTutorialData();
    }

    public static int GetAvatarId()
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        return tutorialData.avatarId;
    }

    /// <summary>
    /// Stored here as well as in PlayerMetaData, because LoadTutorialData copies it back while the
    /// tutorial is unfinished.
    /// </summary>
    public static void SetAvatarId(int val)
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        tutorialData.avatarId = val;
        SaveTutorialData();
    }

    public static void RemoveCards()
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        tutorialData.cards.Clear();
        SaveTutorialData();
    }

    public static string [] GetCards()
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }
        return tutorialData.cards.ToArray();
    }

    /// <summary>
    /// Changes only the in-memory list; it reaches PlayerPrefs with the next SaveTutorialData call.
    /// </summary>
    public static void AddCards( string [] cardIds )
    {
        Debug.Log("ADDCARDS " + cardIds[0]);
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        if (tutorialData.cards == null)
        {
            tutorialData.cards = new List<string>();
        }

        tutorialData.cards.AddRange(cardIds);
    }

    public static void LoadTutorialData()
    {
        // The empty-string default stands for "no saved record", which yields a fresh TutorialData
        // below.
        string playerData = PlayerPrefs.GetString(PlayerMetaData.GetUsername() + tutorialPPPost, string.Empty);
        
        if (Debug.isDebugBuild)
        {
            Debug.Log(playerData);
        }

        // Data that fails to deserialize is replaced by defaults instead of throwing out of the
        // loader.
        try
        {
            if (playerData == string.Empty)
            {
                tutorialData = new TutorialData();
            }
            else
            {
                tutorialData = (TutorialData)FullSerializerInterface.Deserialize(typeof(TutorialData), playerData);
            }
        }
        catch (System.Exception)
        {
            tutorialData = new TutorialData();
        }

        // Until the tutorial is finished, a chosen tutorial avatar (not -1) overrides
        // PlayerMetaData's current avatar id.
        if (tutorialData.currPhase != TutorialData.PHASE.FINISHED &&
            tutorialData.avatarId >= 0)
        {
            PlayerMetaData.SetCurrAvatarId(tutorialData.avatarId);
        }

        Debug.Log("Loaded data " + playerData);

        //default deck?
        if (tutorialData.cards == null || tutorialData.cards.Count == 0)
        {
            tutorialData.cards = new List<string>(PlayerMetaData.GetDefaultDeck());
            SaveTutorialData();
        }
    }

    public static void SaveTutorialData()
    {
        if (tutorialData == null)
        {
            return;
        }

        string serializedData = FullSerializerInterface.Serialize(tutorialData);
        PlayerPrefs.SetString(PlayerMetaData.GetUsername() + tutorialPPPost, serializedData);
        Debug.Log("Save data " + serializedData);
    }

    public static void DoneIntroTutorial()
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        // Only INTRO advances to MISSIONS at mission 0; repeat calls do nothing.
        if (tutorialData.currPhase != TutorialData.PHASE.INTRO)
        {
            return;
        }

        tutorialData.currPhase = TutorialData.PHASE.MISSIONS;
        tutorialData.currMission = 0;

        SaveTutorialData();
    }

    public static void SetTutorialPhaseFinished()
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        tutorialData.currPhase = TutorialData.PHASE.FINISHED;
        SaveTutorialData();
    }

    public static void DoneTutorialMission(int missionId)
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        // Only valid during MISSIONS; for example missionId 2 sets currMission to 3, and the phase
        // stays MISSIONS.
        if (tutorialData.currPhase != TutorialData.PHASE.MISSIONS)
        {
            return;
        }

        tutorialData.currPhase = TutorialData.PHASE.MISSIONS;
        tutorialData.currMission = missionId + 1;

        //win chest stuff
        if (missionId == 4)
        {
            // After the fifth mission (id 4), the win-chest scene goes on to
            // "DoneTutorialProcess".
            CotSWinChestSceneController.s_nextScene = "DoneTutorialProcess";
        }

        TrialManagerAnalyticsInterface.TutorialCompleteMission(missionId);

        SaveTutorialData();
    }

    public static TutorialData.PHASE GetCurrTutorialPhase()
    {
        if (tutorialData == null)
        {
            // A nonzero "_tutorialEnd" flag reports FINISHED without loading or creating tutorial
            // data.
            if (PlayerPrefs.GetInt(PlayerMetaData.GetUsername() + "_tutorialEnd", 0) != 0)
            {
                return TutorialData.PHASE.FINISHED;
            }

            LoadTutorialData();
        }

        return tutorialData.currPhase;
    }

    public static int GetTutorialMission()
    {
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        return tutorialData.currMission;
    }

    void Start()
    {
        // Players who have not finished the intro are sent straight to the intro scene, and the
        // rest of setup is skipped.
        if (GetCurrTutorialPhase() == TutorialData.PHASE.INTRO)
        {
            //transition ME TO THE NEXT SCENE TUTORIAL START
            SceneLoader.LoadScene("TutorialStart");
            return;
        }

        currMissionIdx = GetTutorialMission();

        if (missionSplashes != null)
        {
            missionSplashes.ToggleGO(currMissionIdx);
        }

        // Marks every mission before the current one as done; for example currMission 3 toggles
        // chests and splashes 0, 1 and 2 to state 1.
        for (int i = 0; i < currMissionIdx; ++i)
        {
            if (chests != null && i < chests.Length && chests[i] != null)
            {
                chests[i].ToggleGO(1);
            }

            if (tutMissionSplashes != null && i < tutMissionSplashes.Length && tutMissionSplashes[i] != null)
            {
                tutMissionSplashes[i].ToggleGO(1);
            }

        }

        // Makes sure the data is loaded before currMission is read for the animator.
        if (tutorialData == null)
        {
            LoadTutorialData();
        }

        if (missionAnim != null)
        {
            missionAnim.SetIntParam("Mission", tutorialData.currMission);
        }

        if (playerSeasonDataPanel != null)
        {
            playerSeasonDataPanel.Init(PlayerMetaData.GetUsername(), 0, 0,
                PlayerMetaData.GetCurrAvatarId(), PlayerMetaData.GetPlayerGold());
        }

        if (findDuelBtn != null)
        {
            findDuelBtn.AddOnTap(new GlobalConsts.DelegateVoid(FindDuelBtnTap));
        }

        // Both the context back button and the tribe menu's close return to the main panel,
        // through HideSubmenus.
        LevelSelectController.AddOnContextBackButton(new GlobalConsts.DelegateVoid(HideSubmenus));

        if(tribeSelect != null)
        {            
            tribeSelect.AddOnCloseDel(new GlobalConsts.DelegateVoid(HideSubmenus));
            // Registered after HideSubmenus, so the portrait refreshes after the panel is
            // restored, with the avatar id just confirmed.
            tribeSelect.AddOnCloseDel(new GlobalConsts.DelegateVoid(UpdateTribePortrait));
        }

        if (playerPanel != null)
        {
            playerPanel.AddOnTap(new GlobalConsts.DelegateVoid(ShowTribeSubmenu));
        }

        TrialManagerAnalyticsInterface.TutorialEnterMenu();

        // The tutorial runs offline, so any connection is dropped and single-player mode is
        // forced.
        ConnectionManager.Disconnect();
        ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;

        hasInit = true;
    }

    void Update()
    {
        
    }

    protected void FindDuelBtnTap()
    {
        // Blocks double taps; once set, it stays set for the life of this object.
        if (sceneLoading)
        {
            return;
        }

        sceneLoading = true;

        string sceneToLoad;
        // Missions 0 to 4 each have a game scene; any later index leads to "DoneTutorialProcess".
        switch (tutorialData.currMission)
        {
            case 0:
                sceneToLoad = "CotS_GameTutorial1";
                break;
            case 1:
                sceneToLoad = "CotS_GameTutorial2";
                break;
            case 2:
                sceneToLoad = "CotS_GameTutorial3";
                break;
            case 3:
                sceneToLoad = "CotS_GameTutorial4";
                break;
            case 4:
                sceneToLoad = "CotS_GameTutorial5";
                break;
            default:
                sceneToLoad = "DoneTutorialProcess";
                break;
        }

        if (bsl != null)
        {
            // Input is turned off before loading through the scene loader component, so the menu
            // cannot be used during the transition.
            LevelSelectController.SetCanInput(false);
            bsl.sceneToLoad = sceneToLoad;
            bsl.LoadScene();
        }
        else
        {
            SceneLoader.LoadScene(sceneToLoad);
        }
    }

    protected void UpdateTribePortrait()
    {
        int avatarId = PlayerMetaData.GetCurrAvatarId();
        if (playerSeasonDataPanel != null)
        {
            playerSeasonDataPanel.Init(PlayerMetaData.GetUsername(), 0, 0,
                PlayerMetaData.GetCurrAvatarId(), PlayerMetaData.GetPlayerGold());
        }
    }

    /// <summary>
    /// Undoes ShowTribeSubmenu: hides the submenu, restores the context menu, scrolling and main
    /// panel, and refreshes the mission animation.
    /// </summary>
    protected void HideSubmenus()
    {
        if (tribeSelectSubmenu != null)
        {
            tribeSelectSubmenu.ShowMenu(false);
        }

        LevelSelectController.ShowContextMenu(true);
        LevelSelectController.ShowContextBackButton(false);
        LevelSelectController.LockScrolling(false);

        if(mainPanel != null)
        {
            mainPanel.SetActive(true);
        }

        LevelSelectController.AnalyticsReturnToMainPanel();

        if (missionAnim != null)
        {
            missionAnim.SetIntParam("Mission", tutorialData.currMission);
        }
    }

    /// <summary>
    /// Hides the main panel, opens the tribe submenu and reseeds its selection, then locks
    /// scrolling and hides the context menu until HideSubmenus runs.
    /// </summary>
    protected void ShowTribeSubmenu()
    {
        if (mainPanel != null)
        {
            mainPanel.SetActive(false);
        }

        if (tribeSelectSubmenu != null)
        {
            tribeSelectSubmenu.ShowMenu(true);
        }
        
        if(tribeSelect != null)
        {
            tribeSelect.ShowMenu();
        }
        
        LevelSelectController.LockScrolling(true);
        LevelSelectController.ShowContextMenu(false);
        LevelSelectController.AnalyticsOpenSubMenu("SpellbookTribeMenu");
    }
}

/// <summary>
/// Plain data object saved as the tutorial record; a new one starts in INTRO at mission 0, with no
/// card list and avatarId -1 for "no tribe chosen".
/// </summary>
public class TutorialData
{
    public enum PHASE
    {
        INTRO,
        MISSIONS,
        FINISHED
    };

    public PHASE currPhase;
    public int currMission;
    public List<string> cards;
    public int avatarId = -1;
}
