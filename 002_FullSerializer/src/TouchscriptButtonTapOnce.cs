/*
 * A button whose callbacks run on its first tap only and are then cleared.
 */
using UnityEngine;

public class TouchscriptButtonTapOnce : TouchscriptButton {
	
	public override void OnTap () {
		base.OnTap ();
		ClearOnTap ();
		ClearOnTapStr ();
	}
}
