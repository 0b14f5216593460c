// The finding-duel scene (FindADuelMenu.FindingDuelSceneName): FindingDuelScreen with its RankedDuelPanel, whose
// search starts as the screen wakes (it shows the panel) and loads the duel scene once a rival is found or, after
// its wait, falls back to the duel against the AI. The panel's animation, texts and sounds are blank placeholders.
using System.Reflection;
using UnityEngine;

public static class FindingDuelScene
{
	public static RankedDuelPanel Build()
	{
		GameObject go = new GameObject("FindingDuelScreen");
		go.SetActive(false);
		FindingDuelScreen screen = go.AddComponent<FindingDuelScreen>();
		GameObject panelGO = DuelScene.Child(go, "RankedDuelPanel");
		panelGO.SetActive(false);
		RankedDuelPanel panel = panelGO.AddComponent<RankedDuelPanel>();
		Player.FillPlaceholders(panel, 0);
		// The screen's inspector fields (private, serialized): its panel and the scene it loads.
		Set(screen, "rankedDuelPanel", panel);
		Set(screen, "gameSceneName", GlobalConsts.vsAIScene);
		go.SetActive(true);
		return panel;
	}

	static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
