/*
 * Opens the scene's ChallengeDuelMenu when this object is clicked through the UI event system or
 * tapped through the optional TouchscriptButton.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChallengeDuelMenuButton : MonoBehaviour, IPointerClickHandler
{
  // Workaround for touchscript messing with IPointerClickHandler in canvas buttons
  public TouchscriptButton tsb;

  private ChallengeDuelMenu challengeDuelMenu;

  private void Awake()
  {
    // Looked up once, and both open paths expect it to be found.
    challengeDuelMenu = FindObjectOfType<ChallengeDuelMenu>();
  }

  private void Start()
  {
    if(this.tsb != null)
    {
      this.tsb.AddOnTap(OnTap);
    }
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    challengeDuelMenu.Open();
  }

  public void OnTap()
  {
    challengeDuelMenu.Open();
  }
}
