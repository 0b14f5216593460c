using UnityEngine;
using System.Collections;

/// <summary>
/// WebSocketTest test.
/// </summary>
public class WebSocketTest : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		StartCoroutine(SendPing());
	}
	
	/// <summary>
	/// Posts one fixed JSON message to a pub/sub endpoint and logs whether the request succeeded.
	/// </summary>
	protected IEnumerator SendPing() {
		WWWForm form = new WWWForm ();
		form.AddField ("message", "{\"channel\":\"/messages/new\", \"data\":\"{ id:'blah', test:'test'}\"}");
		WWW w = new WWW ("http://pubsub-host.example:3000/faye", form);
		Debug.Log ("SendPing ");
		
		// Yielding the WWW suspends the coroutine until the request finishes or fails.
		yield return w;
		
		if(!string.IsNullOrEmpty(w.error)) {
			Debug.Log ("fail " + w.error);
		} else {
			Debug.Log ("SUCCESS");
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
