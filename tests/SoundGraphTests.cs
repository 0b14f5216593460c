using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
    // Sound by id and the breath sounds (SoundManager), and the heartbeat graph's points
    // (HeartbeatGraph). SceneLoader is in EngineTests.
    public class SoundGraphTests {
        static SoundObject Sound(string id, float volume) {
            var so = ScriptableObject.CreateInstance<SoundObject>();
            so.id = id; so.audioClip = new AudioClip { name = id }; so.volume = volume;
            return so;
        }

        // A sound played by id on the main source resolves the preloaded clip and its volume; an id
        // that is neither preloaded nor in Resources/SoundAssets plays nothing. The gem inhale fades in
        // over 0.1 s and the stop fades out over 1 s before the source stops.
        [Fact]
        public void SoundByIdResolvesItsClipAndBreathSoundsFade() {
            Player.Reset();
            var go = new GameObject("SoundManager");
            go.SetActive(false);
            var sm = go.AddComponent<SoundManager>();
            sm.mainAudioSource = go.AddComponent<AudioSource>();
            sm.inhaleExhaleSource = new GameObject("breath").AddComponent<AudioSource>();
            SoundObject tap = Sound("ui_tap", 0.6f), inhale = Sound("gem_in", 0.8f);
            sm.preloadSounds = new[] { tap };
            sm.gemBreathSounds = new[] { new SoundManager.GemBreathSounds { inhale = inhale, exhale = Sound("gem_out", 1f) } };
            go.SetActive(true);
            Player.Frame();

            SoundManager.PlayAudio("ui_tap", true);
            AudioSource main = sm.mainAudioSource;
            Assert.Same(tap.audioClip, main.clip);
            Assert.Equal(0.6f, main.volume);
            Assert.True(main.isPlaying);
            SoundManager.PlayAudio("no_such_sound", true);
            Assert.Same(tap.audioClip, main.clip);

            SoundManager.PlayInhale(0);
            AudioSource breath = sm.inhaleExhaleSource;
            Assert.Same(inhale.audioClip, breath.clip);
            Assert.Equal(0f, breath.volume);
            Player.Frame(0.05f);
            Assert.Equal(0.4f, breath.volume, 4);
            Player.Frame(0.05f);
            Assert.Equal(0.8f, breath.volume, 4);
            SoundManager.StopInhale();
            Player.Frame(0.5f);
            Assert.Equal(0.4f, breath.volume, 4);
            Assert.True(breath.isPlaying);
            Player.Frame(0.5f);
            Assert.Equal(0f, breath.volume);
            Assert.False(breath.isPlaying);
        }

        // An id the game names loads from Resources/SoundAssets with a blank clip, which the main
        // source takes at the data's volume and plays.
        [Fact]
        public void SoundByIdLoadsItsPlaceholderFromResources() {
            Player.Reset();
            var go = new GameObject("SoundManager");
            go.SetActive(false);
            var sm = go.AddComponent<SoundManager>();
            sm.mainAudioSource = go.AddComponent<AudioSource>();
            go.SetActive(true);
            Player.Frame();

            SoundManager.PlayAudio("CoTS_AddCardtoDeck", true);
            Assert.Equal("CoTS_AddCardtoDeck", sm.mainAudioSource.clip.name);
            Assert.Equal(1f, sm.mainAudioSource.volume);
            Assert.True(sm.mainAudioSource.isPlaying);
        }

        // The graph puts each streamed beat at its time (the sum of the intervals, seeded with one
        // 666.7 ms beat) and its rate 60000 / interval: x scrolls over widthTime seconds of beat time
        // across targetWidth, y maps 0..200 bpm onto targetHeight, both centred on the graph.
        [Fact]
        public void HeartbeatGraphPlacesAPointPerStreamedBeat() {
            Player.Reset();
            int[] rr = { 800, 1000, 750, 900, 820 };
            string file = Path.Combine(Path.GetTempPath(), "hrm-rr-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, rr.Select(v => v.ToString()));
            Environment.SetEnvironmentVariable("HRM_RR_FILE", file);
            ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;
            GlobalConsts.fakeHrvr = false;
            var reader = new GameObject("HRVReader").AddComponent<HRVReader>();
            var go = new GameObject("graph");
            go.SetActive(false);
            go.transform.position = new Vector3(1f, 2f, 0f);
            go.AddComponent<HRVWrapper>();
            var graph = go.AddComponent<HeartbeatGraph>();
            graph.variableMinMaxRead = false;
            graph.lineMaterial = new Material();
            graph.hrvColors = new[] { Color.red, Color.blue, Color.green };
            graph.uiText = new GameObject("readings").AddComponent<Text>();
            go.SetActive(true);
            int beats = 0;
            HRVReader.AddRRDelegate(v => beats++);
            try {
                Player.Frame();
                reader.OnTapRefresh();
                Assert.True(Player.RunUntil(() => beats == rr.Length, 60f));
                Player.Frame();
            } finally {
                Environment.SetEnvironmentVariable("HRM_RR_FILE", null);
                File.Delete(file);
            }

            var line = (Vectrosity.VectorLine)typeof(HeartbeatGraph)
                .GetField("theLine", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(graph);
            double[] intervals = new[] { 1000.0 / 1.5 }.Concat(rr.Select(v => (double)v)).ToArray();
            float beatTimer = Time.time, t = 0f;
            var want = intervals.Select(v => {
                t += (float)v / 1000f;
                return new Vector2(1f + (t - (beatTimer - 45f)) * 5f / 45f - 2.5f, 2f + (60000f / (float)v) * 0.02f - 2f);
            }).ToList();
            Assert.Equal(want.Count, line.points2.Count);
            for (int i = 0; i < want.Count; i++) {
                Assert.Equal(want[i].x, line.points2[i].x, 3);
                Assert.Equal(want[i].y, line.points2[i].y, 3);
            }
            Assert.StartsWith("Readings:\n" + Mathf.RoundToInt(60000f / rr.Last()) + "\n", graph.uiText.text);
        }
    }
}
