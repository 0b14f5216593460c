using UnityEngine;

// Controls the intro part of the Breathing minigame.
public class BreathingScreenUIIntro : MonoBehaviour
{
	public AnimEventController anim;
	// [Will allow zooming of the camera.]
	public AnimController zoomAnim;
	public Camera zoomCam;

	protected GlobalConsts.DelegateVoid updateDelegate;

	/// <summary>
	/// Raises the start anim event. Used in the timeline to indicate when the gauge begins moving a small portion.
	/// </summary>
	public void OnStartAnim()
	{
		// Update runs the intro loop only while updateDelegate is set; OnDoneAnim clears it.
		updateDelegate = UpdateDoingIntro;

		// Disable anim.
		Animator ani = zoomAnim.GetComponent<Animator>();
		// The Animator is disabled so it cannot drive the zoom during the intro.
		if (ani != null)
		{
			ani.enabled = false;
		}
		// Reduce FOV for intro.
		if (zoomCam != null)
		{
			zoomCam.fieldOfView = 50.0f;
		}
	}

	/// <summary>
	/// Raises the done anim event. Used in timeline to indicate end of intro.
	/// </summary>
	public void OnDoneAnim()
	{
		// Ensure value if bouncing cancelled.
		if (zoomAnim != null)
		{
			// Forces the zoom to its end position in case the intro was cut short mid-bounce.
			zoomAnim.SetCurrPos(1.0f, true);
		}

		// Cleared before re-enabling the Animator so the intro loop no longer runs once it resumes
		// control.
		updateDelegate = null;
		// Allow anim to continue.
		Animator ani = zoomAnim.GetComponent<Animator>();
		if (ani != null)
		{
			ani.enabled = true;
		}
		// Restore FOV.
		if (zoomCam != null)
		{
			// Sets the same field of view as the intro start, so the camera keeps 50 either way.
			zoomCam.fieldOfView = 50.0f;
		}
	}

	// Use this for initialization
	void Start ()
	{

	}
	// Update is called once per frame
	void Update ()
	{
		if (updateDelegate != null)
		{
			updateDelegate();
		}
	}

	/// <summary>
	/// Update loop while intro active.
	/// </summary>
	protected void UpdateDoingIntro()
	{
	}
}
