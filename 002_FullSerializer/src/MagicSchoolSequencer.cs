using UnityEngine;

public class MagicSchoolSequencer : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Returns a check that currently always reports done.
	/// </summary>
	public GlobalConsts.BoolDelegateVoid StartSequencer(){
		return IsSequencerDown;
	}
	public bool IsSequencerDown(){
		return true;
	}
}
