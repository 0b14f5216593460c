/*
 * Shows or hides a submenu. ShowMenu first makes sure the object is active. On a real change, it
 * toggles the assets object, resets the local position, and on show fires showAnimTrig. Start
 * hides the assets if the menu was not shown before.
 */
using UnityEngine;

public class SubMenu : MonoBehaviour
{
  protected LevelSelectController lsc;
  public AnimEventController showAnimTrig;

  public GameObject assets;

  protected bool showMenu;

  public bool IsShowing()
  {
    return showMenu;
  }

  public void ShowMenu(bool val)
  {
    if (!gameObject.activeSelf)
      gameObject.SetActive(true);

    // Calls with an unchanged state stop here, after the object has been activated.
    if (val == showMenu)
      return;

    showMenu = val;


    if (assets != null)
      assets.SetActive(val);

    transform.localPosition = Vector3.zero;

    if (showAnimTrig != null)
    {
      if (val)
        showAnimTrig.TriggerStart();
    }
  }

  protected void Start()
  {
    lsc = LevelSelectController.lsc;
    if(!showMenu && assets != null)
      assets.gameObject.SetActive(false);
  }

  // Update is called once per frame
  void Update()
  {

  }
}
