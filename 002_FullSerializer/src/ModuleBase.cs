/*
 * Base behaviour for modules tied to an AutoBreather. Init stores that controller and its
 * playerBoat. Subclasses override the empty Begin and Update hooks for the Start, Rise, Hold, Drop
 * and LowHold phases. Activation and deactivation just toggle the GameObject, and IsCompleted and
 * IsValidRelease return fixed defaults.
 */
using UnityEngine;

public class ModuleBase : MonoBehaviour
{
    protected AutoBreather parentBController;
    protected GameObject playerBoat;

    /// <summary>
    /// The base version always deactivates and returns true.
    /// </summary>
    public virtual bool TryDeactivate()
    {
        gameObject.SetActive(false);
        return true;
    }

    public virtual void FirstActivate()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Must run before GetTimer or GetPressTime can reach the controller.
    /// </summary>
    public virtual void Init(AutoBreather par)
    {
        parentBController = par;
        playerBoat = par.playerBoat;
    }

    public virtual bool IsCompleted()
    {
        return false;
    }

    public virtual void OnStartBegin()
    {

    }

    public virtual void OnStartUpdate()
    {

    }

    public virtual void OnRiseBegin()
    {

    }

    public virtual void OnRiseUpdate()
    {

    }

    public virtual void OnHoldBegin()
    {

    }

    public virtual void OnHoldUpdate()
    {

    }

    public virtual void OnDropBegin()
    {

    }

    public virtual void OnDropUpdate()
    {

    }

    public virtual void OnLowHoldBegin()
    {

    }

    public virtual void OnLowHoldUpdate()
    {

    }

    public virtual bool IsValidRelease()
    {
        return true;
    }

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Before Init, this method and GetPressTime log an error and return 0 instead of throwing.
    /// </summary>
    protected float GetTimer()
    {
        if (parentBController == null)
        {
            Debug.LogError("parentBController is null!");
            return 0f;
        }

        return parentBController.GetTimer();
    }

    protected float GetPressTime()
    {
        if (parentBController == null)
        {
            Debug.LogError("parentBController is null!");
            return 0f;
        }

        return parentBController.GetPressTime();
    }
}
