// The scene after a duel ("UnlockedCardScene"): CotSWinChestSceneController waits for the result to reach the
// server, opens the chest the server rolled (OpenChestFlow, as the shop's) and counts the medals won or lost
// (CotSMedalcountAnim, its animations not built: it counts at once), then goes back to the main menu.
using UnityEngine;

public static class UnlockedCardScene
{
	public static CotSWinChestSceneController Build()
	{
		GameObject go = new GameObject("WinChestScene");
		go.SetActive(false);
		CotSWinChestSceneController scene = go.AddComponent<CotSWinChestSceneController>();
		scene.menuItems = new[] { DuelScene.Child(go, "Menu") };
		scene.unlockedMenu = new[] { DuelScene.Child(go, "UnlockedMenu") };
		scene.openChestFlow = MenuParts.ChestFlow(MenuParts.Prefabs());
		scene.medalCount = MenuParts.Make<CotSMedalcountAnim>("MedalCount", go.transform, 0);
		go.SetActive(true);
		return scene;
	}
}
