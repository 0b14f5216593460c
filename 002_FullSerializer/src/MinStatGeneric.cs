/*
 * Adds no behaviour; it only stores its effect data through base initialisation.
 */
using UnityEngine;

public class MinStatGeneric : MinionStatusBase {

    public MinStatGeneric(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);
    }

}
