/*
 * Scales a transform along x to show a fraction from 0 to 1, either instantly or by easing toward
 * a target each frame. The easing runs through updateDelegate, which Update calls only while a
 * lerp is in progress.
 */
using UnityEngine;

public class FillBar : MonoBehaviour
{
    public Transform fillBar;
    public bool doLerp;
    public float lerpSpeed = 5f;

    protected GlobalConsts.DelegateVoid updateDelegate;

    public float currFill;
    public float targetFill;

    public virtual void SetFillBarFrac(float frac, bool force = false)
    {
        if (fillBar == null)
        {
            return;
        }

        // force takes the instant path even when doLerp is set.
        if (!doLerp || force)
        {
            Vector3 pScale = Vector3.one;
            // The instant path sets both targetFill and currFill, so a later lerp starts from the
            // shown value.
            currFill = targetFill = pScale.x = Mathf.Max(0.0f, Mathf.Min(1.0f, frac));

            fillBar.localScale = pScale;
        }
        else
        {
            targetFill = Mathf.Max(0.0f, Mathf.Min(1.0f, frac));
            updateDelegate = UpdateFillLerp;
        }
    }

    // Use this for initialization
    protected void Awake()
    {
        // Without an assigned bar, the component scales its own transform.
        if (fillBar == null)
        {
            fillBar = transform;
        }
    }

    protected void Start()
    {
    }

    // Update is called once per frame
    protected void Update()
    {
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    protected virtual void UpdateFillLerp()
    {
        // Each frame covers a share of the remaining gap. With lerpSpeed 5 at 0.02 s per frame
        // that share is 10%, so easing from 0 toward 1 gives 0.1, 0.19, then 0.271. Within 0.005
        // of the target it snaps and stops.
        currFill = Mathf.Lerp(currFill, targetFill, Time.deltaTime * lerpSpeed);

        if (Mathf.Abs(currFill-targetFill) < 0.005f)
        {
            currFill = targetFill;
            updateDelegate = null;
        }

        Vector3 pScale = Vector3.one;
        pScale.x = currFill;
        fillBar.localScale = pScale;
    }
}
