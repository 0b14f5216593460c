/*
 * Lets a settings panel read and edit HRAlgorithm's tuning values. Start pauses the game through
 * GlobalConsts.gamePause and copies each current value into its assigned field. Each edit handler
 * parses the field text and passes it to the matching setter, and OnStartBtn unpauses and hides
 * the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRVSettings : MonoBehaviour
{
	public InputField anchor;
	public InputField para;
	public InputField amcoeff;
	public InputField smoothingCoef;
	public Toggle liveData;

	public void OnAnchorChange(string val)
	{
		// double.Parse and int.Parse throw FormatException on empty or non-numeric text, and
		// int.Parse also throws on text such as "1.5".
		HRAlgorithm.SetAnchor(double.Parse(val));
	}
	
	public void OnParachuteCoeffChange(string val)
	{
		HRAlgorithm.SetParachuteCoeff(double.Parse(val));
	}
	
	public void OnAMCoeffChange(string val)
	{
		HRAlgorithm.SetAMCoeff(int.Parse(val));
	}

	public void OnSmoothingCoeff(string val)
	{
		HRAlgorithm.SetSmoothingCoeff(int.Parse(val));
	}
	
	public void OnLiveData(bool val)
	{
	}
	
	public void OnStartBtn()
	{
		GlobalConsts.gamePause = false;
		gameObject.SetActive(false);
	}
	
	public void OnNextGame()
	{
		SceneLoader.LoadScene("ChooseGame");
	}
	
	// Use this for initialization
	void Start()
	{
		GlobalConsts.gamePause = true;
		if (anchor != null)
			anchor.text = string.Empty + HRAlgorithm.GetAnchor();
		if (para != null)
			para.text = string.Empty + HRAlgorithm.GetParachuteCoeff();
		if (amcoeff != null)
			amcoeff.text = string.Empty + HRAlgorithm.GetAMCoeff();
		if (smoothingCoef != null)
			smoothingCoef.text = string.Empty + HRAlgorithm.GetSmoothingCoeff();
		if (liveData != null)
		{
		}

	}
	
	// Update is called once per frame
	void Update()
	{
        
	}

}
