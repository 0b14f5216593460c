/*
 * Drives a menu overlay: callers register handlers for the back, context, left and right buttons,
 * and the button methods invoke them. ShowPage sets an integer State parameter on the context
 * animator, reopens the menu and hides the back button. Whether the back button is shown decides
 * if Escape or the back button runs the registered handlers or quits the application.
 */
using UnityEngine;

public class CotSContextMenu : MonoBehaviour
{
    public AnimEventController spawnAnim;
    public AnimEventController contextAnim;
    public SoundObject soundBack;

    protected bool showbackBtn = false;
    /// <summary>
    /// Animator int parameter that selects the page in ShowPage.
    /// </summary>
    protected const string c_state = "State";
    protected bool showMenu = true;

    public int currPage = -1;

    protected GlobalConsts.DelegateVoid onBackBtn;
    protected GlobalConsts.DelegateInt onContextBtn;
    protected GlobalConsts.DelegateVoid onLeftBtn;
    protected GlobalConsts.DelegateVoid onRightBtn;

    public void RemoveOnBackBtn(GlobalConsts.DelegateVoid del)
    {
        if (del != null)
        {
            onBackBtn -= del;
        }
    }

    public void AddOnBackBtn(GlobalConsts.DelegateVoid del)
    {
        if (del != null)
        {
            onBackBtn += del;
        }
    }

    public void AddOnContextBtn(GlobalConsts.DelegateInt del)
    {
        if (del != null)
        {
            onContextBtn += del;
        }
    }
    public void AddOnLeftBtn(GlobalConsts.DelegateVoid del)
    {
        if (del != null)
        {
            onLeftBtn += del;
        }
    }

    public void AddOnRightBtn(GlobalConsts.DelegateVoid del)
    {
        if (del != null)
        {
            onRightBtn += del;
        }
    }

    /// <summary>
    /// Only the sign of val matters: positive runs the right handlers, negative the left, zero
    /// nothing.
    /// </summary>
    public void OnLeftRightBtn(int val)
    {
        Debug.Log("LEFTRIGHT");
        if (val > 0 && onRightBtn != null)
        {
            onRightBtn();
        }
        else if (val < 0 && onLeftBtn != null)
        {
            onLeftBtn();
        }
    }

    public void OnContextBtn(int val)
    {
        if (onContextBtn != null)
        {
            onContextBtn(val);
        }
    }

    /// <summary>
    /// With the back button shown, the registered handlers run and the back sound plays; otherwise
    /// the application quits, but only when LevelSelectController.CanInput allows it.
    /// </summary>
    public void OnBackBtn()
    {
        if (showbackBtn)
        {
            if (onBackBtn != null)
            {
                onBackBtn();
            }
            SoundManager.PlayAudio(soundBack, false);
        }
        else
        {
            if (LevelSelectController.CanInput())
            {
                Application.Quit();
                SoundManager.PlayAudio(soundBack, false);
            }
        }
    }

    /// <summary>
    /// Returns early when the state is unchanged so the spawn animation is not replayed; the flag
    /// is still updated when there is no animator.
    /// </summary>
    public void ShowMenu(bool val)
    {
        if (showMenu == val) { return; }
        showMenu = val;
        if (spawnAnim == null)
        { return; }
        if (val)
        {
            spawnAnim.BoolPlayTrue(string.Empty);
        }
        else
        {
            spawnAnim.BoolPlayFalse(string.Empty);
        }
    }

    /// <summary>
    /// Without a context animator the whole call is skipped, including reopening the menu and
    /// hiding the back button.
    /// </summary>
    public void ShowPage(int val)
    {
        if (contextAnim == null)
        { return; }
        contextAnim.SetIntParam(c_state, val);
        if (!showMenu)
        {
            ShowMenu(true);
        }
        if (showbackBtn)
        {
            ShowBackButton(false);
        }
    }

    /// <summary>
    /// The flag is set before the animator check, so back handling changes even when no animation
    /// can play.
    /// </summary>
    public void ShowBackButton(bool val)
    {
        showbackBtn = val;
        if (contextAnim == null)
        { return; }
        if (val)
        {
            contextAnim.BoolPlayTrue(string.Empty);
        }
        else
        {
            contextAnim.BoolPlayFalse(string.Empty);
        }
    }
    private void Start()
    {
    }

    private void Update()
    {
        // GetKeyDown is true only on the frame Escape is pressed, so OnBackBtn runs once per
        // press.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackBtn();
        }
    }
}
