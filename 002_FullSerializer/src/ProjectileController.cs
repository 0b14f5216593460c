/*
 * A pooled homing projectile. Init aims it and restores its state; each unpaused frame,
 * updateDelegate steers it toward a target transform or a fixed point and moves it forward. Once
 * the fuse has run out and it is within impact distance, OnImpact fires the callbacks once, spawns
 * a pooled explosion, stops the particles and switches to a die timer. The die timer fades the
 * light and returns the object to the pool. SelfDestruct takes the same ending without firing the
 * callbacks. Awake records the inspector values that StdInit restores on each reuse.
 */
using UnityEngine;

public class ProjectileController : MonoBehaviour
{
	public Transform target;

	public ParticleSystem[] particles;

	public GameObject explosionPrefab;
	public GameObject selfDestructPrefab;
	public GameObject disableOnImpact;

	public float dieTimer = 2f;

	/// <summary>
	/// Compared against squared distance, so a value of 4 means an impact within 2 units.
	/// </summary>
	public float impactDistSquared = 1f;

	public float speed = 5f;
	public float rotSpeed = 1f;
	public float lerpToSpeed = 1f;
	public float lerpSpd = 2f;
	public float accelWait = 0.2f;
	public float rotAccel = 1f;

	protected float startSpeed;
	protected float startRotSpeed;
	protected float startDieTimer;

	public Light light;

	protected float accelTimer = 0f;
	
	protected float startLightIntense;

	protected GlobalConsts.DelegateVoid onImpact;
	protected bool impacted = false;
	protected GlobalConsts.DelegateVoid updateDelegate;

	protected float lightTimer = 0f;
	protected float startLightTimer = 0.5f;

	public string soundSpawn = string.Empty;
	public string soundHit = string.Empty;

	protected float startFuseTime;
	/// <summary>
	/// No impact can happen while this is above zero. StdInit records its value as startFuseTime,
	/// which is what Reset restores.
	/// </summary>
	public float fuseTime = 0f;

	protected Vector3 targetVect = Vector3.zero;

	public void Reset()
	{
		target = null;
		impacted = false;
		onImpact = null;
		fuseTime = startFuseTime;
	}

	public void AddOnImpact(GlobalConsts.DelegateVoid del)
	{
		// Callbacks accumulate until an impact fires them or Reset or SelfDestruct clears them.
		onImpact += del;
	}

	public virtual void Init(Transform targetTrans, Vector3 direction)
	{
		target = targetTrans;
		transform.forward = direction.normalized;
		
		StdInit();
	}

	public virtual void Init(Vector3 targetPos, Vector3 direction)
	{
		targetVect = targetPos;
		transform.forward = direction.normalized;
		target = null;
		
		StdInit();
	}

	public virtual void SelfDestruct()
	{
		if (selfDestructPrefab != null)
		{
			GameObject newObj = ObjectPooling.S_GetObjFromPool(selfDestructPrefab);
			newObj.transform.position = transform.position;
		}

		if (disableOnImpact != null)
		{
			disableOnImpact.SetActive(false);
		}
		
		if (particles != null)
		{
			foreach (ParticleSystem ps in particles)
			{
				if (ps != null)
				{
					ps.Stop();
				}
			}
		}

		// Clearing onImpact without invoking it means impact callbacks never run on this path.
		updateDelegate = UpdateDieTimer;
		onImpact = null;
	}

	protected void Awake()
	{
		// Captured once, so each reuse restores the inspector values rather than accelerated ones.
		startSpeed = speed;
		startRotSpeed = rotSpeed;
		startDieTimer = dieTimer;
		if (light != null)
		{
			startLightIntense = light.intensity;
		}
	}

	protected void OnEnable()
	{
		// Runs every time the pooled object is enabled, re-initializing with the current target
		// and facing.
		Init(target, transform.forward);
	}

	protected void Update()
	{
		// While the game is paused, movement, timers and the light ramp all freeze.
		if (GlobalConsts.gamePause)
		{
			return;
		}

		if (updateDelegate != null)
		{
			updateDelegate();
		}

		UpdateStartLight();
	}

	protected void StdInit()
	{
		impacted = false;
		speed = startSpeed;
		rotSpeed = startRotSpeed;
		// Acceleration stays off until accelWait seconds have passed.
		accelTimer = accelWait;
		dieTimer = startDieTimer;
		startFuseTime = fuseTime;
		updateDelegate = UpdateMovement;

		if (disableOnImpact != null && !disableOnImpact.activeSelf)
		{
			disableOnImpact.SetActive(true);
		}

		if (particles != null)
		{
			foreach (ParticleSystem ps in particles)
			{
				if (ps != null)
				{
					ps.Play();
				}
			}
		}
		
		if (light != null)
		{		
			// The light ramps up from 0 to its recorded intensity over startLightTimer seconds in
			// UpdateStartLight.
			light.intensity = 0f;
			lightTimer = startLightTimer;
		}

		if (!string.IsNullOrEmpty(soundSpawn))
		{
			SoundManager.PlayAudio(soundSpawn);
		}

	}

	protected virtual void UpdateRotate(Vector3 targ)
	{
		Vector3 toward = targ - transform.position;
		toward.Normalize();

		// The lerp factor is clamped to 1, so at rotSpeed 1 and 60 fps the heading turns about
		// 1/60 of the way per frame, while a large rotSpeed snaps straight to the target.
		transform.forward = Vector3.Lerp(transform.forward, toward, rotSpeed * Time.deltaTime);
	}

	protected virtual void UpdateMovement()
	{
		if (fuseTime > 0f)
		{
			fuseTime -= Time.deltaTime;
		}

		UpdateMoveToPos();
	}

	protected void OnImpact()
	{
		impacted = true;

		if (onImpact != null)
		{
			onImpact();
			// Cleared after invoking so the callbacks fire only once.
			onImpact = null;
		}

		if (explosionPrefab != null)
		{
			GameObject newObj = ObjectPooling.S_GetObjFromPool(explosionPrefab);
			newObj.transform.position = transform.position;
		}

		if (disableOnImpact != null)
		{
			disableOnImpact.SetActive(false);
		}

		if (particles != null)
		{
			foreach (ParticleSystem ps in particles)
			{
				if (ps != null)
				{
					ps.Stop();
				}
			}
		}

		updateDelegate = UpdateDieTimer;

		if (!string.IsNullOrEmpty(soundHit))
		{
			SoundManager.PlayAudio(soundHit);
		}
	}

	protected void Acceleration()
	{
		if (accelTimer > 0f)
		{
			accelTimer -= Time.deltaTime;

		}
		else
		{
			// After the wait, speed eases toward lerpToSpeed while turn rate grows by rotAccel per
			// second, tightening the curve.
			speed = Mathf.Lerp(speed, lerpToSpeed, Time.deltaTime * lerpSpd);
			rotSpeed += rotAccel * Time.deltaTime;
		}
	}

	protected void UpdateDieTimer()
	{
		dieTimer -= Time.deltaTime;

		if (light != null)
		{
			// Scales the current intensity, not the starting one, each frame, so the fade
			// compounds; halfway through, it is halved again from wherever it already is.
			light.intensity = light.intensity * dieTimer/ startDieTimer;
		}

		if (dieTimer > 0f)
		{
			return;
		}

		ObjectPooling.S_ReturnObjToPool(gameObject);
		// Cleared so the returned object does no further work.
		updateDelegate = null;
	}

	protected void UpdateStartLight()
	{
		if (light == null)
		{
			return;
		}

		if (lightTimer > 0f)
		{
			lightTimer -= Time.deltaTime;

			// For example, 0.25 s left of 0.5 gives half of the starting intensity.
			light.intensity = Mathf.Lerp(0f, startLightIntense, 1f - lightTimer/startLightTimer);
		}
	}

	protected void UpdateMoveToPos()
	{
		if (target != null)
		{
			// A tracked transform refreshes the aim point every frame; otherwise the fixed
			// targetVect is used.
			targetVect = target.position;
		}

		UpdateRotate(targetVect);

		transform.position += transform.forward * speed * Time.deltaTime;

		// Both conditions must hold, so while the fuse is running the projectile can pass by or
		// circle the target.
		if (fuseTime <= 0f && (transform.position - targetVect).sqrMagnitude <= impactDistSquared)
		{
			OnImpact();
		}

		// Acceleration is applied after the move, so it takes effect on the next frame.
		Acceleration();
	}

}
