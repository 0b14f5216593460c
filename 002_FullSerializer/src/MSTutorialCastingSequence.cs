/*
 * Tutorial casting sequence that holds breathing until allowed, fires one-shot callbacks on
 * move-in and when breathing is done, and puts a floor under the score.
 */
using UnityEngine;
using System.Collections;
using Photon;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

public class MSTutorialCastingSequence : MSCastingSequence {
	public bool canStartBreath = false;
	public GlobalConsts.DelegateVoid onMoveInDel;
	public GlobalConsts.DelegateVoid onDoneBreathDel;
	public int tutPower = 4;

	protected override void OnCardInEnd(){
		ShowScreen(3);
	}

	/// <summary>
	/// Once the wait ends, onMoveInDel fires once and is cleared. The base step runs only after
	/// canStartBreath is set.
	/// </summary>
	protected override void UpdateMoveInTimer(){
		waitMoveIn -= Time.deltaTime;
		if(waitMoveIn > 0f) return;

		if(onMoveInDel != null){
			onMoveInDel();
			onMoveInDel = null;
		}

		if(canStartBreath == false) return;

		base.UpdateMoveInTimer();
	}
	public override float GetScore(){
		// A base score below tutPower is raised to it; for example, a base of 2 with tutPower 4
		// returns 4.
		if(base.GetScore() < tutPower){
			return tutPower;
		}
		return base.GetScore();
	}
	protected override void DoDoneBreathProcess(){
		base.DoDoneBreathProcess();
		if(onDoneBreathDel != null) onDoneBreathDel();
		onDoneBreathDel = null;
		prevScore = score;
	}
}
