/*
 * Holds the tutorial's overrides for the AI opponent: a forced card and position, passing, cast
 * power, a draw pool and choose-cast callbacks.
 */
using UnityEngine;

public class MSTutorialAIController : MSPlayerAI {
	public CardBase[] drawCard;
	protected GlobalConsts.DelegateVoid prevUpdate;
	protected int turnNum = 1;

	public GlobalConsts.DelegateVoid onStartChooseCast;
	public GlobalConsts.DelegateVoid onEndChooseCast;

	public string[] drawCardPool;
	public bool doPass = false;
	public int cardIdxToPlay = -1;
	public int playPos = -1;
	public int tutorialCastPower = 1;

	public bool doFuryAva = false;

}
