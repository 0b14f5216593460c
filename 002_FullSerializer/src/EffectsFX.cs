/*
 * Base for effects played on a card object: Init stores the card object, the minion status and a
 * done callback, and Reset clears them.
 */
using UnityEngine;

// This script handles effects which occur as FXs on the card gameobj
public class EffectsFX : MonoBehaviour 
{
    protected CardGOController cgo = null;
    protected MinionStatusBase msb = null;
    protected GlobalConsts.DelegateVoid doneDel = null;

    public virtual void Reset()
    {
        cgo = null;
        msb = null;
        doneDel = null;
    }

    public virtual void Init(CardGOController cgo, MinionStatusBase msb,
        GlobalConsts.DelegateVoid cb)
    {
        this.cgo = cgo;
        this.msb = msb;
        this.doneDel = cb;
    }

    public virtual void OnDone()
    {
        if (doneDel != null)
            doneDel();

        // Clearing the callback means a second OnDone call does nothing.
        doneDel = null;
    }
}
