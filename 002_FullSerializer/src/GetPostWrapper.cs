using System.Collections.Generic;

using UnityEngine;
using System.Collections;
 
internal class GetPostWrapper : MonoBehaviour
{
	/**
	 * Performs an HTTP Get request to the specified url. 
	 */
	public WWW GET(string url, WWWCallback cb)
	{
		WWW www = new WWW(url);
		StartCoroutine(WaitForRequest(www, cb));
		return www;
	}

    /**
	 * Performs an HTTP Get request to the specified url synchronously.
	 * Wait for response before returning to caller.
	 */
    public WWW GET(string url)
    {
        WWW www = new WWW(url);
        StartCoroutine(WaitForRequest(www, null));
        // Busy-waits on the calling thread, and the coroutine does not progress while it blocks.
        while(!www.isDone)
        {
            // wait
        }
        return www;
    }
	
	/**
	 * Performs an HTTP Post request to the specified url. 
	 */
	public WWW POST(string url, Dictionary<string, string> post, WWWCallback cb)
	{
		WWWForm form = new WWWForm();
		// Every pair from the dictionary becomes a form field.
		foreach (KeyValuePair<string, string> post_arg in post)
		{
			form.AddField(post_arg.Key, post_arg.Value);
		}

		WWW www = new WWW(url, form);
		StartCoroutine(WaitForRequest(www, cb));
		return www;
	}

    /**
	 * Performs an HTTP Post request to the specified url synchronously.
     * Wait for response before returning to caller.
	 */
    public WWW POST(string url, Dictionary<string, string> post)
    {
        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, string> post_arg in post)
        {
            form.AddField(post_arg.Key, post_arg.Value);
        }

        WWW www = new WWW(url, form);
        StartCoroutine(WaitForRequest(www, null));
        while (!www.isDone)
        {
            // wait
        }
        return www;
    }

	private IEnumerator WaitForRequest(WWW www, WWWCallback cb)
	{
		yield return www;
		// check for errors
		if (www.error == null)
		{
			Debug.Log("GetPostWrapper Returns = WWW Ok! Message: " + www.text);
		}
		else {
			Debug.Log("GetPostWrapper Return = WWW Error! Message: " + www.error);
		}    
        if (cb != null)
        {
            cb(www);
        }
	}

    public delegate void WWWCallback (WWW val);
}
