/*
 * Animates a breathing cue by scaling two overlay objects through four timed phases: rise, hold,
 * drop and low hold. Update runs whichever phase method is stored in updateAnimDelegate each
 * frame, and each Start method swaps that delegate and restarts the shared animTimer/animMaxTimer
 * pair. When selfBreath is set, each phase starts the next one on finishing, so a call to
 * StartBreath loops forever. The hold phases also spin the inner or outer circle controller for
 * their length.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BreathIndicator : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this, so it holds the most recently awakened indicator; GetPlayerPos returns
    /// the origin when none exists.
    /// </summary>
    public static BreathIndicator playerController;

    public BICircleController innerCircle;
    public BICircleController outerCircle;

    public bool selfBreath;

    protected Vector3 pressedPos;

    protected delegate void UpdateDelegate();
    /// <summary>
    /// Update calls updateDelegate before updateAnimDelegate; a null animation delegate means no
    /// phase is running.
    /// </summary>
    protected UpdateDelegate updateDelegate;
    protected UpdateDelegate updateAnimDelegate;

    protected int currLevel = 1;
    protected int maxLevel = 4;
    protected float recMaxTime;
    protected float width;

    public GameObject overlay1;
    public GameObject overlay2;
    public GameObject overlay3;
    public Text countdownText;

    protected float animTimer;
    protected float animMaxTimer;
    protected Vector3 animGrowStop;

    /// <summary>
    /// Phase lengths as multiples of the rise time: each hold is a quarter of it and the drop
    /// matches it.
    /// </summary>
    protected float holdScale = 0.25f;
    protected float lowHoldScale = 0.25f;
    protected float dropScale = 1f;
    protected float autoBreathInTime = 2f;

    protected int turnOffIdx;

    protected List<Vector3> outerCircleCoord;
    protected List<Vector3> innerCircleCoord;

    public static Vector3 GetPlayerPos()
    {
        if (playerController == null)
            return Vector3.zero;
        return playerController.transform.position;
    }

    public void StartBreath(float timePerBreath)
    {
        // Splits one whole breath across the four phases, e.g. 5 s / (1 + 0.25 + 0.25 + 1) = 2 s
        // rise, 0.5 s hold, 2 s drop, 0.5 s low hold.
        autoBreathInTime = timePerBreath / (1 + lowHoldScale + holdScale + dropScale);
        ResetAnim();
        StartRiseAnim(autoBreathInTime);
    }

    public void SetOverlayScale(float scale)
    {
        overlay1.transform.localScale = scale * Vector3.one;
        overlay2.transform.localScale = scale * Vector3.one;
        // Stored as the size a following drop shrinks from.
        animGrowStop = scale * Vector3.one;
    }

    public void ResetAnim()
    {
        // Unlike Reset, this also stops the running phase.
        updateAnimDelegate = null;
        animTimer = 0;

        overlay1.transform.localScale = Vector3.zero;
        overlay2.transform.localScale = Vector3.zero;
        overlay3.transform.localScale = Vector3.zero;
    }

    public void StartRiseAnim(float time)
    {
        updateAnimDelegate = UpdateAnimRise;
        animMaxTimer = time;
        animTimer = 0f;
    }

    public void StartHold(float time)
    {
        updateAnimDelegate = UpdateAnimHold;
        animMaxTimer = time;
        animTimer = 0f;

        if (innerCircle != null)
        {
            innerCircle.StartRotate(time);
        }
    }

    public void StartDrop(float time)
    {
        updateAnimDelegate = UpdateAnimDrop;
        animMaxTimer = time;
        animTimer = 0f;
    }

    public void StartLowHold(float time)
    {
        updateAnimDelegate = UpdateAnimLowHold;
        animMaxTimer = time;
        animTimer = 0f;

        if (outerCircle != null)
        {
            outerCircle.StartRotate(time);
        }
    }

    public void Reset()
    {
        overlay1.transform.localScale = Vector3.zero;
        overlay2.transform.localScale = Vector3.zero;
        overlay3.transform.localScale = Vector3.zero;
    }

    protected void Awake()
    {
        playerController = this;
        Reset();
    }

    void Start()
    {
        Collider2D c = GetComponentInChildren<Collider2D>();
        if (c != null)
        {
            // width stays 0 when no child has a Collider2D.
            width = c.bounds.size.x;
        }
    }

    void Update()
    {
        if (updateDelegate != null) updateDelegate();
        if (updateAnimDelegate != null) updateAnimDelegate();
    }

    protected void UpdateAnimRise()
    {
        animTimer += Time.deltaTime;
        // Clamping keeps the scale below from passing one.
        if (animTimer > animMaxTimer)
            animTimer = animMaxTimer;

        // scaling
        Vector3 scaleChange = Vector3.one * animTimer / animMaxTimer;
        overlay1.transform.localScale = scaleChange;
        overlay2.transform.localScale = scaleChange;

        // Remembers the size reached so the drop starts from it.
        animGrowStop = scaleChange;

        if (selfBreath && animTimer >= animMaxTimer)
        {
            StartHold(autoBreathInTime * holdScale);
        }
    }
    protected void UpdateAnimHold()
    {
        animTimer += Time.deltaTime;
        if (animTimer > animMaxTimer)
            animTimer = animMaxTimer;
        // A zero-length hold is treated as 0.1 s.
        if (animMaxTimer == 0f) animMaxTimer = 0.1f;

        if (selfBreath && animTimer >= animMaxTimer)
        {
            StartDrop(autoBreathInTime * dropScale);
        }
    }

    protected void UpdateAnimDrop()
    {
        animTimer += Time.deltaTime;
        if (animTimer > animMaxTimer)
        {
            animTimer = animMaxTimer;
            // Clears the per-frame updateDelegate once the phase passes its end.
            updateDelegate = null;
        }
        // Keeps the division below from dividing by zero on a zero-length drop.
        if (animMaxTimer == 0f) animMaxTimer = 0.1f;

        // scaling
        Vector3 scaleChange = animGrowStop * (animMaxTimer - animTimer) / animMaxTimer;
        overlay1.transform.localScale = scaleChange;
        overlay2.transform.localScale = scaleChange;

        if (selfBreath && animTimer >= animMaxTimer)
        {
            StartLowHold(autoBreathInTime * lowHoldScale);
        }
    }

    protected void UpdateAnimLowHold()
    {
        animTimer += Time.deltaTime;
        if (animTimer > animMaxTimer)
        {
            animTimer = animMaxTimer;
            updateDelegate = null;
        }
        if (animMaxTimer == 0f) animMaxTimer = 0.1f;

        if (selfBreath && animTimer >= animMaxTimer)
        {
            // Closes the cycle back to the rise.
            StartRiseAnim(autoBreathInTime);
        }
    }
}
