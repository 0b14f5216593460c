/*
 * Plays a pooled explosion effect each time it is enabled. The light ramps up over timer seconds,
 * then the particles stop, onDone fires once and is cleared, and the light fades over dieTimer
 * before the object returns to the pool. Awake keeps the inspector timer in startTimer, so each
 * reuse restarts from it.
 */
using Lordavio.GlobalConstsSpace;
using UnityEngine;

public class ParticleExplosion : MonoBehaviour {
  public ParticleSystem[] particles;
  public Light light;
  public TextBouncer textBouncer;
  public GlobalConsts.DelegateVoid onDone;

  protected float startIntensity;
  protected GlobalConsts.DelegateVoid updateDelegate;

  public float timer = 1;
  public float dieTimer = 5;
  protected float startTimer = -1;

  public void SetText(string str) {
    if (textBouncer == null) return;

    textBouncer.text = str;
  }

  void Awake() {
    startTimer = timer;

    if (light != null) {
      startIntensity = light.intensity;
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

    updateDelegate = UpdateTimer;
  }

  void Start() {
  }

  void Update() {
    if (updateDelegate != null) updateDelegate();
  }

  protected void UpdateTimer() {
    timer -= Time.deltaTime;
    if (light != null) {
      // Intensity rises as the timer falls; with startTimer 1 and timer 0.25 it is 0.75 of
      // startIntensity.
      light.intensity = (1.0f - (timer / startTimer)) * startIntensity;
    }

    if (timer < 0) {
      timer = dieTimer;
      updateDelegate = UpdateDeath;
      if (particles != null) {
        foreach (ParticleSystem ps in particles) {
          ps.Stop();
        }
      }
      if (onDone != null) onDone();
      onDone = null;
    }
  }

  protected void UpdateDeath() {
    timer -= Time.deltaTime;
    if (light != null) {
      // The fade still divides by startTimer; with the defaults 5 and 1 it starts at five times
      // startIntensity and falls to zero.
      light.intensity = timer / startTimer * startIntensity;
    }

    if (timer > 0) return;

    ObjectPooling.S_ReturnObjToPool(this.gameObject, false, true);
    updateDelegate = null;
  }
}
