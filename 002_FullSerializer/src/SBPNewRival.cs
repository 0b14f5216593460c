/*
 * Rival bark panel that, after the base setup, activates only the portrait whose index equals the
 * value passed to Init and hides the rest.
 */
using UnityEngine;

public class SBPNewRival : SeasonBarkPanel
{
    public GameObject[]       rivalPortraits;

    public override void Init(string msg, int val)
    {
        base.Init(msg, val);

        // With fewer than 3 portraits, they are left as they are.
        if (rivalPortraits == null || rivalPortraits.Length < 3) return;
        for(int ii = 0; ii < rivalPortraits.Length; ++ii)
        {
            if (rivalPortraits[ii] == null) continue;
            rivalPortraits[ii].SetActive( ii == val );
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
