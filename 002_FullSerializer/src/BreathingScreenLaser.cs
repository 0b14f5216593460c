/*
 * Drives one laser gauge by scaling a pivot. SetFrac sets a target length in 0..1 that Update
 * eases toward, and SetPow sets the shown number and a target thickness on the pivot's z scale.
 * Particle collisions and DoExplode only raise flags that Update acts on: a bounce triggers the
 * animation, and an explosion shows the masked particle effect scaled by pow before collapsing the
 * laser through Reset(false). Start calls Reset first, so the length eases up from zero at the
 * slow speed.
 */
using UnityEngine;

public class BreathingScreenLaser : MonoBehaviour
{
    public bool scaleX = true, scaleY, scaleZ;

    public UnityEngine.UI.Text hrvText;

    public Transform pivot;

    public float lerpSpd = 5;

    public float fastLerp = 20;

    // disable about this amt of the laser's opacity and particles
    public GameObject disableGOs;
    public GameObject clashParticles;

    // bounce at slow spd then maybe at faster spd
    public AnimEventController anim;

    public float minThicknessScale = 0.3f;
    public float maxThicknessScale = 1.0f;

    // particle governing exploding per HRV score
    public ParticlePlayground.PlaygroundParticlesC particles;
    // particle governing explosion animation per power
    public PPEmitMasker particleMasker;

    protected float targetFrac;
    protected GlobalConsts.DelegateVoid updateDelegate;
    protected float currFrac;

    protected float timer;

    protected float currLerp;

    protected float targetThickness;

    protected int pow;

    protected bool doBounce;
    protected bool doExplode;

    /// <summary>
    /// Reset the laser's scale and set it not visble.
    /// </summary>
    public void Reset(bool doText = true)
    {
        targetFrac = currFrac = 0;

        if (disableGOs != null && disableGOs.activeSelf)
            disableGOs.SetActive(false);

        if (pivot != null)
            UpdatePivot();

        // Gives 0.5 s of easing at lerpSpd before UpdateFrac switches to fastLerp.
        timer = 0.5f;

        currLerp = lerpSpd;

        if (doText)
        {
            if (hrvText != null)
                hrvText.text = string.Empty;

            if (particleMasker != null)
                particleMasker.gameObject.SetActive(false);
        }
    }

    public void SetPow(int txt, float thickness = -1)
    {
        pow = txt;

        // no thickness set? use some other form of check
        if (thickness < 0)
            thickness = txt * 0.1f;

        targetThickness = minThicknessScale + thickness*(maxThicknessScale - minThicknessScale);

        if (hrvText != null)
            hrvText.text = txt.ToString();
    }

    public void SetFrac(float frac)
    {
        // The first call after Reset also re-enables the visible laser parts that Reset hid.
        targetFrac = Mathf.Min(1, Mathf.Max(0, frac));

        if (disableGOs != null && !disableGOs.activeSelf)
            disableGOs.SetActive(true);
    }

    public void DoExplode(Vector3 pos)
    {
        doExplode = true;

        if (particles != null)
        {
            particles.transform.position = pos;
        }
    }

    // Use this for initialization
    void Start()
    {
        Reset();
        updateDelegate = UpdateFrac;


        if (particles != null)
        {
            var man = ParticlePlayground.PlaygroundC.GetManipulator(0, particles);
            // The collision callback only sets a flag, and Update triggers the animation, so many
            // collisions in one frame give a single trigger.
            man.particleEventCollision += DoBounce;
        }
    }

    void Update()
    {
        if (updateDelegate != null)
            updateDelegate();

        UpdateThickness();

        if (doBounce && anim != null)
        {
            anim.TriggerStart();
            doBounce = false;
        }

        if (doExplode)
            ReallyDoExplode(pow);
    }

    protected void ReallyDoExplode(int pow)
    {
        doExplode = false;

        if (particles == null)
            return;

        if (particleMasker != null)
        {
            particleMasker.gameObject.SetActive(true);
            // Lower power masks more particles, e.g. pow 7 gives 30.
            particleMasker.maskingPercentage = (10-pow) * 10f;
        }
        // Passing false keeps the number and the masked effect visible while the laser length
        // collapses to zero.
        Reset(false);
    }

    protected void DoBounce(ParticlePlayground.PlaygroundEventParticle particle)
    {
        doBounce = true;
    }

    protected void UpdateFrac()
    {
        // Idles while within 0.005 of the target, so the slow-phase timer only counts down while
        // the laser is moving.
        if (Mathf.Abs(targetFrac - currFrac) < 0.005)
            return;

        if (timer > 0)
        {
            timer -= Time.deltaTime;

            if (timer <= 0)
                currLerp = fastLerp;
        }

        currFrac = Mathf.Lerp(currFrac, targetFrac, Time.deltaTime * currLerp);

        if (pivot != null)
            UpdatePivot();
    }

    protected void UpdatePivot()
    {
        Vector3 newScale = pivot.transform.localScale;

        if (scaleX)
            newScale.x = currFrac;

        if (scaleY)
            newScale.y = currFrac;

        if (scaleZ)
            newScale.z = currFrac;

        pivot.transform.localScale = newScale;
    }

    protected void UpdateThickness()
    {
        if (pivot == null)
            return;

        if (Mathf.Abs(pivot.transform.localScale.z - targetThickness) < 0.005)
            return;

        Vector3 newScale = pivot.transform.localScale;
        // Thickness eases apart from the length, at a fixed rate of 10 per second.
        newScale.z = Mathf.Lerp(newScale.z, targetThickness, Time.deltaTime*10);

        pivot.transform.localScale = newScale;
    }
}
