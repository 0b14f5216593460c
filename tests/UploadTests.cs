using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameAnalyticsSDK;
using ServerStandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
	// Heart-rate sessions and trial events uploaded by CachedDataLogging and DataLoggingEvents.
	public class UploadTests
	{
		// The game's uploaders, on the object that holds them.
		static void Uploaders()
		{
			var go = new GameObject("DataLoggingObjects");
			go.AddComponent<CachedDataLogging>();
			go.AddComponent<DataLoggingEvents>();
		}

		// A signed-in guest with the game's uploaders and an open session on the server.
		static Session Open(Backend b)
		{
			User u = b.SignedIn();
			Uploaders();
			Assert.Equal(0, Backend.Call(CachedDataLogging.TryStartSession));
			return b.Data.Sessions.Single(s => s.UserId == u.Id && s.Id.ToString() == CachedDataLogging.sessionId);
		}

		// Beats as HRVReader hands them on, each when its interval has passed; the score is the beat's index.
		static void Beats(IEnumerable<int> rrs)
		{
			foreach (int rr in rrs)
			{
				float at = Time.time + rr / 1000f;
				Player.RunUntil(() => Time.time >= at, 2f);
				CachedDataLogging.S_PingHeartBeat(rr, rr / 1000.0, 0.0);
			}
		}

		[Fact]
		public void SessionOfBeatsGoesUpInTenSecondBatchesAndEnds()
		{
			using var b = new Backend();
			Session session = Open(b);
			int[] rr = Enumerable.Range(0, 30).Select(i => 800 + (i % 5) * 40).ToArray();

			Beats(rr.Take(12));   // the first beat anchors the clock; the batch starts with the second, ~9 s of beats
			Player.Frame();
			Assert.Empty(b.Data.BeatsOf(session.Id));
			Beats(rr.Skip(12).Take(2));   // the first batch went 10 s after it started
			Assert.InRange(b.Data.BeatsOf(session.Id).Count, 10, 12);
			Beats(rr.Skip(14));
			Assert.True(Player.RunUntil(() => b.Data.BeatsOf(session.Id).Count == rr.Length - 1, 12f));

			List<Beat> stored = b.Data.BeatsOf(session.Id);
			Assert.Equal(rr.Skip(1).Select(v => (double)v), stored.Select(x => x.Rr));
			Assert.Equal(rr.Skip(2).Select(v => (long)v), stored.Zip(stored.Skip(1), (x, y) => y.Timestamp - x.Timestamp));
			Assert.All(stored, x => Assert.Equal(x.Rr / 1000.0, x.Metric, 3));
			Assert.All(stored, x => Assert.Equal(Application.version, x.BuildNumber));

			Assert.Equal(0, Backend.Call(CachedDataLogging.TryEndSession));
			Assert.NotNull(session.Ended);
			Assert.Equal("", CachedDataLogging.sessionId);
			Beats(new[] { 800, 800 });   // no session: not kept
			Player.RunFrames(700);
			Assert.Equal(rr.Length - 1, b.Data.BeatsOf(session.Id).Count);
		}

		// The server can't be reached: requests go to a port nobody listens on.
		internal static void Down()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/");
			l.Stop();
		}

		// The failed batch is also stored, so a quit while still offline keeps it for the next start.
		[Fact]
		public void BatchThatFailsToSendIsKeptAndResentOnceTheConnectionIsBack()
		{
			using var b = new Backend();
			Session session = Open(b);
			Beats(Enumerable.Repeat(900, 8));
			Down();
			Player.RunUntil(() => CachedDataLogging.shiftCachedData.Count == 1, 12f);
			Assert.Equal(1, CachedDataLogging.shiftCachedData.Count);
			Assert.False(CachedDataLogging.GetHasConnection());
			Player.RunUntil(() => false, 8f);   // offline, past the in-flight snapshot that still held the batch

			Backend.NewProcess();
			Uploaders();
			Assert.Single(CachedDataLogging.shiftCachedData);   // read back from PlayerPrefs
			Player.RunFrames(60);   // still offline: it fails to send again
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", b.Server.Url);
			Player.RunFrames(60);
			Assert.Empty(b.Data.BeatsOf(session.Id));   // the connection is tested again only after 5 s
			Assert.True(Player.RunUntil(() => b.Data.BeatsOf(session.Id).Count == 7, 10f));
			Assert.Empty(CachedDataLogging.shiftCachedData);
			Assert.All(b.Data.BeatsOf(session.Id), x => Assert.Equal(900, x.Rr));
		}

		// The batch left when the session ends goes at its interval; if that send fails, it is kept under its own
		// session and resent, not dropped as belonging to no session.
		[Fact]
		public void BatchLeftAtTheSessionsEndThatFailsToSendIsResent()
		{
			using var b = new Backend();
			Session session = Open(b);
			Beats(Enumerable.Repeat(900, 8));
			Assert.Equal(0, Backend.Call(CachedDataLogging.TryEndSession));
			Down();
			Player.RunUntil(() => CachedDataLogging.shiftCachedData.Count == 1, 12f);
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", b.Server.Url);
			Assert.True(Player.RunUntil(() => b.Data.BeatsOf(session.Id).Count == 7, 10f));
		}

		// A batch the server took is no longer kept as in flight: the next start sends none of it again, beats or
		// trial events.
		[Fact]
		public void BatchTheServerTookIsNotSentAgainByTheNextStart()
		{
			using var b = new Backend();
			Session session = Open(b);
			TrialManagerAnalyticsInterface.DuelEnter();
			Beats(Enumerable.Repeat(900, 8));
			Assert.True(Player.RunUntil(() => b.Data.BeatsOf(session.Id).Count == 7 && b.Data.EventsOf(session.Id).Count == 1, 12f));
			Player.RunUntil(() => false, 8f);   // the in-flight lists are stored at most every 7 s

			Backend.NewProcess();
			Uploaders();
			Player.RunUntil(() => false, 8f);
			Assert.Equal((7, 1), (b.Data.BeatsOf(session.Id).Count, b.Data.EventsOf(session.Id).Count));
		}

		// Under a locale with a decimal comma the beats and trial events still go up as JSON the server reads.
		[Fact]
		public void UploadsUnderADecimalCommaLocaleReachTheServer()
		{
			CultureInfo was = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using var b = new Backend();
				Session session = Open(b);
				TrialManagerAnalyticsInterface.DuelEnter();
				Beats(Enumerable.Repeat(900, 8));
				Assert.True(Player.RunUntil(() => b.Data.BeatsOf(session.Id).Count == 7 && b.Data.EventsOf(session.Id).Count == 1, 12f));
			}
			finally { CultureInfo.CurrentCulture = was; }
		}

		[Fact]
		public void BeatsOfTwoSessionsNeverShareABatch()
		{
			using var b = new Backend();
			Session first = Open(b);
			Beats(Enumerable.Repeat(800, 5));
			Assert.Equal(0, Backend.Call(CachedDataLogging.TryEndSession));
			Assert.Equal(0, Backend.Call(CachedDataLogging.TryStartSession));
			Session second = b.Data.Sessions.Last();
			Beats(new[] { 800 });           // the old batch goes at once, under its own session, before this beat joins the new one
			Player.Frame();
			Assert.Equal(4, b.Data.BeatsOf(first.Id).Count);
			Assert.Empty(b.Data.BeatsOf(second.Id));
			Assert.True(Player.RunUntil(() => b.Data.BeatsOf(second.Id).Count == 1, 12f));
		}

		[Fact]
		public void TrialEventsOfTheSessionGoUpInBatchesAndBadPanelNamesAreDropped()
		{
			using var b = new Backend();
			Session session = Open(b);
			int analytics = GameAnalytics.Events.Count;
			TrialManagerAnalyticsInterface.DeviceConnected("Stand-in HRM");
			TrialManagerAnalyticsInterface.DuelEnter();
			foreach (string sub in new[] { "Settings", "NoSuchPanel" })
			{
				GameAnalyticsInterface.OnMenuPanel("Main", sub);
				TrialManagerAnalyticsInterface.OnMenuPanel("Main", sub);
			}
			TrialManagerAnalyticsInterface.DuelWinLose(true);
			Player.RunFrames(60);
			Assert.Empty(b.Data.EventsOf(session.Id));
			Assert.True(Player.RunUntil(() => b.Data.EventsOf(session.Id).Count > 0, 12f));
			Assert.Equal(new[] { "{\"menu\":\"DeviceConnected:Stand-in HRM\"}", "{\"duel\":\"Enter\"}", "{\"menu\":\"Main:Settings\"}", "{\"duel\":\"Win\"}" },
				b.Data.EventsOf(session.Id).Select(e => e.Event));
			Assert.Equal(new[] { "design Menu:Main:Settings" }, GameAnalytics.Events.Skip(analytics));

			Assert.Equal(0, Backend.Call(CachedDataLogging.TryEndSession));
			TrialManagerAnalyticsInterface.DuelExit();   // no session: not kept
			Player.RunFrames(700);
			Assert.Equal(4, b.Data.Events.Count);
		}
	}
}
