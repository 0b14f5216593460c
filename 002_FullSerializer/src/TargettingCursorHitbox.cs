/*
 * Forwards trigger enter and exit events, with the other collider's game object, to the optional
 * delegates that TargettingCursor subscribes to.
 */
using UnityEngine;

public class TargettingCursorHitbox : MonoBehaviour
{
    public delegate void DelegateVoidGO(GameObject cgo);

    public DelegateVoidGO delGoEnter;
    public DelegateVoidGO delGoExit;

    protected void OnTriggerEnter(Collider coll)
    {
        if (delGoEnter != null)
            delGoEnter(coll.gameObject);
    }

    protected void OnTriggerExit(Collider coll)
    {
        if (delGoExit != null)
            delGoExit(coll.gameObject);
    }
}
