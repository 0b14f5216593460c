/*
 * Ties a projectile's impact to a target card and up to two hit callbacks. The full constructor
 * registers HitCB with the projectile, and HitCB clears each callback after calling it, so it runs
 * at most once.
 */
using UnityEngine;

public class MSCardProjWrapper
{
    public ProjectileController projectile;
    public CardGOController target;

    public GlobalConsts.DelegateVoid onHitCBVoid;

    public MSCardProjWrapper.OnHitCBDel onHitCB;

    /// <summary>
    /// Registers nothing, so the caller must wire HitCB up.
    /// </summary>
    public MSCardProjWrapper()
    {
    }

    public MSCardProjWrapper(ProjectileController pc, CardGOController targetCard, OnHitCBDel onHit, GlobalConsts.DelegateVoid onHitNull = null)
    {
        if (pc != null)
        {
            pc.AddOnImpact(HitCB);
        }
        projectile = pc;
        target = targetCard;
        onHitCB = onHit;
        onHitCBVoid = onHitNull;
    }

    public void HitCB()
    {
        if (onHitCB != null)
        {
            onHitCB(this);
        }
        onHitCB = null;
        if (onHitCBVoid != null)
        {
            onHitCBVoid();
        }
        onHitCBVoid = null;
    }

    public delegate void OnHitCBDel(MSCardProjWrapper ob);
}
