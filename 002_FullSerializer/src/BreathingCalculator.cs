/*
 * Keeps one shared, static inhale duration that adapts to reported breath strength, growing toward
 * an upper limit after full breaths and shortening after weak ones. The state resets itself lazily
 * on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreathingCalculator
{
    static protected bool initiated;

    static protected float calibratedIn = 2f;
    static protected float limitIn = 4.5f;

    static protected int breathCount = 1;
    static protected float inDuration = 2f;

    public static float GetCalibratedInhale()
    {
        return calibratedIn;
    }

    public static void SetCalibratedTime(float time)
    {
        calibratedIn = time;
        inDuration = time;
    }

    public static float GetInhaleDuration()
    {
        if (!initiated) Reset();
        return inDuration;
    }

    public static void Reset()
    {
        breathCount = 1;
        inDuration = calibratedIn;
        initiated = true;
    }

    public static void AddBreathStrength(float strength)
    {
        if (!initiated) Reset();

        Debug.Log("strength | isApproximate " + strength + " " + Mathf.Approximately(strength, 1f));

        // adjustedIn is a logistic curve from calibratedIn toward limitIn; with breathCount 1,
        // calibratedIn 2 and limitIn 4.5, expIn = e^0.1 ≈ 1.105 and adjustedIn ≈ 9.947 / 4.710 ≈
        // 2.11.
        float expIn = Mathf.Exp(0.2f * breathCount / calibratedIn);
        float adjustedIn = (limitIn * calibratedIn * expIn) / (limitIn + calibratedIn * (expIn - 1));

        if (strength >= 1)
        {
            inDuration = adjustedIn;
            // Only full-strength breaths advance the count, so weak ones do not move further along
            // the curve.
            breathCount++;
        }

        if (strength < 1)
        {
            // Equals (1 + strength) / 2 of the curve value, e.g. strength 0.5 gives 0.75 ×
            // adjustedIn.
            inDuration = (strength + (1 - strength) / 2) * adjustedIn;
            if (calibratedIn > 1 && breathCount <= 5)
                calibratedIn *= 1 - Mathf.Pow((1 - strength), 2);
            if (calibratedIn < 1)
                calibratedIn = 1;
            if (limitIn > 3 && breathCount > 5)
                limitIn *= 1 - Mathf.Pow((1 - strength), 2);
            if (limitIn < 3)
                limitIn = 3;
        }

        Debug.Log("strength | adjustedIn | inDuration " + strength + " | " + adjustedIn + " | " + inDuration);
    }
}
