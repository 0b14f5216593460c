/*
 * Extends TargetFollower with a queue of intermediate waypoints that are visited before the object
 * resumes plain target following. currWaypoint is the point being approached and waypoints holds
 * the ones after it. Coming within distToNextWP pops the next one, and an empty queue sets
 * currWaypoint to null so FixedUpdate falls back to LerpToTarget. Movement is either a direct lerp
 * to the current point or, in spline mode, a curve that bends toward the point after it. Nothing
 * moves unless following is set, which StartFollowing allows only with a target assigned.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetFollowerWaypointed : TargetFollower {
    /// <summary>
    /// A point given as a Transform, read on every step so it can move, or as a world position, or
    /// as a position in the parent's space that is matched against localPosition.
    /// </summary>
    protected class Waypoint {
        public enum TYPE {
            TRANSFORM=0,
            GLOBALPOS,
            LOCALPOS,
        };

        public Transform targetTrans;
        public Vector3 targetPos;
        public TYPE type;

        public Waypoint(Transform trans) {
            targetTrans = trans;
            type = TYPE.TRANSFORM;
        }
        public Waypoint(Vector3 pos, bool global = true) {
            targetPos = pos;
            type = global?TYPE.GLOBALPOS:TYPE.LOCALPOS;
        }
    }

    public float distToNextWP = 0.1f;
    public bool splineMode;
    public float splineLerpSpd = 5f;

    protected List<Waypoint> waypoints;
    protected Waypoint currWaypoint;

    protected Vector3 splinePt;
    protected Waypoint splineWP;

    //============================
    public void ClearWaypoints() {
        if(waypoints != null) {
            waypoints.Clear();
        }
        // With currWaypoint cleared, the follower goes straight back to the target.
        currWaypoint = null;
    }

    public void AddWaypoint(Transform trans) {
        AddWaypoint(new Waypoint(trans));
    }
    public void AddWaypoint(Vector3 pos, bool global = true) {
        AddWaypoint(new Waypoint(pos,global));
    }

    void FixedUpdate() {
        if (following) {
            if(currWaypoint != null) {
                LerpToWaypoint();
            } else {
                LerpToTarget();
            }
        }
    }

    protected void AddWaypoint(Waypoint wp) {
        // The first waypoint added becomes current at once; the rest queue in the order added.
        if(currWaypoint == null) {
            currWaypoint = wp;
            return;
        }

        if(waypoints == null) {
            waypoints = new List<Waypoint>();
        }
        waypoints.Add(wp);
    }

    protected void LerpToWaypoint() {
        if(splineMode) {
            MoveSplineMode();
            return;
        }

        bool isGlobal = true;

        // A transform waypoint is always treated as global.
        if (currWaypoint.type == Waypoint.TYPE.TRANSFORM) {
            targetPos = currWaypoint.targetTrans.position;
        } else {
            targetPos = currWaypoint.targetPos;
            isGlobal = currWaypoint.type == Waypoint.TYPE.GLOBALPOS;
        }

        if (isGlobal) {
            transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * lerpSpeed);
        } else {
            // Local waypoints are compared against localPosition, so they are in the parent's
            // space.
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, Time.deltaTime * lerpSpeed);
        }

        // Stays -1 unless the max-distance check measured it. That measurement, taken before any
        // clamp, is reused for the advance check below.
        float d = -1f;
        if (useMaxDist) {
            if(isGlobal) {
                d = Vector3.Distance(transform.position, targetPos);
                if (d > maxDist) {
                    transform.position = transform.position + (targetPos - transform.position).normalized * (d - maxDist);
                }
            } else {
                d = Vector3.Distance(transform.localPosition, targetPos);
                if (d > maxDist) {
                    transform.localPosition = transform.localPosition + (targetPos - transform.localPosition).normalized * (d - maxDist);
                }
            }
        }

        if(isGlobal) {
            if(d < 0f) {
                d = Vector3.Distance(transform.position, targetPos);
            }

            if(d < distToNextWP) {
                TryGoNextWP();
            }
        } else {
            if(d < 0f) {
                d = Vector3.Distance(transform.localPosition, targetPos);
            }

            if(d < distToNextWP) {
                TryGoNextWP();
            }
        }
    }

    protected void MoveSplineMode() {
        bool isGlobal = true;
        // splinePt is reset only when the current waypoint changes; otherwise it carries over
        // between steps.
        if(splineWP != currWaypoint) {
            splineWP = currWaypoint;
            if (currWaypoint.type == Waypoint.TYPE.TRANSFORM) {
                splinePt = currWaypoint.targetTrans.position;
            } else {
                splinePt = currWaypoint.targetPos;
                isGlobal = currWaypoint.type == Waypoint.TYPE.GLOBALPOS;
                if(!isGlobal) {
                    // Local positions are converted with this object's own transform here.
                    splinePt = transform.TransformPoint(splinePt);
                }
            }
        }
        

        Vector3 finalTargetPos;
        //the "mid" targetPos
        if (waypoints!=null && waypoints.Count > 0) {
            if (waypoints[0].type == Waypoint.TYPE.TRANSFORM) {
                finalTargetPos = waypoints[0].targetTrans.position;
            } else if(waypoints[0].type  == Waypoint.TYPE.LOCALPOS) {
                finalTargetPos = transform.parent != null ? transform.parent.TransformPoint(waypoints[0].targetPos) : waypoints[0].targetPos;
            } else {
                finalTargetPos = waypoints[0].targetPos;
            }
        } else {
            //the end point
            if(target != null) {
                finalTargetPos = target.transform.position;
            } else {
                // With no queue and no target, the last targetPos is kept.
                finalTargetPos = targetPos;
            }
        }

        targetPos = finalTargetPos;

        //lerp spline
        float l = Time.deltaTime * splineLerpSpd;
        // Example: with a 0.02 s step and splineLerpSpd 5, l is 0.1. splinePt moves 10% toward the
        // next point, and the object moves 10% toward splinePt and then 10% of the way from there
        // toward the final point.
        splinePt = Vector3.Lerp(splinePt, targetPos, l);

        //lerp target
        Vector3 pos = transform.position;
        Vector3 p0 = Vector3.Lerp(pos, splinePt, l);
        Vector3 lerpPos = Vector3.Lerp(p0, finalTargetPos, l);

        transform.position = lerpPos;

        //check max
        float d = -1f;
        if (useMaxDist) {
            d = Vector3.Distance(transform.position, targetPos);
            if (d > maxDist) {
                transform.position = transform.position + (targetPos - transform.position).normalized * (d - maxDist);
            }
        }

        if (d < 0f) {
            d = Vector3.Distance(transform.position, targetPos);
        }

        // Distance is measured to the next point rather than to currWaypoint, so the current
        // waypoint is dropped once the object nears the point after it.
        if (d < distToNextWP) {
            TryGoNextWP();
        }

        if (followRot) {
            // Rotation here eases without any stop-on-reach check.
            Vector3 rot = transform.localEulerAngles;
            rot.x = Mathf.LerpAngle(rot.x, 0, Time.deltaTime * lerpSpeed);
            rot.y = Mathf.LerpAngle(rot.y, 0, Time.deltaTime * lerpSpeed);
            rot.z = Mathf.LerpAngle(rot.z, 0, Time.deltaTime * lerpSpeed);
            transform.localEulerAngles = rot;
        }
    }

    protected void TryGoNextWP() {
        // An empty or missing queue ends waypoint travel.
        if(waypoints == null || waypoints.Count == 0) {
            currWaypoint = null;
            return;
        }

        currWaypoint = waypoints[0];
        // Taking from the front keeps points in the order they were added.
        waypoints.RemoveAt(0);
    }
}
