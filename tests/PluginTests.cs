using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TouchScript.Gestures;
using UnityEngine;
using Xunit;

namespace Tests {
    // Issue 6: the game's code on the plug-in stand-ins (TouchScript input, the FFT behind LR32).
    public class PluginTests {
        [Fact]
        public void TapOnATouchscriptButtonRunsItsHandlersOnce() {
            Player.Reset();
            var go = new GameObject("button");
            var tap = go.AddComponent<TapGesture>();
            var button = go.AddComponent<TouchscriptButton>();
            int taps = 0;
            string param = null;
            button.AddOnTap(() => taps++);
            button.AddOnTap(s => param = s);
            button.onTapStrParam = "play";
            Player.Frame(); // Start hooks the button to its TapGesture

            tap.Tap(new Vector2(10f, 20f));

            Assert.Equal(1, taps); // the tap's Possible/Recognized/Idle changes are ignored, Ended runs it
            Assert.Equal("play", param);
        }

        [Fact]
        public void TestAlgorithmsOfflineRunsLR32OnHRData() {
            Player.Reset();
            var metrics = new GameObject("metrics").AddComponent<MetricsInput>();
            Player.Frame(); // Start makes the algorithms and the data

            metrics.TestAlgorithmsOffline();

            var lr32 = (LR32Algorithm)Private(metrics, "testRunLR32");
            var results = (List<double>)Private(lr32, "metricResults");
            Assert.Equal(new HRData().MatLab1uxx1.Length, results.Count);
            Assert.All(results.Take(32), r => Assert.Equal(0.0, r));
            // Its frequency axis is all zeros (1 / 32 in integer maths), so the line fit over the FFT has no slope: NaN.
            Assert.All(results.Skip(32), r => Assert.True(double.IsNaN(r)));
        }

        [Fact]
        public void LR32ScoreIsTheInterceptOfALineFittedToTheWindowsSpectrum() {
            double[] rr = new HRData().MatLab1uxx1.Take(33).ToArray();
            var lr32 = new LR32Algorithm { sampleRate = 32 }; // frequency axis 1..16
            lr32.StartLive();

            double score = 0;
            foreach (double v in rr) score = lr32.RunAlgorithmLive(v);

            // Amplitudes 2|X[k]|, k = 1..16, of the newest 32 intervals by a plain DFT; least squares on k.
            double[] x = rr.Skip(1).ToArray();
            double[] amp = Enumerable.Range(1, 16).Select(k => 2 * Math.Sqrt(
                Math.Pow(x.Select((v, n) => v * Math.Cos(2 * Math.PI * k * n / 32)).Sum(), 2) +
                Math.Pow(x.Select((v, n) => v * Math.Sin(2 * Math.PI * k * n / 32)).Sum(), 2))).ToArray();
            double slope = Enumerable.Range(1, 16).Select((k, i) => (k - 8.5) * (amp[i] - amp.Average())).Sum()
                / Enumerable.Range(1, 16).Select(k => (k - 8.5) * (k - 8.5)).Sum();
            double intercept = amp.Average() - slope * 8.5;
            Assert.Equal(Math.Min(Math.Abs(intercept), 60) / 60, score, 5);
        }

        static object Private(object o, string field) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }
}
