/*
 * On tap, picks the network scene from GlobalConsts.canChooseNet and loads it through the
 * ButtonSceneLoader so that its wait and single-load rules apply; without a loader it loads
 * noChooseNet directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChooseNetBtn : MonoBehaviour 
{
    public TouchscriptButton tsb;
    public ButtonSceneLoader bsl;

    public string chooseNetScene = "ChooseGameNetwork";
    public string noChooseNet = "NetworkLobby";

	void Start () 
    {
        // tsb must be assigned, or Start throws.
        tsb.AddOnTap(OnTap);
	}

    void Update()
    {
    }

    public void OnTap()
    {
        if(bsl == null)
        {
            SceneLoader.LoadScene(noChooseNet, true, 0.0f);
            return;
        }

        if(GlobalConsts.canChooseNet)
        {
            bsl.sceneToLoad = chooseNetScene;
        }else{
            bsl.sceneToLoad = noChooseNet;
        }

        bsl.LoadScene();
    }
}
