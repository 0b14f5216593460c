using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Same swing analysis as HRAlgorithm. It also holds a high score through a sudden collapse, and it
/// lifts values below 500 instead of 250.
/// </summary>
public class JoHRAlgorithm
{

    protected static JoHRAlgorithm _instance;

    public JoHRAlgorithm()
    {

    }

    public static JoHRAlgorithm GetInstance()
    {
        if (_instance == null)
        {
            _instance = new JoHRAlgorithm();
        }

        return _instance;
    }

    public static void SetAnchor(double val)
    {
        GetInstance().anchor = val;
    }

    public static double GetAnchor()
    {
        return GetInstance().anchor;
    }

    public static void SetParachuteCoeff(double val)
    {
        GetInstance().parachuteCoeff = val;
    }

    public static double GetParachuteCoeff()
    {
        return GetInstance().parachuteCoeff;
    }

    public static void SetAMCoeff(int val)
    {
        GetInstance().amCoeff = val;
    }

    public static int GetAMCoeff()
    {
        return GetInstance().amCoeff;
    }

    public static void SetSmoothingCoeff(int val)
    {
        GetInstance().smoothingCoeff = val;
    }

    public static int GetSmoothingCoeff()
    {
        return GetInstance().smoothingCoeff;
    }

    private double freq;
    private double amplitude;
    private double previousInterBeatInterval;
    private double upperValue;
    private double lowerValue;
    private bool risingHRV;
    private double distressValue;
    private double chrono;
    /// <summary>
    /// These are public fields, so they can be set directly as well as through the static setters
    /// on the shared instance.
    /// </summary>
    public double anchor = 0.5;
    public double parachuteCoeff = 0.75;
    public int smoothingCoeff = 20;
    private double runningTotal = 1;
    private string direction = "none";
    private string distressDirection = "none";

    private List<double> scoreResults = new List<double>();
    private List<double> smoothedResults = new List<double>();
    private List<double> normalisedResults = new List<double>();
    private int amCoeff = 1000;
    public List<double> outputList = new List<double>();

    /// <summary>
    /// Milliseconds taken by the last RunAlgorithm. It is 0 after Reset.
    /// </summary>
    public double GetChronoTime()
    {
        return chrono;
    }

    public void StartLive()
    {
        Reset();
    }

    /// <summary>
    /// Multiplies by 1000, so callers pass seconds, unlike HRAlgorithm.RunAlgorithmLive. Call
    /// StartLive before a new session.
    /// </summary>
    public double RunAlgorithmLive(double beat)
    {
        double d = MetricAlgorithm(beat * 1000);
        outputList.Add(d);
        return d;
    }

    public void RunAlgorithm(double[] arrayOfRR)
    {
        // Clears outputList, so afterwards it holds one score per interval of this array only.
        // previousInterBeatInterval starts at 0, so a positive first beat counts as a rise.
        Reset();
        Stopwatch sw = new Stopwatch();
        sw.Start();

        for (int i = 0; i < arrayOfRR.Length; i++)
        {
            double beat = arrayOfRR[i] * 1000;

            double d = MetricAlgorithm(beat);

            outputList.Add(d);
        }

        sw.Stop();
        chrono = sw.ElapsedMilliseconds;
        sw.Reset();
    }


    private double MetricAlgorithm(double beat)
    {
        AnaliseNextBeatDirection(beat);
        return HrvScore();
    }

    //We determine the direction of change in the metric (BPM) and record it
    private void AnaliseNextBeatDirection(double interBeatInterval)
    {
        //determine whether the HRV is rising or falling
        //and set values to save regression points
        if (interBeatInterval < previousInterBeatInterval && risingHRV)
        {
            risingHRV = false;
            direction = "down";
            // Called before lowerValue is reset, so amplitude covers the swing just finished.
            SetRegressionValues();
            lowerValue = previousInterBeatInterval;
        }
        if (interBeatInterval > previousInterBeatInterval && !risingHRV)
        {
            risingHRV = true;
            direction = "up";
            SetRegressionValues();
            upperValue = previousInterBeatInterval;
        }

        //Set global highs and lows
        //For determination of amplitude
        if (interBeatInterval < lowerValue)
        {
            lowerValue = interBeatInterval;
        }
        if (interBeatInterval > upperValue)
        {
            upperValue = interBeatInterval;
        }

        //Used to calculate rising / falling and set regression points
        previousInterBeatInterval = interBeatInterval;

        //Used to calculate the moving average of the metric
        runningTotal = runningTotal + interBeatInterval;
    }

    //sets the frequency and amplitude for the current cycle of HRV
    private void SetRegressionValues()
    {
        // Converts the half-cycle total in milliseconds to cycles per second: 2500 ms gives 0.2.
        freq = runningTotal / 1000 * 2;
        freq = 1 / freq;
        runningTotal = 0;
        amplitude = upperValue - lowerValue;
    }

    //This next method calculates the score for the given beat*1000. 
    private double HrvScore()
    {


        //This is the formula for JoHRV (HRV-Breathing Score)
        double temp = System.Math.Log(freq);

        // Before the first turn freq is 0, so the score is 0.
        if (double.IsNegativeInfinity(temp))
        {
            temp = 0;
        }
        else
        {
            temp = temp * amplitude * -1;
        }

        //If a high score has just collapsed, the last high score is kept
        //We continue to propagate it while the breathing continues in the same direction.
        //This allows for a very quick recovery if there's been a brief moment of stress / breathing.
        if (distressDirection == direction)
        {
            // direction changes only at turns, so the held value lasts until the next turn.
            temp = distressValue;
        }
        else
        {
            // "off" never equals "up" or "down", so the hold stays ended until HandleResults
            // starts another.
            distressDirection = "off";
        }

        return HandleResults(temp);
    }

    //raw score
    private double HandleResults(double hrvScore)
    {
        // A drop below 50 straight after a score above 200 keeps the previous score and starts a
        // hold for the current direction. For example, 320 then 30 gives 320.
        if (hrvScore < 50 && scoreResults.Count >= 1 && scoreResults[scoreResults.Count - 1] > 200)
        {
            distressDirection = direction;
            distressValue = scoreResults[scoreResults.Count - 1];
            hrvScore = distressValue;
        }
        scoreResults.Add(hrvScore);

        return SmoothScore(hrvScore);
    }

    //Check to see if the score lies within the bounds of the moving average.
    //If so we save the score to the array
    //If not we save the moving average (mean) to the array
    //this makes our data very smooth
    private double SmoothScore(double hrvScore)
    {
        double temp = 0d;
        // The window excludes the first score and holds at most smoothingCoeff values. On the
        // first beat it is empty, and the NaN average becomes 0.
        int min = System.Math.Max(scoreResults.Count - smoothingCoeff, 1);
        double[] array = scoreResults.GetRange(min, scoreResults.Count - min).ToArray();

        double average = Average(array);

        double range = average / 64;
        double higherBracket = average + range;
        double lowerBracket = average - range;

        bool isWithinBracket = (lowerBracket <= hrvScore && hrvScore <= higherBracket);


        if (isWithinBracket)
        {
            temp = hrvScore;
        }
        else
        {
            temp = average;

        }

        temp = double.IsNaN(temp) ? 0 : temp;
        smoothedResults.Add(temp);

        return NormaliseScore(temp);//normalisation
    }

    //Augment the "low" regions of the metric to account for response lag at higher heart rates.
    //We don't want really low values post transform  because this has been brought about by lag in the system
    //We want low numbers for "non breathing" states though. This is achieved through "room temparture" (anchor) and parachute coefficients
    private double NormaliseScore(double smoothedScore)
    {
        double augmentedScore = 0d;
        // With the defaults, AugmentScore(0.5) = 0.5, so the lift meets the unlifted branch at 500
        // without a jump. 0.2 becomes 0.275.
        if (smoothedScore < 500)
        {
            augmentedScore = AugmentScore(smoothedScore / amCoeff);
        }
        else
        {
            augmentedScore = smoothedScore / amCoeff;
        }

        if (augmentedScore > 1)
        {
            augmentedScore = 1;
        }

        augmentedScore = System.Double.IsNaN(augmentedScore) ? 0 : augmentedScore;

        normalisedResults.Add(augmentedScore);

        return augmentedScore;
    }

    //simple average
    private double Average(double[] buffer)
    {
        double totalValue = 0d;
        int count = buffer.Length;

        for (int i = 0; i < count; i++)
        {
            totalValue += buffer[i];
        }

        return totalValue / count;
    }

    private double AugmentScore(double unaugmentedScore)
    {
        double augmentedScore = (parachuteCoeff * unaugmentedScore) + (anchor * (1 - parachuteCoeff));
        return augmentedScore;
    }

    /// <summary>
    /// Private. StartLive and RunAlgorithm are the public ways to reset.
    /// </summary>
    private void Reset()
    {
        freq = 0;
        amplitude = 0;
        previousInterBeatInterval = 0;
        upperValue = 0;
        lowerValue = 0;
        runningTotal = 1;
        risingHRV = false;
        direction = "none";
        distressDirection = "none";
        distressValue = 0;
        chrono = 0;
        scoreResults.Clear();
        smoothedResults.Clear();
        normalisedResults.Clear();
        outputList.Clear();
    }
}
