/*
 * Shows the latest heart-rate measurement as scrolling on-screen text. Start registers displayData
 * with HRVReader. displayData rebuilds s_LabelText from each measurement plus the scores from
 * HRVReader and HRVWrapper. OnGUI draws that text on every GUI pass, and OnDestroy unregisters the
 * handler.
 */
using Exocortex.DSP;
using UnityEngine;

public class HRVDataViewer : MonoBehaviour
{
	public GUISkin m_skin = null;

	protected HRVReader hrvReader;
	protected bool m_shouldtick = false;
	protected double normalisedScore;
	protected double algoScore;
	protected uint m_currentrate = 1u;
	protected float m_tickrate = 1f;

	protected string s_LabelText = string.Empty;
	protected Vector2 m_scrollDistance = new Vector2();

	private HRVWrapper hrvWrapper;

	void OnDestroy() {
		HRVReader.RemoveOnDataReceivedDel(new HRVReader.OnDataReceivedDel(displayData));
	}
	
	void Start() {
		hrvWrapper = GetComponent<HRVWrapper>();
		hrvReader = HRVReader.GetInstance();
		HRVReader.AddOnDataReceivedDel(new HRVReader.OnDataReceivedDel(displayData));
	}

	void Update() { }

	void OnGUI() {
		GUI.skin = m_skin;
		GUIStyle labelStyle = GUI.skin.GetStyle("Label_left");
		labelStyle.fontSize = 31;

		float fLabelHeight = m_skin.GetStyle("Label").CalcHeight(new GUIContent(" "), Screen.width - 20);

		// Hack to invalidate the graphics cache. This is necessary to update the rt-graph in time.
		GUI.Label(new Rect(10f, Screen.height - fLabelHeight, Screen.width - 20, fLabelHeight), " ");

		// Only the height of this size is used, as an offset for the top of the scroll view.
		Vector2 updateButtonSize = m_skin.GetStyle("Button").CalcSize(new GUIContent("Update"));

		fLabelHeight = m_skin.GetStyle("Label_left").CalcHeight(new GUIContent(s_LabelText), Screen.width - 20);
		
		float fViewableHeight = fLabelHeight;

		// The view starts 10 + button height + 70 from the top, and its height leaves the label
		// height plus 50 free at the bottom. The scrollable content is exactly as tall as the
		// text.
		m_scrollDistance = GUI.BeginScrollView(new Rect(10f, 10f + updateButtonSize.y + 20f + 50f, Screen.width - 20, Screen.height - (10f + updateButtonSize.y + 20f + 50f + fViewableHeight + 50f)), m_scrollDistance, new Rect(0f, 0f, Screen.width - 20, fLabelHeight));

		GUI.Label(new Rect(0f, 0f, Screen.width - 20, fLabelHeight), s_LabelText, m_skin.GetStyle("Label_left"));

		GUI.EndScrollView();
	}
	
	protected void displayData(HeartRate_Measurement Measurement) {
		normalisedScore = HRVReader.GetNormalisedScore();
		algoScore = hrvWrapper.HRV;
		m_shouldtick = true;
		m_currentrate = Measurement.pulsrate;
		s_LabelText = "Pulsrate       : " + Measurement.pulsrate + " bpm" +
			"\nSensor Location: " + Measurement.SensorLocation +
				"\nSensor Contact : " + Measurement.SCStatus;
				// A zero energy value is printed without a unit.
				if(Measurement.energyExpended == 0) {
						s_LabelText += "\nEnergy Expended: " + Measurement.energyExpended;
				} else {
						s_LabelText += "\nEnergy Expended: " + Measurement.energyExpended + " kJ";
				}
				// rrInterval[0] holds the count of intervals that follow, so {2, 800, 790} prints
				// two lines, 800 ms and 790 ms. The scores are added only when at least one
				// interval arrived.
				if(Measurement.rrInterval[0] == 0) {
						s_LabelText += "\nRR-Interval    : " + Measurement.rrInterval[0];
				} else {
						for(int i = 0; i<(int)Measurement.rrInterval[0]; i++) {
								s_LabelText += "\nRR-Interval[" + (i+1) + "] : " + Measurement.rrInterval[(i+1)] + " ms";
						}
						s_LabelText += "\nHRV Score : " + algoScore;

						s_LabelText += "\nRaw Score : " + normalisedScore;

				}
	}
}
