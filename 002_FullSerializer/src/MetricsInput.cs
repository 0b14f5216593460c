/*
 * Runs both metric algorithms over the same built-in RR data set. TestAlgorithmsOffline needs
 * Start to have created the objects first, and the results stay inside each algorithm.
 */
using UnityEngine;

public class MetricsInput : MonoBehaviour {
    private ShiftMetric01Algorithm testRunShiftMetric;
    private LR32Algorithm testRunLR32;
    private HRData testData;

    public string fileName, filePath;

	// Use this for initialization
	void Start () {
        testRunShiftMetric = new ShiftMetric01Algorithm();
        testRunLR32 = new LR32Algorithm();
        testData = new HRData();
	}
	
	public void TestAlgorithmsOffline(){
		testRunShiftMetric.RunAlgorithm (testData.MatLab1uxx1);
		testRunLR32.RunAlgorithm (testData.MatLab1uxx1);
	}
}//End of Class
