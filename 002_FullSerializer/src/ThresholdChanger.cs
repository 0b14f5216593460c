/*
 * Activates the object group of the threshold band a value falls in and deactivates the previous
 * group. UpdateCheckThreshold scans thresholds in array order, expecting them ascending, and
 * caches the band edges so repeated values inside the same band return at once.
 */
using UnityEngine;

public class ThresholdChanger : MonoBehaviour {

    [System.Serializable]
    public class Threshold {
        public float threshold;
        public GameObject[] gos;

    }

    public Threshold[] thresholds;
    public bool modeLessThan = true;
    public bool resetOnEnable = true;

    protected Threshold currThreshold;
    protected float currVal;
    protected float nextLow;
    protected float nextHigh;
    protected bool hasInit = false;

    public void UpdateCheckThreshold(float val) {
        // Skips work for the same value or, after the first call, for a value within the cached
        // band (nextLow, nextHigh].
        if(hasInit && currVal == val) {
            return;
        } else if(hasInit && val > nextLow && val <= nextHigh) {
            return;
        }
        hasInit = true;

        bool foundThresh = false;
        Threshold foundT = null;
        currVal = val;
        if(!modeLessThan) {
            nextLow = float.PositiveInfinity;
            nextHigh = float.NegativeInfinity;
        }
        // Less-than mode picks the first threshold at or above the value. Example with thresholds
        // 10, 20, 30 and value 15: 10 sets nextLow, 20 matches and sets nextHigh, so later values
        // in (10, 20] return early. A value above all thresholds falls back to the last one and is
        // logged.
        for(int i = 0; i < thresholds.Length; i++) {
            if(modeLessThan) {
                if(currVal <= thresholds[i].threshold) {
                    foundThresh = true;
                    foundT = thresholds[i];
                    nextHigh = thresholds[i].threshold;
                    break;
                } else {
                    nextLow = thresholds[i].threshold;
                    foundT = thresholds[i];
                }
            } else {
                if(currVal <= thresholds[i].threshold) {
                    foundThresh = true;
                    foundT = thresholds[i];
                    nextLow = thresholds[i].threshold;
                    break;
                } else {
                    nextHigh = thresholds[i].threshold;
                    foundT = thresholds[i];
                }
            }
        }
        if(!foundThresh) {
            Debug.Log("Threshold not found! " + name);
        }
        // An unchanged band leaves the objects as they are.
        if(foundT == currThreshold) {
            return;
        }

        if(currThreshold != null) {
            foreach(GameObject go in currThreshold.gos) {
                if(go != null) {
                    go.SetActive(false);
                }
            }
        }
        currThreshold = foundT;
        foreach(GameObject tgo in currThreshold.gos) {
            if(tgo != null) {
                tgo.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Re-evaluates with 0 when enabled; this still returns early if 0 equals the last value or
    /// lies in the cached band.
    /// </summary>
    void OnEnable() {
        if(resetOnEnable) {
            UpdateCheckThreshold(0);
        }
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
