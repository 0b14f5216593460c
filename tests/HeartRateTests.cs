using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests {
    // The heart-rate sensor stand-in, streamed through HRVReader on the engine stand-in.
    public class HeartRateTests {
        /// <summary>
        /// Writes one interval per line to a uniquely named temp file so runs cannot collide. The
        /// variable is set here, so the caller must clear it and delete the file.
        /// </summary>
        static string WriteRRFile(int[] rr) {
            string file = Path.Combine(Path.GetTempPath(), "hrm-rr-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, rr.Select(v => v.ToString()));
            Environment.SetEnvironmentVariable("HRM_RR_FILE", file);
            return file;
        }

        [Fact]
        public void BeatsOfTheFileGetTheLiveAlgorithmsScoresThroughHRVReader() {
            Player.Reset();
            int[] rr = { 820, 870, 930, 960, 910, 850, 790, 760, 780, 840, 900, 950, 970, 920, 860, 800, 770, 790 };
            string file = WriteRRFile(rr);
            ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;
            HRAlgorithm.GetInstance().StartLive();
            var reader = new GameObject("HRVReader").AddComponent<HRVReader>();
            new GameObject("HeartRateBreathingCalculator").AddComponent<HeartRateBreathingCalculator>();
            var wrapper = new GameObject("PlayerHRV").AddComponent<HRVWrapper>();
            var intervals = new List<double>();
            var packets = new List<(float score, float rr, int pulse)>();
            HRVReader.AddRRDelegate(v => intervals.Add(v));
            // Samples the reader's current score, RR and pulse as each packet arrives, so packets
            // holds one snapshot per beat.
            HRVReader.AddOnDataReceivedDel(m => packets.Add((HRVReader.GetHRVScore(), HRVReader.GetRR(), HRVReader.GetPulseRate())));

            try {
                Player.Frame();
                reader.OnTapRefresh();
                Assert.True(Player.RunUntil(() => intervals.Count == rr.Length, 60f));
                Player.Frame();
            } finally {
                Environment.SetEnvironmentVariable("HRM_RR_FILE", null);
                File.Delete(file);
            }

            HRAlgorithm alg = HRAlgorithm.GetInstance();
            // The expected scores come from a second live run over the same beats, so StartLive is
            // called again before it.
            alg.StartLive();
            float[] expected = rr.Select(v => (float)alg.RunAlgorithmLive(v)).ToArray();
            Assert.Equal(rr.Select(v => (double)v), intervals);
            Assert.Equal(expected, packets.Select(p => p.score));
            Assert.Equal(rr.Select(v => (float)v), packets.Select(p => p.rr));
            // 60000 ms per minute divided by the last interval: 60000 / 790 ≈ 75.9, rounded to 76.
            Assert.Equal((int)Math.Round(60000.0 / rr.Last()), HRVReader.GetPulseRate());
            Assert.Equal(expected.Last(), wrapper.HRV);
            Assert.Equal((uint)rr.Last(), HeartRateBreathingCalculator.GetLastReading());
            // Last 790 between the mean of the two shortest (760, 770) and of the two longest (970, 960).
            Assert.Equal(1f - (790f - 765f) / (965f - 765f), HeartRateBreathingCalculator.GetCurrFrac());
        }

        [Fact]
        public void EndOfTheFileLosesTheLinkAndReachesOnDisconnected() {
            Player.Reset();
            int[] rr = { 800, 850, 900, 850 };
            string file = WriteRRFile(rr);
            var reader = new GameObject("HRVReader").AddComponent<HRVReader>();
            int beats = 0;
            HRVReader.AddRRDelegate(v => beats++);
            string status = null;
            int beatsAtDisconnect = -1;

            try {
                Player.Frame();
                reader.OnTapRefresh();
                // The handler is set after the tap. It records the status and the beat count at
                // the moment of disconnect, so the asserts see that moment rather than later
                // frames.
                HRVReader.onDisconnected = () => { status = reader.GetStatusStr(); beatsAtDisconnect = beats; };
                Assert.True(Player.RunUntil(() => status != null, 60f));
            } finally {
                HRVReader.onDisconnected = null;
                Environment.SetEnvironmentVariable("HRM_RR_FILE", null);
                File.Delete(file);
            }

            // Every beat in the file was delivered before the link was lost.
            Assert.Equal(rr.Length, beatsAtDisconnect);
            Assert.Contains("reason: " + disconnectReason.LINK_LOSS, status);
            Assert.Equal(HRVReader.MenuState.START, HRVReader.GetState());
        }

        [Fact]
        public void SensorWhoseFileCantBeReadIsNotFoundAndTheScanTimesOutAndStartsAgain() {
            Player.Reset();
            // A freshly named path that was never written, so no earlier file can match it.
            Environment.SetEnvironmentVariable("HRM_RR_FILE", Path.Combine(Path.GetTempPath(), "hrm-rr-missing-" + Guid.NewGuid().ToString("N") + ".txt"));
            var reader = new GameObject("HRVReader").AddComponent<HRVReader>();
            var statuses = new List<string>();

            try {
                Player.Frame();
                reader.OnTapRefresh();
                Assert.True(Player.RunUntil(() => {
                    // A status is recorded only when it changes. The loop stops as the second
                    // search begins.
                    if (statuses.LastOrDefault() != reader.GetStatusStr()) statuses.Add(reader.GetStatusStr());
                    return statuses.Count(x => x.StartsWith("searching")) == 2;
                }, 100f));
            } finally {
                Environment.SetEnvironmentVariable("HRM_RR_FILE", null);
            }

            // Nothing found for the 90 s of the scan; it times out, the sensor is dropped and a new scan starts.
            Assert.True(Time.time >= 90f);
            // The list is cut to start at the first search and the checking states are dropped,
            // leaving search, disconnect, search.
            Assert.Equal(new[] { "searching for Devices...", "Disconnected", "searching for Devices..." }, statuses.SkipWhile(x => !x.StartsWith("searching")).Where(x => !x.StartsWith("checking")));
            Assert.Equal(HRVReader.MenuState.SCANNING, HRVReader.GetState());
        }
    }
}
