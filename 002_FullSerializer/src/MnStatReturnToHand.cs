using UnityEngine;

/// <summary>
/// Overrides OnApply with an empty body, so applying it does nothing and the base OnApply is never
/// run.
/// </summary>
public class MnStatReturnToHand : MinionStatusBase {

    public MnStatReturnToHand(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);
    }

    protected override void OnApply()
    {

    }

}
