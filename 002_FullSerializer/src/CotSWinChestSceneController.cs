/*
 * Runs the after-game scene. It waits until the result upload tracked in static state has
 * finished, then shows an unlocked chest, then a medal count animation, and finally loads
 * s_nextScene. Other code fills s_unlockedChest, s_wonGame and the sending flag before this scene
 * loads. Update calls a swappable per-frame delegate, and each animation's completion callback
 * either loads the next scene or goes back to waiting while results are still being sent.
 */
using UnityEngine;

public class CotSWinChestSceneController : MonoBehaviour {
	public static string s_nextScene = "MainMenu";
	
	public static CotSChestData s_unlockedChest;
	public static bool s_wonGame;

	public static bool s_sendingResult;
	protected static int s_sendingResultsNum;
	public const int maxSendResults = 3; // Re-sends of the reward claim before the scene goes on without it

	public bool debugMode;

	public GameObject cardPrefab;
	public GameObject[] menuItems;

	public GameObject[] unlockedMenu;
	public CotSMedalcountAnim medalCount;
	public OpenChestFlow openChestFlow;

	protected GlobalConsts.DelegateVoid updateDelegate;

	protected bool canTap;
	protected bool showingChests;

	protected bool noUnlock = true;
	protected bool noMedalCount = true;

	/// <summary>
	/// Clearing the flag also resets the resend counter, so the next upload starts with the full
	/// number of retries.
	/// </summary>
	public static void SetSendingResultFlag( bool val )
	{
		s_sendingResult = val;
		if( !val ){
			s_sendingResultsNum = 0;
		}
	}
	
	public static void SetSendingResultFlag( bool val, bool win )
	{
		s_wonGame = win;
		SetSendingResultFlag( val );
	}

	/// <summary>
	/// Keeps re-sending the reward claim, each time with this method as callback, until the server
	/// reports no score pending or s_sendingResultsNum reaches maxSendResults.
	/// </summary>
	public static void OnDoneSendResult( int scorePending )
	{
		if( Debug.isDebugBuild )
			Debug.Log ("OnDoneSendResult "+scorePending+" "+s_unlockedChest);

		// Example: with maxSendResults at 3, three callbacks that report a pending score trigger
		// three resends; the fourth such callback stops regardless.
		if( scorePending == 0 || s_sendingResultsNum >= maxSendResults ){
			s_sendingResult = false;
			SetSendingResultFlag( false );
		} else {
			SetSendingResultFlag( true );
			s_sendingResultsNum++;

			// The won flag set by the two-argument SetSendingResultFlag is passed to the claim
			// call.
			bool retry = s_wonGame;
			DataLogging.S_GameEndClaimReward( retry, OnDoneSendResult );
		}
	}

	// Use this for initialization
	void Awake () {
		// Debug mode supplies a random sale chest with rolled rewards, and UpdateWaitingSendResult
		// does not wait for the upload in that mode.
		if( debugMode )
		{
			s_unlockedChest = CotSChestData.GetRandomSaleChests (1)[0];
			s_unlockedChest.RollRewards();
		}

		for( int i=0; i<unlockedMenu.Length; i++ )
			unlockedMenu[i].SetActive( false );

		for( int j=0; j<menuItems.Length; j++ )
			menuItems[j].SetActive( true );

		if( medalCount != null ){
			medalCount.gameObject.SetActive( false );
		}
	}

	void Start()
	{
		if( (int)ConnectionSettings.GameMode == 0 ){
			ConnectionManager.Disconnect();
		}

		// Nothing is shown until UpdateWaitingSendResult sees that the upload has finished.
		updateDelegate = UpdateWaitingSendResult;
	}
	
	// Update is called once per frame
	void Update () {
		if( updateDelegate != null ){
			updateDelegate();
		}
	}

	protected void UpdateWaitingSendResult()
	{
		if( s_sendingResult && !debugMode ) return;
		updateDelegate = null;

		noUnlock = s_unlockedChest == null;
		// The medal count step is skipped when no points are pending or no counter is assigned.
		noMedalCount = CotSMedalcountAnim.s_addPoints == 0 || medalCount == null;
		if( s_unlockedChest != null ){
			noUnlock = false;
		}

		for( int i=0; i<unlockedMenu.Length; i++ )
			unlockedMenu[i].SetActive( !noUnlock );

		for( int j=0; j<menuItems.Length; j++ )
			menuItems[j].SetActive( noUnlock && noMedalCount );

		if( medalCount != null ){
			medalCount.gameObject.SetActive( noUnlock && !noMedalCount );
		}

		// Without an openChestFlow the scene ends at once, even if a chest or medals are pending.
		if( (noUnlock && noMedalCount )
		   || openChestFlow == null ){
			DoneWithScene();
		} else {

			if( !noUnlock ){
				openChestFlow.StartChestFlow( s_unlockedChest, OnDoneChestShowing );
			} else if( !noMedalCount ){
				medalCount.StartAnim( OnDoneMedalCount );
			}
		}

		// Cleared so that a later visit to this scene does not show the same chest again.
		s_unlockedChest = null;
	}

	protected void OnDoneChestShowing()
	{
		// With no medal counter the chest is the last step, so the scene either goes back to
		// waiting for the upload or ends.
		if( medalCount == null ){
			if( s_sendingResult ){
				updateDelegate = UpdateWaitingSendResult;
			} else {
				DoneWithScene();
			}
			for( int j=0; j<menuItems.Length; j++ )
				menuItems[j].SetActive( true );
		} else {
			medalCount.StartAnim( OnDoneMedalCount );
		}

		for( int i=0; i<unlockedMenu.Length; i++ )
			unlockedMenu[i].SetActive( false );
	}

	protected void OnDoneMedalCount()
	{
		if( s_sendingResult ){
			updateDelegate = UpdateWaitingSendResult;
		} else {
			DoneWithScene();
		}
		medalCount.gameObject.SetActive( false );
		for( int j=0; j<menuItems.Length; j++ )
			menuItems[j].SetActive( true );
	}

	protected void DoneWithScene()
	{
		SceneLoader.LoadScene( s_nextScene );
	}
}
