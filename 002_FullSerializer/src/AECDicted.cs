/*
 * Caches integer parameters and bool values in dictionaries as they are set, on top of the
 * animation event controller. OnEnable writes them back to the Animator in a fixed order: the
 * cached ints first, then the play bool, then the named bools. Because of that order, a named bool
 * that shares its name with playBool overrides it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AECDicted : AnimEventController {
	protected Dictionary<string, int> intParamDict;
	protected Dictionary<string, bool> boolDict;

	/// <summary>
	/// -1 means never set, 0 means false and 1 means true. OnEnable reapplies playBool only once it
	/// has been set.
	/// </summary>
	protected int boolPlay = -1;
	
	public override void SetIntParam(string val, int valInt){
		if(intParamDict == null){
			intParamDict = new Dictionary<string, int>();
		}
		// The value is cached before the null check, so a value set while anim is missing is still
		// applied on the next OnEnable.
		intParamDict[val] = valInt;
		if(anim == null){
			return;
		}
		anim.SetInteger(val, valInt);
	}
	
	public override void BoolPlayFalse(string trig = ""){
		base.BoolPlayFalse(trig);
		if(trig == string.Empty){
			boolPlay = 0;
		}else{
			if(boolDict == null){
				boolDict = new Dictionary<string, bool>();
			}
			boolDict[trig] = false;
		}
	}
	public override void BoolPlayTrue(string trig = ""){
		base.BoolPlayTrue(trig);
		if(trig == string.Empty){
			boolPlay = 1;
		}else{
			if(boolDict == null){
				boolDict = new Dictionary<string, bool>();
			}
			boolDict[trig] = true;
		}
	}
	
	public override void SetBool(string id, bool val){
		base.SetBool(id, val);
		if(boolDict == null){
			boolDict = new Dictionary<string, bool>();
		}
		boolDict[id] = val;
	}

	// Use this for initialization
	protected override void Start () {
		base.Start();
	}
	
	void OnEnable(){
		if(anim != null){
			if(intParamDict != null){
				foreach(KeyValuePair<string, int> pair in intParamDict){
					anim.SetInteger(pair.Key, pair.Value);
				}
			}
			if(boolPlay >= 0){
				if(boolPlay == 1){
					anim.SetBool(playBool, true);
				}else{
					anim.SetBool(playBool, false);
				}
			}
			if(boolDict != null){
				foreach(KeyValuePair<string, bool> pair in boolDict){
					anim.SetBool(pair.Key, pair.Value);
				}
			}
		}
	}
}
