/*
 * Turns a stream of RR values into a score between 0 and 1 by fitting a straight line to the
 * spectrum of the newest 32 values. RunAlgorithm calls Reset, then feeds a whole array through
 * RunAlgorithmLive and records the elapsed milliseconds. RunAlgorithmLive appends one value; once
 * 33 are held, PopulateWindow, the Fourier transform, AmplitudesOfFFT and SimpleRegression.Fit
 * give a raw figure, and NormaliseResult scales it. rrData, metricResults and frequencyAxis are
 * shared between calls and are cleared or rebuilt by Reset.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Exocortex.DSP;
using UnityEngine;

public class LR32Algorithm {

    private double[] frequencyAxis;
    private List<double> rrData = new List<double>();
    private List<double> metricResults = new List<double>();

    private double chrono;

    public int sampleRate = 1;
    public int windowSize = 32;

    public LR32Algorithm(){
        frequencyAxis = FrequencyScale(windowSize, sampleRate);
	}

    public void StartLive(){
		Reset();
    }

    public void RunAlgorithm(double[] rrDataSet){
		Reset();
		Stopwatch timer = new Stopwatch();
        timer.Start();
        for(int i = 0; i < rrDataSet.Length; i++){
			RunAlgorithmLive(rrDataSet[i]);
        }
        timer.Stop();
        chrono = timer.ElapsedMilliseconds;
        timer.Reset();
    }

    public double RunAlgorithmLive(double rrDataPoint){
		rrData.Add(rrDataPoint);

		// The first 32 calls return 0.0. From the 33rd call on, the score comes from the newest 32
		// values, so metricResults gains exactly one entry per input.
		if(rrData.Count >= 33){ 
			double tempResult = CalculateMetric();
			tempResult = NormaliseResult(tempResult);
			metricResults.Add(tempResult);
		}else{
			metricResults.Add(0.0);
		}

        return metricResults[metricResults.Count - 1];
    }

    public double GetChronoTime(){
        return chrono;
    }

    private double CalculateMetric(){
		double result = 0.0;

        ComplexF[] FFT = PopulateWindow(rrData);

        // The transform runs on the window array itself, and AmplitudesOfFFT then reads that same
        // array.
        Fourier.FFT(FFT, 32, FourierDirection.Forward);

        double[] amplitudesOfFFT = AmplitudesOfFFT(FFT);

        // Fit returns (intercept, slope) with frequency on x and amplitude on y. The score uses
        // Item1, the intercept.
        Tuple<double, double> fit2 = SimpleRegression.Fit(frequencyAxis, amplitudesOfFFT);

		result = fit2.Item1;

		return result;
	}

    private double[] FrequencyScale(int length, double sampleRate){
        double[] DF = new double[length];
        double value = 0;
        // With length 32 and sampleRate 1, N is 0.03125 and M is 17. DF then holds 0 to 0.5
        // followed by -0.46875 to -0.03125, and the returned DF[1..16] holds the 16 positive
        // frequencies from 0.03125 to 0.5.
        double N = sampleRate / length; 
        int i;
        int M = (length >> 1) + 1;

        for (i = 0; i < M; i++){
            DF[i] = value;
            value += N;
        }

        value = -N * (M - 2);
        for (i = M; i < length; i++){
            DF[i] = value;
            value += N;
        }

        double[] _DF = new double[length/2];

        for(int j = 1; j <= (length / 2); j++){
            _DF[j-1] = DF[j];
        }
        return _DF;
    }

    private ComplexF[] PopulateWindow(List<double> rrData){
		// Starting 32 places before the end makes the window the newest 32 values, so the caller
		// must hold at least 32.
		int startPosition = rrData.Count - 32;
        ComplexF[] FFT = new ComplexF[32];
        for (int j = 0; startPosition < rrData.Count && j < FFT.Length; startPosition++, j++)
        {
            float re = (float) rrData[startPosition];
            float im = 0.0f;
            FFT[j] = new ComplexF(re, im);
        }
        return FFT;
    }

    private double[] AmplitudesOfFFT ( ComplexF[] FFT){
        double[] amplitudesOfFFT = new double[FFT.Length / 2];

        int q = 0;
        for(int i = 1; i <= (FFT.Length / 2); i++){
            // Bins 1 to 16 skip the zero-frequency bin, and each amplitude is twice the magnitude.
            // Index q lines up with frequencyAxis, which also has 16 entries only while windowSize
            // stays 32.
            amplitudesOfFFT[q] = 2 * Mathf.Sqrt(Mathf.Pow(FFT[i].Re, 2) + Mathf.Pow(FFT[i].Im, 2));
            q++;
        }

        return amplitudesOfFFT;
    }

    private double NormaliseResult(double tempResult){
        // For example, a raw -30 becomes 30 and then 0.5, while any magnitude over 60 is clamped
        // and gives 1.
        double normalisedResult = Mathf.Abs((float)tempResult);

        if(normalisedResult < 0){ normalisedResult = 0; }
        if(normalisedResult > 60){ normalisedResult = 60; }
        normalisedResult /= 60;

		return normalisedResult;
	}

    private void Reset(){
        rrData.Clear();
        metricResults.Clear();
        // The axis is rebuilt here so that changes to the public windowSize or sampleRate made
        // since construction take effect.
        frequencyAxis = FrequencyScale(windowSize, sampleRate);
    }
}//End of Class

public static class SimpleRegression {
    public static Tuple<double,double> Fit(double[] x, double[] y) {
        double sx = 0, sy = 0;
        for (int i = 0; i < x.Length; i++) {
            sx += x[i];
            sy += y[i];
        }
        sx /= x.Length;
        sy /= y.Length;
        double customSum = 0, sSquared = 0;
        for (int i = 0; i < x.Length; i++) {
            var x1 = x[i] - sx;
            customSum += x1 * (y[i] - sy);
            sSquared += x1 * x1;
        }
        // If every x is equal, sSquared is zero and the slope becomes infinite or NaN. x and y
        // must be the same length.
        double m = customSum / sSquared;
        return Tuple.New(sy - m * sx, m);
    }
}
