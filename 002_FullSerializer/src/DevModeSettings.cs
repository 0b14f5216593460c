/*
 * Two toggles mirror the static devMode and canChooseNet flags in GlobalConsts. Start sets the
 * toggles from the current flags, and the toggle handlers write changes back.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevModeSettings : MonoBehaviour
{
    public Toggle devMode;
    public Toggle changeNet;

    public void OnDevModeToggle(bool val)
    {
        GlobalConsts.devMode = val;
    }

    public void OnChangeNetToggle(bool val)
    {
        GlobalConsts.canChooseNet = val;
    }

	// Use this for initialization
	void Start () 
    {
        devMode.isOn = GlobalConsts.devMode;
        changeNet.isOn = GlobalConsts.canChooseNet;
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
