/*
 * Declares data for an AI-controlled player: serializable entries pairing a condition and
 * threshold with weights for the two modes, score limits, growth and variance values, a card
 * choice time, and working lists and timers; no behavior is shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class MSPlayerAI : MagicSchoolPlayerController {
	public enum CONDITIONS {
		AIHPMORE,
		AIHPLESS,
		PLAYERHPMORE,
		PLAYERHPLESS,
		AIHPMORETHANPLAYER,
		AIHPLESSTHANPLAYER,
	}

	public enum AIMODES {
		AGGRESSIVE,
		DEFENSIVE,
	}

	[System.Serializable]
	public class ModeWeights {
		public AIMODES mode;
		public int weight;
	}

	/// <summary>
	/// Each entry links one CONDITIONS value to a threshold, default 10, and weights per AIMODES
	/// value.
	/// </summary>
	[System.Serializable]
	public class WeightCondition {
		public CONDITIONS condition;
		public int threshold = 10;
		public ModeWeights[] modeWeights;
	}

	public static MSPlayerAI playerAI;
	public WeightCondition[] weightConditions;

	public int minScore = 2;
	public int maxScore = 6;
	public float powGrowthRate = 0.3334f;
	public float varianceDown = -3f;
	public float varianceUp = 1f;
	public float chooseCardTime = 1f;

	protected AIMODES currMode;

	protected Dictionary<AIMODES, int> currModeWeights;

	protected GlobalConsts.DelegateVoid aiUpdates;

	protected float chooseCardTimer;
	protected float chooseCardVisualTimer;

	protected List<CardGOController> tempList;
	protected List<CardGOController> validAITargets;
	protected List<int> tempIntList;
	protected float growthPow;
	protected int beamEndOrder;

	/// <summary>
	/// Starts at 5 before any value is recorded.
	/// </summary>
	protected int mainPlayerPrevPower = 5;
}
