using UnityEngine;

using TouchScript.Gestures;

/// <summary>
/// Reloads the current scene when tapped; needs a TapGesture on the same object.
/// </summary>
public class ReloadButton : MonoBehaviour {
	// Use this for initialization
	void Start () {
		this.GetComponent<TapGesture>().StateChanged += OnTapGesture;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnTapGesture(object sender, GestureStateChangeEventArgs e) {
		// TouchScript raises StateChanged for several states; only Ended counts as a tap.
		if (e.State != Gesture.GestureState.Ended)
			return;

		Application.LoadLevel(Application.loadedLevel);
	}
}
