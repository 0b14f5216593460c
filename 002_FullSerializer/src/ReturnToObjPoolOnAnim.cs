/*
 * Returns this object to the pool when its AnimEventController reports an end callback with the
 * value -4. First it moves every child of ejectChildren up to this object's parent, so they are
 * not pooled with it. animEventController must be set before Start.
 */
using UnityEngine;

public class ReturnToObjPoolOnAnim : MonoBehaviour
{
    public Transform ejectChildren;
    public AnimEventController animEventController;
    public const int returnObjInt = -4;
	
	void Start()
	{
        animEventController.AddOnEndCB(OnAnimEventInt);
    }

    protected void OnAnimEventInt(int param)
    {
        if (param != returnObjInt)
        {
            return;
        }

        if (ejectChildren != null)
        {
            int count = ejectChildren.childCount;
            // Iterates backwards because each SetParent removes a child and shifts the indexes
            // after it.
            for (int i = count - 1; i >= 0; i--)
            {
                ejectChildren.GetChild(i).SetParent(transform.parent);
            }
        }
        ObjectPooling.S_ReturnObjToPool(gameObject, false, true);
    }
}
