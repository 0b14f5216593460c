/*
 * Each frame, shows the HRV value from the HRVWrapper on the Player-tagged object, as text on this
 * object's Text and as a fraction passed to an MSMeterOnly meter, whichever of the two are
 * present; Update relies on Start having found that wrapper.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRVToText : MonoBehaviour
{
    public bool fancyColor;
    public MSMeterOnly meterOnly;
	public string preText = "HRV: "; //text display in front of number
    private HRVWrapper hrvWrapper;
    protected Text uiText;

    protected float currHrv;

	void Awake()
	{
		uiText = GetComponent<Text> ();
        // A meter set in the inspector is kept; otherwise one on this object is used, if there is
        // one.
        if (meterOnly == null) {
            meterOnly = GetComponent<MSMeterOnly> ();
        }
	}
	// Use this for initialization
	void Start()
	{
		hrvWrapper = GameObject.FindGameObjectWithTag("Player").GetComponent<HRVWrapper>();
	}

	// Update is called once per frame
	void Update()
	{
        if (uiText == null && meterOnly == null)
        {
            return;
        }

        currHrv = hrvWrapper.HRV;
        if (uiText != null) {
            if (!fancyColor)
                uiText.text = string.Format (preText + "{0:F3}", currHrv);
            else {
                // Bands: below 0.3 is red, below 0.5 is yellow, and anything else is green, so an
                // HRV of 0.42 shows 0.420 in yellow.
                if (currHrv < .3f)
                    uiText.text = string.Format (preText + "<color=red>{0:F3}</color>", currHrv);
                else if (currHrv < .5f)
                    uiText.text = string.Format (preText + "<color=yellow>{0:F3}</color>", currHrv);
                else
                    uiText.text = string.Format (preText + "<color=#00ff00>{0:F3}</color>", currHrv);
            }
        }
        if (meterOnly != null) {
            meterOnly.SetFrac (currHrv);
        }
    }
}
