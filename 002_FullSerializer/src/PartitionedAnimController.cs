/*
 * Splits the scrub range at the cumulative points in fracs and maps each value into 0 to 1 within
 * the current partition, so the animation replays once per partition. The partition index is state
 * shared by SetTarget and SetCurrPos, and it moves at most one step per call.
 */
using UnityEngine;

public class PartitionedAnimController : AnimController {
	public float[] fracs;
	
	protected float currMax;
	protected float currMin;
	protected float currRealTarg;
	protected int currIdx = -1;
	
	public override void SetCurrPos(float val, bool doNow = false){
		val = SanitizeVal(val);
		currPos = val;
		if(isPlaying){
			if(doNow){
				anim.Play(0, -1, currPos);
			}
		}
	}
	
	public override void SetTarget(float val){
		currRealTarg = val;
		val = SanitizeVal(val);
		
		targetPos = Mathf.Min(maxPos, val);
	}
	
	protected float SanitizeVal(float val){
		if(maxVal > 0){
			val = Mathf.Min(maxVal, val);
		}
		if(fracs == null || fracs.Length == 0){
			return val;
		}
		
		if(currIdx < 0){
			currMin = 0;
			currMax = fracs[0];
			currIdx = 0;
		}
		if(val < currMin){
			if(currIdx == 0){
				return currMin;
			}else{
				if(currIdx >= 2){
					currMin = fracs[currIdx-2];
				}else{
					currMin = 0;
				}
				currMax = fracs[currIdx-1];
				currIdx--;
			}
		}else if(val > currMax){
			if(currIdx == fracs.Length - 1){
				return 1f;
			}else{
				currMin = fracs[currIdx];
				currMax = fracs[currIdx+1];
				currIdx++;
			}
		}
		// Example with fracs {0.3, 0.6, 1}: 0.15 in partition 0 gives 0.5, and a following 0.45
		// steps to [0.3, 0.6] and also gives 0.5. In the last partition, anything above its max
		// returns 1.
		return (val - currMin) / (currMax - currMin);
	}
}
