/*
 * Treats only [segmentMin, segmentMax] of the input range as the animation, clamping targets into
 * that range and rescaling them to 0 to 1.
 */
using UnityEngine;

public class SegmentedAnimController : AnimController {
	public float segmentMin;
	public float segmentMax = 0.9999f;
	
	public override void SetCurrPos(float val, bool doNow = false){
		if(val <= currPos && currPos == segmentMin){
			return;
		}
		currPos = val;
		if(isPlaying){
			if(doNow){
				anim.Play(0, -1, currPos);
			}
		}
	}
	
	public override void SetTarget(float val){
		if(maxVal > 0){
			val = Mathf.Min(maxVal, val);
		}
		
		if(val <= segmentMin){
			val = segmentMin;
		}else if(val >= segmentMax){
			val = segmentMax;
		}
		// Example: segmentMin 0.2, segmentMax 0.6 and val 0.4 give 0.5.
		val = (val - segmentMin) / (segmentMax - segmentMin);
		
		targetPos = Mathf.Min(maxPos, val);
	}
}
