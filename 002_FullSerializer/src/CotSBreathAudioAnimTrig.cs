using UnityEngine;

public class CotSBreathAudioAnimTrig : MonoBehaviour 
{
    public CotSHeartbeatGraph mainHeartbeatGraph;

	// Use this for initialization
	void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// Called from an animation event. Does nothing when no graph is assigned.
    /// </summary>
    public void DoVibrate()
    {
        if(mainHeartbeatGraph == null)
        {
            return;
        }

        mainHeartbeatGraph.TryVibrate();
    }
}
