/*
 * One display row: SetText puts a value into whichever text widgets are assigned, and appends
 * conflictText to the title captured in Start when a conflict is flagged.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardConsolidatingStat : MonoBehaviour
{
	public Text titleText;
	public InputField inputTxt;
	public Text intputTxt2;
	public string conflictText = "<color='red'>CONFLICT</color>";

	protected string oriTitle = string.Empty;

	public bool SetText(string statText, bool hasConflict=false){
		if (inputTxt != null)
			inputTxt.text = statText;
		if (intputTxt2 != null)
			intputTxt2.text = statText;
		if (titleText != null)
			titleText.text = (hasConflict) ? oriTitle + " "+ conflictText : oriTitle;
		return hasConflict;
	}

	/// <summary>
	/// Captures the title once, so repeated SetText calls never stack conflict markers.
	/// </summary>
	void Start ()
	{
		if (titleText != null)
			oriTitle = titleText.text;
	}

}
