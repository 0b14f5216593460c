/*
 * Sends the same GET request for the current season four times at start-up, each with a different
 * form of the Authorization header, and logs which attempts fail. Each request runs as its own
 * coroutine, so they overlap and their results can arrive in any order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class NetworkAuthTest : MonoBehaviour {
	private const string tokenStr = "YOUR_API_TOKEN";
	private const string c_urlSeasonCurr = "https://api.example/api/season/current";

	// Use this for initialization
	void Start () {
		PlayerPrefs.DeleteAll();

		if (Debug.isDebugBuild) { Debug.Log("Starting debug " + c_urlSeasonCurr); }

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "Token " + tokenStr;
		StartCoroutine(GetSeasonCurr(null, headers));

		Dictionary<string, string> headers2 = new Dictionary<string, string>();
		// The second variant Base64-encodes the token's ASCII bytes. The third and fourth repeat
		// the first two with "Authorization:" also written inside the value.
		headers2["Authorization"] = "Token " + System.Convert.ToBase64String(Encoding.ASCII.GetBytes(tokenStr));
		StartCoroutine(GetSeasonCurr(null, headers2));

		Dictionary<string, string> headers3 = new Dictionary<string, string>();
		headers3["Authorization"] = "Authorization: Token " + System.Convert.ToBase64String(Encoding.ASCII.GetBytes(tokenStr));
		StartCoroutine(GetSeasonCurr(null, headers3));

		Dictionary<string, string> headers4 = new Dictionary<string, string>();
		headers4["Authorization"] = "Authorization: Token " + tokenStr;
		StartCoroutine(GetSeasonCurr(null, headers4));
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	// <get season curr>
	protected IEnumerator GetSeasonCurr(GlobalConsts.DelegateInt doneCB, Dictionary<string, string> header) {
		// When the logging flag is off, the coroutine ends at once and doneCB is never called.
		if (!GlobalConsts.doShiftLogging)
			yield break;
		string weburl = c_urlSeasonCurr;

		// Passing null post data with custom headers makes WWW send a GET.
		WWW w = new WWW(weburl, null, header);

		yield return w;

		if (!string.IsNullOrEmpty(w.error)) {
			if (Debug.isDebugBuild) { Debug.Log("FAIL " + header["Authorization"]); }
			if (Debug.isDebugBuild) { Debug.LogError(w.error); }
			Debug.LogError(w.text);
			Debug.LogError(w.error);

			DebugPlayerUI.AddSystemText(w.text);

			// doneCB gets -1 on error and 0 on success.
			if (doneCB != null)
				doneCB(-1);
		} else {
			if (Debug.isDebugBuild) { Debug.Log(w.text); }

			if (doneCB != null)
				doneCB(0);
		}
	}

}
