using UnityEngine;
using UnityEngine.UI;

public class HeartRateIntervalToText : MonoBehaviour
{
	public string preText = "Interval: "; //text display in front of number
	protected Text uiText;

	protected uint currInterval;

	void Awake()
	{
		uiText = GetComponent<Text> ();
	}
	// Use this for initialization
	void Start()
	{

	}
	
	// Update is called once per frame
	void Update()
	{
		if (uiText == null)
		{
			return;
		}

		// Reads the latest interval every frame from the shared calculator rather than waiting for
		// a callback.
		currInterval = HeartRateBreathingCalculator.GetLastReading ();
		//update the text
		if (uiText != null) 
		{
			uiText.text = preText + currInterval;
		}
	}
}
