/*
 * Takes a minion target and replaces ApplyFX with an empty body, so applying it shows nothing.
 */
using UnityEngine;

public class MinStatGrenades : MinionStatusBase {

    public MinStatGrenades(CardBase.EffectsData effData, CardMinion target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);
    }

    public override void ApplyFX(int val)
    {

    }

}
