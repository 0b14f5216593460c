/*
 * Moves a pooled fireball through a phase machine that UpdateMovement picks from each frame. The
 * ball stays SPAWNING while SetSpawnFrac grows its scale, drops once the fraction reaches 1, is
 * carried round by MagicBallRotater while ORBITING, then floats to a rest point and waits READY. A
 * Retarget stores a target in the buffer; the ball then arcs TOAPEX over a raised midpoint and
 * goes TOPOS onto the target, where the base projectile's impact handling runs. onRetarget
 * callbacks fire once, when the arc begins, and that is how the rotater drops the ball from its
 * orbit list.
 */
using UnityEngine;
using Lordavio.GlobalConstsSpace;
public class MagicBall : ProjectileController {
  public enum PHASE {
    SPAWNING,
    DROPPING,
    ORBITING,
    FLOAT,
    READY,
    TOAPEX,
    TOPOS,
  }
  public delegate void DelegateMB(MagicBall param);

  public float apexHeight = 2.0f;
  public float apexMidpoint = 0.8f;

  protected float scaleLerp = 5;
  protected float tempSpd = 0;
  protected float currSpawnFrac = 0;
  protected float startScale;
  protected Vector3 targetScale = Vector3.one;

  protected Vector3 targetBuffer = Vector3.zero;
  protected bool hasTargetBuffer = false;

  protected float angleSpd = 1.0f;
  protected float currAngle = 0;
  protected Vector3 apexVect;
  protected Vector3 center = Vector3.zero;

  protected PHASE currPhase = PHASE.TOPOS;

  protected DelegateMB onRetarget;

  /// <summary>
  /// A ball whose spawn fraction never reached 1 destroys itself and reports true, so the caller
  /// can drop it.
  /// </summary>
  public bool CheckSelfDestruct() {
    if (currSpawnFrac >= 1.0f) return false;
    SelfDestruct ();
    return true;
  }

  public bool CanRetarget() {
    // CCCISequencer uses this check to skip orbiting balls. Retarget on its own refuses only
    // SPAWNING, and a target set while the ball orbits waits in the buffer until DoneOrbit.
    if (currPhase == PHASE.SPAWNING || currPhase == PHASE.ORBITING) return false;
    return true;
  }

  public void SetSpawnFrac(float val) {
    currSpawnFrac = val;
    if (currSpawnFrac >= 1.0f) {
      currSpawnFrac = 1.0f;
      currPhase = PHASE.DROPPING;
      apexVect = MagicBallRotater.S_GetDropPos ();
    }
  }

  public void DoneOrbit(Vector3 floatPos) {
    // A target buffered during the orbit sends the ball straight into its arc instead of floating.
    if (hasTargetBuffer) {
      StartMoveToApex ();
    } else {
      currPhase = PHASE.FLOAT;
      targetVect = floatPos;
    }
  }

  public void AddOnRetarget(DelegateMB del) {
    onRetarget += del;
  }

  public bool Retarget(Transform targetTrans) {
    if (currPhase == PHASE.SPAWNING) return false;
    target = targetTrans;
    targetVect = target.position;
    impacted = false;

    hasTargetBuffer = true;
    return true;
  }

  public bool Retarget(Vector3 targetPos) {
    if (currPhase == PHASE.SPAWNING) return false;
    targetVect = targetPos;
    target = null;
    impacted = false;

    hasTargetBuffer = true;
    return true;
  }

  public override void Init(Transform targetTrans, Vector3 direction) {
    // startScale is read only on the first Init, before the scale is zeroed, so pooled reuse keeps
    // the prefab's size.
    if (startScale == 0) startScale = transform.localScale.x;
    StdInit ();
    hasTargetBuffer = false;
    onRetarget = null;
    tempSpd = 0;
    target = targetTrans;
    transform.forward = direction;
    impacted = false;
    currPhase = PHASE.SPAWNING;
    transform.position = MagicBallRotater.S_GetSpawnPos ();
    transform.localScale = Vector3.zero;
  }

  public override void Init(Vector3 targetPos, Vector3 direction) {
    if (startScale == 0) startScale = transform.localScale.x;
    StdInit ();
    hasTargetBuffer = false;
    onRetarget = null;
    tempSpd = 0;
    transform.forward = direction;
    target = null;
    impacted = false;
    currPhase = PHASE.SPAWNING;
    transform.position = MagicBallRotater.S_GetSpawnPos ();
    transform.localScale = Vector3.zero;
  }

  protected void StartMoveToApex () {
    // With apexMidpoint 0.8 and apexHeight 2, going from y 0 to a target at y 2 gives 1.6, plus 2,
    // plus 2 * 0.2, for an apex y of 4. Going from y 2 down to 0 gives 0.4 + 2 + 2 * 0.8, again 4.
    apexVect = Vector3.Lerp (transform.position, targetVect, apexMidpoint) + (Vector3.up * apexHeight);
    // raise the apex by part of the height difference to the target
    if (targetVect.y > transform.position.y) {
      apexVect.y += (targetVect.y - transform.position.y) * (1.0f - apexMidpoint);
    } else {
      apexVect.y += (transform.position.y - targetVect.y) * (apexMidpoint);
    }
    currPhase = PHASE.TOAPEX;

    transform.forward = apexVect - transform.position;
    if (onRetarget != null) {
      onRetarget(this);
      onRetarget = null;
    }
  }

  protected override void UpdateMovement() {
    // The fuse burns from Init, as in the base UpdateMovement.
    if (fuseTime > 0f) {
      fuseTime -= Time.deltaTime;
    }
    switch (currPhase) {
      case PHASE.SPAWNING:
        UpdateSpawning ();
        break;
      case PHASE.DROPPING:
        UpdateDropping ();
        break;
      case PHASE.ORBITING:
        UpdateOrbiting ();
        break;
      case PHASE.FLOAT:
        UpdateFloat ();
        break;
      case PHASE.READY:
        UpdateReadyToShoot ();
        break;
      case PHASE.TOAPEX:
        UpdateMoveToApex();
        break;
      case PHASE.TOPOS:
        UpdateMoveToPos ();
        break;
    }
    UpdateScale ();
  }

  protected void UpdateSpawning() {
  }

  protected void UpdateScale ( ) {
    // The uniform target scale is the spawn fraction times startScale; lerping stops once the
    // squared difference is under 0.05.
    if (currSpawnFrac > 1.0f) {
      currSpawnFrac = 1.0f;
    }
    targetScale.x = currSpawnFrac;
    targetScale.y = currSpawnFrac;
    targetScale.z = currSpawnFrac;
    targetScale *= startScale;
    if ((transform.localScale - targetScale).sqrMagnitude < 0.05f) return;
    transform.localScale = Vector3.Lerp (transform.localScale, targetScale, Time.deltaTime * scaleLerp);
  }

  protected void UpdateDropping() {
    // tempSpd grows by the frame time, so the allowed step per frame keeps rising; after one
    // second at 60 fps each step is about 1 unit.
    tempSpd += Time.deltaTime;
    transform.position = Vector3.MoveTowards (transform.position, apexVect, tempSpd);
    if ( (transform.position - apexVect).sqrMagnitude < 0.01f ) {
      // Within 0.1 units of the drop point, the rotater takes over positioning.
      currPhase = PHASE.ORBITING;
      MagicBallRotater.S_RotateThis(this);
    }
  }

  protected void UpdateOrbiting() {
    // MagicBallRotater moves it
  }

  protected void UpdateFloat() {
    // move to target vect, set to ready
    transform.position = Vector3.Lerp(transform.position, targetVect, scaleLerp * Time.deltaTime);
    if ((transform.position - targetVect).sqrMagnitude < 0.01f) {
      currPhase = PHASE.READY;
    }
  }

  protected void UpdateReadyToShoot() {
    // wait for a target
    if (hasTargetBuffer) {
      StartMoveToApex();
    }
  }

  protected void UpdateMoveToPos() {
    // A target transform is followed each frame; a position-only Retarget leaves target null and
    // keeps targetVect fixed.
    if (target != null) {// if targeting enemies
      targetVect = target.position;
    }

    UpdateRotate (targetVect);
		transform.position += transform.forward * speed * Time.deltaTime;
    // An impact needs the fuse spent and the ball within the base class's impact distance.
    if (fuseTime <= 0 && Vector3.SqrMagnitude (transform.position - targetVect) <= impactDistSquared) {
			OnImpact ();
		}
    Acceleration ();
	}

  protected void UpdateMoveToApex() {
    UpdateRotate (apexVect);
    transform.position += transform.forward * speed * Time.deltaTime;
    // Reaching the apex uses the same distance but no fuse check, then switches to flying at the
    // target.
    if (Vector3.SqrMagnitude (transform.position - apexVect) <= impactDistSquared) {
			currPhase = PHASE.TOPOS;
		}
    Acceleration ();
  }

  protected override void UpdateRotate(Vector3 targ) {
    Vector3 vect = (targ - transform.position);
    vect.Normalize();
    // The heading is eased toward the target direction at rotSpeed per second rather than snapped,
    // which curves the path.
    transform.forward = Vector3.Lerp(transform.forward, vect, rotSpeed * Time.deltaTime);
  }
}
