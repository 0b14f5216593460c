/*
 * Edits static game tuning values through six input fields. Start copies the current values into
 * the fields, and each Set method parses one field's text and writes it to its static. Text that
 * fails to parse is ignored and leaves the value unchanged.
 */
using UnityEngine;

using UnityEngine.UI;

public class SetMaxHealth : MonoBehaviour {
	public InputField health, manaMin, manaMax, maxCards, atkInterval, drawInterval;

	// Use this for initialization
	void Start () {
		health.text = CotSPlayerController.s_playerMaxHealth.ToString();
		manaMin.text = CotSManaAccumulator.s_ppsMin.ToString();
		manaMax.text = CotSManaAccumulator.s_ppsMax.ToString();
		maxCards.text = CotSPlayerController.s_maxCardInHand.ToString();
		atkInterval.text = CotSGameState.s_minionAtkRate.ToString();
		manaMax.text = CotSManaAccumulator.s_ppsMax.ToString();
		drawInterval.text = CotSPlayerController.s_drawCardMaxTime.ToString();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetDrawInterval(string str) {
		float attempt = 0;
		// float.TryParse uses the current culture, so the decimal separator follows the device
		// locale.
		bool valid = float.TryParse(str, out attempt);
		if (!valid)
			return;

		// Zero or negative input becomes 1, so "-3" stores 1 while "0.5" is kept as 0.5.
		if (attempt <= 0)
			attempt = 1;

		CotSPlayerController.s_drawCardMaxTime = attempt;
	}

	public void SetHealth(string str) {
		int attempt = 0;
		bool valid = int.TryParse(str, out attempt);
		if (!valid)
			return;

		if (attempt <= 0)
			attempt = 1;

		CotSPlayerController.s_playerMaxHealth = attempt;
	}

	public void SetPPSMax(string str) {
		float attempt = 0;
		bool valid = float.TryParse(str, out attempt);
		if (!valid)
			return;

		if (attempt <= 0)
			attempt = 1;

		CotSManaAccumulator.s_ppsMax = attempt;
	}

	public void SetPPSMin(string str) {
		float attempt = 0;
		bool valid = float.TryParse(str, out attempt);
		if (!valid)
			return;

		if (attempt <= 0)
			attempt = 1;

		CotSManaAccumulator.s_ppsMin = attempt;
	}

	public void SetMaxCards(string str) {
		int attempt = 0;
		bool valid = int.TryParse(str, out attempt);
		if (!valid)
			return;

		if (attempt <= 0)
			attempt = 1;
		// The card count is held to 1..5, and the field is rewritten so that an input of 8 shows
		// 5.
		if (attempt > 5)
			attempt = 5;

		CotSPlayerController.s_maxCardInHand = attempt;
		maxCards.text = CotSPlayerController.s_maxCardInHand.ToString();
	}

	public void SetAtkInterval(string str) {
		float attempt = 0;
		bool valid = float.TryParse(str, out attempt);
		if (!valid)
			return;

		if (attempt <= 0)
			attempt = 1;

		CotSGameState.s_minionAtkRate = attempt;
	}
}
