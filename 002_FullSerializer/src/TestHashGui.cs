/*
 * An on-screen test panel. Buttons time each metric algorithm on the built-in data set and show
 * the milliseconds, and text fields feed a login through the scene's LogInManager. Further buttons
 * reset the panel or load the StartScreen scene. All drawing and input happen in OnGUI, which
 * Unity calls more than once per frame. The work for a click runs inside the GUI call that detects
 * it, and flags such as showLR32Results keep the labels visible on later calls.
 */
using UnityEngine;

public class TestHashGui : MonoBehaviour {

	private ShiftMetric01Algorithm testRunShiftMetric;
	private LR32Algorithm testRunLR32;
	private HRData testData;

    private LogInManager logInManager;

	private string userName = "Enter username";
	private string password = "Enter password";
    private Tuple<string,double> hashResults = Tuple.New("--", 0d);

    private bool hashing, showShift1Results, showLR32Results;

    double tobyChrono, lr32Chrono;

    void Start() {
		Screen.SetResolution(320, 480, true);
        // Needs a GameObject named exactly LogInManager that carries the component. Otherwise Find
        // returns null and this line throws.
        logInManager = GameObject.Find("LogInManager").GetComponent<LogInManager>();
        testRunShiftMetric = new ShiftMetric01Algorithm();
        testRunLR32 = new LR32Algorithm();
        testData = new HRData();
    }

    void Update() {
        
    }//End of Void

	void OnGUI(){
		// Every rectangle is an offset from the screen centre, so the controls stay inside this
		// 320 by 480 box.
		GUI.Box(new Rect(Screen.width/2 - 160, Screen.height/2 - 240, 320, 480), "Test Metrics and SHA\nUser Login Test");

        //First page show options for which algorithms they want to test
        if(GUI.Button(new Rect(Screen.width / 2 - 125, Screen.height / 2 - 150, 150, 25), "Test Shift#1 Algorithm")){
            // The algorithm runs synchronously inside OnGUI, so the panel does not redraw until
            // the whole data set is processed.
            testRunShiftMetric.RunAlgorithm(testData.MatLab1uxx1);
            tobyChrono = testRunShiftMetric.GetChronoTime();
            showShift1Results = true;
        }

        if(showShift1Results)
        {
            GUI.Label(new Rect(Screen.width / 2 + 35, Screen.height / 2 - 150, 100, 25), "Took: " + tobyChrono + "ms");
        }

        if(GUI.Button(new Rect(Screen.width/2 - 125, Screen.height/2 - 125, 150, 25), "Test LR32 Algorithm")){
			testRunLR32.RunAlgorithm(testData.MatLab1uxx1);
            lr32Chrono = testRunLR32.GetChronoTime();
            showLR32Results = true;
		}
		if(showLR32Results){
            GUI.Label(new Rect(Screen.width / 2 + 35, Screen.height / 2 - 125, 100, 25), "Took: " + lr32Chrono + "ms");
        }
        //End of first page

        userName = GUI.TextField(new Rect(Screen.width / 2 - 75, Screen.height / 2 - 40, 150, 25), userName, 25);
        password = GUI.TextField(new Rect(Screen.width / 2 - 75, Screen.height / 2 - 10, 150, 25), password, 25);

        if (GUI.Button(new Rect(Screen.width / 2 - 75, Screen.height / 2 + 25, 150, 25), "Log-In")){
            // StartLogIn returns nothing. The hashing flag only switches the labels below, which
            // show hashResults as it currently stands.
            logInManager.StartLogIn(userName, password);
            hashing = true;
        }

		if(hashing){
            GUI.Label(new Rect(Screen.width / 2 - 130, Screen.height / 2 + 90, 275, 25), "Took: " + hashResults.Item2 + "ms to hash 32768 times");
            GUI.Label(new Rect(Screen.width / 2 - 130, Screen.height / 2 + 120, 275, 75), "Hash is: " + hashResults.Item1);
        }else if(!hashing){
			GUI.Label(new Rect(Screen.width/2 - 75, Screen.height/2 + 90, 250, 50), "Not Hashing right now");
		}

        if (GUI.Button(new Rect(Screen.width / 2 - 75, Screen.height / 2 + 50, 150, 25), "Reset App")){
            // SetItem1 and SetItem2 change the existing tuple in place rather than replacing it.
            hashResults.SetItem1("--");
            hashResults.SetItem2(0d);
            userName = "Enter username";
            password = "Enter password";
            showLR32Results = false;
            showShift1Results = false;
            hashing = false;
        }

        if (GUI.Button(new Rect(Screen.width / 2 + 45, Screen.height / 2 + 215, 115, 25), "Launch Game")){
            // The StartScreen scene must be included in the build for this load to succeed.
            Application.LoadLevel("StartScreen");
        }

    }//End of OnGUI

} // End of Class
