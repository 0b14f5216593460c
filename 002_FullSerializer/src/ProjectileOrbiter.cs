/*
 * Projectile that moves through three legs chosen in UpdateMovement each frame. After Init it
 * circles a center, either a target transform or a fixed point plus orbitOffset. Retarget sends it
 * climbing to an apex between its position and the new target, after which the TOPOS leg carries
 * it to the target.
 */
using UnityEngine;

public class ProjectileOrbiter : ProjectileController
{
	public enum PHASE { ORBITING, TOAPEX, TOPOS };
	public float orbitDistance = 3f;
	public bool outwardOnRetarget = false;
	public Vector3 orbitOffset = Vector3.zero;
	
	public float apexHeight = 2f;
	public float apexMidpoint = 0.8f;
	
	protected float currAngle = 0f;
	protected float angleSpd = 1f;
	protected Vector3 center = Vector3.zero;
	protected Vector3 apexVect = Vector3.zero;
	
	protected PHASE currPhase = PHASE.TOPOS;
	
	public bool CanRetarget()
	{
		return true;
	}
	
	public void Retarget(Transform targetTrans)
	{
		target = targetTrans;
		targetVect = target.position;
		impacted = false;
		
		StartMoveToApex();
		
		// Faces away from the orbit center before the climb begins.
		if (outwardOnRetarget == true)
			transform.forward = transform.position - center;
	}
	
	public void Retarget(Vector3 targetPos)
	{
		targetVect = targetPos;
		target = null;
		impacted = false;
		
		StartMoveToApex();
		
		if (outwardOnRetarget == true)
			transform.forward = transform.position - center;
	}
	
	public override void Init (Transform targetTrans, Vector3 direction)
	{
		StdInit();
		
		target = targetTrans;
		transform.forward = direction;
		impacted = false;
		currPhase = PHASE.ORBITING;
		
		if(target != null)
			CalcAngle(target.position);
		else
			CalcAngle(transform.position);
	}
	public override void Init (Vector3 targetPos, Vector3 direction)
	{
		StdInit();
		
		transform.forward = direction;
		target = null;
		impacted = false;
		currPhase = PHASE.ORBITING;
		
		CalcAngle(targetPos);
	}
	
	protected void CalcAngle(Vector3 cent)
	{
		center = cent + orbitOffset;
		currAngle = Random.Range(0f, Mathf.PI * 2);
		
		if(orbitDistance != 0)
			angleSpd = Mathf.PI * 2 / (orbitDistance * 2 * Mathf.PI / speed);
		else
			angleSpd = 0;
		
		// The starting point on the circle lies in the direction from the center to the current
		// position.
		targetVect = (transform.position - cent).normalized * orbitDistance;
		targetVect += cent + orbitOffset;
	}
	
	protected override void UpdateMovement ()
	{
		if(target != null)
			center = target.position + orbitOffset;
		
		// The fuse burns on every leg, as in the base UpdateMovement.
		if(fuseTime > 0f)
			fuseTime -= Time.deltaTime;
		
		switch(currPhase)
		{
		case PHASE.ORBITING:
			UpdateOrbiting();
			break;
		case PHASE.TOAPEX:
			UpdateMoveToApex();
			break;
		case PHASE.TOPOS:
			UpdateMoveToPos();
			break;
		}
	}
	
	protected void UpdateOrbiting()
	{
		if(orbitDistance == 0)
			transform.position = center;
		
		currAngle += angleSpd *Time.deltaTime;
		Vector3 newTarget = center;
		newTarget.x += (Mathf.Sin(currAngle) * orbitDistance);
		newTarget.z += (Mathf.Cos(currAngle) * orbitDistance);
		
		transform.forward = newTarget - transform.position;
		// The projectile chases a point moving around the circle at no more than speed, so it
		// curves onto the orbit.
		transform.position = Vector3.MoveTowards(transform.position, newTarget, speed * Time.deltaTime);
	}
	
	protected void StartMoveToApex()
	{
		// The apex lies apexMidpoint of the way to the target, raised by apexHeight.
		apexVect = Vector3.Lerp(transform.position, targetVect, apexMidpoint) + orbitOffset + Vector3.up * apexHeight;
		
		if(targetVect.y > transform.position.y)
			apexVect.y += (targetVect.y - transform.position.y) * (1f - apexMidpoint);
		else
			apexVect.y += (transform.position.y - targetVect.y) * apexMidpoint;
		
		currPhase = PHASE.TOAPEX;
	}
	
	protected void UpdateMoveToApex()
	{
		UpdateRotate(apexVect);
		
		transform.position += transform.forward * speed * Time.deltaTime;
		
		// Within impact range of the apex, the projectile switches to the final leg toward the
		// target.
		if((transform.position - apexVect).sqrMagnitude <= impactDistSquared)
			currPhase = PHASE.TOPOS;
		
		Acceleration();
	}
}
