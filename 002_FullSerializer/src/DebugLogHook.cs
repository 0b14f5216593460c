/*
 * Shows the version text followed by the latest system text from DebugPlayerUI. The version is
 * captured once in Start and each update is appended to it; the handler is removed in OnDestroy.
 */
using UnityEngine;

public class DebugLogHook : VersionNumber
{
	protected string versionStr = string.Empty; 
	void OnDestroy()
	{
		DebugPlayerUI.RemoveOnAddSystemTextDel(OnUpdateSystemText); 
	}

	// Use this for initialization
	void Start () 
	{
		Init(); 

		if(text != null)
		{
			versionStr = text.text + "... "; 
		}

		DebugPlayerUI.AddOnAddSystemTextDel(OnUpdateSystemText); 
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	protected void OnUpdateSystemText(string txt)
	{
		if(text != null)
		{
			text.text = versionStr + txt;
		}
	}
}
