/*
 * Drives one tappable card that collects power from fireballs. Each AddPow raises currPow, shows
 * it as a whole number, aims the glow at currPow scaled by the meter's hrvMultiplier and starts
 * the card animation. Start hooks the object's TapGesture, so each finished tap reaches every
 * callback added through AddTapCB.
 */
using System;
using UnityEngine;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Hit;
using Lordavio.GlobalConstsSpace;

public class CCCICard : MonoBehaviour {
  public delegate void TapCB(CCCICard card);

  public float currPow = 0.0f;
  public TextMesh txt3d;
  public AnimController glowCon;
  public AnimEventController animTrig;
  protected TapCB tapCB;

  public void OnCastDone() {
    if (animTrig == null) return;
    // Only a card that received no power ends its animation here; a powered card keeps it running.
    if (currPow == 0) {
      animTrig.TriggerEnd();
    }
  }

  public void AddTapCB(TapCB cb) {
    if (cb != null) tapCB += cb;
  }

  public void AddPow(float pow) {
    currPow += pow;
    // The cast truncates, so a total of 2.7 shows as "+2".
    if (txt3d != null) txt3d.text = String.Format("+{0:D}", (int)currPow);

    if (glowCon != null) {
      glowCon.SetPlaying(true);
      glowCon.SetTarget(currPow / MMMeterBase.hrvMultiplier);
    }

    if (animTrig != null) animTrig.TriggerStart();
  }

  void Start () {
    if (txt3d != null) txt3d.text = string.Empty;
    if (GetComponent<TapGesture> () != null) {
      GetComponent<TapGesture> ().StateChanged += OnTap;
    }
	}

  public void OnTap(object sender, GestureStateChangeEventArgs e) {
    if (e.State != Gesture.GestureState.Ended) return;

    if (tapCB != null) tapCB(this);
  }
	
	void Update () {
		
	}
}
