/*
 * Moves a projectile in two legs: it first steers toward an apex point raised above a point part
 * way to the target, then switches to UpdateMoveToPos for the final approach. movementDel holds
 * the current leg; when it is null, the base UpdateMovement runs instead.
 */
using UnityEngine;

public class ProjectileApexMoveController : ProjectileController {

    public float apexHeight = 2.0f;
    public Vector3 apexDirection = Vector3.up;

    public float apexMidpoint = 0.8f;
    protected float angleSpd = 1.0f;

    protected float currAngle;
    protected Vector3 apexVect;

    protected Vector3 center = Vector3.zero;

    protected GlobalConsts.DelegateVoid movementDel;

    public override void Init(Transform targetTrans, Vector3 direction)
    {
        StdInit();
        target = targetTrans;
        // The target's position is taken once here, so the apex is computed from it.
        if (target != null) targetVect = targetTrans.position;

        transform.forward = direction;

        impacted = false;

        StartMoveToApex();

        movementDel = UpdateMoveToApex;
    }
        
    public override void Init(Vector3 targetPos, Vector3 direction)
    {
        StdInit();

        target = null;
        targetVect = targetPos;

        transform.forward = direction;

        impacted = false;

        StartMoveToApex();

        movementDel = UpdateMoveToApex;
    }

    protected override void UpdateMovement()
    {
        if (movementDel != null)
        {
            // The fuse burns on both legs, as in the base UpdateMovement.
            if (fuseTime > 0f)
            {
                fuseTime -= Time.deltaTime;
            }
            movementDel();
        }
        else
        {
            base.UpdateMovement();
        }
    }

    protected void StartMoveToApex()
    {
        // With a start height of 0, a target at 4, apexMidpoint 0.8 and apexHeight 2, the lerped
        // height 3.2 plus 2, plus 4 × 0.2, gives an apex at 6.0.
        apexVect = Vector3.Lerp(transform.position, targetVect, apexMidpoint) + apexDirection * apexHeight;
        if (targetVect.y > transform.position.y)
        {
            apexVect.y += (targetVect.y - transform.position.y) * (1 - apexMidpoint);
        }
        else
        {
            apexVect.y += (transform.position.y - targetVect.y) * apexMidpoint;
        }

        movementDel = UpdateMoveToApex;
    }

    protected void UpdateMoveToApex()
    {
        UpdateRotate(apexVect);
        transform.position += (transform.forward * speed * Time.deltaTime);

        // The leg ends within the impact distance of the apex; Acceleration still runs on this
        // frame.
        if ((transform.position - apexVect).sqrMagnitude <= impactDistSquared)
        {
            movementDel = UpdateMoveToPos;
        }

        Acceleration();
    }
}
