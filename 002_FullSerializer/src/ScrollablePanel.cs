using UnityEngine;
using TouchScript.Gestures.TransformGestures;

public class ScrollablePanel : MonoBehaviour
{
  public Transform targetToMove;
  public float maxY;
  public float sensitivity = 1;
  protected Vector3 currPos = Vector3.zero;

  public virtual void OnPan(object sender, System.EventArgs e)
  {
    TransformGesture g = sender as TransformGesture;
    // Only vertical drag moves the panel. The y value is clamped to between 0 and maxY in world
    // space.
    currPos = targetToMove.position + Vector3.up*g.DeltaPosition.y*sensitivity;
    currPos.y = Mathf.Min(maxY, Mathf.Max(0, currPos.y));
    targetToMove.position = currPos;
  }

  // Use this for initialization
  void Start()
  {
    TransformGesture g1 = GetComponent<TransformGesture>();
    if (g1 != null)
    {
      // Transformed fires on every move of the gesture.
      g1.Transformed += OnPan;
    }
  }

  // Update is called once per frame
  void Update()
  {
  }
}
