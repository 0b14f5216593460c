// Stand-in for the game's REST server (the server itself is not rebuilt): a plain program on 127.0.0.1 that
// answers the calls of DataLogging, CachedDataLogging, DataLoggingEvents and LogInManager (through
// GetPostWrapper) from data it keeps in memory. This file: the HTTP side (listener, request parsing,
// command line); ServerData.cs holds the data and the route table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace ServerStandIn
{
	public static class GameServer
	{
		/// <summary>Starts listening on http://127.0.0.1:port/. cardDataDir null: FindCardDataDir().</summary>
		public static Running Start(int port, string cardDataDir = null, string usersFile = null)
		{
			return new Running(port, new ServerData(cardDataDir ?? FindCardDataDir(), usersFile));
		}

		/// <summary>002_FullSerializer/Resources/CardData found from the current or the program's directory upward.</summary>
		public static string FindCardDataDir()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string p = Path.Combine(d.FullName, "002_FullSerializer", "Resources", "CardData");
					if (Directory.Exists(p)) return p;
				}
			}
			return null;
		}

		// Server <port> [--cards DIR] [--users FILE] [--build VERSION] [--season-days N] [--school-sensors ADDRESS,...]
		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: Server <port> [--cards DIR] [--users FILE] [--build VERSION] [--season-days N] [--school-sensors ADDRESS,...]");
				return 2;
			}
			string cards = null, users = null, build = null, days = null, school = null;
			for (int i = 1; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--cards": cards = args[i + 1]; break;
					case "--users": users = args[i + 1]; break;
					case "--build": build = args[i + 1]; break;
					case "--season-days": days = args[i + 1]; break;
					case "--school-sensors": school = args[i + 1]; break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			ServerData data = new ServerData(cards ?? FindCardDataDir(), users);
			if (build != null) data.CurrentBuild = build;
			if (days != null) data.SetSeasonLength(TimeSpan.FromDays(double.Parse(days, CultureInfo.InvariantCulture)));
			if (school != null) foreach (string address in school.Split(',')) data.AddSchoolSensor(address.Trim());
			using (Running r = new Running(port, data))
			{
				Console.WriteLine("Listening on " + r.Url + " (" + data.Cards.Count + " cards from " + (data.CardDataDir ?? "nowhere") + ", " + data.PasswordUsers.Count + " password users, " + data.SchoolSensors.Count + " school sensors)");
				ManualResetEvent stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
				stop.WaitOne();
			}
			return 0;
		}
	}

	/// <summary>A running server: Data is its whole state, readable by tests.</summary>
	public sealed class Running : IDisposable
	{
		public readonly ServerData Data;
		public readonly string Url;
		readonly HttpListener listener = new HttpListener();

		internal Running(int port, ServerData data)
		{
			Data = data;
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			new Thread(Loop) { IsBackground = true, Name = "GameServer " + port }.Start();
		}

		void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
			}
		}

		void Serve(HttpListenerContext ctx)
		{
			ServerData.Reply reply;
			try { reply = Data.Handle(ReadRequest(ctx.Request)); }
			catch (HttpError e) { reply = ServerData.Error(e.Status, e.Message); }
			catch (Exception e) { reply = ServerData.Error(500, e.GetType().Name + ": " + e.Message); }
			try
			{
				byte[] body = Encoding.UTF8.GetBytes(reply.Body);
				ctx.Response.StatusCode = reply.Status;
				ctx.Response.ContentType = reply.ContentType;
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			}
			catch (Exception) { } // the client went away
		}

		static Request ReadRequest(HttpListenerRequest hr)
		{
			Request r = new Request();
			r.Method = hr.HttpMethod;
			r.Path = hr.Url.AbsolutePath.Length > 1 ? hr.Url.AbsolutePath.TrimEnd('/') : hr.Url.AbsolutePath;
			r.Authorization = hr.Headers["Authorization"];
			r.Query = Request.ParsePairs(hr.Url.Query.TrimStart('?'));
			string body;
			using (StreamReader sr = new StreamReader(hr.InputStream, Encoding.UTF8)) body = sr.ReadToEnd();
			if (hr.ContentType != null && hr.ContentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				try { r.Json = JsonDocument.Parse(body).RootElement.Clone(); }
				catch (JsonException e) { throw new HttpError(400, "Malformed JSON: " + e.Message); }
				r.HasJson = true;
			}
			else
			{
				// Forms come with or without a Content-Type (SessionStart and RemoveCardAugment send none).
				r.Form = Request.ParsePairs(body);
			}
			return r;
		}

		public void Dispose()
		{
			listener.Close();
		}
	}

	public class HttpError : Exception
	{
		public readonly int Status;
		public HttpError(int status, string message) : base(message) { Status = status; }
	}

	public class Request
	{
		public string Method, Path, Authorization;
		public Dictionary<string, List<string>> Query, Form = new Dictionary<string, List<string>>();
		public JsonElement Json;
		public bool HasJson;

		public static Dictionary<string, List<string>> ParsePairs(string s)
		{
			Dictionary<string, List<string>> d = new Dictionary<string, List<string>>();
			foreach (string pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				string v = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
				if (!d.ContainsKey(k)) d[k] = new List<string>();
				d[k].Add(v);
			}
			return d;
		}

		static string One(Dictionary<string, List<string>> d, string key, string where)
		{
			List<string> v;
			if (d == null || !d.TryGetValue(key, out v)) throw new HttpError(400, "Missing " + where + " field " + key);
			return v[0];
		}

		static int Int(string s, string key)
		{
			int v;
			if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) throw new HttpError(400, "Field " + key + " is not a whole number: " + s);
			return v;
		}

		public string Q(string key) { return One(Query, key, "query"); }
		public string Q(string key, string dflt) { return Query.ContainsKey(key) ? Query[key][0] : dflt; }
		public int QI(string key) { return Int(Q(key), key); }
		public string F(string key) { return One(Form, key, "form"); }
		public int FI(string key) { return Int(F(key), key); }
		public List<int> FInts(string key)
		{
			List<int> l = new List<int>();
			if (Form != null && Form.ContainsKey(key)) foreach (string s in Form[key]) l.Add(Int(s, key));
			return l;
		}

		public bool JHas(string key) { return HasJson && Json.ValueKind == JsonValueKind.Object && Json.TryGetProperty(key, out _); }
		public string J(string key)
		{
			if (!JHas(key)) throw new HttpError(400, "Missing JSON field " + key);
			JsonElement e = Json.GetProperty(key);
			return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
		}
		// The game writes some ids as JSON strings ("user_id":"5") and some as numbers.
		public int JI(string key) { return Int(J(key), key); }
	}
}
