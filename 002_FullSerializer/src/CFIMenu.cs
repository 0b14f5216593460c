/*
 * Parameter panel for breaths per minute and breath count. It clamps each edit to its range,
 * writes it to the shared GlobalConsts.BPM and MMMeterBase.breathNum, and logs the values through
 * CachedDataLogging.
 */
using UnityEngine;
using UnityEngine.UI;

public class CFIMenu : MonoBehaviour 
{
	public Text bpmText;
	public Text breathNumText;
	
	public float currBPM = 6.5f;
	public float maxBPM = 30f;
	public float minBPM = 1f;
	
	public int breathNum = 4;
	public int minBreath = 1;
	public int maxBreath = 10;
	
	public void ShowScreen()
	{
		gameObject.SetActive(true);
		
		// Reads the shared values so the panel reflects earlier changes.
		currBPM = GlobalConsts.BPM;
		breathNum = MMMeterBase.breathNum;
		UpdateBPMDisplay();
		
		CachedDataLogging.SetEventDict("CurrPanel", "SetParameters");
	}
	
	public void OnNextPanel()
	{
		gameObject.SetActive(false);
		CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM.ToString());
	}
	
	public void OnChangeBPM(float delta)
	{
		// The value is clamped to [minBPM, maxBPM]; 29.5 + 1 becomes 30.
		currBPM = Mathf.Max(minBPM, currBPM + delta );
		currBPM = Mathf.Min(maxBPM, currBPM );
		
		GlobalConsts.BPM = currBPM;
		
		UpdateBPMDisplay();
	}
	
	public void OnChangeBreathNum(int delta)
	{
		breathNum = Mathf.Max(minBreath, breathNum + delta );
		breathNum = Mathf.Min(maxBreath, breathNum );
		
		// A static field, so the meters pick up this count.
		MMMeterBase.breathNum = breathNum;
		
		UpdateBPMDisplay();
	}
	
	void Awake()
	{
		CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM.ToString());
		CachedDataLogging.SetEventDict("CurrPanel", "SetParameters");
	}
	
	void Start () 
	{
		ShowScreen();
	}
	
	void Update () 
	{
	}
	
	protected void UpdateBPMDisplay()
	{
		if(bpmText != null)
			bpmText.text = string.Format("{0:F1}", currBPM );
		if(breathNumText != null)
			breathNumText.text = string.Format("{0:d}", breathNum );
		
		// Logs GlobalConsts.BPM, which OnChangeBPM sets before redrawing.
		CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM.ToString() );
		CachedDataLogging.SetEventDict("BreathNum", breathNum.ToString() );
	}
}
