/*
 * Reports when a collider carrying CotSDeckHitboxSensor enters or leaves this trigger, passing
 * hitboxId to the parent deck builder and to the optional enter and exit delegates; any other
 * collider is ignored.
 */
using UnityEngine;

public class CotSDeckHitbox : MonoBehaviour
{
    public CotSSDeckBuilding parentDeckBuilder;
    public int hitboxId = -1;

    public GlobalConsts.DelegateInt onEnterDelegate;
    public GlobalConsts.DelegateInt onExitDelegate;

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// The deck builder is told before the delegate, and either may be missing.
    /// </summary>
    protected void OnTriggerEnter(Collider coll)
    {
        if (coll.gameObject.GetComponent<CotSDeckHitboxSensor>() == null) { return; }

        Debug.Log(name + " TRIGGERENTER " + parentDeckBuilder);
        if (parentDeckBuilder != null)
        {
            parentDeckBuilder.OnDeckBuilderHitboxEnter(hitboxId);
        }
        if (onEnterDelegate != null)
        {
            onEnterDelegate(hitboxId);
        }
    }
    protected void OnTriggerExit(Collider coll)
    {
        if (coll.gameObject.GetComponent<CotSDeckHitboxSensor>() == null) { return; }

        if (parentDeckBuilder != null)
        {
            parentDeckBuilder.OnDeckBuilderHitboxExit(hitboxId);
        }
        if (onExitDelegate != null)
        {
            onExitDelegate(hitboxId);
        }
    }
}
