/*
 * Keeps a game's score and countdown on screen through one static instance, which is the last one
 * to run Awake. Static methods can be called from anywhere and do nothing when no instance exists.
 * With useDispScore, score changes are held back until ConsolidateDispScore reveals them, at once
 * or after a delay counted in Update. Update counts playTime down while the game is not paused,
 * and it redraws the timer each time the whole-second value changes. Score and time are mirrored
 * into CachedDataLogging under the DL_ keys.
 */
using UnityEngine;

using UnityEngine.UI;

public class TimerPointsUI : MonoBehaviour {
	/// <summary>
	/// While true, GetScore returns the win counter instead of the score.
	/// </summary>
	public static bool magicSchoolMode = true;

	protected static TimerPointsUI tpui;

	public Text scoreText;
	public Text timerText;

	public string scorePreStr = "Score: $ ";
	public string timerPre = "Time Left: ";

	public bool timeMinSec = false;

	public float playTime = 60;

	public bool doTimer = true;

	public bool useDispScore = false;
	protected int dispScore = 0;

	protected int currScore = 0;
	protected float currTime;

	protected float dispScoreTimer = 0;

	protected float startTime;

	public static int magicSchoolWins = 0;

	public static int AddMSWin() {
		magicSchoolWins++;
		return magicSchoolWins;
	}
	public static int AddMSWins(int val) {
		magicSchoolWins += val;

		return magicSchoolWins;
	}

	public static void SetScore(int val) {
		if (tpui == null)
			return;

		tpui.dispScore = tpui.currScore = val;
		if (tpui.scoreText != null) {
			tpui.scoreText.text = tpui.scorePreStr + tpui.currScore;
		}
		//Stats
		CachedDataLogging.SetEventDict(DL_SCORE, tpui.currScore.ToString());
		if (tpui.useDispScore) {
			CachedDataLogging.SetEventDict(DL_DISPSCORE, tpui.dispScore.ToString());
		}
	}

	public static void PingScore(int val) {
		if (tpui == null)
			return;

		tpui.currScore += val;
		if (tpui.scoreText != null) {
			// With useDispScore, the label keeps the old shown score until a consolidation.
			if (!tpui.useDispScore) {
				tpui.scoreText.text = tpui.scorePreStr + tpui.currScore;
			}
		}
		//Stats
		CachedDataLogging.SetEventDict(DL_SCORE, tpui.currScore.ToString());
		if (tpui.useDispScore) {
			CachedDataLogging.SetEventDict(DL_DISPSCORE, tpui.dispScore.ToString());
		}
	}

	public static void ConsolidateDispScore(float timer = -1) {
		if (tpui == null || !tpui.useDispScore)
			return;

		if (tpui.scoreText != null) {
			// A reveal that is still pending is shown at once before the new one replaces it.
			if (tpui.dispScoreTimer > 0) {
				tpui.scoreText.text = tpui.scorePreStr + tpui.dispScore;
			}
		}
		tpui.dispScore = tpui.currScore;

		if (tpui.scoreText != null) {
			// With dispScore 10 and currScore 25, a timer of 0 or less shows 25 now, while a timer
			// of 2 leaves 10 showing until Update has counted 2 seconds down.
			if (timer <= 0) {
				tpui.scoreText.text = tpui.scorePreStr + tpui.dispScore;
			}
		}
		tpui.dispScoreTimer = timer;
		//Stats
		CachedDataLogging.SetEventDict(DL_SCORE, tpui.currScore.ToString());
		CachedDataLogging.SetEventDict(DL_DISPSCORE, tpui.dispScore.ToString());
	}

	public static int GetMSWins() {
		return magicSchoolWins;
	}

	public static int GetScore() {
		if (magicSchoolMode)
			return magicSchoolWins;

		if (tpui == null)
			return 0;
		return tpui.currScore;
	}

	public static float GetTimer() {
		if (tpui == null)
			return 0;
		return tpui.playTime;
	}
	public static float GetStartTime() {
		if (tpui == null)
			return 0;
		return tpui.startTime;
	}
	public static void SetTime(float val) {
		if (tpui == null)
			return;
		tpui.startTime = tpui.playTime = val;
	}

	protected void OnDestroy() {
		// Clears the static only if it still points here, so a newer instance keeps its place.
		if (tpui == this) {
			tpui = null;
		}
	}

	void Awake() {
		tpui = this;

		//Stats
		CachedDataLogging.SetEventDict(DL_TIMELEFT, currTime.ToString());
		CachedDataLogging.SetEventDict(DL_SCORE, tpui.currScore.ToString());
		if (useDispScore) {
			CachedDataLogging.SetEventDict(DL_DISPSCORE, tpui.dispScore.ToString());
		}
	}
	// Use this for initialization
	void Start () {
		if (scoreText != null) {
			scoreText.text = scorePreStr + currScore;
		}

		startTime = playTime;
	}
	
	// Update is called once per frame
	void Update () {
		if (!GlobalConsts.gamePause && doTimer) {
			playTime -= Time.deltaTime;
		}
		if (timerText != null) {
			// The text is rebuilt only when the rounded-up second changes, and the time left is
			// logged only when timerText is set.
			if (currTime != Mathf.Ceil(playTime)) {
				currTime = Mathf.Ceil(playTime);

				if (!timeMinSec) {
					timerText.text = timerPre + currTime + "s"; 
				}
				else {
					if (currTime >= 0) {
						// Minutes and seconds come from the rounded-up time, so 61.2 seconds left
						// shows 01:02. Below zero, playTime keeps falling, but this format shows
						// 00:00.
						timerText.text = string.Format("{0}{1:D2}:{2:D2}", timerPre, 
							Mathf.FloorToInt(currTime/60.0f), 
							Mathf.FloorToInt(currTime%60.0f));
					}
					else {
						timerText.text = string.Format("{0}{1:D2}:{2:D2}", timerPre, 0, 0);
					}
				}
				//Stats
				CachedDataLogging.SetEventDict(DL_TIMELEFT, currTime.ToString());
			}
		}

		if (dispScoreTimer > 0) {
			dispScoreTimer -= Time.deltaTime;
			if (dispScoreTimer <= 0) {
				scoreText.text = scorePreStr + dispScore;
			}
		}
	}

	public const string DL_SCORE = "Score";
	public const string DL_DISPSCORE = "DispScore";
	public const string DL_TIMELEFT = "TimeLeft";
}
