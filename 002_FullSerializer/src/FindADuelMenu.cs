/*
 * Runs the find-a-duel lobby screen. Start wires button taps and the shared context back button to
 * methods that show one of the leaderboard, rewards and tribe submenus while hiding the others,
 * hiding the main panel and locking scrolling through LevelSelectController; HideSubmenus undoes
 * all of this. The find-duel tap sets multiplayer mode and loads a fixed scene, guarded by a flag
 * so repeated taps start only one load. Screen sleep is disabled in Start and set back to the
 * system setting in OnDestroy.
 */
using UnityEngine;

/// description: manager script for the find a duel menu
public class FindADuelMenu : MonoBehaviour 
{
    #region PUBLIC_VARS

    /// <summary>
    /// Used by FindADuel both for the ButtonSceneLoader path and the direct SceneLoader fallback.
    /// </summary>
    public static readonly string FindingDuelSceneName = "FindingDuel";

	public CotSTribeSelect tribeSelect;
    public SubMenu tribeSelectSubmenu;
    public SubMenu leaderboardSubmenu;
	public SubMenu rewardsSubmenu;
    public GameObject mainPanelAssets;
    public TouchscriptButton playerPanel;
    public TouchscriptButton findDuelButton;
    public TouchscriptButton openTribeMenu;

    public ButtonSceneLoader bsl;

    #endregion PUBLIC_VARS

    #region PROTECTED_VARS

    /// <summary>
    /// Set on the first find-duel tap and never cleared in this class, so later taps on the same
    /// instance do nothing.
    /// </summary>
    protected bool findingDuel = false;

    #endregion PROTECTED_VARS

    #region PUBLIC_METHODS

    /// <summary>
    /// Hides all submenus related to the find a duel menu.
    /// </summary>
    public void HideSubmenus()
    {
		// Hides every submenu, then restores the context menu, the scroll lock and the main panel;
		// it is bound to the back button and to tribe-menu close.
		if( rewardsSubmenu != null )
		{
			rewardsSubmenu.ShowMenu(false);
		}
        if( leaderboardSubmenu != null )
        {
            leaderboardSubmenu.ShowMenu(false);
        }
        if( tribeSelectSubmenu != null )
        {
            tribeSelectSubmenu.ShowMenu(false);
        }
        LevelSelectController.ShowContextBackButton(false);
        LevelSelectController.ShowContextMenu(true);
        LevelSelectController.LockScrolling(false);
        if (mainPanelAssets != null)
        {
            mainPanelAssets.SetActive(true);
        }
        // record analytics event
        LevelSelectController.AnalyticsReturnToMainPanel();
    }

    /// <summary>
    /// Opens the leaderboard screen!
    /// </summary>
    public void ShowLeaderboard()
    {
		// Taps are ignored while LevelSelectController blocks input.
		if (!LevelSelectController.CanInput() )
		{
			return;
		}
        if (leaderboardSubmenu == null)
        {
            return;
        }
        // showMenu is always true here, so the rewards menu is hidden before the leaderboard is
        // shown and only one overlay stays open.
        bool showMenu = true;
        if (rewardsSubmenu != null )
        {
            if (showMenu)
            {
                rewardsSubmenu.ShowMenu(!showMenu);
            }
        }
        leaderboardSubmenu.ShowMenu(showMenu);
        LevelSelectController.LockScrolling(showMenu);
        LevelSelectController.ShowContextBackButton(showMenu);
        if (mainPanelAssets != null)
        {
            mainPanelAssets.SetActive(!showMenu);
        }
        LevelSelectController.AnalyticsOpenSubMenu("Leaderboard");
    }

    /// <summary>
    /// Opens the round robin panel!
    /// </summary>
    public void ShowRewardsMenu()
	{
		if (!LevelSelectController.CanInput() )
		{
			return;
		}
        bool showMenu = true;
        if (leaderboardSubmenu != null )
        {
            if (showMenu)
            {
                leaderboardSubmenu.ShowMenu(!showMenu);
            }
        }
        // Checked after hiding the leaderboard, so with no rewards submenu the leaderboard still
        // closes but nothing opens.
        if (rewardsSubmenu == null)
        {
            return;
        }
        rewardsSubmenu.ShowMenu(showMenu);
        LevelSelectController.LockScrolling(showMenu);
        LevelSelectController.ShowContextBackButton(showMenu);
        if (mainPanelAssets != null)
        {
            mainPanelAssets.SetActive(!showMenu);
        }
        LevelSelectController.AnalyticsOpenSubMenu("SeasonRewardsOverview");
	}

    #endregion PUBLIC_METHODS

    #region PROTECTED_METHODS

    /// include any code required to reset upon scene destruction
    private void OnDestroy()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    // Use this for initialization
    void Start()
    {
        LevelSelectController.AddOnContextBackButton(new GlobalConsts.DelegateVoid(HideSubmenus));
        if (playerPanel != null)
        {
            playerPanel.AddOnTap(new GlobalConsts.DelegateVoid(ShowLeaderboard));
        }
        if (findDuelButton != null)
        {
            findDuelButton.AddOnTap(new GlobalConsts.DelegateVoid(FindADuel));
        }
        if( openTribeMenu != null )
        {
            openTribeMenu.AddOnTap( new GlobalConsts.DelegateVoid( ShowTribeSubmenu ));
        }
        if( tribeSelect != null )
        {
            // Close delegates run in the order added: the submenus are hidden first, then the
            // portraits refresh.
            tribeSelect.AddOnCloseDel(new GlobalConsts.DelegateVoid(HideSubmenus));
            tribeSelect.AddOnCloseDel(new GlobalConsts.DelegateVoid(UpdateTribePortrait));
        }
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Finds a duel!
    /// </summary>
    protected void FindADuel()
    {
        if (findingDuel)
        {
            return;
        }
        // Set before the load begins, so a second tap during the transition returns at the guard
        // above.
        findingDuel = true;

        ConnectionSettings.GameMode = GAMEMODE.MULTIPLAYER;
        // With a scene loader, input and scrolling are locked for the transition; the direct
        // fallback leaves them untouched.
        if (bsl != null)
        {
            bsl.sceneToLoad = FindingDuelSceneName;
            bsl.LoadScene();
            LevelSelectController.SetCanInput(false);
            LevelSelectController.LockScrolling(true);
        }
        else
        {
            // jump (immediate = false) to loading screen ungracefully
            SceneLoader.LoadScene(FindingDuelSceneName, false, 3f);
        }
    }

    /// <summary>
    /// Shows the tribe submenu.
    /// </summary>
    protected void ShowTribeSubmenu()
    {
		if( !LevelSelectController.CanInput() )
		{
			return;
		}
        // hide other submenus
        if (leaderboardSubmenu != null)
        {
            leaderboardSubmenu.ShowMenu(false);
        }
        if( rewardsSubmenu != null )
        {
            rewardsSubmenu.ShowMenu(false);
        }
        if (mainPanelAssets != null)
        {
            mainPanelAssets.SetActive(false);
		}
        if(tribeSelectSubmenu != null)
        {
            tribeSelectSubmenu.ShowMenu(true);
        }
        if( tribeSelect != null )
        {
            tribeSelect.ShowMenu();
        }
        LevelSelectController.LockScrolling( true );
        // The context menu is hidden while the tribe menu is open; HideSubmenus shows it again.
        LevelSelectController.ShowContextMenu(false);
        LevelSelectController.AnalyticsOpenSubMenu("SpellbookTribeMenu");
    }

    /// <summary>
    /// Updates the tribe portrait.  Good to call after something changes it.
    /// </summary>
    protected void UpdateTribePortrait()
    {
        // Refreshes the tribe portrait held by three other controllers after the tribe selection
        // changes.
        CotSSDeckBuilding.S_UpdatePortrait();
        CotSSeasonRewardController.S_UpdateTribePortrait();
        CotSSeasonsController.S_UpdatePlayerPortrait();
    }

    #endregion PROTECTED_METHODS
}
