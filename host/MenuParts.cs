// The menus' scene parts shared by the scenes host/ builds and by the tests: a scene object made as the scene
// file holds it, the card prefab of the menus, slot rows, text rows, and the chest opening panel.
using System;
using System.Linq;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

public static class MenuParts
{
	// A scene object: its references filled with blank placeholders, each animation controller with its
	// animator and each button with its tap gesture, as the scene holds them; left inactive (Show wakes it).
	public static T Make<T>(string name, Transform parent = null, int fill = 2) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		if (parent != null) go.transform.SetParent(parent, false);
		T c = go.AddComponent<T>();
		Player.FillPlaceholders(c, fill);
		foreach (var a in go.GetComponentsInChildren<AnimController>(true))
			if (a.GetComponent<Animator>() == null) a.gameObject.AddComponent<Animator>();
		foreach (var b in go.GetComponentsInChildren<TouchscriptButton>(true))
			if (b.GetComponent<TapGesture>() == null) b.gameObject.AddComponent<TapGesture>();
		return c;
	}

	public static T Show<T>(T c) where T : Component
	{
		c.gameObject.SetActive(true);
		return c;
	}

	public static void Tap(TouchscriptButton b) => b.GetComponent<TapGesture>().Tap();

	// A placeholder gives way to the scene's real object.
	public static T Replace<T>(T placeholder, T c) where T : Component { UnityEngine.Object.DestroyImmediate(placeholder.gameObject); return c; }

	// A prefab holder: inactive, so that its templates neither wake nor are found until instantiated.
	public static Transform Prefabs()
	{
		Transform holder = new GameObject("prefabs").transform;
		holder.gameObject.SetActive(false);
		return holder;
	}

	public static CotSUICard CardPrefab(Transform holder)
	{
		var card = new GameObject("card");
		card.transform.SetParent(holder, false);
		foreach (Type t in new[] { typeof(PressGesture), typeof(ReleaseGesture), typeof(TransformGesture), typeof(LerpToPos), typeof(TargetFollower) }) card.AddComponent(t);
		var ui = card.AddComponent<CotSUICard>();
		// A gem for each colour, each with its boosted look.
		ui.castingCostGemPrefabs = Enumerable.Range(0, 4).Select(i =>
		{
			TextBouncer gem = Make<TextBouncer>("gem" + i, holder, 0), boosted = Make<TextBouncer>("boostedgem" + i, holder, 0);
			gem.altGO = boosted.gameObject;
			boosted.altGO = null;
			boosted.gameObject.SetActive(true);
			gem.gameObject.SetActive(true);
			return gem.gameObject;
		}).ToArray();
		return ui;
	}

	public static Transform[] Slots(string name, int n, Transform parent) =>
		Enumerable.Range(0, n).Select(i => { var t = new GameObject(name + i).transform; t.SetParent(parent, false); return t; }).ToArray();

	public static TextBouncer[] Texts(Component parent, string name, int n = 1) =>
		Enumerable.Range(0, n).Select(i => Show(Make<TextBouncer>(name + i, parent.transform, 0))).ToArray();
	public static GameObject[] Objects(Component parent, string name, int n = 3) => Slots(name, n, parent.transform).Select(t => t.gameObject).ToArray();

	// The chest opening panel: the reward cards come out of a pile on the first reward spot.
	public static OpenChestFlow ChestFlow(Transform holder)
	{
		var card = Make<ChestItemController>("reward", holder);
		card.cgoPrefab = CardPrefab(holder).gameObject;
		card.cgoParent = card.transform;
		card.gameObject.SetActive(true);
		var flow = Make<OpenChestFlow>("openchest");
		flow.gameObject.AddComponent<TapGesture>();
		flow.mainAnim.gameObject.AddComponent<Animator>();
		flow.rewardPos = Slots("rewardpos", 3, flow.transform);
		flow.rewardCardPrefab = card;
		return Show(flow);
	}
}
