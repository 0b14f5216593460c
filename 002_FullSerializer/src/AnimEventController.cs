/*
 * Holds two multicast end-of-animation callback lists, one of which takes an int. AnimEndCB and
 * AnimEndCBInt invoke their list when it is non-null, and ClearEvents empties both.
 */
using UnityEngine;

public class AnimEventController : AnimatorTriggerer {
	public delegate void DelegateInt(int param);
	public delegate void DelegateVoid();
	
	protected DelegateInt onEndCBInt;
	protected DelegateVoid onEndCB;
	
	public void AnimEndCBInt(int param){
		if(onEndCBInt != null){
			onEndCBInt(param);
		}
	}
	public void AnimEndCB(){
		if(onEndCB != null){
			onEndCB();
		}
	}
	
	public void ClearEvents(){
		onEndCB = null;
		onEndCBInt = null;
	}
	public void AddOnEndCB(DelegateVoid del){
		// Adding the same delegate twice makes it fire twice per call.
		onEndCB += del;
	}
	public void AddOnEndCB(DelegateInt del){
		onEndCBInt += del;
	}
	public void RemoveOnEndCB(DelegateInt del){
		onEndCBInt -= del;
	}
	public void RemoveOnEndCB(DelegateVoid del){
		onEndCB -= del;
	}
}
