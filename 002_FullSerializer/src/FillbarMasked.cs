/*
 * Shows a fill fraction by resizing a RectMask2D's width relative to its starting width, using the
 * base class's target, lerp and delegate fields. An optional follower has StartFollowing called
 * after each set and each lerp frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class FillbarMasked : FillBar
{
    public RectMask2D uiMask; 
    protected RectTransform rt; 
    protected float maxWidth = 1f;

    public TargetFollower pipTF;

    public override void SetFillBarFrac(float frac, bool force = false)
    {
        // maxWidth comes from the mask's width when rt is first taken, so that width counts as a
        // full bar.
        if(rt == null)
        {
            if(uiMask != null)
            {                
                rt = uiMask.rectTransform; 
                maxWidth = rt.sizeDelta.x; 
            }
        }

        if(rt == null || uiMask == null)
            return;

        if(uiMask.rectTransform != rt)
        {
            rt = uiMask.rectTransform; 
        }

        if(!doLerp || force)
        {    
            targetFill = Mathf.Max(0.0f, Mathf.Min(1.0f, frac));
            currFill = targetFill;
            // Only the width changes: with maxWidth 400, a fraction of 0.25 gives 100, and the
            // height stays as it is.
            rt.sizeDelta = new Vector2( targetFill * maxWidth, rt.sizeDelta.y );
        }
        else
        {
            targetFill = Mathf.Max(0.0f, Mathf.Min(1.0f, frac));
            updateDelegate = UpdateFillLerp;
        }

        if(pipTF != null)
        {
            pipTF.StartFollowing(); 
        }
    }
    
    // Use this for initialization
    void Awake()
    {
        if(uiMask != null)
        {
            rt = uiMask.rectTransform; 
            maxWidth = rt.sizeDelta.x; 
        }
    }

    protected override void UpdateFillLerp()
    {
        currFill = Mathf.Lerp(currFill, targetFill, Time.deltaTime * lerpSpeed);

        if (Mathf.Abs(currFill-targetFill) < 0.005f)
        {
            currFill = targetFill;
            updateDelegate = null;
        }

        rt.sizeDelta = new Vector2( currFill * maxWidth, rt.sizeDelta.y );

        if(pipTF != null)
        {
            pipTF.StartFollowing(); 
        }
    }
}
