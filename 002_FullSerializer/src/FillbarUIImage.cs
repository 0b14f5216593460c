/*
 * Shows a fill fraction through an Image's fillAmount instead of scale, reusing the base class's
 * instant and eased paths.
 */
using UnityEngine;
using UnityEngine.UI;

public class FillbarUIImage : FillBar
{
    public Image fillImage;
    
    public override void SetFillBarFrac(float frac, bool force = false)
    {
        if (fillImage == null)
        {
            return;
        }

        if (!doLerp || force)
        {
            Vector3 pScale = Vector3.one;
            currFill = targetFill = pScale.x = Mathf.Max(0.0f, Mathf.Min(1.0f, frac));
            fillImage.fillAmount = frac;
        }
        else
        {
            targetFill = Mathf.Max(0.0f, Mathf.Min(1.0f, frac));
            updateDelegate = UpdateFillLerp;
        }
    }
    
    // Use this for initialization
    void Awake()
    {
        // Falls back to an Image on the same object when none is assigned. SetFillBarFrac does
        // nothing if neither exists.
        if (fillImage == null)
        {
            fillImage = gameObject.GetComponent<Image>(); 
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

        // The base class's easing drives fillAmount each frame until it snaps within 0.005.
        fillImage.fillAmount = currFill;
    }
}
