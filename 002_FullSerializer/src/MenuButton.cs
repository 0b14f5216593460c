/*
 * Returns to the "ChooseGame" scene through the loading screen.
 */
using UnityEngine;

public class MenuButton : MonoBehaviour
{
	public void ReturnToMenu()
	{
		SceneLoader.LoadScene("ChooseGame", useLoadingScreen:true, time:0);
	}
}
