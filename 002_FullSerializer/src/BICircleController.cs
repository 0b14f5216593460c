/*
 * Animates a circular timer built from two half images. StartRotate resets both halves to 180
 * degrees and sets a rate of 360 degrees over the given time. Update turns the first half down to
 * 0 and then the second half, and fades both out at the end. The active step is held in
 * updateDelegate, which is null when idle.
 */
using UnityEngine;

public class BICircleController : MonoBehaviour
{
    public RectTransform firstHalf;
    public RectTransform secondHalf;

    protected float timer;
    protected float maxTime;

    protected float rotSpeed;

    protected FadeMeInOut firstFmio;
    protected FadeMeInOut secondFmio;

    protected GlobalConsts.DelegateVoid updateDelegate;

    public void Reset()
    {
        // Does nothing unless both halves are assigned.
        if (!CheckValid()) return;

        Vector3 currRotation = firstHalf.eulerAngles;
        
        currRotation.z = 180;
        
        firstHalf.eulerAngles = currRotation;
        secondHalf.eulerAngles = currRotation;

        if(firstFmio != null) firstFmio.Reset();
        if (secondFmio != null) secondFmio.Reset();
    }

    public void StartRotate(float time)
    {
        // Example: time 4 gives 90 degrees per second, so each half takes 2 seconds.
        rotSpeed = 360.0f / time;

        Reset();

        updateDelegate = UpdateFirstHalf;

        if (firstFmio != null) firstFmio.FadeIn(0.2f);
        if (secondFmio != null) secondFmio.FadeIn(0.2f);
    }

    public void FadeOut(float time = 0.5f)
    {
    }

    // Use this for initialization
    void Start()
    {
        // Looks for FadeMeInOut on the half first, then among its children; fades are skipped when
        // none is found.
        firstFmio = firstHalf.GetComponent<FadeMeInOut>();
        if (firstFmio == null) firstFmio = firstHalf.GetComponentInChildren<FadeMeInOut>();

        secondFmio = secondHalf.GetComponent<FadeMeInOut>();
        if (secondFmio == null) secondFmio = secondHalf.GetComponentInChildren<FadeMeInOut>();
    }

    // Update is called once per frame
    void Update()
    {
        if (updateDelegate != null) updateDelegate();
    }

    protected void UpdateFirstHalf()
    {
        Vector3 currRot = firstHalf.eulerAngles;

        currRot.z -= Time.deltaTime * rotSpeed;

        // The overshoot below 0 is carried over to the second half so no rotation is lost at the
        // hand-over.
        if(currRot.z < 0.0f)
        {
            float diff = currRot.z;

            currRot.z = 0.0f;

            updateDelegate = UpdateSecondHalf;

            Vector3 secRot = secondHalf.eulerAngles;

            secRot.z += diff;

            secondHalf.eulerAngles = secRot;
        }

        firstHalf.eulerAngles = currRot;

    }

    protected void UpdateSecondHalf()
    {
        Vector3 currRot = secondHalf.eulerAngles;

        currRot.z -= Time.deltaTime * rotSpeed;

        if (currRot.z < 0.0f)
        {

            currRot.z = 0.0f;

            updateDelegate = null;

            if(firstFmio != null) firstFmio.FadeOut(0.2f, true);
            if (secondFmio != null) secondFmio.FadeOut(0.2f, true);
        }

        secondHalf.eulerAngles = currRot;
    }

    protected bool CheckValid()
    {
        if(firstHalf == null || secondHalf == null)
        {
            return false;
        }

        return true;
    }
}
