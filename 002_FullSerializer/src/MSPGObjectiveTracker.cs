/*
 * Runs one challenge of several objectives as a state machine: Update calls whichever method
 * updateDelegate holds, and each step replaces it. InitChallenge clones the group, hooks each
 * objective's success, description and quip callbacks, and starts group start quips; taps and
 * timers advance them through NextQuip until StartProvingGrounds runs a countdown and then the
 * challenge timer. Objective quips and the objectives panel interrupt play and return through
 * ContinueChallenge, while WaitGroupProc and GroupProcDone park and restore the running state.
 * When time runs out or all objectives are counted, end quips play and onFinishChallenge fires.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MSPGObjectiveTracker : MonoBehaviour {
	public MSPGCastingController advancedCastingController;
	public DialogBubbleController dialogBub;
	public MeshRenderer dialogAvatar;
	public GameObject objectiveTextParent;
	public AnimatorTriggerer[] rrGraph;
	public AnimatorTriggerer hrvMachine;
	public AnimatorTriggerer animTimer;
	public MSPGObjectivesBase[] objectives;
	public Text countdownText;
	public Text descLump;
	public Text[] descriptions;
	public GameObject[] clearGOs;
	public GameObject[] boxGOs;
	public Color colEnabled = Color.black;
	public Color colDisabled = Color.grey;
	public bool singleObjectiveMode;
	protected MSPGObjectivesBase currObjective;
	/// <summary>
	/// Counts success callbacks that matched an entry of objectives; IsAllComplete compares it with
	/// the array length.
	/// </summary>
	protected int finishedCount;
	/// <summary>
	/// Clone made by InitChallenge, parented to this object and destroyed by Reset or the next
	/// InitChallenge.
	/// </summary>
	protected GameObject groupGO;
	/// <summary>
	/// Start countdown in seconds, set by StartProvingGrounds; resume paths keep
	/// GlobalConsts.gamePause set until it has run out.
	/// </summary>
	protected float countdownTimer;
	/// <summary>
	/// Remaining challenge time copied from the group; it only counts down after countdownTimer
	/// drops below zero.
	/// </summary>
	protected float timer;
	protected MSPGObjectivesGroup currChallenge;
	/// <summary>
	/// State method Update runs each frame; null means no step is active.
	/// </summary>
	protected GlobalConsts.DelegateVoid updateDelegate;
	protected GlobalConsts.DelegateVoid onFinishChallenge;
	protected List<string> quipList;
	/// <summary>
	/// True for quips shown before a phase, false for those after; NextQuip uses it to pick the
	/// next step when the queue is empty.
	/// </summary>
	protected bool quipIsPre;
	/// <summary>
	/// State interrupted by WaitGroupProc, restored by GroupProcDone.
	/// </summary>
	protected GlobalConsts.DelegateVoid waitGroupProcDel;
	/// <summary>
	/// Any positive value makes NextQuip return at once, so taps do nothing until it reaches zero.
	/// </summary>
	protected float quipTimer;
	/// <summary>
	/// Set when the bubble reports a text change; the quip states only count quipTimer down once it
	/// is true.
	/// </summary>
	protected bool canDoQuipTimer;
	/// <summary>
	/// Makes the next dialog text change run CheckObjChange; set when the panel closes through
	/// NextQuip, cleared on a success.
	/// </summary>
	protected bool refreshObj;
	protected bool showObj;
	// Consts
	protected float showObjTime = 4f;
	protected float showObjCompleteTime = 2f;
	protected float showObjNewTime = 4f;
	/// <summary>
	/// Delay set after each quip appears; since its countdown waits for canDoQuipTimer, a quip
	/// cannot be skipped before the bubble reports its text.
	/// </summary>
	protected float quipDialogWaitTime = 0.01f;

	public void SlideInTimer() {
		if (animTimer == null) return;
		animTimer.BoolPlayTrue();
	}

	public void SlideOutTimer() {
		if (animTimer == null) return;
		animTimer.BoolPlayFalse();
	}

	public void SlideInBI() {
		if (hrvMachine == null) return;
		hrvMachine.BoolPlayTrue();
	}

	public void SlideOutBI() {
		if (hrvMachine == null) return;
		hrvMachine.BoolPlayFalse();
	}

	public void SlideInRR() {
		if (rrGraph == null || rrGraph.Length == 0) return;
		for (int i = 0; i < rrGraph.Length; i++) {
			rrGraph[i].BoolPlayTrue();
		}
	}

	public void SlideOutRR() {
		if (rrGraph == null || rrGraph.Length == 0) return;
		for (int i = 0; i < rrGraph.Length; i++) {
			rrGraph[i].BoolPlayFalse();
		}
	}

	/// <summary>
	/// Pauses and parks the current state; while parked, NextQuip sends taps to
	/// currChallenge.OnTap(true) instead of advancing quips. GroupProcDone must follow to restore
	/// it.
	/// </summary>
	public void WaitGroupProc() {
		GlobalConsts.gamePause = true;
		waitGroupProcDel = updateDelegate;
		updateDelegate = UpdateWaitObjGroupProc;
		showObj = false;
	}

	/// <summary>
	/// Ignored unless WaitGroupProc is active, so the saved state is not overwritten. A restored
	/// objectives panel is shown again for showObjCompleteTime; any other state gets the bubble
	/// faded and NextQuip called.
	/// </summary>
	public void GroupProcDone() {
		if (updateDelegate != UpdateWaitObjGroupProc) return;
		updateDelegate = waitGroupProcDel;
		if (countdownTimer <= 0f) {
			GlobalConsts.gamePause = false;
		}
		if (updateDelegate == UpdateShowObjectives) {
			ShowObjectives(true, showObjCompleteTime);
		} else {
			if (dialogBub != null) dialogBub.FadeOut(0.2f);
			NextQuip();
		}
	}

	public void AddOnFinishCallback(GlobalConsts.DelegateVoid del) {
		if (del != null) {
			onFinishChallenge += del;
		}
	}

	/// <summary>
	/// Clears the clone and objectives; IsAllComplete and the callbacks index objectives, so
	/// InitChallenge has to run again before they are used.
	/// </summary>
	public void Reset() {
		if (groupGO != null) Destroy(groupGO);
		groupGO = null;
		objectives = null;
		SlideOutRR();
	}

	public bool IsAllComplete() {
		return finishedCount >= objectives.Length;
	}

	/// <summary>
	/// Matches obj by reference, counts it once and lights its clear marker (same index, or slot 0
	/// in single objective mode), then shows the panel for showObjCompleteTime. An unknown obj
	/// shows the panel without counting.
	/// </summary>
	public void OnSucceedCallback(MSPGObjectivesBase obj) {
		for (int i = 0; i < objectives.Length; i++) {
			if (objectives[i] == obj) {
				finishedCount++;
				if (!singleObjectiveMode) {
					if (clearGOs != null && clearGOs.Length > i) {
						clearGOs[i].SetActive(true);
					}
				}
				if (singleObjectiveMode) {
					if (clearGOs != null && clearGOs.Length > 0) {
						clearGOs[0].SetActive(true);
					}
				}
				break;
			}
		}
		// Drops any pending CheckObjChange until the panel closes again.
		refreshObj = false;
		ShowObjectives(true, showObjCompleteTime);
	}

	/// <summary>
	/// Single objective mode only: after the shown objective fails or completes, moves to the first
	/// enabled open objective, hides the shared marker and sets TimerPointsUI to that objective's
	/// displayed timer when per objective timers are on and it is positive, else to the remaining
	/// challenge time. With no open objective, currObjective stays on the finished one.
	/// </summary>
	public void CheckObjChange() {
		if (!singleObjectiveMode || currObjective == null) return;
		if (currObjective.IsFailedOrCompleted()) {
			for (int i = 0; i < objectives.Length; i++) {
				if (!objectives[i].IsFailedOrCompleted() && objectives[i].ObjEnabled()) {
					currObjective = objectives[i];
					if (singleObjectiveMode) {
						if (clearGOs != null && clearGOs.Length > 0) {
							clearGOs[0].SetActive(false);
						}
					}
					break;
				}
			}
			if (currObjective != null && currChallenge.useObjTimer && currObjective.GetTimerDisplayed() > 0) {
				TimerPointsUI.SetTime(currObjective.GetTimerDisplayed());
			} else {
				TimerPointsUI.SetTime(timer);
			}
		}
		if (descriptions != null && descriptions.Length > 0) {
			descriptions[0].text = currObjective.GetDisplayStr();
		}
	}

	/// <summary>
	/// Multi mode updates obj's own slot; single mode updates slot 0, first moving on if obj has
	/// just finished. descLump, when set, is rebuilt with every objective's text on its own line.
	/// </summary>
	public void OnChangeDesc(MSPGObjectivesBase obj) {
		if (!singleObjectiveMode) {
			for (int i = 0; i < objectives.Length; i++) {
				if (objectives[i] == obj) {
					if (descriptions != null && descriptions.Length > i) {
						descriptions[i].text = obj.GetDisplayStr();
					}
					break;
				}
			}
		} else if (currObjective == obj) {
			if (currObjective.IsFailedOrCompleted()) {
				for (int i = 0; i < objectives.Length; i++) {
					if (!objectives[i].IsFailedOrCompleted() && objectives[i].ObjEnabled()) {
						currObjective = objectives[i];
						break;
					}
				}
				// Unlike CheckObjChange this uses the fail timer and leaves TimerPointsUI
				// untouched when it is not positive.
				if (currObjective != null && currChallenge.useObjTimer && currObjective.GetFailTimer() > 0) {
					TimerPointsUI.SetTime(currObjective.GetFailTimer());
				}
			}
			if (descriptions != null && descriptions.Length > 0) {
				descriptions[0].text = currObjective.GetDisplayStr();
			}
		}
		if (descLump != null) {
			string str = string.Empty;
			foreach (MSPGObjectivesBase objTemp in objectives) {
				str = str + objTemp.GetDisplayStr() + "\n";
			}
			descLump.text = str;
		}
	}

	/// <summary>
	/// Null entries count toward neither total; three non-null objectives with two complete give
	/// 2/3 ≈ 0.667, and none give 0.
	/// </summary>
	public float GetCompletion() {
		float total = 0f;
		float completed = 0f;
		foreach (MSPGObjectivesBase objective in objectives) {
			if (objective != null) {
				total+=1f;
				if (objective.IsComplete()) completed+=1f;
			}
		}
		if (total == 0f) return 0f;
		return completed/total;
	}

	public void InitChallenge(MSPGObjectivesGroup chall) {

		if (groupGO != null) Destroy(groupGO);

		if (advancedCastingController != null) {
			advancedCastingController.ResetDels();
		}
		// Work happens on a fresh copy of chall, and the copy gets this tracker as its
		// mspgObjTracker.
		groupGO = Instantiate(chall.gameObject);
		groupGO.transform.SetParent(transform);
		currChallenge = groupGO.GetComponent<MSPGObjectivesGroup>();
		currChallenge.mspgObjTracker = this;
		timer = currChallenge.timer;
		objectives = currChallenge.GetObjectives();
		finishedCount = 0;
		string str = string.Empty;
		currObjective = null;
		// Single objective mode shows only the first objective at start; descriptions needs at
		// least one entry here.
		if (singleObjectiveMode && objectives.Length > 0 && objectives[0] != null) {
			currObjective = objectives[0];
			descriptions[0].text = currObjective.GetDisplayStr();
		}
		// Each descriptions slot needs a matching boxGOs entry; a shorter array throws here.
		// clearGOs may be shorter.
		for (int ii = 0; ii < descriptions.Length; ii++) {
			if (!singleObjectiveMode) {
				if (objectives != null && objectives.Length > ii) {
					descriptions[ii].text = objectives[ii].GetDisplayStr();
					str += objectives[ii].GetDisplayStr() + "\n";
					if (objectives[ii].ObjEnabled()) {
						descriptions[ii].color = colEnabled;
					} else {
						descriptions[ii].color = colDisabled;
					}
				} else {
					boxGOs[ii].SetActive(false);
					descriptions[ii].text = string.Empty;
				}
			} else {
				// Single objective mode keeps slot 0 and hides every other box.
				if (ii > 0) {
					boxGOs[ii].SetActive(false);
					descriptions[ii].text = string.Empty;
				}
			}
			if (clearGOs != null && clearGOs.Length > ii && clearGOs[ii] != null) {
				clearGOs[ii].SetActive(false);
			}
		}
		int objectiveNum = 0;
		foreach (MSPGObjectivesBase objective in objectives) {
			objective.AddOnSucceedCB(OnSucceedCallback);
			objective.AddOnChangeDesc(OnChangeDesc);
			objective.AddQuipDel(DoQuipsDel);
			str += objective.GetDisplayStr() + "\n";

			objectiveNum++;
			// Logged keys are 1-based: the first objective is stored as Objective1.
			CachedDataLogging.SetEventDict("Objective" + objectiveNum, objective.GetDisplayStr());
		}
		if (descLump != null) descLump.text = str;
		if (countdownText != null) countdownText.text = "00:00";
		if (currChallenge.avatarMat != null && dialogAvatar != null) {
			dialogAvatar.material = currChallenge.avatarMat;
		}
		// Start quips are group quips marked pre, so when they run out NextQuip calls
		// StartProvingGrounds.
		DoQuips(currChallenge.startQuips, true, true);
		currChallenge.OnStartChallenge();

		if (currObjective != null && currChallenge.useObjTimer && currObjective.GetFailTimer() > 0) {
			TimerPointsUI.SetTime(currObjective.GetFailTimer());
		} else {
			TimerPointsUI.SetTime(timer);
		}
	}

	/// <summary>
	/// Shows one line outside the quip queue; the quipTimer set here only counts down after the
	/// bubble reports its text change.
	/// </summary>
	public void ShowDialog(string str, bool doQuipTimer = true, bool showTapNext = true) {
		if (dialogBub == null) return;
		dialogBub.ShowText(str);
		if (doQuipTimer) quipTimer = quipDialogWaitTime;
		canDoQuipTimer = false;
		if (showTapNext) dialogBub.SetTapFMIO(true);
	}

	public void HideDialog() {
		if (dialogBub == null) return;
		dialogBub.FadeOut(0.2f);
	}

	/// <summary>
	/// Clears the state, slides out all panels, stops casting and tracking without quips, and
	/// unpauses; onFinishChallenge is not invoked. Does nothing when no state is active.
	/// </summary>
	public void ForceStop() {
		if (updateDelegate == null) return;
		if (Debug.isDebugBuild) Debug.Log("Force stop " + updateDelegate.Method.Name);
		updateDelegate = null;
		SlideOutRR();
		SlideOutBI();
		if (advancedCastingController != null) advancedCastingController.StopChallenge();
		StopTrack(false);
		SlideOutTimer();
		if (dialogBub != null) dialogBub.FadeOut(0.2f);
		GlobalConsts.gamePause = false;
	}

	protected void StartTrack() {
		if (objectives != null) {
			foreach (MSPGObjectivesBase objective in objectives) {
				if (objective != null) objective.StartTrack();
			}
		}
	}

	protected void StopTrack(bool doQuip = true) {
		if (objectives != null) {
			foreach (MSPGObjectivesBase objective in objectives) {
				if (objective != null) objective.StopTrack(doQuip);
			}
		}
	}

	// Use this for initialization
	void Awake () {
	}

	void Start() {
		// Every press calls NextQuip; states without a NextQuip branch, such as UpdateChallenging,
		// ignore it.
		PlayerTouchController.GetPTC().AddPressDelegate(NextQuip);
		if (advancedCastingController != null) {
			MSPGCastingController.AddOnCastDel(OnCastCardDone);
		}
		if (dialogBub != null) dialogBub.onSettingText += OnDialogTextChange;
	}

	// Update is called once per frame
	void Update () {
		if (updateDelegate != null) {
			updateDelegate();
		}
	}

	/// <summary>
	/// Picks a random card from cardsToCast for the next cast; int Random.Range excludes the upper
	/// bound, so indices run 0 to Length-1. Without a list, null is set.
	/// </summary>
	protected void OnCastCardDone(CardGOController casted) {
		if (advancedCastingController == null || currChallenge == null) return;
		CardBase[] cardsToCast = currChallenge.cardsToCast;
		if (cardsToCast != null && cardsToCast.Length > 0) {
			advancedCastingController.SetCastCard(cardsToCast[Random.Range(0, cardsToCast.Length)]);
		} else {
			advancedCastingController.SetCastCard(null);
		}
	}

	protected void OnMinionCardDestroyed(CardGOController minion) {

	}

	/// <summary>
	/// countdownTimer is 60/BPM seconds, e.g. 0.5 s at BPM 120, and the game stays paused for it.
	/// OnCastCardDone(null) seeds the first card. advancedCastingController has to be set.
	/// </summary>
	protected void StartProvingGrounds() {
		countdownTimer = 60f/GlobalConsts.BPM;
		GlobalConsts.gamePause = true;
		updateDelegate = UpdateChallenging;
		if (currChallenge.hasCastCard) {
			OnCastCardDone(null);
			advancedCastingController.SetMinionTargetCard(currChallenge.targetCards, currChallenge.spawnAllMinions);
			advancedCastingController.SetMinionBuffs(currChallenge.minionBuffs);
		} else {
			advancedCastingController.SetCastCard(null);
			advancedCastingController.SetMinionTargetCard(null, false);
			advancedCastingController.SetMinionBuffs(null);
		}

		StartTrack();
	}

	/// <summary>
	/// While countdownTimer is not below zero, cards are prepared each frame and whole seconds
	/// shown, e.g. 3.7 s as 00:03; the frame it goes negative unpauses and starts or stops casting.
	/// Then timer runs down, and when it ends or all objectives are counted, the state clears and
	/// end quips run as a non-pre group, leading to onFinishChallenge.
	/// </summary>
	protected void UpdateChallenging() {
		if (countdownTimer >= 0f) {
			if (currChallenge.hasCastCard) advancedCastingController.DoInitCards();
			countdownTimer -= Time.deltaTime;
			if (countdownTimer < 0f) {
				GlobalConsts.gamePause = false;
				if (Debug.isDebugBuild) Debug.Log("UpdateChallenging UNPAUSE");
				if (currChallenge.hasCastCard) {
					advancedCastingController.StartChallenge();
				} else {
					advancedCastingController.StopChallenge();
				}
			}
			if (countdownTimer > 0) {
				int secs = Mathf.FloorToInt(countdownTimer);
				if (countdownText != null) countdownText.text = string.Format("00:{0:d2}", secs);
			}
		} else {
			timer -= Time.deltaTime;
			if (timer <= 0f || IsAllComplete()) {
				updateDelegate = null;
				SlideOutRR();
				SlideOutBI();
				SlideOutTimer();
				advancedCastingController.StopChallenge();
				StopTrack();
				DoQuips(currChallenge.endQuips, false, true);
			}
		}
	}

	/// <summary>
	/// Only counts down; advancing waits for a tap calling NextQuip.
	/// </summary>
	protected void UpdateDoQuips() {
		if (quipTimer <= 0f || !canDoQuipTimer) return;
		quipTimer-=Time.deltaTime;
	}

	/// <summary>
	/// Advances by itself: when quipTimer runs out it calls NextQuip, which closes the panel. With
	/// quipTimer at zero it waits for a tap.
	/// </summary>
	protected void UpdateShowObjectives() {
		if (quipTimer <= 0f) return;
		quipTimer-=Time.deltaTime;
		if (quipTimer <= 0f) {
			NextQuip();
		}
	}

	protected void UpdateDoGroupQuips() {
		if (quipTimer <= 0f || !canDoQuipTimer) return;
		quipTimer-=Time.deltaTime;
	}

	protected void UpdateWaitObjGroupProc() {
		if (quipTimer <= 0f || !canDoQuipTimer) return;
		quipTimer-=Time.deltaTime;
	}

	/// <summary>
	/// Lasts one frame, then hands over to UpdateChallenging and slides the timer and, if used, the
	/// RR graph back in.
	/// </summary>
	protected void UpdateWaitContinueChallenge() {
		updateDelegate = UpdateChallenging;
		if (countdownTimer <= 0f) {
			GlobalConsts.gamePause = false;
		}
		SlideInTimer();
		if (currChallenge != null && currChallenge.hasRRGraph) {
			SlideInRR();
		}
	}

	/// <summary>
	/// Objective quips are not group quips, so when they run out NextQuip shows the panel (pre) or
	/// continues the challenge.
	/// </summary>
	protected void DoQuipsDel(string[] quips, bool isPre) {
		DoQuips(quips, isPre, false);
	}

	/// <summary>
	/// The state is set before NextQuip so it takes the right branch, and quipTimer is zeroed so
	/// the first line shows at once. Null quips leave the queue unrefilled.
	/// </summary>
	protected void DoQuips(string[] quips, bool isPre, bool isGroup) {
		quipIsPre = isPre;
		if (!isGroup) {
			updateDelegate = UpdateDoQuips;
		} else {
			updateDelegate = UpdateDoGroupQuips;
		}
		quipTimer = 0f;
		if (quips == null || dialogBub == null) {
			NextQuip();
		} else {
			GlobalConsts.gamePause = true;
			if (quipList == null) quipList = new List<string>();
			quipList.Clear();
			quipList.AddRange(quips);
			if (currChallenge != null && currChallenge.hasRRGraph) {
				SlideOutRR();
			}
			NextQuip();
		}
	}

	/// <summary>
	/// Advances whichever state is active and is blocked by any positive quipTimer.
	/// </summary>
	protected void NextQuip() {
		if (quipTimer > 0f) return;
		if (updateDelegate == UpdateWaitObjGroupProc && currChallenge != null) {
			currChallenge.OnTap(true);
		} else if (updateDelegate == UpdateDoQuips) {
			if (quipList == null || quipList.Count == 0 || dialogBub == null) {
				if (quipIsPre) {
					ShowObjectives(true, showObjNewTime);
				} else {
					ContinueChallenge();
				}
			} else {
				DoNextQuip();
			}
		} else if (updateDelegate == UpdateDoGroupQuips) {
			if (quipList == null || quipList.Count == 0 || dialogBub == null) {
				if (quipIsPre) {
					StartProvingGrounds();
				} else {
					if (dialogBub != null) dialogBub.FadeOut(0.2f);
					if (countdownTimer <= 0f) {
						GlobalConsts.gamePause = false;
					}
					if (onFinishChallenge != null) {
						onFinishChallenge();
					}
				}
			} else {
				DoNextQuip();
			}
		} else if (updateDelegate == UpdateShowObjectives) {
			ContinueChallenge();
			refreshObj = true;
		}
	}

	/// <summary>
	/// Requires a non-empty quipList and a dialogBub; callers check both.
	/// </summary>
	protected void DoNextQuip() {
		dialogBub.SetTapFMIO(true);
		dialogBub.ShowText(quipList[0]);
		quipList.RemoveAt(0);
		GlobalConsts.gamePause = true;
		quipTimer = quipDialogWaitTime;
	}

	/// <summary>
	/// A negative time reuses a still-running quipTimer; timedTap false waits for a tap. showObj
	/// makes the next text change show objectiveTextParent.
	/// </summary>
	protected void ShowObjectives(bool timedTap = true, float time = -1f) {
		if (time < 0f && quipTimer > 0f) time = quipTimer;
		GlobalConsts.gamePause = true;
		if (timedTap) {
			quipTimer = time;
		} else {
			quipTimer = 0f;
		}
		updateDelegate = UpdateShowObjectives;
		showObj = true;
		if (dialogBub != null) {
			dialogBub.ShowText(string.Empty);
			dialogBub.SetTapFMIO(false);
		}
		if (currChallenge != null && currChallenge.hasRRGraph) {
			SlideOutRR();
		}
	}

	protected void ContinueChallenge() {
		showObj = false;
		quipTimer = 0f;
		updateDelegate = UpdateWaitContinueChallenge;
		// The bubble fades only when currChallenge.CheckDoProc() returns false.
		if (currChallenge != null && !currChallenge.CheckDoProc() && dialogBub != null) {
			dialogBub.FadeOut(0.2f);
		}
	}

	/// <summary>
	/// Handles the bubble's onSettingText: syncs the objective panel with showObj, runs a pending
	/// CheckObjChange once and enables the quip countdown.
	/// </summary>
	protected void OnDialogTextChange() {
		if (showObj) {
			if (objectiveTextParent != null) objectiveTextParent.SetActive(true);
		} else {
			if (objectiveTextParent != null && objectiveTextParent.activeSelf) objectiveTextParent.SetActive(false);
		}
		if (refreshObj) {
			refreshObj = false;
			CheckObjChange();
		}
		canDoQuipTimer = true;
	}
}
