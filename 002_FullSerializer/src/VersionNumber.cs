using UnityEngine;

using UnityEngine.UI;

public class VersionNumber : MonoBehaviour {
	public Text text;

	public string preStr = "Version: ";

	// Use this for initialization
	void Start () {
		Init();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// If no Text is set, one on this object is used; with neither, nothing is shown.
	/// </summary>
	protected void Init() {
		if (text == null) {
			text = this.GetComponent<Text>();
		}

		if (text != null) {
			text.text = preStr + Application.version;
		}
	}
}
