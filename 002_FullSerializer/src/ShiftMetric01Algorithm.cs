/*
 * Turns a stream of RR intervals, given in seconds, into a score between 0 and 1 for each beat.
 * Each beat runs through a chain: direction tracking measures the height and duration of the last
 * rising or falling swing, HrvScore combines them as -ln(freq) times amplitude, HandleResults
 * holds a high score through a sudden collapse, SmoothScore swaps outliers for a recent average,
 * and NormaliseScore scales the result and pulls low values toward anchor. RunAlgorithm resets,
 * processes a whole array and times the run, while StartLive resets and RunAlgorithmLive then
 * feeds one beat per call; both append to outputList.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

public class ShiftMetric01Algorithm
    {
        private double freq = 0.0f;
        private double amplitude = 0.0f;
        private double previousInterBeatInterval = 0.0f;
        private double upperValue = 0.0f;
        private double lowerValue = 0.0f;
        /// <summary>
        /// Milliseconds added up since the last change of direction; it starts at 1 rather than 0,
        /// which makes the first turn's freq 500.
        /// </summary>
        private double runningTotal = 1.0f;
        private bool risingHRV = false;
        private string direction = "none";
        private string distressDirection = "none";
        private double distressValue = 0.0f;
        /// <summary>
        /// Milliseconds taken by the last RunAlgorithm; live runs leave it at 0.
        /// </summary>
        private double chrono = 0.0d;

        private List<double> scoreResults = new List<double>();
        private List<double> smoothedResults = new List<double>();
        private List<double> normalisedResults = new List<double>();

        /// <summary>
        /// anchor and parachuteCoeff feed AugmentScore, and smoothingCoeff sets the width of the
        /// averaging window in SmoothScore.
        /// </summary>
        public double anchor = 0.5f;
        public double parachuteCoeff = 0.75f;
        public int smoothingCoeff = 20;
        public List<double> outputList = new List<double>();        

        public ShiftMetric01Algorithm()
        {
        }

        public void StartLive()
        {
            Reset();
        }
        
        public double RunAlgorithmLive(double beat)
        {
            double retVal = MetricAlgorithm(beat * 1000); // convert RR to ms
            outputList.Add(retVal);
            return retVal;
        }

        public void RunAlgorithm(double[] arrayOfRR)
        {
            Reset();
            System.Diagnostics.Stopwatch chronoWatch = new System.Diagnostics.Stopwatch();
            chronoWatch.Start();

            for (int i = 0; i < arrayOfRR.Length; i++)
            {
                double tempVal = MetricAlgorithm(arrayOfRR[i] * 1000);
                outputList.Add(tempVal);
            }
            chronoWatch.Stop();
            chrono = chronoWatch.ElapsedMilliseconds;
            chronoWatch.Reset();
        }

        public double GetChronoTime()
        {
            return chrono;
        }

        private double MetricAlgorithm(double beat)
        {
            AnaliseNextBeatDirection(beat);
            return HrvScore();
        }

        private void AnaliseNextBeatDirection(double interBeatInterval)
        {
            // A turn is recorded only when the direction flips. At the first drop after a rise,
            // upperValue holds the peak and lowerValue the earlier trough, so the amplitude taken
            // is the height of the swing that just ended, and lowerValue then restarts from the
            // peak and follows the intervals down.
            if (interBeatInterval < previousInterBeatInterval && risingHRV)
            {
                //we are falling!
                risingHRV = false;
                direction = "down";
                SetRegressionValues();
                lowerValue = previousInterBeatInterval;
            }
            // The very first positive interval always lands here because previousInterBeatInterval
            // starts at 0 and risingHRV at false.
            if (interBeatInterval > previousInterBeatInterval && !risingHRV)
            {
                //we are rising!
                risingHRV = true;
                direction = "up";
                SetRegressionValues();
                upperValue = previousInterBeatInterval;
            }

            if (interBeatInterval < lowerValue)
            {
                lowerValue = interBeatInterval;
            }
            if (interBeatInterval > upperValue)
            {
                upperValue = interBeatInterval;
            }

            previousInterBeatInterval = interBeatInterval;
            // Added after any reset in SetRegressionValues, so the interval that marks a turn
            // counts toward the next swing.
            runningTotal += interBeatInterval;
        }

        private void SetRegressionValues()
        {
            // The swing is treated as half a period: 4000 ms since the last turn gives 1 / (4 * 2)
            // = 0.125 Hz.
            freq = 1.0f / ((runningTotal / 1000.0f) * 2);
            runningTotal = 0.0f;
            amplitude = (upperValue - lowerValue);
        }

        private double HrvScore()
        {
            double output = Math.Log(freq);
            // A freq of 0 gives negative infinity, which is mapped to 0.
            if (double.IsNegativeInfinity(output))
            {
                output = 0;
            }
            else
            {
                // For a freq below 1 Hz the log is negative, so the score is positive: ln(0.125)
                // is about -2.08, and with an amplitude of 100 ms the score is about 208.
                output *= amplitude * -1.0f;
            }

            // While the direction that started a hold persists, the held value replaces the new
            // score; once the direction changes the hold is set to "off", which never equals "up"
            // or "down".
            if (distressDirection == direction)
            {
                output = distressValue;
            }
            else
            {
                distressDirection = "off";
            }

            return HandleResults(output);
        }

        private double HandleResults(double hrvScore)
        {
            /* When the score drops below 50 right after a score above 200,
             the previous score is held while the direction stays the same*/
            if (hrvScore < 50 && scoreResults.Count >= 1 && scoreResults[scoreResults.Count - 1] > 200)
            {
                // For example, if the previous score is 230 and the new one is 40, the new one is
                // stored and returned as 230 until the direction changes.
                distressDirection = direction;
                distressValue = scoreResults[scoreResults.Count - 1];
                hrvScore = distressValue;
            }

            scoreResults.Add(hrvScore);
            return SmoothScore(hrvScore);
        }

        private double SmoothScore(double hrvScore)
        {
            double retVal;
            // Index 0 is never averaged. On the first beat the range is empty, the average is NaN,
            // every comparison fails, and the result is then set to 0.
            int startIndex = Math.Max((scoreResults.Count - smoothingCoeff), 1);
            double[] tempBuffer = scoreResults.GetRange(startIndex, (scoreResults.Count - startIndex)).ToArray();
            double averageResult = Average(tempBuffer);                 

            //get an array containing the last x values, against which to check if the current value is an outlier
            // + - 1/64 of the average value
            double cushion = averageResult / 64;
            double upperLimit = averageResult + cushion;
            double lowerLimit = averageResult - cushion;

            bool withinLimits = lowerLimit <= hrvScore && hrvScore <= upperLimit;
            //if not outlier, pass value on, else, pass average
            if (withinLimits)
            {
                retVal = hrvScore;
            }
            else
            {
                retVal = averageResult;
            }
            retVal = !double.IsNaN(retVal) ? retVal : 0;

            smoothedResults.Add(retVal);
            return NormaliseScore(retVal);       
        }

        private double NormaliseScore(double smoothedScore)
        {
            double returnVal = 0;

            // Below 500 the score is scaled and then pulled toward anchor: 200 gives 0.75 * 0.2 +
            // 0.5 * 0.25 = 0.275, while 600 gives 0.6.
            if (smoothedScore < 500)
            {
                returnVal = AugmentScore(smoothedScore / 1000.0f);
            }else{
                returnVal = smoothedScore / 1000.0f;
            }
            
            // Only the upper bound is clamped; a strongly negative smoothed score yields a value
            // below 0.
            if (returnVal > 1)
            {
                returnVal = 1;
            }
            returnVal = !double.IsNaN(returnVal) ? returnVal : 0;
            
            normalisedResults.Add(returnVal);

            return returnVal;
        }

        private double Average(double[] buffer)
        {
            double average = 0;
            int length = buffer.Length; 
            for (int i = 0; i < length; i++)
            {
                average += buffer[i];
            }

            // An empty buffer gives 0 / 0, which is NaN.
            return average / length;
        }

        private double AugmentScore(double unaugmentedScore)
        {
            double newScore = (parachuteCoeff * unaugmentedScore) + (anchor * (1 - parachuteCoeff));

            return newScore;
        }

        private void Reset()
        {
            freq = 0.0f;
            amplitude = 0.0f;
            previousInterBeatInterval = 0.0f;
            upperValue = 0.0f;
            lowerValue = 0.0f;
            runningTotal = 1.0f;
            risingHRV = false;
            direction = "none";
            distressDirection = "none";
            distressValue = 0.0f;
            chrono = 0.0f;
            scoreResults.Clear();
            smoothedResults.Clear();
            normalisedResults.Clear();
            outputList.Clear();
        }
    }
