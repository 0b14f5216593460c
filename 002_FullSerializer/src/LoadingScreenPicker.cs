/*
 * Picks the loading-screen image in Awake from the scene about to load: the tutorial start scene
 * gets image 2 and no spinner, and every other scene ends on image 1.
 */
using UnityEngine;

//This class manages the loading screen.
public class LoadingScreenPicker : ImageToggle 
{
	public GameObject spinner;
	
	void Awake()
	{
		Init();
		
		if(SceneLoader.GetSceneToLoad() == "MainMenu" ||
			SceneLoader.GetSceneToLoad() == "TutorialMenu")
		{
			ToggleGO(0);
		}
		
		if(SceneLoader.GetSceneToLoad() == "TutorialStartScene")
		{
			ToggleGO(2);
			
			if(spinner != null)
				spinner.SetActive(false);
		}
		else
		{
			ToggleGO(1);
		}
	}
		
	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
}
