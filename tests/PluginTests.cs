using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TouchScript.Gestures;
using UnityEngine;
using Xunit;

namespace Tests {
    // The game's code on the plug-in stand-ins (TouchScript input, the FFT behind LR32).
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
        public void TestAlgorithmsOfflineScoresHRDataWithLR32ThroughTheFFT() {
            Player.Reset();
            var metrics = new GameObject("metrics").AddComponent<MetricsInput>();
            Player.Frame(); // Start makes the algorithms and the data

            metrics.TestAlgorithmsOffline();

            var results = (List<double>)Private(Private(metrics, "testRunLR32"), "metricResults");
            double[] rr = new HRData().MatLab1uxx1;
            Assert.Equal(rr.Length, results.Count);
            Assert.All(results.Take(32), r => Assert.Equal(0.0, r)); // fewer than 33 intervals: no score
            Assert.Equal(ExpectedLR32(rr.Skip(1).Take(32).ToArray()), results[32], 5);
            Assert.Equal(ExpectedLR32(rr.Skip(rr.Length - 32).ToArray()), results[rr.Length - 1], 5);
        }

        // |intercept| / 60 (held to 0..1) of the least-squares line through the amplitudes 2|X[k]|, k = 1..16,
        // of the window's plain DFT (the intercept is the same whatever the frequency step).
        static double ExpectedLR32(double[] x) {
            double[] amp = Enumerable.Range(1, 16).Select(k => 2 * Math.Sqrt(
                Math.Pow(x.Select((v, n) => v * Math.Cos(2 * Math.PI * k * n / 32)).Sum(), 2) +
                Math.Pow(x.Select((v, n) => v * Math.Sin(2 * Math.PI * k * n / 32)).Sum(), 2))).ToArray();
            double slope = amp.Select((a, i) => (i - 7.5) * (a - amp.Average())).Sum() / Enumerable.Range(0, 16).Sum(i => (i - 7.5) * (i - 7.5));
            return Math.Min(Math.Abs(amp.Average() - slope * 8.5), 60) / 60;
        }

        static object Private(object o, string field) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }
}
