// The host's part in the duel against the AI when it starts there (host -- CotS_MainGame): the object the first
// scene keeps across loads that the duel reads, HRVReader (the HRV behind the mana and the castable gem colours),
// with its sensor connected as the first scene does once logged in; then the main player's taps, given as a
// player gives them (a tap on a castable card, released on a valid target, as tests/DuelTests.cs does; at the end,
// a tap on the result screen), and a few progress lines.
using System;
using System.Linq;
using GameAnalyticsSDK;
using TouchScript.Gestures;
using UnityEngine;

public static class DuelPlay
{
	const int FramesPerTap = 30;
	const float SecondsPerLine = 20f;

	static HRVReader s_reader;
	static float s_nextLine;
	static bool s_over;
	static int s_resultFrame;

	// Before the duel scene: the first scene's HRVReader, kept across loads.
	public static void KeptObjects()
	{
		GameObject go = new GameObject("HRVReader");
		go.SetActive(false);
		s_reader = go.AddComponent<HRVReader>();
		go.SetActive(true);
	}

	// Each frame of the duel.
	public static void Frame()
	{
		if (Player.FrameCount == 1) s_reader.OnTapRefresh();   // the first scene's call once logged in: scan and connect
		var main = MagicSchoolPlayerController.GetPlayer(0) as CotSPlayerController;
		var ai = MagicSchoolPlayerController.GetPlayer(1) as CotSPlayerController;
		if (s_over && UnityEngine.Object.FindObjectOfType<WinLoseScreen>() is WinLoseScreen result)
		{
			if (s_resultFrame == 0) s_resultFrame = Player.FrameCount;
			else if (Player.FrameCount == s_resultFrame + FramesPerTap)
			{
				Console.WriteLine("[host] tap: the result screen");
				result.tsButton.GetComponent<TapGesture>().Tap();
			}
		}
		if (main == null || ai == null || s_over) return;
		CotSGameController.PHASE phase = CotSGameController.GetCurrPhase();
		if (phase == CotSGameController.PHASE.RUNNING && Player.FrameCount % FramesPerTap == 0) Tap(main);
		if (phase == CotSGameController.PHASE.END)
		{
			s_over = true;
			Console.WriteLine("[host] duel over: " + (main.health <= 0 && ai.health <= 0 ? "a draw" : ai.health <= 0 ? "the player won" : "the AI won"));
		}
		else if (phase != CotSGameController.PHASE.RUNNING || Time.time < s_nextLine) return;
		s_nextLine = Time.time + SecondsPerLine;
		Console.WriteLine("[host] duel " + CotSGameController.S_GetCurrentTime().ToString("0") + " s: HRV " + HRVReader.GetHRVScore().ToString("0.00")
			+ " | player health " + main.health + ", mana " + main.GetCurrMana().ToString("0.0") + ", cards played " + Played("Player")
			+ " | AI health " + ai.health + ", mana " + ai.GetCurrMana().ToString("0.0") + ", cards played " + Played("Opponent"));
	}

	// The first card in hand that the mana and the HRV allow: a minion onto the player's stack, any other card at
	// a valid target, the opponent's side first. True once a card is released on its target.
	public static bool Tap(CotSPlayerController main)
	{
		foreach (CardGOController cgo in main.GetCardsInHand())
		{
			CardBase card = cgo.GetCard();
			if (!CardBase.CheckCanCast(card, main.GetCurrMana(), main.GetHrvScore(true))) continue;
			CotSTargetable target = card.type == CardBase.CARDTYPE.MINION ? CotSTargetable.GetStackTargetable(main)
				: CotSTargetable.S_GetValidTargets(card, true).Where(t => CotSTargetable.S_CheckIsValidTarget(card, t))
					.OrderBy(t => t.owner == main).FirstOrDefault();
			if (target == null) continue;
			cgo.GetComponent<TapGesture>().Tap();
			if (main.TargetReleaseOnTargetable(target)) return true;
		}
		return false;
	}

	static int Played(string who) => GameAnalytics.Events.Count(e => e.Contains("Duel:" + who + ":PlayCard:"));
}
