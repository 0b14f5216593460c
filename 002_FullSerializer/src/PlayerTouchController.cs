/*
 * Turns TouchScript press, pan, release and optional flick gestures on this GameObject into one
 * tracked touch and notifies listeners. The last instance to run Awake is exposed statically; the
 * static getters return Camera.main, zero or false when none exists. A press is accepted only
 * while no touch is tracked: it records the world point under the finger through positionMapCamera
 * and fires the press delegates. Pans add their world delta to pressedPos and releases clear the
 * touch. Each event calls its void delegates, then its int delegates with the touch id.
 */
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;

public class PlayerTouchController : MonoBehaviour
{
    /// <summary>
    /// Int listeners receive the tracked touch id; Vector3 listeners receive the pan's local delta.
    /// </summary>
    public delegate void DelegateInt(int param);
    public delegate void DelegateVector3(Vector3 pan);
    public delegate void DelegateVoid();
    protected DelegateVoid pressDelegates;
    protected DelegateVoid releaseDelegates;
    protected DelegateVoid panDelegates;
    protected DelegateVoid flickDelegates;

    protected DelegateInt pressDelegatesInt;
    protected DelegateInt releaseDelegatesInt;
    protected DelegateInt panDelegatesInt;
    protected DelegateInt flickDelegatesInt;

    protected DelegateVector3 panDelegateVector3;

    protected static PlayerTouchController ptc;

    public Camera positionMapCamera;

    protected bool isTouching;
    /// <summary>
    /// World point of the current touch. It is set on press, shifted by each pan delta and reset to
    /// zero on release.
    /// </summary>
    protected Vector3 pressedPos;
    protected Vector2 currScreenPos;
    protected Vector3 worldDeltaPos;
    protected Vector2 flickDelta;
    /// <summary>
    /// -1 means no touch is tracked. OnPressGesture ignores presses until a release sets it back.
    /// </summary>
    protected int currTouchId = -1;

    public static Camera GetPositionMapCamera()
    {
        if (ptc == null)
        {
            return Camera.main;
        }

        return ptc.positionMapCamera;
    }

    public static PlayerTouchController GetPTC()
    {
        return ptc;
    }

    public static Vector2 GetTapScreenPos()
    {
        if (ptc == null)
        {
            return Vector2.zero;
        }

        return ptc.currScreenPos;
    }

    public static Vector3 GetPressedPos()
    {
        if (ptc == null)
        {
            return Vector3.zero;
        }

        return ptc.pressedPos;
    }

    public static bool GetIsTouching()
    {
        if (ptc == null)
        {
            return false;
        }

        return ptc.isTouching;
    }

    public Vector2 TapScreenPos()
    {
        return currScreenPos;
    }

    public Vector3 PressedPos()
    {
        return pressedPos;
    }

    public Vector3 WorldDeltaPos()
    {
        return worldDeltaPos;
    }

    public Vector2 FlickScreenDelta()
    {
        return flickDelta;
    }

    public void AddPressDelegate(DelegateVoid del)
    {
        if (pressDelegates == null)
        {
            pressDelegates = del;
        } else {
            pressDelegates += del;
        }
    }

    public void AddReleaseDelegate(DelegateVoid del)
    {
        if (releaseDelegates == null)
        {
            releaseDelegates = del;
        } else {
            releaseDelegates += del;
        }
    }

    public void AddPanDelegate(DelegateVoid del)
    {
        if (panDelegates == null)
        {
            panDelegates = del;
        } else {
            panDelegates += del;
        }
    }

    public void AddFlickDelegate(DelegateVoid del)
    {
        if (flickDelegates == null)
        {
            flickDelegates = del;
        } else {
            flickDelegates += del;
        }
    }

    /// <summary>
    /// Adding to a null delegate field with += yields the added delegate, so these overloads need
    /// no null branch.
    /// </summary>
    public void AddPressDelegate(DelegateInt del)
    {
        pressDelegatesInt += del;
    }

    public void AddReleaseDelegate(DelegateInt del)
    {
        releaseDelegatesInt += del;
    }

    public void AddPanDelegate(DelegateInt del)
    {
        panDelegatesInt += del;
    }

    public void AddFlickDelegate(DelegateInt del)
    {
        flickDelegatesInt += del;
    }

    public void AddPanDelegate(DelegateVector3 del)
    {
        panDelegateVector3 += del;
    }

    protected void OnPressGesture(object sender, GestureStateChangeEventArgs e)
    {
        // Only the Ended transition of the press gesture counts, so each press is handled once.
        if (e.State != Gesture.GestureState.Ended)
        {
            return;
        }

        if (currTouchId != -1)
        {
            return;
        }

        PressGesture gesture = sender as PressGesture;
        // The gesture's first active pointer becomes the tracked touch.
        currTouchId = gesture.ActivePointers[0].Id;

        // A NaN screen x leaves the position and isTouching unchanged and fires no press
        // delegates.
        if (float.IsNaN(gesture.ScreenPosition.x))
        {
            return;
        } else {
            // The depth is the camera's near clip plane, so the world point lies on that plane.
            Vector3 oldPos = positionMapCamera.ScreenToWorldPoint(new Vector3(gesture.ScreenPosition.x, gesture.ScreenPosition.y, positionMapCamera.nearClipPlane));
            pressedPos = oldPos;
            currScreenPos = gesture.ScreenPosition;
        }

        isTouching = true;

        if (pressDelegates != null)
        {
            pressDelegates();
        }

        if (pressDelegatesInt != null)
        {
            pressDelegatesInt(currTouchId);
        }
    }

    protected void OnReleaseGesture(object sender, GestureStateChangeEventArgs e)
    {
        Gesture gesture = sender as Gesture;

        if (e.State != Gesture.GestureState.Ended)
        {
            return;
        }

        // The id is saved before clearing, so release listeners still learn which touch ended.
        int releasedId = currTouchId;
        currTouchId = -1;
        pressedPos = Vector3.zero;
        currScreenPos = Vector2.zero;

        isTouching = false;

        if (releaseDelegates != null)
        {
            releaseDelegates();
        }

        if (releaseDelegatesInt != null)
        {
            releaseDelegatesInt(releasedId);
        }
    }

    protected void OnPan(object sender, System.EventArgs e)
    {
        TransformGesture gesture = sender as TransformGesture;
        // Only Began and Changed carry movement; other states are ignored.
        if (gesture.State != Gesture.GestureState.Began && gesture.State != Gesture.GestureState.Changed)
        {
            return;
        }
        worldDeltaPos = gesture.DeltaPosition;
        // Example: a press at (1,0,2) followed by a pan of (0.5,0,0) gives pressedPos (1.5,0,2).
        pressedPos += worldDeltaPos;
        currScreenPos = gesture.ScreenPosition;
        isTouching = true;

        if (panDelegates != null)
        {
            panDelegates();
        }

        if (panDelegatesInt != null)
        {
            panDelegatesInt(currTouchId);
        }

        if (panDelegateVector3 != null)
        {
            panDelegateVector3(gesture.LocalDeltaPosition);
        }
    }

    protected void OnFlickGesture(object sender, GestureStateChangeEventArgs e)
    {
        FlickGesture gesture = sender as FlickGesture;

        if (e.State == Gesture.GestureState.Ended)
        {
            // The flick vector is kept for FlickScreenDelta, and the flick position replaces
            // currScreenPos.
            flickDelta = gesture.ScreenFlickVector;
            currScreenPos = gesture.ScreenPosition;
        } else {
            return;
        }

        if (flickDelegates != null)
        {
            flickDelegates();
        }

        if (flickDelegatesInt != null)
        {
            flickDelegatesInt(currTouchId);
        }
    }

    protected void Awake()
    {
        // The latest Awake becomes the static instance. OnDestroy clears it only if it still
        // points here.
        ptc = this;
    }

    protected void OnDestroy()
    {
        if (ptc == this)
        {
            ptc = null;
        }
    }

    /// <summary>
    /// PressGesture, TransformGesture and ReleaseGesture must be on this GameObject, because their
    /// lookups are used without null checks; FlickGesture is optional. If positionMapCamera is
    /// unset it falls back to Camera.main, which the press handler needs.
    /// </summary>
    protected void Start()
    {
        if (positionMapCamera == null)
        {
            positionMapCamera = Camera.main;
        }

        GetComponent<PressGesture>().StateChanged += OnPressGesture;
        GetComponent<TransformGesture>().StateChanged += OnPan;
        GetComponent<ReleaseGesture>().StateChanged += OnReleaseGesture;
        if (GetComponent<FlickGesture>() != null)
        {
            GetComponent<FlickGesture>().StateChanged += OnFlickGesture;
        }
    }

    protected void Update()
    {

    }
}
