/*
 * Keeps one scene-wide orbit ring, reached through static helpers, that carries dropped fireballs
 * around a center in the x-z plane. Balls join at startOrbit through RotateThis and are moved each
 * frame toward endOrbit in queue order. The one resting at endOrbit is told to float up to a point
 * floatDist above it. Sine and cosine come from static lookup tables in tenth-degree steps, and
 * the instance and tables are cleared when the singleton is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagicBallRotater : MonoBehaviour {
  protected class MagBall {
    public MagicBall mb;
    public float currRot = 0;
  }

  protected static MagicBallRotater mbr;

  protected static float[] sins;
  protected static float[] coses;
  protected static int orbitOffset = -90;
  
  public Transform center;
  public Transform guide;
  public float rotateSpd = 1.0f;
  public float endOrbit = 0;
  protected float orbitDist = 4.0f;
  public float ballSize = 1.0f;
  public float startOrbit = 180.0f;
  protected float ballSpacing;
  protected float floatDist = 3.0f;
  protected List<MagBall> magicBalls;

  public static Vector3 S_GetDropPos() {
    if (mbr == null) return Vector3.zero;
    return mbr.GetDropPos();
  }

  public static Vector3 S_GetSpawnPos() {
    if (mbr == null) return Vector3.zero;
    return mbr.GetSpawnPos();
  }

  /// <summary>
  /// The table starts at orbitOffset, so the lookup index is (val - orbitOffset) * 10, wrapped to
  /// one turn. For val 30 that gives index 1200, which holds sin 30°, 0.5; fractions below 0.1° are
  /// dropped.
  /// </summary>
  public static float GetSin(float val) {
    if (sins == null) {
      GenerateSinsAndCos();
    }
    val -= orbitOffset;
    while (val >= 360) val -= 360;
    while (val < 0) val += 360;
    return sins[Mathf.FloorToInt(val * 10)];
  }

  public static float GetCos(float val) {
    if (coses == null) {
      GenerateSinsAndCos();
    }
    val -= orbitOffset;
    while (val >= 360) val -= 360;
    while (val < 0) val += 360;
    return coses[Mathf.FloorToInt(val * 10)];
  }

  public static void S_RotateThis(MagicBall mb) {
    if (mbr == null) return;
    mbr.RotateThis(mb);
  }

  protected static void GenerateSinsAndCos() {
    if (sins != null) return;

    sins = new float[3600];
    coses = new float[3600];

    int angle;
    for (int i = 0; i < 3600; i++) {
      angle = i + (orbitOffset * 10);
      sins[i] = Mathf.Sin(((float)angle / 10) * Mathf.Deg2Rad);
      coses[i] = Mathf.Cos(((float)angle / 10) * Mathf.Deg2Rad);
    }
  }

  public Vector3 GetDropPos() {
    Vector3 dropV = center.position;
    dropV.x += GetCos(startOrbit) * orbitDist;
    dropV.z += GetSin(startOrbit) * orbitDist;
    return dropV;
  }

  public Vector3 GetSpawnPos() {
    // A guide transform, when set, is the spawn point; otherwise balls spawn floatDist above the
    // drop point.
    if (guide != null) return guide.position;
    Vector3 dropV = GetDropPos();
    dropV.y += floatDist;
    return dropV;
  }

  public void RotateThis(MagicBall mb) {
    if (magicBalls == null) magicBalls = new List<MagBall>();
    MagBall mag = new MagBall();
    mag.currRot = startOrbit;
    mag.mb = mb;
    magicBalls.Add(mag);
    // The ball removes itself from the ring through FreeBall when its arc to a target begins.
    mb.AddOnRetarget(FreeBall);
  }

  public void FreeBall(MagicBall mb) {
    Debug.Log("FreeBall");
    for (int i = 0; i < magicBalls.Count; i++) {
      if (magicBalls[i].mb == mb) {
        magicBalls.RemoveAt(i);
        return;
      }
    }
  }
  
  void OnDestroy() {
    if (mbr == this) {
      mbr = null;
      sins = null;
      coses = null;
    }
  }

	void Awake () {
    mbr = this;
    magicBalls = new List<MagBall>();
  }

	void Start () {
    if (center == null) center = transform;
    if (guide != null) {
      // The guide's vertical offset from the center sets floatDist, and its horizontal distance
      // sets orbitDist.
      Vector3 vect = center.position - guide.position;
      floatDist = Mathf.Abs(vect.y);
      vect.y = 0;
      orbitDist = vect.magnitude;
    }
    // ballSpacing is the angle whose arc length equals ballSize; ballSize 1 at orbitDist 4 gives
    // about 14.3 degrees.
    ballSpacing = 360.0f * ballSize / (2.0f * Mathf.PI * orbitDist);
	}

	void Update () {
    UpdateRotate ();
  }

  protected void UpdateRotate() {
    if (magicBalls == null || magicBalls.Count == 0) return;

    float angle;
    float oldAngle = 0;
    int i = 0;
    Vector3 vect;
    MagBall endBall = null;
    foreach (MagBall mag in magicBalls) {
      // A first ball already exactly at endOrbit is not moved and becomes endBall. The first two
      // entries otherwise aim for endOrbit, and later balls aim ballSpacing degrees past the
      // previous ball's angle, queuing behind it.
      if (i <= 1) {
        if (i == 0) {
          if (mag.currRot == endOrbit) {
            endBall = mag;
            i++;
            continue;
          }
        }
        i++;
        angle = endOrbit;
      } else {
        angle = oldAngle + ballSpacing;
      }

      mag.currRot = Mathf.MoveTowards(mag.currRot, angle, rotateSpd * Time.deltaTime);
      oldAngle = mag.currRot;
      
      vect = center.position;
      vect.x += GetCos(mag.currRot) * orbitDist;
      vect.z += GetSin(mag.currRot) * orbitDist;
      mag.mb.transform.position = vect;

      if (i == 0) {
        if (Mathf.Approximately(mag.currRot, endOrbit)) {
          mag.currRot = endOrbit;
          endBall = mag;
        }
      }
    }

		// DoneOrbit is called each frame while the end ball stays listed, until its retarget frees
		// it.
		if (endBall != null) {
      Vector3 floatV = center.position;
      floatV.x += GetCos(endOrbit) * orbitDist;
      floatV.z += GetSin(endOrbit) * orbitDist;
			floatV.y += floatDist;
			endBall.mb.DoneOrbit(floatV);
		}
  }
}
