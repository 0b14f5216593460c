using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
    // Breathing screens, Magic School casting rounds, MSPG challenges and the BPM setting.
    public class BreathingTests : IDisposable {
        // The game keeps these in statics; later tests get the defaults back.
        public void Dispose() {
            GlobalConsts.BPM = 6.5f;
            GlobalConsts.gamePause = false;
            MMMeterBase.breathNum = 5;
        }

        // A scene object as the engine builds it: inactive while its fields are set, then woken.
        static T Make<T>(string name, Action<T> set = null, bool fill = true, bool active = true) where T : Component {
            var go = new GameObject(name);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            set?.Invoke(c);
            if (fill) Player.FillPlaceholders(c);
            go.SetActive(active);
            return c;
        }

        static void Scene(float bpm, int breaths) {
            Player.Reset();
            ConnectionSettings.GameMode = GAMEMODE.SINGLEPLAYER;
            GlobalConsts.BPM = bpm;
            GlobalConsts.gamePause = false;
            MMMeterBase.breathNum = breaths;
        }

        // The breathing meter screen, driven by the sensor stand-in's beats: the setter takes the pace
        // (clamped to 30) and the breath count, the meter counts one breath down and two breaths
        // through at 60/30 s each, and the result screen shows 10 x the HRV score of the beats so far.
        [Fact]
        public void BreathingRoundScoresTheStreamedHRVOnTheResultScreen() {
            Scene(6.5f, 5);
            int[] swing = { 800, 870, 930, 960, 910, 850, 790, 760, 780, 840, 900, 950, 970, 920, 860, 800, 770, 790 };
            string file = Path.Combine(Path.GetTempPath(), "hrm-rr-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, swing.Concat(swing).Concat(swing).Select(v => v.ToString()));
            Environment.SetEnvironmentVariable("HRM_RR_FILE", file);
            HRAlgorithm.GetInstance().StartLive();
            var reader = new GameObject("HRVReader").AddComponent<HRVReader>();
            var beats = new List<double>();
            HRVReader.AddRRDelegate(v => beats.Add(v));

            var result = Make<MMResultScreen>("result", active: false);
            var panel = Make<MMBreathMeterPanel>("meter", p => {
                p.gameObject.AddComponent<HRVWrapper>();
                p.resultScreen = result;
                p.scoreText = new GameObject("score").AddComponent<Text>();
                p.breathsLeft = new GameObject("left").AddComponent<Text>();
            }, fill: false, active: false);
            var setter = Make<MMBreathSetter>("setter", s => s.nextScreen = panel);
            result.breathSetter = setter;
            var done = new List<(int score, float hrv, int beats, float at)>();
            panel.SetOnDoneBreath(s => done.Add((s, panel.GetComponent<HRVWrapper>().HRV, beats.Count, Time.time)));

            try {
                Player.Frame();
                Assert.True(GlobalConsts.gamePause); // the setter pauses while the pace is chosen
                reader.OnTapRefresh();
                Assert.True(Player.RunUntil(() => beats.Count >= 12, 60f));
                setter.OnChangeBPM(100f);
                setter.OnChangeBreathNum(-2);
                Assert.Equal("30.0", setter.bpmText.text);
                float start = Time.time;
                setter.OnNextPanel();
                Assert.True(Player.RunUntil(() => result.gameObject.activeSelf, 10f));

                var (score, hrv, n, at) = done[0];
                Assert.Equal(3 * 2f, at - start, 1); // one breath of countdown, two breaths
                var alg = new HRAlgorithm();
                float want = (float)beats.Take(n).Select(alg.RunAlgorithmLive).ToArray().Last();
                Assert.Equal(want, hrv);
                Assert.True(hrv > 0.1f);
                Assert.Equal(Mathf.RoundToInt(hrv * 10), score);
                Assert.Equal(score.ToString(), result.scoreText.text);
                Assert.False(panel.gameObject.activeSelf);
                Assert.True(GlobalConsts.gamePause);
            } finally {
                Environment.SetEnvironmentVariable("HRM_RR_FILE", null);
                File.Delete(file);
                GlobalConsts.gamePause = false;
            }
        }

        // Once the pace and breaths are chosen the meter screen's auto breather breathes in.
        [Fact]
        public void MeterScreensBreatherBreathesOnceTheParametersAreChosen() {
            Scene(30f, 1);
            var indicator = Make<BreathIndicator>("indicator");
            var breather = Make<AutoBreather>("breather", b => b.breathIndicator = indicator, fill: false);
            var panel = Make<MMBreathMeterPanel>("meter", p => {
                p.gameObject.AddComponent<HRVWrapper>();
                p.autoBreather = breather;
            }, fill: false, active: false);
            var setter = Make<MMBreathSetter>("setter", s => s.nextScreen = panel);
            Player.Frame();
            setter.OnNextPanel();
            Assert.True(Player.RunUntil(() => breather.State() == BreathController.GameStates.RISE, 5f));
        }

        // The Magic School casting round from its start object: 2 s move-in, one breath of countdown,
        // two breaths of charging at 10 x HRV per maxTime, then the bonus after dropBonusTime. The HRV
        // comes from the reader's test-play value.
        static (int bonus, MSCastingSequence cast) CastingRound(float firstBreathHRV, float laterHRV, Func<MSCastingSequence, BreathingScreenUI> screen = null) {
            Scene(30f, 2);
            var reader = new GameObject("HRVReader").AddComponent<HRVReader>();
            var cast = Make<MSCastingSequence>("cast", c => {
                c.gameObject.AddComponent<HRVWrapper>();
                c.countdownAnim = new GameObject("countdown").AddComponent<AnimEventController>();
                c.breathingFeedback = new GameObject("feedback").AddComponent<AnimEventController>();
                c.bonusText = new GameObject("bonus").AddComponent<TextBouncer>();
                c.breathingScreenUI = screen?.Invoke(c);
            }, fill: false);
            Make<BreathOMeterController>("breathOMeter", b => b.castingSequence = cast, fill: false);
            int bonus = -1;
            cast.SetOnDoneBreath(v => bonus = v);
            cast.AddOnSingleBreath(() => reader.fakeHRV = laterHRV);
            Player.Frame();
            reader.fakeHRVMode = true;
            reader.fakeHRV = firstBreathHRV;
            Assert.True(Player.RunUntil(() => bonus >= 0, 20f));
            Assert.InRange(Time.time, 2f + 2f + 4f + 4f, 12.2f);
            return (bonus, cast);
        }

        // A score that rises after the first breath is credited over the whole charge time (the
        // per-breath catch-up): 2 for one breath and 5 for the next gives 5 balls, not 3.5.
        [Fact]
        public void CastingRoundCreditsARisingHRVInFull() {
            var (bonus, cast) = CastingRound(0.2f, 0.5f);
            Assert.Equal(5, bonus);
            Assert.Equal(5f, cast.GetMagicPowerFrac(), 3);
            Assert.Equal(MMMeterBase.PHASE.FINISHED, cast.GetPhase());
        }

        // A falling score gets no catch-up: 5 then 2 charges 3.5, so three whole balls.
        [Fact]
        public void CastingRoundKeepsOnlyTheChargeOfAFallingHRV() {
            var (bonus, cast) = CastingRound(0.5f, 0.2f);
            Assert.Equal(3, bonus);
            Assert.Equal(3.5f, cast.GetMagicPowerFrac(), 1);
        }

        // The ping-pong laser screen over a casting round against an opponent: the player's laser
        // shows the charge, the 5 whole balls of HRV 0.5 by the round's end.
        [Fact]
        public void PingPongLaserScreenShowsTheCharge() {
            Text pow = null;
            CastingRound(0.5f, 0.5f, c => {
                Make<MagicSchoolPlayerController>("player", fill: false);
                Make<MagicSchoolPlayerController>("opponent", p => p.isMainPlayer = false, fill: false);
                return Make<BreathingScreenLaserPingPongUI>("lasers", u => {
                    u.gameObject.AddComponent<HRVWrapper>();
                    u.castingSequence = c;
                    u.laser1 = Make<BreathingScreenLaser>("laser1", l => l.hrvText = pow = new GameObject("pow").AddComponent<Text>(), fill: false);
                    u.laser2 = Make<BreathingScreenLaser>("laser2", fill: false);
                }, fill: false);
            });
            Assert.Equal("5", pow.text);
        }

        // An MSPG challenge picked from its list entry by a tap: a short countdown, then a magic-power
        // objective (HRV x 10 >= 4 held for 1.5 s) and a 3 s wait complete, the tracker shows each
        // completion and finishes the challenge.
        [Fact]
        public void TappedChallengeCompletesItsObjectivesAndFinishes() {
            Scene(30f, 2);
            var reader = new GameObject("HRVReader").AddComponent<HRVReader>();
            var tracker = Tracker(new GameObject("bubble").AddComponent<DialogBubbleController>(), out _, out _);
            var challenge = Make<MSPGObjectivesGroup>("Calm Mind", g => { // the template the entry lists
                g.gameObject.AddComponent<HRVWrapper>();
                var mp = g.gameObject.AddComponent<MSPGObjMagicPower>();
                mp.magicPowerThreshold = 4; mp.timeLength = 1.5f; mp.description = "Power ";
                var wait = g.gameObject.AddComponent<MSPGObjWaitTime>();
                wait.waitTime = 3f; wait.description = "Wait ";
                g.objectives = new MSPGObjectivesBase[] { mp, wait };
                g.timer = 60f;
            }, fill: false);
            var tap = new GameObject("entry").AddComponent<TapGesture>();
            var entry = Make<MSPGChallengeEntry>("entry", e => {
                e.tsb = tap.gameObject.AddComponent<TouchscriptButton>();
                e.objectivesText = new GameObject("desc").AddComponent<Text>();
            }, fill: false);
            bool finished = false;
            tracker.AddOnFinishCallback(() => finished = true);
            entry.Init(challenge, e => tracker.InitChallenge(e.GetObjectivesPack()));
            Player.Frame();
            reader.fakeHRVMode = true;
            reader.fakeHRV = 0.3f;

            tap.Tap(new Vector2(5f, 5f));
            var clone = tracker.GetComponentInChildren<MSPGObjectivesGroup>();
            Assert.NotNull(clone);
            var objs = clone.GetObjectives();
            Assert.NotSame(challenge.objectives[0], objs[0]);
            Assert.Equal("Power ", tracker.descriptions[0].text);

            Assert.True(Player.RunUntil(() => objs[1].IsComplete(), 15f));
            Assert.False(objs[0].IsComplete()); // HRV 0.3 -> 3 < 4: the hold keeps restarting
            reader.fakeHRV = 0.45f;
            Assert.True(Player.RunUntil(() => finished, 30f));
            Assert.True(objs.All(o => o.IsComplete()));
            Assert.Equal(1f, tracker.GetCompletion());
            Assert.True(tracker.clearGOs.All(g => g.activeSelf));
            Assert.False(challenge.objectives[0].IsComplete()); // the template is untouched
            Assert.False(GlobalConsts.gamePause);
        }

        // A tracker that shows one objective at a time, with one clear mark for its two description
        // slots, starts its challenge: the objective completes, its mark shows and the challenge finishes.
        [Fact]
        public void SingleObjectiveTrackerWithOneClearMarkFinishes() {
            Scene(30f, 2);
            var tracker = Tracker(new GameObject("bubble").AddComponent<DialogBubbleController>(), out _, out _);
            tracker.singleObjectiveMode = true;
            tracker.clearGOs = new[] { new GameObject("c0") };
            var challenge = Make<MSPGObjectivesGroup>("Wait", g => {
                var wait = g.gameObject.AddComponent<MSPGObjWaitTime>();
                wait.waitTime = 1f;
                g.objectives = new MSPGObjectivesBase[] { wait };
                g.timer = 60f;
            }, fill: false);
            bool finished = false;
            tracker.AddOnFinishCallback(() => finished = true);
            Player.Frame();
            tracker.InitChallenge(challenge);
            Assert.True(Player.RunUntil(() => finished, 15f));
            Assert.True(tracker.clearGOs[0].activeSelf);
        }

        // The third MSPG tutorial: its opening lines read through by taps, then each finished objective opens
        // its own segment's lines, the first of them shown once the completion display ends.
        [Fact]
        public void TutorialChallengeShowsEachObjectivesDialog() {
            Scene(30f, 2);
            var bubble = Make<DialogBubbleController>("bubble", b => { // its text comes in as the bubble's clip ends
                b.text = new GameObject("line").AddComponent<Text>();
                b.hasAnimEvent = true;
                var clip = new GameObject("clip");
                clip.AddComponent<Animator>();
                b.animBubble = clip.AddComponent<AnimEventController>();
                clip.AddComponent<AnimClipEnd>().length = 0.1f;
            }, fill: false);
            var tracker = Tracker(bubble, out PressGesture press, out ReleaseGesture release);
            var challenge = Make<MSPGObjGroupTutorial3>("Tutorial 3", g => {
                var first = g.gameObject.AddComponent<MSPGObjWaitTime>();
                first.waitTime = 1f;
                var second = g.gameObject.AddComponent<MSPGObjWaitTime>();
                second.waitTime = 30f;
                g.objectives = new MSPGObjectivesBase[] { first, second };
                g.timer = 60f;
            }, fill: false);
            Player.Frame();
            tracker.InitChallenge(challenge);
            for (int i = 0; i < 7; i++) { // a tap a line through the eight opening lines
                Player.RunUntil(() => false, 0.3f);
                press.Press();
                release.Release();
            }
            Player.RunUntil(() => false, 0.3f);
            Assert.Equal("Try to let go of the tension in your body.", bubble.text.text);
            press.Press(); // the last tap starts the challenge
            release.Release();
            Assert.True(Player.RunUntil(() => bubble.text.text == "Good work! Now we need to rally your focus", 10f));
        }

        // An objective tracker for two objectives, with its casting controller and the player's touch.
        static MSPGObjectiveTracker Tracker(DialogBubbleController bubble, out PressGesture press, out ReleaseGesture release) {
            var touch = new GameObject("touch");
            touch.SetActive(false);
            press = touch.AddComponent<PressGesture>();
            touch.AddComponent<TouchScript.Gestures.TransformGestures.TransformGesture>();
            release = touch.AddComponent<ReleaseGesture>();
            touch.AddComponent<PlayerTouchController>().positionMapCamera = new GameObject("camera").AddComponent<Camera>();
            touch.SetActive(true);
            var cc = Make<MSPGCastingController>("caster", c => c.gameObject.AddComponent<HRVWrapper>(), fill: false);
            return Make<MSPGObjectiveTracker>("tracker", t => {
                t.advancedCastingController = cc;
                t.descriptions = new[] { new GameObject("d0").AddComponent<Text>(), new GameObject("d1").AddComponent<Text>() };
                t.boxGOs = new[] { new GameObject("b0"), new GameObject("b1") };
                t.clearGOs = new[] { new GameObject("c0"), new GameObject("c1") };
                t.dialogBub = bubble;
            }, fill: false);
        }

        static (BPMChooser, FlickGesture) Chooser() {
            var go = new GameObject("chooser");
            go.SetActive(false);
            var flick = go.AddComponent<FlickGesture>();
            var chooser = go.AddComponent<BPMChooser>();
            chooser.middle = new GameObject("middle").AddComponent<Text>();
            chooser.left = new GameObject("left").AddComponent<Text>();
            chooser.right = new GameObject("right").AddComponent<Text>();
            go.SetActive(true);
            Player.Frame();
            return (chooser, flick);
        }

        // The pace chooser: a flick to the left raises the pace by 0.5, to the right lowers it, held to
        // 5..30; the chosen pace is saved and read back by the next chooser, and the auto breather's
        // next breath takes its inhale from it: 60 / 7.5 / (1 + 1.333 + 0.333 + 0.667) s, then the hold
        // and the drop at 0.333 and 1.333 of that.
        [Fact]
        public void FlickedBpmSetsTheAutoBreathersPaceAndIsKept() {
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            Scene(6.5f, 5);
            var (chooser, flick) = Chooser();
            var indicator = Make<BreathIndicator>("indicator");
            var breather = Make<AutoBreather>("breather", b => b.breathIndicator = indicator, fill: false);
            Player.Frame();
            Assert.True(GlobalConsts.gamePause);
            Assert.Equal(BreathController.GameStates.READY, breather.State()); // held while paused

            flick.Flick(new Vector2(-40f, 0f));
            flick.Flick(new Vector2(-40f, 0f));
            Assert.Equal(7.5f, GlobalConsts.BPM);
            Assert.Equal("7.5", chooser.middle.text);
            chooser.OnStart();
            Assert.False(GlobalConsts.gamePause);

            float Phase(BreathController.GameStates s) {
                Assert.True(Player.RunUntil(() => breather.State() == s, 20f));
                float t0 = Time.time;
                Assert.True(Player.RunUntil(() => breather.State() != s, 20f));
                return Time.time - t0;
            }
            float inhale = 60f / 7.5f / (1 + 1.333f + 0.333f + 0.667f);
            Assert.Equal(inhale, Phase(BreathController.GameStates.RISE), 1);
            Assert.Equal(inhale, BreathingCalculator.GetInhaleDuration(), 4);
            Assert.Equal(inhale * 0.333f, Phase(BreathController.GameStates.HOLD), 1);
            Assert.Equal(inhale * 1.333f, Phase(BreathController.GameStates.DROP), 1);

            chooser.ShowScreen();
            for (int i = 0; i < 10; i++) flick.Flick(new Vector2(40f, 0f));
            Assert.Equal(5f, GlobalConsts.BPM);
            Assert.Equal("5.0", chooser.left.text);

            Scene(6.5f, 5);
            var (again, _) = Chooser();
            Assert.Equal(5f, GlobalConsts.BPM);
            Assert.Equal("5.0", again.middle.text);
        }

        // The pace chosen in one run is the shared pace of the next from its start, before any chooser.
        [Fact]
        public void ChosenPaceIsTheNextRunsPace() {
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            Scene(6.5f, 5);
            var (_, flick) = Chooser();
            flick.Flick(new Vector2(-40f, 0f));

            Scene(6.5f, 5);
            GlobalConsts.hasInitOptions = false; // a new run
            GlobalConsts.CheckInitOptions();
            Assert.Equal(7f, GlobalConsts.BPM);
        }
    }
}
