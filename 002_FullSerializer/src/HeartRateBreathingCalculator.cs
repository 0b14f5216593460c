#region

using System.Collections.Generic;
using UnityEngine;

#endregion

/// <summary>
/// Maps the latest beat interval to a fraction: 1 at the averaged shortest interval, 0 at the
/// averaged longest. Example: min avg 600, max avg 1000, reading 700 gives 1 - 100/400 = 0.75.
/// </summary>
public class HeartRateBreathingCalculator : MonoBehaviour {
    #region Static variables

    /// <summary>
    /// The first instance to run Awake claims this. Later instances leave it alone, and OnDestroy
    /// clears it only for the holder.
    /// </summary>
    public static HeartRateBreathingCalculator hrbc;

    // How many values to calculate min and max average over
    public static int maxReadings = 30;
    /// <summary>
    /// Past maxReadings, everything except the newest maxReadingsCull is dropped. For example, 31
    /// readings shrink to the last 5.
    /// </summary>
    public static int maxReadingsCull = 5;

    protected static bool updateCurrFrac; // If this is true, we recalculate the current value

    #endregion

    #region Member variables

    protected uint currMaxAvg = 10; // The maximum value we average over (in ms)
    protected uint currMinAvg = 1; // The minimum value we average over (in ms)
    protected float currFrac = 0.5f;

    public List<uint> readings; // This is what we keep track of
    protected uint lastReading; // Last tracked reading.
    protected uint[] maxes; // The 2 maximum values (used for average)
    protected uint[] mins; // The 2 minimum values (used for average)
    protected List<uint> visualizer;

    #endregion

    #region Static methods

    /// <summary>
    ///     Returns the last reading passed to HRBC
    /// </summary>
    /// <returns></returns>
    public static uint GetLastReading() {
        if (hrbc == null) return 0;
        return hrbc.lastReading;
    }

    /// <summary>
    ///     Returns the current fraction of breathing
    /// </summary>
    /// <returns></returns>
    public static float GetCurrFrac() {
        // Without an instance the midpoint is reported.
        if (hrbc == null) return 0.5f;
        return hrbc.RealGetCurrFrac();
    }

    /// <summary>
    ///     Returns the current fraction of breathing for real
    /// </summary>
    /// <returns></returns>
    public float RealGetCurrFrac() {
        // Recomputes only after a new reading; otherwise returns the cached value.
        if (!updateCurrFrac || readings == null) {
            return currFrac;
        }
        if (currMaxAvg != currMinAvg) {
            currFrac = 1.0f - (float) (lastReading - currMinAvg) / (currMaxAvg - currMinAvg);
        }
        updateCurrFrac = false;
        return currFrac;
    }

    /// <summary>
    ///     Sends a new reading to HRBC.
    /// </summary>
    /// <param name="msInterval"></param>
    public static void ReadHeartRateInterval(uint msInterval) {
        if (hrbc == null) return;
        hrbc.AddHeartRateInterval(msInterval);
    }

    #endregion

    public void AddHeartRateInterval(uint msInterval) {
        if (readings == null) {
            Init();
        }
        readings.Add(msInterval);
        updateCurrFrac = true;
        lastReading = msInterval;
        if (readings.Count > maxReadings) {
            readings.RemoveRange(0, readings.Count - maxReadingsCull);
            // Rebuilds both pairs from the kept readings, so extremes that were culled no longer
            // count.
            ReCalculateMaxMin();
        }
        else {
            var hasCulled = false;
            // The max pair starts at 100 from Init, so smaller readings stay out of it until a
            // rebuild. Using >= lets a repeat of the top value push the old one into second place.
            if (msInterval >= maxes[0]) {
                maxes[1] = maxes[0];
                maxes[0] = msInterval;
                hasCulled = true;
            }
            else if (msInterval > maxes[1]) {
                maxes[1] = msInterval;
                hasCulled = true;
            }
            if (hasCulled) {
                currMaxAvg = (maxes[0] + maxes[1]) / 2;
            }

            hasCulled = false;

            // The value 1 from Init marks an unfilled slot, so the first two readings always take
            // these places.
            if (msInterval < mins[0] || mins[0] == 1) {
                mins[1] = mins[0];
                mins[0] = msInterval;
                hasCulled = true;
            }
            else if (msInterval < mins[1] || mins[1] == 1) {
                mins[1] = msInterval;
                hasCulled = true;
            }

            if (hasCulled) {
                currMinAvg = (mins[0] + mins[1]) / 2;
            }
        }
        // Clamping stops the unsigned subtraction below from wrapping, so the fraction stays at
        // most 1.
        if (lastReading < currMinAvg) {
            lastReading = currMinAvg;
        }
        if (currMaxAvg != currMinAvg) {
            currFrac = 1.0f - (float) (lastReading - currMinAvg) / (currMaxAvg - currMinAvg);
        }
    }

    protected void ReCalculateMaxMin() {
        if (maxes == null) {
            maxes = new uint[2];
        }
        maxes[0] = maxes[1] = 0;
        if (mins == null) {
            mins = new uint[2];
        }
        mins[0] = mins[1] = 0;
        uint curr;

        for (var i = 0; i < readings.Count; i++) {
            curr = readings[i];
            if (curr > maxes[0]) {
                maxes[1] = maxes[0];
                maxes[0] = curr;
            }
            else if (curr > maxes[1]) {
                maxes[1] = curr;
            }
            // Zero marks an empty slot after the reset above.
            if (mins[0] == 0 || curr < mins[0]) {
                mins[1] = mins[0];
                mins[0] = curr;
            }
            else if (mins[1] == 0 || curr < mins[1]) {
                mins[1] = curr;
            }
        }
        currMaxAvg = (maxes[0] + maxes[1]) / 2;
        currMinAvg = (mins[0] + mins[1]) / 2;
    }

    protected void Init() {
        if (readings == null) {
            readings = new List<uint>();
        }
        if (maxes == null) {
            maxes = new uint[] {100u, 100u};
        }
        if (mins == null) {
            mins = new uint[] {1u, 1u};
        }
    }

    #region Unity methods

    private void OnDestroy() {
        if (hrbc == this) {
            hrbc = null;
        }
    }

    private void Awake() {
        if (hrbc != null) return;
        hrbc = this;
        Init();
    }

    private void Start() {
        // Refers to the same list object, so later readings show up here too.
        visualizer = readings;
    }

    private void Update() {
    }

    #endregion
}
