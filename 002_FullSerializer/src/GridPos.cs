#region

using System;
using UnityEngine;
using UnityEngine.Serialization;

#endregion

[Serializable]
public struct GridPos {
    public int x;
    public int y;
    /// <summary>
    /// Cell bounds. Width and height come out negative if a max is below its min.
    /// </summary>
    public float posXmin, posXmax, posYmin, posYmax;

    /// <summary>
    ///     Returns true if the given grid positions are side by side.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool IsAdjacent(GridPos a, GridPos b) {
        // A position counts as adjacent to itself. Diagonal neighbours never count, because either
        // x or y must match.
        if (a.x == b.x) {
            return Mathf.Abs(a.y - b.y) <= 1; // They're side by side vertically
        }
        return a.y == b.y && // They're on the same vertical level
               !(Mathf.Abs(a.x - b.x) > 1); // And within one distance apart
    }

    public float GetWidth() {
        return posXmax - posXmin;
    }

    public float GetHeight() {
        return posYmax - posYmin;
    }
}
