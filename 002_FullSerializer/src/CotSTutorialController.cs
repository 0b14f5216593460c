/*
 * Runs a tutorial as a list of segments, and each segment steps through its own phases. A subclass
 * fills nextPhaseDels with one delegate per segment. NextPhase clears both per-frame delegates and
 * calls the delegate for currSegment, which is expected to set up that phase's timer or tap
 * permission. Update drives updateOthers and updateWaitTime each frame, and UpdateNextPhaseTimer
 * advances once timer runs out. Floor presses and any registered button taps can also advance, but
 * only while canTapNext is set and tapTimer has elapsed.
 */
using UnityEngine;

public class CotSTutorialController : MonoBehaviour
{
	public TouchscriptButton[] tsbs;

	public int currPhase = -1;
	public int currSegment = -1;
	
	/// <summary>
	/// Starting at 1 means taps are ignored for the first second; subclass phases that allow
	/// tapping reset it to tapTimerMax.
	/// </summary>
	protected float tapTimer = 1f;
	protected float tapTimerMax = 0.5f;

	protected bool hasStarted = false;
	protected bool canTapNext = false;

	protected float timer = 0f;

	protected GlobalConsts.DelegateVoid updateWaitTime;
	protected GlobalConsts.DelegateVoid updateOthers;
	protected GlobalConsts.DelegateVoid[] nextPhaseDels;

	public void OnTapNext()
	{
		if (!canTapNext)
		{
			return;
		}
		
		canTapNext = false;
		updateWaitTime = null;
		NextPhase();
	}
	
	public void StartTutorial()
	{
		if (hasStarted)
		{
			return;
		}
		
		hasStarted = true;
		currSegment = 0;
		// Starts at -1 so the segment delegate's first increment lands on phase 0.
		currPhase = -1;
		NextPhase();
	}
	
	protected void Awake()
	{ }

	protected void Start()
	{
		IniStart();
	}
	
	protected void Update()
	{
		if (updateOthers != null)
		{
			updateOthers();
		}
		
		if (updateWaitTime != null)
		{
			updateWaitTime();
		}

		if (tapTimer > 0f)
		{
			tapTimer -= Time.deltaTime;
		}
	}

	protected void IniStart()
	{
		PlayerTouchController ptc = PlayerTouchController.GetPTC();
		if (ptc != null)
		{
			// Floor presses and every button tap go through the same OnTapFloor gate.
			ptc.AddPressDelegate(OnTapFloor);
		}

		if (tsbs != null)
		{
			foreach (TouchscriptButton tsb in tsbs)
			{
				tsb.AddOnTap(OnTapFloor);
			}
		}
	}

	protected virtual void UpdateNextPhaseTimer()
	{
		timer -= Time.deltaTime;
		
		if (timer > 0f)
		{
			return;
		}
		// Cleared before advancing so this countdown cannot fire again once the next phase has
		// armed its own.
		updateWaitTime = null;
		
		NextPhase ();
	}
	
	protected virtual void NextPhase()
	{ 
		// A phase that needs a timer or per-frame work must set these again, because they are
		// wiped on every advance.
		updateWaitTime = null;
		updateOthers = null;

		if (nextPhaseDels == null)
		{
			// An empty array makes the bounds check below fail into the warning instead of a null
			// dereference.
			nextPhaseDels = new GlobalConsts.DelegateVoid[0];
		}

		// An out-of-range segment, for example 3 with three delegates, only logs a warning, and
		// nothing is armed to advance further.
		if (currSegment >= 0 && currSegment < nextPhaseDels.Length && nextPhaseDels[currSegment] != null)
		{
			nextPhaseDels[currSegment]();
		}
		else
		{
			Debug.LogWarning("Invalid segment " + currSegment + " totalSegments " + nextPhaseDels.Length);
		}

		if (Debug.isDebugBuild)
		{
			Debug.Log("Phase Segment " + currPhase + " " + currSegment);
		}
	}
	
	protected void OnTapFloor()
	{
		// For example, a tap 0.2 s after a phase set tapTimer to 0.5 is ignored.
		if (canTapNext && tapTimer <= 0f)
		{
			OnTapNext();
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("ONTAPFLOOR");
			}
		}
	}

	protected void ShowAdvisorText(DialogBubbleController dbc, string txt, float textTime = 0f)
	{
		if (dbc == null)
		{
			return;
		}
		
		// A textTime of 0 uses the one-argument ShowText; any other value passes true along with
		// the time.
		if (textTime == 0f)
		{
			dbc.ShowText(txt);
		}
		else
		{
			dbc.ShowText(txt, true, textTime);
		}
	}
	
	protected void FadeOutDBC(DialogBubbleController dbc)
	{
		if (dbc == null)
		{
			return;
		}
		dbc.FadeOut (0.2f);
	}

	protected void AnimPlay(AnimatorTriggerer anim, bool play)
	{
		if (anim == null)
		{
			return;
		}

		if (play)
		{
			anim.BoolPlayTrue();
		}
		else
		{
			anim.BoolPlayFalse();
		}
	}
}
