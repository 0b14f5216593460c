using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel shown before the app closes itself: it counts down, then quits the application.
/// </summary>
public class CloseAppTimer : MonoBehaviour
{
	public float closeTime = 5f;
	public Text countdownText;

	protected float timer = -1f;

	public void StartClose()
	{
		gameObject.SetActive(true);
		timer = closeTime;
	}

	void Update()
	{
		if (timer < 0f)
			return;

		timer -= Time.deltaTime;
		if (countdownText != null)
			countdownText.text = Mathf.CeilToInt(Mathf.Max(0f, timer)).ToString();
		if (timer <= 0f)
		{
			timer = -1f;
			Application.Quit();
		}
	}
}
