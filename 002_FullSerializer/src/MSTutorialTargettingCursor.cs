using UnityEngine;

/// <summary>
/// Targeting cursor for the tutorial's castings.
/// </summary>
public class MSTutorialTargettingCursor : TargettingCursor
{
    // player controller wrapper specific to tutorials
    public MSTutorialPlayerController mstpc;
}
