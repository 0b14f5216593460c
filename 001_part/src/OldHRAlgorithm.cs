/*
 * Turns a sequence of RR intervals into a heart-rate-variability score capped at 1. Each interval
 * goes first through AnaliseNextBeat, which follows rising and falling runs of intervals and
 * scores each turn from its oscillation frequency and amplitude. HandleResults then smooths that
 * raw score over recent results, divides it by amCoeff and pulls low scores toward an anchor.
 * RunAlgorithm resets the state and processes a whole array given in seconds, while
 * RunAlgorithmLive handles one beat per call after StartLive has reset the state. All per-run
 * state lives in instance fields and lists, so two runs interleaved on one instance mix their
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared scorer reached through GetInstance; the static accessors change the coefficients of that
/// shared instance only.
/// </summary>
public class OldHRAlgorithm {
    /// <summary>
    /// Fills the four public arrays with fixed values; none of the methods here read them.
    /// </summary>
    public OldHRAlgorithm() {
        veryGoodRR = new double[] { 0.804,0.986,1.055,1.082,1.116,1.07,0.973,0.92,0.9,0.89,0.861,0.825,0.824,0.834,0.778,0.865,1.009,1.089,1.084,1.108,1.11,1.031,0.941,0.861,0.81,0.728,0.719,0.724,0.796,0.866,0.888,0.894,0.916,0.961,0.954,0.922,0.88,0.862,0.884,1.013,1.172,1.167,1.078,1.001,0.929,0.84,0.791,0.768,0.777,0.836,1.011,1.059,1.126,1.073,1.008,0.941,0.86,0.823,0.793,0.808,0.905,1.124,1.146,1.177,1.168,1.087,0.994,0.895,0.803,0.769,0.775,0.856,0.943,1.101,1.185,1.187,1.153,1.11,1.045,0.985,0.909,0.831,0.794,0.774,0.78,0.825,0.995,1.151,1.162,1.143,1.065,0.918,0.795,0.738,0.709,0.707,0.726,0.738,0.827,0.942,1.085,1.132,1.131,1.078,1.038,0.978,0.885,0.833,0.813,0.794,0.818,0.885,0.985,1.134,1.187,1.135,1.066,1.004,0.93,0.85,0.815,0.801,0.807,0.832,0.873,0.927,1.036,1.068,1.064,1.017,0.95,0.884,0.839,0.812,0.795,0.804,0.836,0.862,0.899,0.944,1.045,1.086,1.062,0.993,0.924,0.864,0.811,0.788,0.762,0.749,0.758,0.803,0.834,0.894,0.957,1.066,1.132,1.095,1.019,0.95,0.859,0.795,0.761,0.75,0.768,0.824,0.802,1.17,1.112,1.081,1.02,0.905,0.876,0.83,0.75 };
        badRR = new double[] {0.601,0.594,0.609,0.618,0.621,0.654,0.658,0.66,0.662,0.638,0.629,0.634,0.625,0.623,0.628,0.623,0.636,0.645,0.648,0.645,0.637,0.635,0.621,0.608,0.609,0.608,0.607,0.594,0.585,0.577,0.579,0.592,0.608,0.613,0.622,0.631,0.626,0.623,0.609,0.61,0.614,0.624,0.606,0.607,0.61,0.625,0.629,0.63,0.632,0.643,0.643,0.646,0.651,0.651,0.62,0.623,0.635,0.647,0.652,0.672,0.671,0.662,0.641,0.629,0.633,0.631,0.62,0.603,0.602,0.597,0.602,0.603,0.599,0.589,0.593,0.592,0.596,0.595,0.586,0.594,0.595,0.6,0.628,0.623,0.61,0.602,0.599,0.603,0.604,0.597,0.586,0.583,0.585,0.584,0.585,0.631,0.695,0.673,0.672 };
        otherRR = new double[] {0.784,0.84,0.817,0.761,0.703,0.662,0.638,0.638,0.622,0.628,0.815,0.881,0.849,0.836,0.804,0.714,0.667,0.664,0.651,0.631,0.62,0.614,0.624,0.713,0.797,0.782,0.737,0.702,0.677,0.639,0.642,0.619,0.608,0.638,0.721,0.725,0.735,0.712,0.69,0.692,0.706,0.716,0.726,0.777,0.775,0.782,0.755,0.72,0.702,0.681,0.659,0.645,0.636,0.634,0.629,0.662,0.71,0.725,0.742,0.773,0.767,0.758,0.766,0.744,0.68,0.652,0.652,0.641,0.649,0.728,0.846,0.858,0.92,0.882,0.869,0.813,0.774,0.748,0.743,0.733,0.712,0.675,0.646,0.637,0.647,0.692,0.821,0.857,0.849,0.827,0.821,0.798,0.73,0.673,0.66,0.64,0.626,0.633,0.683,0.737,0.798,0.814,0.824,0.798,0.744,0.672,0.652,0.629,0.618,0.62,0.643,0.761,0.786,0.795,0.809,0.792,0.758,0.706,0.665,0.652,0.633,0.636,0.666,0.738,0.804,0.847,0.825,0.803,0.772,0.727,0.675,0.659,0.654,0.647,0.658,0.712,0.803,0.809,0.8,0.785,0.761,0.7,0.664,0.652,0.631,0.636,0.656,0.749,0.774,0.782,0.791,0.784,0.79,0.728,0.7,0.684,0.671,0.694,0.732,0.819,0.815,0.816,0.826,0.798,0.743,0.681,0.65,0.633,0.622,0.627,0.659,0.781,0.816,0.825,0.818,0.794,0.757,0.708,0.654,0.634,0.621,0.61,0.618,0.671,0.757,0.819,0.837,0.827,0.798,0.725,0.675,0.667,0.637,0.626,0.631,0.677,0.761,0.798,0.805,0.809,0.794,0.77,0.691,0.653,0.632,0.623,0.626,0.676,0.812,0.825,0.805,0.806,0.772,0.762,0.673,0.654,0.635,0.625,0.629,0.734,0.824,0.822,0.808,0.791,0.789,0.774,0.715,0.676,0.655,0.63,0.632,0.671,0.731,0.806,0.841,0.848,0.83,0.793,0.713,0.666,0.645,0.629,0.626,0.688,0.784,0.801,0.828,0.808,0.798,0.696,0.659,0.635,0.619,0.625,0.645,0.758,0.781,0.784,0.772,0.776,0.753,0.725,0.704,0.643,0.62,0.61,0.597,0.595,0.625,0.674,0.705,0.733,0.726,0.724,0.707,0.709,0.653,0.627,0.605,0.599,0.594,0.604,0.662,0.742,0.761,0.777,0.769,0.754,0.722,0.644,0.623,0.613,0.601,0.594,0.609,0.618,0.621,0.654,0.658,0.66,0.662,0.638,0.629,0.634,0.625,0.623,0.628,0.623,0.636,0.645,0.648,0.645,0.637,0.635,0.621,0.608,0.609,0.608,0.607,0.594,0.585,0.577,0.579,0.592,0.608,0.613,0.622,0.631,0.626,0.623,0.609,0.61,0.614,0.624,0.606,0.607,0.61,0.625,0.629,0.63,0.632,0.643,0.643,0.646,0.651,0.651,0.62,0.623,0.635,0.647,0.652,0.672,0.671,0.662,0.641,0.629,0.633,0.631,0.62,0.603,0.602,0.597,0.602,0.603,0.599,0.589,0.593,0.592,0.596,0.595,0.586,0.594,0.595,0.6,0.628,0.623,0.61,0.602,0.599,0.603,0.604,0.597,0.586,0.583,0.585,0.584,0.585,0.631,0.695,0.673,0.672 };
        veryGoodRRResults = new double[] { 0,0,0,0,0,0,-1248.2653571729986,-1248.2653571729986,-1248.2653571729986,-1248.2653571729986,-1248.2653571729986,-1248.2653571729986,-1248.2653571729986,-1248.2653571729986,-780.7054421203843,-5.108256237659907,-24.73019106569299,-24.73019106569299,-24.73019106569299,-552.9133914223688,-3.871786179927442,-3.871786179927442,-38.78302679622064,-38.78302679622064,-38.78302679622064,-38.78302679622064,-38.78302679622064,-38.78302679622064,-908.2100299218218,-908.2100299218218,-908.2100299218218,-908.2100299218218,-908.2100299218218,-908.2100299218218,-908.2100299218218,-602.3173504269005,-602.3173504269005,-602.3173504269005,-602.3173504269005,-196.06965778866828,-196.06965778866828,-196.06965778866828,-562.3415742343661,-562.3415742343661,-562.3415742343661,-562.3415742343661,-562.3415742343661,-562.3415742343661,-562.3415742343661,-1041.1168632331057,-1041.1168632331057,-1041.1168632331057,-1041.1168632331057,-1041.1168632331057,-810.2844479829936,-810.2844479829936,-810.2844479829936,-810.2844479829936,-810.2844479829936,-810.2844479829936,-798.1662922309406,-798.1662922309406,-798.1662922309406,-798.1662922309406,-798.1662922309406,-895.8890113838415,-895.8890113838415,-895.8890113838415,-895.8890113838415,-895.8890113838415,-895.8890113838415,-996.2736414136418,-996.2736414136418,-996.2736414136418,-996.2736414136418,-996.2736414136418,-996.2736414136418,-1040.3663325555553,-1040.3663325555553,-1040.3663325555553,-1040.3663325555553,-1040.3663325555553,-1040.3663325555553,-1040.3663325555553,-1040.3663325555553,-1122.5755217627088,-1122.5755217627088,-1122.5755217627088,-1122.5755217627088,-1122.5755217627088,-885.719596690772,-885.719596690772,-885.719596690772,-885.719596690772,-885.719596690772,-885.719596690772,-885.719596690772,-1137.9713944316372,-1137.9713944316372,-1137.9713944316372,-1137.9713944316372,-1137.9713944316372,-1137.9713944316372,-1014.0358483215662,-1014.0358483215662,-1014.0358483215662,-1014.0358483215662,-1014.0358483215662,-1014.0358483215662,-1014.0358483215662,-1014.0358483215662,-918.7179814910305,-918.7179814910305,-918.7179814910305,-918.7179814910305,-918.7179814910305,-904.9159415466598,-904.9159415466598,-904.9159415466598,-904.9159415466598,-904.9159415466598,-904.9159415466598,-904.9159415466598,-994.7304683365812,-994.7304683365812,-994.7304683365812,-994.7304683365812,-994.7304683365812,-994.7304683365812,-642.9214775100498,-642.9214775100498,-642.9214775100498,-642.9214775100498,-642.9214775100498,-642.9214775100498,-642.9214775100498,-692.9579274386266,-692.9579274386266,-692.9579274386266,-692.9579274386266,-692.9579274386266,-692.9579274386266,-692.9579274386266,-746.1094084243798,-746.1094084243798,-746.1094084243798,-746.1094084243798,-746.1094084243798,-746.1094084243798,-746.1094084243798,-746.1094084243798,-886.6770469085697,-886.6770469085697,-886.6770469085697,-886.6770469085697,-886.6770469085697,-886.6770469085697,-886.6770469085697,-977.0507912280448,-977.0507912280448,-977.0507912280448,-977.0507912280448,-977.0507912280448,-977.0507912280448,-977.0507912280448,-964.8283421257537,-964.8283421257537,-85.7188096874674,-10.410592724283045,-313.1574257972926,-313.1574257972926,-313.1574257972926,-313.1574257972926,-313.1574257972926,-313.1574257972926,-313.1574257972926};
    }

    public double[] veryGoodRR { get; private set; }
    public double[] badRR { get; private set; }
    public double[] otherRR { get; private set; }
    public double[] veryGoodRRResults { get; private set; }
    /// <summary>
    /// Created on the first GetInstance call; because the constructor is public, separately
    /// constructed instances are not affected by the static setters.
    /// </summary>
    protected static OldHRAlgorithm _instance;

    private double freq;
    private double amplitude;
    /// <summary>
    /// Sum of the intervals since the last turning point. It starts at 1 rather than 0, so a turn
    /// on the very first beat divides by a non-zero total.
    /// </summary>
    private double runningTotal = 1;
    private double previousInterBeatInterval;
    private double upperValue;
    private double lowerValue;
    /// <summary>
    /// True while intervals are increasing; a change of direction relative to this flag marks a
    /// turning point.
    /// </summary>
    private bool risingHRV;

    /// <summary>
    /// results holds raw scores and is also the window Smooth averages; smoothedResults and
    /// normalisedResults receive one entry per HandleResults call, and all four lists grow until
    /// Reset.
    /// </summary>
    private List<double> results = new List<double>();
    private List<double> smoothedResults = new List<double>();
    private List<double> smoothedRR = new List<double>();
    private List<double> normalisedResults = new List<double>();
    /// <summary>
    /// anchor and parachuteCoeff feed AugmentScore, smoothingCoeff sets the Smooth window length,
    /// and amCoeff divides smoothed scores in HandleResults.
    /// </summary>
    private double anchor = 0.4;
    private double parachuteCoeff = 0.75;
    private int smoothingCoeff = 30;
    private int amCoeff = 1000;

    /// <summary>
    /// Creates the shared instance lazily on first use and returns the same object afterwards.
    /// </summary>
    public static OldHRAlgorithm GetInstance() {
        if (_instance == null) {
            _instance = new OldHRAlgorithm();
        }
        return _instance;
    }

    public static void SetAnchor(double val) {
        GetInstance().anchor = val;
    }

    public static double GetAnchor() {
        return GetInstance().anchor;
    }

    public static void SetParachuteCoeff(double val) {
        GetInstance().parachuteCoeff = val;
    }

    public static double GetParachuteCoeff() {
        return GetInstance().parachuteCoeff;
    }

    public static void SetAMCoeff(int val) {
        GetInstance().amCoeff = val;
    }

    public static int GetAMCoeff() {
        return GetInstance().amCoeff;
    }

    public static void SetSmoothingCoeff(int val) {
        GetInstance().smoothingCoeff = val;
    }

    public static int GetSmoothingCoeff() {
        return GetInstance().smoothingCoeff;
    }

    /// <summary>
    /// Live runs start from the zeroed state set by Reset, so the first beat always counts as a
    /// rise from 0.
    /// </summary>
    public void StartLive() {
        Reset();
    }

    /// <summary>
    /// Restores every piece of per-run state, including the non-zero start of runningTotal. Without
    /// this call, a new run would inherit the peaks, running total and smoothing window of the
    /// previous run.
    /// </summary>
    public void Reset() {
        results.Clear();
        smoothedResults.Clear();
        normalisedResults.Clear();
        smoothedRR.Clear();

        freq = 0;
        runningTotal = 1;

        upperValue = 0;
        lowerValue = 0;

        amplitude = 0;

        previousInterBeatInterval = 0;

        risingHRV = false;
    }

    /// <summary>
    /// Passes the value unchanged to AnaliseNextBeat and returns the capped score from
    /// HandleResults. For example, after a reset a first beat of 800 takes the rising branch with
    /// amplitude 0, so it scores 0.
    /// </summary>
    public double RunAlgorithmLive(double beat)
    {
        var RRinSeconds = beat;

        var currentHRscore = AnaliseNextBeat(RRinSeconds);
        
        var finalScore = HandleResults( currentHRscore);

        return finalScore;
    }

    /// <summary>
    /// Needs at least two intervals, because arrayOfRR[1] is read to pick the starting direction.
    /// </summary>
    public void RunAlgorithm(double[] arrayOfRR) {
        Reset();
        results = new List<double>();
        results.Clear();
        // Seeds the previous interval and both extremes with the first interval in milliseconds.
        // On the first loop pass that interval equals the previous one, so neither turning branch
        // fires, freq stays 0 and the score is 0.
        previousInterBeatInterval = arrayOfRR[0] * 1000;
        upperValue = arrayOfRR[0] * 1000;
        lowerValue = arrayOfRR[0] * 1000;

		if (arrayOfRR[1] > arrayOfRR[0]){
			risingHRV = true;
		} else {
			risingHRV = false;
		}

		// Loop through the RR intervals.
		for (int i = 0; i < arrayOfRR.Length; i++){
			
			// Converts seconds to milliseconds, the unit runningTotal and the division by 1000 in
			// AnaliseNextBeat expect.
			var RRinSeconds = arrayOfRR[i];
            RRinSeconds = RRinSeconds * 1000;

			var currentHRscore = AnaliseNextBeat(RRinSeconds);
            HandleResults(currentHRscore);
           
            // Index i matches because Reset emptied smoothedResults and each HandleResults call
            // appends exactly one entry.
            Debug.Log(smoothedResults[i]);

        }
    }

    /// <summary>
    /// Detects a turning point when the direction of change flips. At each turn it derives freq
    /// from the milliseconds accumulated since the last turn and takes amplitude as the span
    /// between the tracked extremes. The raw score is -ln(freq) times amplitude, and between turns
    /// the last freq and amplitude are reused.
    /// </summary>
    public double AnaliseNextBeat(double interBeatInterval)
    {
        // Handle the case of the HRV rising to a maximum.
        if (interBeatInterval < previousInterBeatInterval && risingHRV) {

            // Find the rising intervals frequncy, based on the time it might take the heart to return to another peak.
            risingHRV = false;
            // Treats the accumulated run as half a cycle. For example, 2500 ms gives a period of 5
            // s, so freq becomes 0.2.
            freq = (runningTotal / 1000) * 2;
            freq = 1 / freq;

            // The interval being handled is added back at the end of the method, so the new run
            // starts counting from this beat.
            runningTotal = 0;

            // And the amplitude of the oscilation.
            amplitude = upperValue - lowerValue;

            // Start recording the new rising peak.
            lowerValue = previousInterBeatInterval;
        }

        // Handle the case of the HRV descending to a minimum.
        if (interBeatInterval > previousInterBeatInterval && risingHRV == false) {

            // The interval before this one was a trough, so upperValue restarts there and then
            // climbs with the following rises.
            risingHRV = true;

            // Find the descending intervals frequncy, based on the time it might take the heart to return to another peak.
            freq = (runningTotal / 1000) * 2;
            // Same half-cycle rule as the falling branch: 1200 ms accumulated gives a period of
            // 2.4 s, so freq is about 0.417.
            freq = 1 / freq;

            // Reset the total.
            runningTotal = 0;

            // And the amplitude of the oscilation.
            amplitude = upperValue - lowerValue;

            // Start recording the new descending peak.
            upperValue = previousInterBeatInterval;
        }

        // If a new low has been recorded, begin recording that, to compare to the LowerValue to understand the next amplitude.
        if (interBeatInterval < lowerValue) {
            // Lets lowerValue follow a falling run down to its trough after being reset to the
            // peak.
            lowerValue = interBeatInterval;
        }

        // If a new high has been recorded, begin recording that, to compare to the LowerValue to understand the next amplitude.
        if (interBeatInterval > upperValue) {
            // Lets upperValue follow a rising run up to its peak after being reset to the trough.
            upperValue = interBeatInterval;
        }

        // Must run after the turn checks, which compare against the previous interval.
        previousInterBeatInterval = interBeatInterval;
        runningTotal += interBeatInterval;


        double currentHRscore = 0;

        // Before any turn has happened freq is still 0, so Math.Log returns negative infinity,
        // which the next check replaces with 0.
        currentHRscore = Math.Log(freq);

        if (double.IsNegativeInfinity(currentHRscore)) //LOG(0) = -infinity
        {
            currentHRscore = 0;
        }

        // A freq below 1 has a negative log, so the score comes out positive. For example, freq
        // 0.2 and amplitude 200 give about 1.609 × 200 ≈ 321.9, while a freq above 1 makes the
        // score negative.
        currentHRscore = currentHRscore * (-1) * amplitude;

        return currentHRscore;
    }

    /// <summary>
    /// Appends the raw score first, so the Smooth window includes it. The smoothed value is then
    /// scaled by amCoeff, and values below 250 are augmented before the cap. Only the upper bound
    /// is clamped, so negative results pass through.
    /// </summary>
    public double HandleResults(double tempval)
    {
        results.Add(tempval);

        double finalScore = 0;

        var smoothedscore = Smooth(tempval, results, smoothingCoeff);

        // The first result gives Smooth an empty window, so the average is NaN; replacing it with
        // 0 keeps it out of later averages.
        smoothedscore = double.IsNaN(smoothedscore) ? 0 : smoothedscore;

        smoothedResults.Add(smoothedscore);


        // The threshold is tested before dividing by amCoeff. For example, 100 / 1000 = 0.1 is
        // augmented to 0.175, while 600 becomes 0.6 without augmenting.
        if (smoothedscore < 250)
        {
            finalScore = AugmentScore(smoothedscore / amCoeff);
        }
        else
        {
            finalScore = smoothedscore / amCoeff;
        }

        // For example, a smoothed 1500 gives 1.5, which is held at 1.
        if (finalScore > 1)
        {
            finalScore = 1;
        }

        finalScore = double.IsNaN(finalScore) ? 0 : finalScore;

        normalisedResults.Add(finalScore);

        return finalScore;
    }


    /// <summary>
    /// Receives the raw score just appended by HandleResults and keeps it when it lies within mean
    /// ± mean/64 of the window. Otherwise it returns the window mean.
    /// </summary>
    public double Smooth(double interBeatInterval, List<double> results, int smoothingCoeff){

        // Index 0 is always left out of the window. With a count of 40 and a coefficient of 30,
        // entries 10 to 39 are averaged; with a count of 1 the window is empty.
        var start = Math.Max(results.Count - smoothingCoeff, 1);

        var arr = results.GetRange(start, results.Count - start).ToArray();

        var m = Average(arr);

        var d = m / 64;

        var high = m + d;

        var low = m - d;

        // For a mean of 640 the band is 630 to 650, so 645 is kept and 660 is replaced by 640.
        // With a negative mean, low is greater than high, so the mean is returned.
        var cond = low <= interBeatInterval && interBeatInterval <= high;

        if (cond){

            return interBeatInterval;

        }else{

            return m;

        }
    }

    /// <summary>
    /// Sums the buffer and divides by its length; an empty buffer gives 0/0, which is NaN for
    /// doubles.
    /// </summary>
    public double Average(double[] buffer){

		var coeff = buffer.Length;

        double result = 0;

        for (int i = 0; i < coeff; i++){

            result = result + buffer[i];

        }

        return result / coeff;
    }


    public double AugmentScore(double unaugmentedScore)
    {
        // Linear blend toward the anchor: with parachuteCoeff 0.75 and anchor 0.4, an input of 0.1
        // becomes 0.075 + 0.1 = 0.175, and an input equal to the anchor is returned unchanged.
        var augmentedScore =  (parachuteCoeff * unaugmentedScore) + (anchor * (1 - parachuteCoeff));

        return augmentedScore;
    }
}
