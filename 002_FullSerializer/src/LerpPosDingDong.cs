/*
 * Moves between two points through LerpToPos: Ding heads for target, Dong heads for targetDong,
 * and dinged keeps each from repeating.
 */
using UnityEngine;

public class LerpPosDingDong : LerpToPos {
	public Transform targetDong;
	public bool startAtDinged = false;
	protected bool dinged = false;

	public void Ding(){
		if(dinged) return;
		dinged = true;
		if(atLocalPos) LerpToTarget(target.localPosition);
		else LerpToTarget(target.position);
	}

	public void Dong(){
		if(!dinged) return;
		dinged = false;
		if(atLocalPos) LerpToTarget(targetDong.localPosition);
		else LerpToTarget(targetDong.position);
	}

	/// <summary>
	/// frac 0 aims at target, 1 at targetDong and .5 halfway between, and dinged is left unchanged.
	/// </summary>
	public void DingDong(float frac){
		if(atLocalPos) LerpToTarget(Vector3.Lerp(target.localPosition, targetDong.localPosition, frac));
		else LerpToTarget(Vector3.Lerp(target.position, targetDong.position, frac));
	}

	void Start () {
		if(startAtDinged){
			dinged = true;
			// Snaps the world position, even when atLocalPos is set.
			transform.position = target.position;
		}
	}
}
