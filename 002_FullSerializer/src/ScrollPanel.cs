/*
 * Forwards tsb taps to a single int callback with a stored parameter, and pans from the attached
 * TransformGesture to a single pan delegate; Init wires both up in Start.
 */
using UnityEngine;
using System;
using TouchScript.Gestures.TransformGestures;

public class ScrollPanel : MonoBehaviour
{
  public TouchscriptButton tsb;
  
  protected GlobalConsts.DelegateInt onTapCBInt;
  protected int tapParam;
  protected DelegatePan onPanDel;
  public delegate void DelegatePan(Vector3 param);

  public float intervalSize = 1;

  public void AddOnPanDel(DelegatePan del)
  {
    // Replaces any earlier pan delegate instead of adding to it.
    onPanDel = del;
  }

  public virtual void OnPan(object sender, System.EventArgs e)
  {
    TransformGesture g = sender as TransformGesture;

    if (onPanDel != null)
      onPanDel(g.DeltaPosition);
  }

  public virtual void AddOnTapDelegate(GlobalConsts.DelegateInt del, int param = 0)
  {
    // Replaces the earlier tap callback; Reset clears both the callback and its parameter. Unity
    // also calls Reset when the component is reset in the editor.
    onTapCBInt = del;
    tapParam = param;
  }

  public virtual void Reset()
  {
    onTapCBInt = null;
    tapParam = 0;
  }

  // Use this for initialization
	void Start ()
	{
    Init();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

  protected void Init()
  {
    if(tsb != null)
    {
      tsb.AddOnTap(OnTap);
    }

    TransformGesture g = GetComponent<TransformGesture>();
    if (g != null)
    {
      g.Transformed += OnPan;
    }
  }

  protected virtual void OnTap()
  {
    if(onTapCBInt != null)
    {
      onTapCBInt(tapParam);
    }
  }
}
