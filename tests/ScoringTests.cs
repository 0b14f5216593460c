using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests {
    // Scoring heartbeat intervals (HRAlgorithm live and batch, HRVSettings tuning, JoHRAlgorithm,
    // OldHRAlgorithm). ShiftMetric01/LR32 are in PluginTests, HRVReader's live path in HeartRateTests.
    public class ScoringTests {
        // 800 1000 900 700 800 790 ms: a rise-turn on the first beat (freq 500, amplitude 0), a fall
        // seen at 900 (half-cycle 1800 ms, amplitude 1000 - 0), a rise seen at 800 (1600 ms, 1000 - 700),
        // a fall seen at 790 (800 ms, 800 - 700).
        static readonly double[] Beats = { 800, 1000, 900, 700, 800, 790 };
        static readonly double R2 = Math.Log(3.6) * 1000, R4 = Math.Log(3.2) * 300, R5 = Math.Log(1.6) * 100;

        // Batch (seconds) and live (milliseconds) share the analysis: on the game's sample recording the
        // raw metric differs only on the first swing, where the batch run is seeded from the first
        // interval and the live one from zero; the 30-beat smoothed scores agree once that swing has
        // left the window (beats 5..12 differ, so from beat 42 on).
        [Fact]
        public void LiveAndBatchScoreTheRecordingAlikeOnceTheFirstSwingLeavesTheWindow() {
            Player.Reset();
            var batch = new HRAlgorithm();
            double[] rr = batch.veryGoodRR;
            batch.RunAlgorithm(rr);
            var live = new HRAlgorithm();
            live.StartLive();
            var liveScores = new List<double>();
            var liveRaw = new List<double>();
            foreach (double s in rr) { liveScores.Add(live.RunAlgorithmLive(s * 1000)); liveRaw.Add(live.lastRawMetric); }

            var batchRaw = Private<List<double>>(batch, "results");
            var batchScores = Private<List<double>>(batch, "normalisedResults");
            int[] differ = Enumerable.Range(0, rr.Length).Where(i => batchRaw[i] != liveRaw[i]).ToArray();
            Assert.Equal(Enumerable.Range(5, 8), differ);
            Assert.Equal(batchScores.Skip(42), liveScores.Skip(42));
            Assert.NotEqual(batchScores[41], liveScores[41]);
            Assert.All(liveScores, s => Assert.InRange(s, 0.1, 1.0)); // lifted from the anchor, capped at 1
        }

        // HRAlgorithm's rules on raw metrics: the first result smooths to 0 and is lifted to the
        // anchor (0.4 * 0.25 = 0.1); a value within 1/64 of the window mean is kept, one outside it is
        // replaced by the mean; below 250 the score is blended toward the anchor (0.75 s + 0.1); above
        // amCoeff it is capped at 1, while a negative score is not held at 0.
        [Fact]
        public void RawMetricsAreSmoothedToTheWindowMeanLiftedBelow250AndCapped() {
            Player.Reset();
            var alg = new HRAlgorithm();
            double[] raw = { 0, 640, 645, 700, 100, 5000 };
            double[] got = raw.Select(alg.HandleResults).ToArray();

            Assert.Equal(0.1, got[0], 12);
            Assert.Equal(0.64, got[1], 12);                      // window [640]
            Assert.Equal(0.645, got[2], 12);                     // 645 within 642.5 +- 10.04
            Assert.Equal((640 + 645 + 700) / 3.0 / 1000, got[3], 12); // 700 is an outlier: the mean
            double mean4 = (640 + 645 + 700 + 100) / 4.0;        // 521.25: 100 replaced, not lifted
            Assert.Equal(mean4 / 1000, got[4], 12);
            Assert.Equal(1.0, got[5]);                           // mean 1417 -> 1.417, capped
            var neg = new HRAlgorithm();
            neg.HandleResults(0);
            neg.HandleResults(-400);
            Assert.Equal(0.75 * (-500.0 / 1000) + 0.1, neg.HandleResults(-600), 12); // mean -500: -0.275
        }

        // The tuning screen sets the shared instance the heart-rate reader scores with: anchor 0.3 and
        // parachute 0.5 lift a zero metric to 0.15, amCoeff 2000 halves the scores, and a smoothing
        // window of 2 drops the first swing's zero from beat 3 on.
        [Fact]
        public void HRVSettingsTuningChangesTheLiveScoresAsItsCoefficientsSay() {
            Player.Reset();
            var go = new GameObject("HRVSettings");
            go.SetActive(false);
            var settings = go.AddComponent<HRVSettings>();
            Player.FillPlaceholders(settings);
            go.SetActive(true);
            Player.Frame();
            Assert.True(GlobalConsts.gamePause);
            Assert.Equal("0.4", settings.anchor.text);
            Assert.Equal("30", settings.smoothingCoef.text);
            try {
                settings.OnAnchorChange("0.3");
                settings.OnParachuteCoeffChange("0.5");
                settings.OnAMCoeffChange("2000");
                settings.OnSmoothingCoeff("2");
                settings.OnStartBtn();

                HRAlgorithm alg = HRAlgorithm.GetInstance();
                alg.StartLive();
                double[] got = Beats.Take(5).Select(alg.RunAlgorithmLive).ToArray();
                double[] want = { 0.15, 0.15, R2 / 2 / 2000, R2 / 2000, (R2 + R4) / 2 / 2000 };
                Assert.Equal(want, got, new Tol());
                Assert.False(GlobalConsts.gamePause);
                Assert.False(go.activeSelf);
                // A fresh instance keeps the defaults: 2 * R2 / 3 over 1000 at beat 3.
                var plain = new HRAlgorithm();
                Assert.Equal(2 * R2 / 3 / 1000, Beats.Take(4).Select(plain.RunAlgorithmLive).ToArray()[3], 9);
            } finally {
                HRAlgorithm.SetAnchor(0.4); HRAlgorithm.SetParachuteCoeff(0.75);
                HRAlgorithm.SetAMCoeff(1000); HRAlgorithm.SetSmoothingCoeff(30);
                GlobalConsts.gamePause = false;
            }
        }

        // OldHRAlgorithm, live in milliseconds: window means of the raw metrics, lifted to 0.1 while 0.
        [Fact]
        public void OldHRAlgorithmScoresTheSwingsOfAShortList() {
            Player.Reset();
            var alg = new OldHRAlgorithm();
            alg.StartLive();
            double[] got = Beats.Select(alg.RunAlgorithmLive).ToArray();
            double[] want = { 0.1, 0.1, R2 / 2 / 1000, 2 * R2 / 3 / 1000, (2 * R2 + R4) / 4 / 1000, (2 * R2 + R4 + R5) / 5 / 1000 };
            Assert.Equal(want, got, new Tol());
        }

        // JoHRAlgorithm, in seconds: the collapse to 47 (< 50) right after 349 (> 200) keeps 349 and holds
        // it while the intervals keep falling (780), so its window mean differs from the old algorithm's.
        // Its batch run starts from the same zero state, so it gives the live scores exactly.
        [Fact]
        public void JoHRAlgorithmHoldsAHighScoreThroughACollapseAndBatchMatchesLive() {
            Player.Reset();
            double[] seconds = Beats.Concat(new[] { 780.0 }).Select(v => v / 1000).ToArray();
            var alg = new JoHRAlgorithm();
            alg.StartLive();
            double[] got = seconds.Select(alg.RunAlgorithmLive).ToArray();
            double[] want = { 0.125, 0.125, R2 / 2 / 1000, 2 * R2 / 3 / 1000, (2 * R2 + R4) / 4 / 1000,
                (2 * R2 + 2 * R4) / 5 / 1000, (2 * R2 + 3 * R4) / 6 / 1000 };
            Assert.True(R5 < 50 && R4 > 200);
            Assert.Equal(want, got, new Tol());

            var batch = new JoHRAlgorithm();
            batch.RunAlgorithm(seconds);
            Assert.Equal(got, batch.outputList);
        }

        // Batch runs take seconds and analyse milliseconds, so the first interval seeds the swing as
        // 800 ms: the fall seen at 0.9 s has the amplitude 1000 - 800 over 1801 ms (runningTotal from 1).
        [Fact]
        public void BatchRunsSeedTheFirstSwingInMilliseconds() {
            Player.Reset();
            double[] seconds = { 0.8, 1.0, 0.9 };
            var alg = new HRAlgorithm();
            alg.RunAlgorithm(seconds);
            var old = new OldHRAlgorithm();
            old.RunAlgorithm(seconds);
            double want = Math.Log(3.602) * 200;
            Assert.Equal(want, Private<List<double>>(alg, "results")[2], 9);
            Assert.Equal(want, Private<List<double>>(old, "results")[2], 9);
        }

        class Tol : IEqualityComparer<double> {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-9;
            public int GetHashCode(double d) => 0;
        }

        internal static T Private<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }
}
