/*
 * Runs one charging session. OnStart plays the intro animations, and when the intro ends
 * OnCardInEnd hooks the meter so each timer tick runs UpdateFBCharger. That charger turns the
 * meter score into stored power, growing a fireball until it reaches smallFBThreshold and then
 * starting the next. Tapping a card sends the first free fireball to it, and on impact OnOrbHit
 * hands its power to that card. When the meter reports the session done, unfinished fireballs
 * self-destruct; once no fireball is left, EndStuff closes the animations and, after nextBtnWait
 * seconds, shows the next button.
 */
using System.Collections.Generic;
using UnityEngine;
using Lordavio.GlobalConstsSpace;

public class CCCISequencer : MonoBehaviour {
  public enum PHASE {
    READY,
    SCROLLIN,
  }

  /// <summary>
  /// Links a spawned fireball to the card it was sent to, the power it carries and its floating
  /// label.
  /// </summary>
  public class OrbitingOrbs {
    public MagicBall orb = null;
    public float pow = 0;
    public CCCICard target = null;
    public CCCISequencer parent = null;
    public GameObject textGO = null;

    public void HitCB() {
      if (parent == null) return;

      parent.OnOrbHit(this);
    }
  }

  public AnimEventController cardAnim;
  public AnimEventController biAnim;
  public AnimController biGlowCon;
  public TextMesh biText;
  public AnimEventController nextBtnAnim;
  public GameObject startButton;
  public MMMeterBase meter;
  public float nextBtnWait = 2.0f;

  public float smallFBThreshold = 1.0f;

  public GameObject fireballOrbiter;
  public GameObject fireballTextGo;
  public Transform fbSource;

  public CCCICard[] cards;
  protected List<OrbitingOrbs> orbs = null;

  protected bool ended = false;
  protected bool started = false;

  protected GlobalConsts.DelegateVoid updateDelegate;

  protected float storedMagicPower = 0;
  protected float chargeTimer = 0;
  protected float maxTime = 0;
  protected float prevStoredMP = 0;
  protected float addRate = 0;
  protected float nextCheck = 0;
  protected float chargeRate = 1;
  protected MagicBall currSpawningBall = null;


  private HRVWrapper hrvWrapper;
  void Start () {
    hrvWrapper = GetComponent<HRVWrapper> ();
    if (orbs == null) orbs = new List<OrbitingOrbs> ();

    if (cards != null) {
      foreach (CCCICard card in cards) {
        card.AddTapCB (OnCardTap);
      }
    }
	}

  public void OnStart() {
    if (started) return;

    started = true;
    if (startButton != null) startButton.SetActive(false);
    if (cardAnim != null) cardAnim.TriggerStart ();

    biAnim.TriggerStart ();
    biAnim.AddOnEndCB (this.OnCardInEnd);
  }

	void Update () {
    biGlowCon.SetTarget (hrvWrapper.HRV);
    if ( updateDelegate != null ) updateDelegate();
  }

  protected void UpdateFBChargerCB() {
    UpdateFBCharger(false);
  }

  /// <summary>
  /// With last set, the step is cut to the time left, so the charge ends exactly at maxTime.
  /// chargeRate is 1 / maxTime, so a steady score s yields s of power over the whole session;
  /// maxTime 50 and score 1 give 0.02 per second.
  /// </summary>
  protected void UpdateFBCharger(bool last = false) {
    float dT = Time.deltaTime;
    // if overshooting, cap at the total charge duration
    if (chargeTimer + dT > maxTime || last) {
      dT = maxTime - chargeTimer;
    }
    chargeTimer += dT;
    if (dT < 0) return; // you've reached the end, inside buffer
    float factor = dT * chargeRate * meter.GetScore();
    storedMagicPower += factor + addRate * dT;
    prevStoredMP += factor;

    // also clamp it to the values every 1 breath
    if (nextCheck < chargeTimer || last) {
      nextCheck += meter.GetTimePerBreath();
      float projMP = chargeRate * chargeTimer * meter.GetScore();
      if (prevStoredMP < projMP) {
        if (last) {
          storedMagicPower += projMP - prevStoredMP;
        } else {
          if (chargeTimer < maxTime) {
            addRate += (projMP - prevStoredMP) / (maxTime - chargeTimer);
          }
        }
        prevStoredMP = projMP;
      }
    }

    // A new ball starts at spawn fraction 0 and grows with storedMagicPower / smallFBThreshold;
    // reaching 1 lets it drop into orbit.
    if (currSpawningBall == null) {
      SpawnFireball();
      currSpawningBall.SetSpawnFrac(0);
    } else {
      currSpawningBall.SetSpawnFrac(storedMagicPower / smallFBThreshold);
    }
    // A full ball is paid for by subtracting the threshold and is then released, so the next call
    // spawns a fresh one; the small tolerance absorbs float rounding.
    if (storedMagicPower >= smallFBThreshold || (smallFBThreshold - storedMagicPower < 0.0001f)) {
      storedMagicPower -= smallFBThreshold;
      currSpawningBall = null;
    }
  }

  public void OnCardInEnd() {
    meter.ShowScreen (-1);
    meter.SetOnDoneBreath (OnDoneBreath);

    meter.AddUpdateTimerDels (UpdateFBChargerCB);
    biGlowCon.SetPlaying (true);
    biAnim.SetSpeed (GlobalConsts.BPM / 6.0f);
    // The charge lasts breathNum breaths at the global BPM, and the first per-breath check comes
    // at 40 percent of a breath.
    maxTime = MMMeterBase.breathNum * 60.0f / GlobalConsts.BPM;
    chargeRate = 1.0f / maxTime;
    chargeTimer = 0;
    storedMagicPower = 0;
    nextCheck = meter.GetTimePerBreath () * 0.4f;
  }
  
  public void OnCardTap(CCCICard card) {
    OrbitingOrbs closestOrb = null;
    if (orbs == null) return;
    // The first orb in list order that has no card and can retarget is chosen; if none is free,
    // the tap is ignored.
    for (int i = 0; i < orbs.Count; i++ ) {
      if (orbs[i].target == null && orbs[i].orb.CanRetarget() ) {
        closestOrb = orbs[i];
        break;
      }
    }

    if (closestOrb == null) return;
    closestOrb.target = card;
    closestOrb.orb.Retarget (card.transform);
  }

  protected void SpawnFireball() {
    if (fireballOrbiter == null) return;

    GameObject go = ObjectPooling.S_GetObjFromPool(fireballOrbiter, false);
    MagicBall mb = go.GetComponent<MagicBall>();
    mb.transform.position = fbSource.position;
    mb.transform.Translate(Random.Range(-0.1f, 0.1f), 0, Random.Range(-0.1f, 0.1f));
    mb.Init(fbSource, Vector3.forward);

    OrbitingOrbs oo = new OrbitingOrbs();
    oo.pow = smallFBThreshold;
    oo.orb = mb;
    oo.parent = this;
    if (orbs == null) orbs = new List<OrbitingOrbs>();
    orbs.Add(oo);
    mb.AddOnImpact(oo.HitCB);

    if (fireballTextGo != null) {
      go = ObjectPooling.S_GetObjFromPool (fireballTextGo, true);
      go.transform.localRotation = fireballTextGo.transform.localRotation;
      UnityEngine.UI.Text txt = go.GetComponent<UnityEngine.UI.Text> ();
      if (txt != null) {
        txt.text = oo.pow.ToString ();
      }
      TargetFollower tf = go.GetComponent<TargetFollower>();
      tf.target = mb.gameObject;
      tf.gameObject.SetActive(true);
      oo.textGO = go;
    }

    if (biGlowCon != null) {
      // Each spawn halves the breath glow's current position.
      biGlowCon.SetCurrPos(biGlowCon.currPos * 0.5f, false);
    }
    currSpawningBall = mb;
  }

  
  protected void OnDoneBreath(int score) {
    UpdateFBCharger (true);

    ended = true;

    if (biAnim != null) {
      biAnim.BoolPlayTrue (string.Empty);
    }

    // Orbs that never finished spawning are destroyed and collected first, then removed from orbs
    // in a second pass, so the list is not changed while it is walked.
    List<OrbitingOrbs> removeMe = null;
    for (int i = 0; i < orbs.Count; i++) {
      if (orbs [i].orb.CheckSelfDestruct ()) {
        if (removeMe == null ) removeMe = new List<OrbitingOrbs>();
        removeMe.Add (orbs [i]);
      }
    }

    if (removeMe != null) {
      for (int i = 0; i < removeMe.Count; i++) {
        orbs.Remove (removeMe [i]);
      }
    }
    // If orbs are still in flight, ending waits for CheckDoneOrbs after the last hit.
    if (orbs.Count > 0) return;

    EndStuff ();
  }

  public void OnOrbHit(OrbitingOrbs orb) {
    if (orbs.Contains (orb)) {
      orbs.Remove (orb);
    }

    orb.target.AddPow (orb.pow);
    if (orb.textGO != null) {
      ObjectPooling.S_ReturnObjToPool (orb.textGO, false, false);
    }
    CheckDoneOrbs ();
  }

  public void DebugShootFireball() {
    SpawnFireball();
  }

  protected void CheckDoneOrbs() {
    if (orbs.Count > 0) return;
    if (!ended) return;

    EndStuff ();
  }

  protected void EndStuff() {
    if (biAnim != null) biAnim.TriggerEnd ();
    if (cardAnim != null) cardAnim.TriggerEnd ();

    for (int i = 0; i < cards.Length; i++) {
      cards [i].OnCastDone ();
    }

    updateDelegate = UpdateNextBtn;
  }
  protected void UpdateNextBtn() {
    nextBtnWait -= Time.deltaTime;
    if (nextBtnWait > 0) return;

    if (nextBtnAnim != null) nextBtnAnim.TriggerStart ();
    updateDelegate -= UpdateNextBtn;
  }
}
