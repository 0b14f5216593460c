/*
 * Bark panel that turns a remaining-hours value into an "ENDS IN" label after the base setup.
 */
using UnityEngine;

public class SBPSeasonDaysLeft : SeasonBarkPanel
{
    public TextBouncer      daysLeft;

    protected string textPre = "ENDS IN ";

    public override void Init(string msg, int val)
    {
        base.Init(msg, val);
        if (daysLeft == null) return;
        int hours = val;
        // 24 hours or more rounds up to days: 25 gives 2 Day(s) and 48 gives 2; 10 gives "ENDS IN
        // 10 Hours".
        if (hours >= 24)
        {
            daysLeft.text = textPre + Mathf.CeilToInt((float)hours / 24.0f).ToString() + " Day(s)";
        }
        else
        {
            daysLeft.text = textPre + hours + " Hours";
        }
    }

	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
