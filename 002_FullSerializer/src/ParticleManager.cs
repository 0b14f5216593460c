/*
 * Follows the same light and particle lifecycle as an explosion effect, but the countdown starts
 * on enable only when useTimer is set, and RemoveParticle can end it early. The light ramps up
 * over timer seconds, the particles stop, then the light fades over dieTimer and the object goes
 * back to the pool.
 */
using Lordavio.GlobalConstsSpace;
using UnityEngine;

public class ParticleManager : MonoBehaviour {
  public ParticleSystem[] particles;
  public Light lightSource;
  public TextBouncer textBouncer;
  public bool useTimer;

  protected float startIntensity;
  protected GlobalConsts.DelegateVoid updateDelegate;

  public float timer = 1;
  public float dieTimer = 5;
  protected float startTimer = -1;

  public void SetText(string str) {
    if (textBouncer == null) return;

    textBouncer.text = str;
  }

  public bool RemoveParticle(bool unParent = false) {
    // Delegates compare equal by target and method, so a manager that is already fading, or is
    // inactive, refuses and returns false.
    if (new GlobalConsts.DelegateVoid(UpdateDeath) == updateDelegate) return false;
    if (!this.gameObject.activeSelf) return false;
    // Unparenting lets the fading effect keep its world position when its parent moves or is
    // destroyed.
    if (unParent) transform.SetParent(null);
    // Zeroing the timer and running one tick drops straight into the fade phase.
    timer = 0;
    UpdateTimer();
    return true;
  }

  void Awake() {
    startTimer = timer;

    if (lightSource != null) {
      startIntensity = lightSource.intensity;
    }
  }

  void OnEnable() {
    SetText(string.Empty);
    timer = startTimer;
    if (particles != null) {
      foreach (ParticleSystem ps in particles) {
        ps.Play();
      }
    }

    // Without useTimer, the effect plays until RemoveParticle is called.
    if (useTimer) updateDelegate = UpdateTimer;
  }

  void Start() {
  }

  void Update() {
    if (updateDelegate != null) updateDelegate();
  }

  protected void UpdateTimer() {
    timer -= Time.deltaTime;
    if (lightSource != null) {
      lightSource.intensity = (1.0f - (timer / startTimer)) * startIntensity;
    }

    if (timer <= 0) {
      timer = dieTimer;
      updateDelegate = UpdateDeath;
      if (particles != null) {
        foreach (ParticleSystem ps in particles) {
          ps.Stop();
        }
      }
    }
  }

  protected void UpdateDeath() {
    timer -= Time.deltaTime;
    if (lightSource != null) {
      lightSource.intensity = timer / startTimer * startIntensity;
    }

    if (timer > 0) return;

    ObjectPooling.S_ReturnObjToPool(this.gameObject, false, true);
    updateDelegate = null;
  }
}
