/*
 * Only holds inspector-assigned references to the avatar's animation controllers, triggerers,
 * threshold animation sets and versus background for other code to use. Start and Update are
 * empty.
 */
using UnityEngine;

public class PlayerAvatarController : MonoBehaviour
{
  public AnimEventController[] biAnims;
  public AnimController[] biGlows;
  public AnimController[] hrAnims;
  public AnimatorTriggerer[] animThreshStates;
  public AnimatorTriggerer[] zoomCams;
  public AnimatorTriggerer[] threshDownAnim;
  public MSCastingSequence.ThresholdAnims[] thresholdAnims;
  public AnimatorTriggerer[] timerAnims;
  public GameObject vsBG;

  // Use this for initialization
  void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
