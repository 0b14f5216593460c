/*
 * Multiplies the owning player's mana scale by val1 on apply and divides it back out on remove;
 * for example, a scale of 1 with val1 2 becomes 2, then returns to 1.
 */
using UnityEngine;

public class MinStatScaleMPGain : MinionStatusBase {

    protected CotSPlayerController targetPlayer;

    public MinStatScaleMPGain(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);

        // A zero or negative factor becomes 0.1, so the scale stays positive and the division on
        // remove never uses zero.
        if (val1 <= 0)
        {
            val1 = 0.1f;
        }

        // The owner is cast once at construction and cleared on remove.
        targetPlayer = (CotSPlayerController)target.GetOwner();

    }

    protected override void OnApply()
    {
        base.OnApply();

        if(targetPlayer == null)
        {
            return;
        }
        targetPlayer.SetManaScale(targetPlayer.GetManaScale() * (val1));

    }

    protected override void OnRemove()
    {
        base.OnRemove();

        if (targetPlayer == null)
        {
            return;
        }

        targetPlayer.SetManaScale(targetPlayer.GetManaScale() / (val1));

        targetPlayer = null;
    }

}
