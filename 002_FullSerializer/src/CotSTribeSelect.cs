/*
 * Runs a tribe-picking menu: taps on tribe buttons turn a name into an index, push it into
 * animator parameters and play that tribe's sound, and confirming saves the index as the player's
 * avatar id. Confirming then starts a two-stage timed close, driven from Update through
 * updateDelegate. When both stages end, every callback registered with AddOnCloseDel runs. While a
 * close is under way, taps and confirms are ignored. ShowMenu clears that state and, when
 * usePMDDefault is set, seeds the highlight from the stored avatar id.
 */
using UnityEngine;

public class CotSTribeSelect : MonoBehaviour {

    public TouchscriptButton [] tribeBtns;
    public AnimEventController mainAnim;
    public AnimEventController tribeAnims;
    public AnimEventController tribeBGAnims;
    public AnimEventController confirmBtnAnim;
    public TouchscriptButton confirmTSB;
    public TouchscriptButton bgTSB;
    public SoundObject [] tribeSounds;
    public SoundObject okSound;

    /// <summary>
    /// Holds the current per-frame closing step, which Update calls each frame; while it is
    /// non-null, OnTapTribe and OnConfirmBtn return at once.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateDelegate = null;
    /// <summary>
    /// Multicast list of callbacks run once, at the end of the second closing stage.
    /// </summary>
    protected GlobalConsts.DelegateVoid onCloseDelegate = null;
    public bool usePMDDefault = true;

    /// <summary>
    /// The tribe currently highlighted; -1 means none, which hides the confirm button and blocks
    /// confirming.
    /// </summary>
    protected int currTribe = -1;

    public float closeTimer = 1.5f;

    protected int chosenTribe = 1; //FURY!
    /// <summary>
    /// Countdown for the current closing stage: set from closeTimer on confirm, then to 0.5 for the
    /// second stage.
    /// </summary>
    protected float timer = 1.5f;

    public bool canTap = true;

    public void OnTapTribe(string val)
    {
        if (updateDelegate != null || !canTap) return;

        if (Debug.isDebugBuild)
        {
            Debug.Log("OnTapTribe " + val);
        }

        // JOY, FURY and FEAR map to 0, 1 and 2; any other string, for example whatever the
        // background button passes, clears the highlight to -1.
        switch (val)
        {
            case "JOY":
                currTribe = 0;
                break;
            case "FURY":
                currTribe = 1;
                break;
            case "FEAR":
                currTribe = 2;
                break;
            default:
                currTribe = -1;
                break;
        }

        if (tribeAnims != null)
        {
            tribeAnims.SetIntParam("TRIBE", currTribe);
        }

        if (tribeBGAnims != null)
        {
            tribeBGAnims.SetIntParam("TRIBE", currTribe);
        }

        // The confirm button is shown only while a valid tribe is highlighted.
        if (confirmBtnAnim != null)
        {
            if (currTribe != -1)
            {
                confirmBtnAnim.BoolPlayTrue(string.Empty);
            }
            else
            {
                confirmBtnAnim.BoolPlayFalse(string.Empty);
            }
        }

        // The range check keeps -1, or an index past the sound array, from playing anything.
        if (currTribe >= 0 && currTribe < tribeSounds.Length)
        {
            SoundManager.PlayAudio(tribeSounds[currTribe]);
        }
    }

    public void OnConfirmBtn()
    {
        if (updateDelegate != null)
        {
            return;
        }

        if (currTribe < 0)
        {
            return;
        }

        if (currTribe >= 0)
        {
            chosenTribe = currTribe;
        }
        PlayerMetaData.SetCurrAvatarId(chosenTribe);

        // From here Update calls UpdateClosing each frame, and the non-null delegate also blocks
        // further taps and confirms.
        updateDelegate = new GlobalConsts.DelegateVoid( UpdateClosing );
        timer = closeTimer;

        if (tribeAnims != null)
        {
            tribeAnims.TriggerEnd();
        }

        if (confirmBtnAnim != null)
        {
            confirmBtnAnim.TriggerStart();
            confirmBtnAnim.BoolPlayFalse(string.Empty);
        }

        if (mainAnim != null)
        {
            mainAnim.BoolPlayFalse(string.Empty);
        }

        if (okSound != null)
        {
            SoundManager.PlayAudio(okSound, false);
        }
    }

    public void AddOnCloseDel(GlobalConsts.DelegateVoid del)
    {
        if (del != null)
        {
            onCloseDelegate += del;
        }
    }
    public void ShowMenu()
    {
        if (mainAnim != null)
        {
            mainAnim.BoolPlayTrue(string.Empty);
        }

        // Clears any leftover closing step so the reopened menu accepts input again.
        updateDelegate = null;

        if (usePMDDefault)
        {
            currTribe = chosenTribe = PlayerMetaData.GetCurrAvatarId();

            if (tribeAnims != null)
            {
                tribeAnims.SetIntParam("TRIBE", currTribe);
            }

            if (currTribe >= 0 && currTribe < tribeSounds.Length)
            {
                SoundManager.PlayAudio(tribeSounds[currTribe]);
            }
        }

        // With usePMDDefault off, the highlight kept from the last visit decides whether the
        // confirm button comes back.
        if (confirmBtnAnim != null && currTribe >= 0)
        {
            confirmBtnAnim.BoolPlayTrue(string.Empty);
        }
    }

    void Start()
    {
        updateDelegate = null;
        if (usePMDDefault)
        {
            currTribe = chosenTribe = PlayerMetaData.GetCurrAvatarId();
        }

        if (tribeBtns != null)
        {
            foreach (TouchscriptButton tsb in tribeBtns)
            {
                if (tsb != null)
                {
                    // Each tribe button passes its string to OnTapTribe, which decides the index.
                    tsb.AddOnTap( new GlobalConsts.DelegateStr(OnTapTribe) );
                }
            }
        }

        if (confirmTSB != null)
        {
            confirmTSB.AddOnTap( new GlobalConsts.DelegateVoid(OnConfirmBtn) );
        }

        if (bgTSB != null)
        {
            // The background uses the same handler, so a tap there deselects unless it passes one
            // of the three tribe names.
            bgTSB.AddOnTap(new GlobalConsts.DelegateStr(OnTapTribe));
        }
    }

    void Update()
    {
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    protected void UpdateClosing()
    {
        // With the default closeTimer of 1.5 at 60 fps, this stage lasts about 90 frames.
        timer -= Time.deltaTime;
        if (timer > 0f)
        {
            return;
        }

        //then hide stuff
        timer = 0.5f;
        // Switches to the second stage, which waits another 0.5 seconds.
        updateDelegate = new GlobalConsts.DelegateVoid(UpdateClosing2);

        if (tribeAnims != null)
        {
            tribeAnims.TriggerEnd();
        }
    }

    protected void UpdateClosing2()
    {
        timer -= Time.deltaTime;
        if (timer > 0f)
        {
            return;
        }
        
        //the other guys close then hide me

        updateDelegate = null;
        // Runs after about closeTimer + 0.5 seconds, 2.0 by default; updateDelegate is already
        // null, so the menu takes taps again.
        if (onCloseDelegate != null)
        {
            onCloseDelegate();
        }
    }
}
