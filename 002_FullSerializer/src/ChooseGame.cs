/*
 * A game-selection menu: each handler loads one named scene through SceneManager, and the page
 * handlers switch between the ChooseGame and ChooseGame2 scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChooseGame : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	public void OnMiner()
	{
        SceneManager.LoadScene("MiningGame");
	}
	
	public void OnBalance()
	{
        SceneManager.LoadScene("BalanceGame");
	}
	
	public void OnRacing()
	{
        SceneManager.LoadScene("SpeedGame");
	}
	
	public void OnDragon()
	{
        SceneManager.LoadScene("FireBreather");
	}

    public void OnDragon_Ex()
    {
        SceneManager.LoadScene("FireBreather_ex");
    }

    public void OnHRVScreen()
    {
        SceneManager.LoadScene("StartScene");
    }

    public void OnLuckGame()
    {
        SceneManager.LoadScene("LuckGame");
    }

    public void OnPracticeGame()
    {
        SceneManager.LoadScene("PracticeGame");
    }

    public void OnTankGame()
    {
        SceneManager.LoadScene("TankGame");
    }

	public void OnNextPage()
	{
		// Any scene other than ChooseGame, ChooseGame2 included, goes to ChooseGame, so with two
		// pages next simply toggles between them.
		if (Application.loadedLevelName == "ChooseGame")
		{
            SceneManager.LoadScene("ChooseGame2");
		}else{
            SceneManager.LoadScene("ChooseGame");
		}
	}

	public void OnPrevPage()
	{
		// The mirror of OnNextPage: only ChooseGame2 goes back to ChooseGame, and every other
		// scene goes to ChooseGame2.
		if (Application.loadedLevelName == "ChooseGame2")
		{
            SceneManager.LoadScene("ChooseGame");
		}else{
            SceneManager.LoadScene("ChooseGame2");
		}
	}
}
