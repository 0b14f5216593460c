/*
 * Sets player 1's avatar from saved metadata, then starts the casting sequence and all start
 * animators. Start clears oneFrame before calling UpdateWaitStart, so this happens within Start
 * rather than a frame later.
 */
using UnityEngine;

public class BreathOMeterController : MonoBehaviour
{
	public MMMeterBase castingSequence;
	public AnimatorTriggerer[] startTrigs;

	private GlobalConsts.DelegateVoid updateDelegate;

	protected bool oneFrame = true;

	private void Start()
	{
		AvatarLoader.S_SetPlayer1Ava(PlayerMetaData.GetCurrAvatarId());
	
		updateDelegate = UpdateWaitStart;
		oneFrame = false;
		UpdateWaitStart();
	}

	
	//Update is called once per frame
	void Update ()
	{
		if (updateDelegate != null)
		{
			updateDelegate();
		}
	}

	protected void UpdateWaitStart()
	{
		// While oneFrame is true, the first call only clears it and returns, so the cast would
		// begin on the next Update.
		if (oneFrame)
		{
			oneFrame = false;
			return;
		}

		updateDelegate = null;

		castingSequence.StartCast();

		if (startTrigs != null)
		{
			foreach (AnimatorTriggerer at in startTrigs)
			{
				at.TriggerStart ();
			}
		}
	}
}
