/*
 * Sends the player from the login screen into the single-player tutorial. DoStartTutorial
 * disconnects, switches to single-player mode, loads the saved tutorial progress and opens the
 * scene for the current phase. With debugMode on, OnGUI draws a button that clears the stored
 * completion flag and the tutorial data, turns on tutorial mode and reloads scene index 0.
 */
using UnityEngine;



public class CotSLoginTutorialHook : MonoBehaviour
{
	public	bool		debugMode		= false;
	public	string		tutorialLevel	= "TutorialStart";
	public	GUISkin		m_skin;

#region Public Methods
	public bool DoStartTutorial()
	{
		ConnectionManager.Disconnect();
		ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;
		CotSTutorialPanel.LoadTutorialData();
		switch( CotSTutorialPanel.GetCurrTutorialPhase() )
		{
		case TutorialData.PHASE.INTRO:
			SceneLoader.LoadScene(tutorialLevel, false, 0f);
			break;
		case TutorialData.PHASE.MISSIONS:
			SceneLoader.LoadScene("TutorialMenu", true, 0f);
			break;
		case TutorialData.PHASE.FINISHED:
			SceneLoader.LoadScene("DoneTutorialProcess", true, 0f);
			break;
		// A phase with no matching case loads no scene and returns false.
		default:
			return false;
		}

		return true;
	}
#endregion

#region Mono
	void Start()
	{
	
	}

	void Update()
	{
	
	}

	void OnGUI()
	{
		if(!debugMode)
			return;
		
		Vector2	btnSize		= Vector2.zero;

		GUI.skin				= m_skin;
		GUIStyle	leftLabel	= GUI.skin.GetStyle( "Label_left" );
		// GUIStyle is a reference type, so this font size changes the style held by the skin
		// itself, not a copy.
		leftLabel.fontSize		= 31;

		btnSize					= m_skin.GetStyle("Button").CalcSize( new GUIContent("Update") );

		// The width is the measured size of "Update" plus 20, centred on a quarter of the screen
		// width, and the height adds 150.
		if(GUI.Button(new Rect(Screen.width/4 - btnSize.x/2-10, 10, btnSize.x+20, (btnSize.y+150)), "Reset Tutorial" ) )
		{
			ResetAndDoTutorial();
		}
	}
#endregion

	protected void	ResetAndDoTutorial()
	{
		// The key is the username followed by "_tutorialEnd", and it is reset to 0 before the
		// reload.
		PlayerPrefs.SetInt( PlayerMetaData.GetUsername()+"_tutorialEnd", 0 );
		CotSTutorialPanel.ResetTutorialData();
		CotSLoginInit.tutorialMode = true;
		
		UnityEngine.SceneManagement.SceneManager.LoadScene( 0 );

	}
}
