/*
 * Lets the user pick a breathing rate (breaths per minute) and a number of breaths before the
 * breath meter runs. Awake pauses the game and logs the current panel. Start shows the screen with
 * the BPM loaded from GlobalConsts. The change handlers clamp each value, write it to a shared
 * static and refresh the labels and log entries. OnNextPanel unpauses the game and opens the
 * breath meter panel with the chosen breath count.
 */
using UnityEngine;
using UnityEngine.UI;

public class MMBreathSetter : MonoBehaviour {
    public Text bpmText;
    public float currBPM = 6.5f;
    public float maxBPM = 30;
    public float minBPM = 1;
    public Text breathNumText;
    public int breathNum = 4;
    public int minBreath = 1;
    public int maxBreath = 10;
    public MMBreathMeterPanel nextScreen;

	public void ShowScreen() {
        gameObject.SetActive(true);

        // The displayed rate is reloaded from the shared global, so a value set earlier survives
        // reopening this screen.
        currBPM = GlobalConsts.BPM;
        UpdateBPMDisplay();
        CachedDataLogging.SetEventDict("CurrPanel", "SetParameters");
    }

    public void OnNextPanel() {
        gameObject.SetActive(false);
        // The pause set in Awake is lifted only here, when the user moves on to the breath meter.
        GlobalConsts.gamePause = false;
        nextScreen.ShowScreen(breathNum);
        CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM+"");
    }

    public void OnChangeBPM(float delta) {
        // These two lines clamp the rate to [minBPM, maxBPM]: with currBPM 29.5 and delta 1, Max
        // gives 30.5 and Min then gives 30.
        currBPM = Mathf.Max(minBPM, currBPM+delta);
        currBPM = Mathf.Min(maxBPM, currBPM);
        // Stored globally so the rate is shared; ShowScreen and the log entries read it back.
        GlobalConsts.BPM = currBPM;
        UpdateBPMDisplay();
    }

    public void OnChangeBreathNum(int delta) {
        // Clamps the count the same way to [minBreath, maxBreath]: breathNum 10 plus 1 becomes 10.
        breathNum = Mathf.Max(minBreath, breathNum+delta);
        breathNum = Mathf.Min(maxBreath, breathNum);
        // The static copy lets MMBreathMeterPanel.ShowScreenDef start with this count without
        // holding a reference to this setter.
        MMMeterBase.breathNum = breathNum;
        UpdateBPMDisplay();
    }

    void Awake() {
        CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM+"");
        GlobalConsts.gamePause = true;
        CachedDataLogging.SetEventDict("CurrPanel", "SetParameters");
    }

    // Use this for initialization
    void Start () {
        ShowScreen();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    protected void UpdateBPMDisplay() {
        if (bpmText != null) {
            // One decimal place, so 6.5 shows as "6.5" and 30 as "30.0".
            bpmText.text = string.Format("{0:F1}", currBPM);
        }
        if (breathNumText != null) {
            breathNumText.text = string.Format("{0:d}", breathNum);
        }
        CachedDataLogging.SetEventDict("BPM", GlobalConsts.BPM + "");
        CachedDataLogging.SetEventDict("BreathNum", breathNum + "");
    }
}
