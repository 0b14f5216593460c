using UnityEngine;
using UnityEngine.UI;

/// note: do not package in release version!
public class RRGraphWidthTime : MonoBehaviour 
{
	public InputField input;

	public void OnInput( string val )
	{
		float widthTime = 0;
		// Unparseable text leaves the current width unchanged.
		if( !float.TryParse( val, out widthTime ) ) return;
		CotSHeartbeatGraph.s_widthTime = widthTime;
	}

	// Use this for initialization
	void Start () 
	{
		// Only shows 15 in the field; the static width is set only when OnInput runs.
		if( input != null )
			input.text = "15";
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
