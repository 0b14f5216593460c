// Stand-in for the Unity engine's WWW, WWWForm and UnityWebRequest (engine not rebuilt): real HTTP requests
// through one shared HttpClient, run on a worker thread; as in the engine, isDone turns true only at the start of a
// frame after the answer is in (never within the frame, nor the call, that sent the request), except for a loop
// that holds the frame on WWW.isDone (GetPostWrapper's synchronous GET and POST), which gets the answer.
// Setting: GAME_SERVER_URL (default http://127.0.0.1:5080) replaces the scheme, host and port of every request
// URL (path and query kept), so that no run calls the hosts written in the code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction
	{
		readonly UnityWebRequest m_request;
		readonly AsyncOperation m_op;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_request = new UnityWebRequest(url, postData == null ? "GET" : "POST", postData);
			if (postData != null) m_request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
			if (headers != null) foreach (var h in headers) m_request.SetRequestHeader(h.Key, h.Value);
			m_op = m_request.Send();
		}

		(int frame, int resumes) m_lastRead = (-1, -1);

		// A second read within one frame with no coroutine resumed between means the reader holds the frame: it waits
		// for the answer. A yield on the request, or a read once a frame, still ends in a later frame.
		public bool isDone
		{
			get
			{
				if (m_op.isDone) return true;
				var now = (Player.FrameCount, Coroutine.s_resumes);
				if (m_lastRead == now) return m_request.AwaitAnswer();
				m_lastRead = now;
				return false;
			}
		}
		public string error => m_request.error;
		public string text => m_request.downloadHandler.text;
		public override bool keepWaiting => !m_op.isDone;

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
	}

	public sealed class WWWForm
	{
		readonly List<string> m_fields = new List<string>();

		public void AddField(string fieldName, string value) => m_fields.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", m_fields));
		public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { UseProxy = false });
		// The in-flight requests of all kinds; the frame loop waits for those started before each frame.
		internal static readonly List<UnityWebRequest> s_pending = new List<UnityWebRequest>();

		readonly string m_url, m_method;
		readonly byte[] m_body;
		readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
		string m_error;
		long m_code;
		Task m_task;
		bool m_done; // set by the frame loop, or by a caller that holds the frame (AwaitAnswer)

		internal UnityWebRequest(string url, string method, byte[] body = null)
		{
			m_url = url;
			m_method = method;
			m_body = body;
		}

		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");

		public DownloadHandler downloadHandler { get; } = new DownloadHandler();
		public string error => m_error;
		public long responseCode => m_code;

		public void SetRequestHeader(string name, string value) => m_headers[name] = value;

		public UnityWebRequestAsyncOperation Send()
		{
			var headers = m_headers.ToList();
			m_task = Task.Run(() => Run(headers));
			s_pending.Add(this);
			return new UnityWebRequestAsyncOperation { m_isDone = () => m_done };
		}

		async Task Run(List<KeyValuePair<string, string>> headers)
		{
			try
			{
				using var msg = new HttpRequestMessage(new HttpMethod(m_method), Target(m_url));
				if (m_body != null) msg.Content = new ByteArrayContent(m_body);
				foreach (var h in headers)
					if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using HttpResponseMessage resp = await s_client.SendAsync(msg).ConfigureAwait(false);
				downloadHandler.m_data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				m_code = (long)resp.StatusCode;
				if (m_code >= 400) m_error = "HTTP/1.1 " + m_code + " " + resp.ReasonPhrase;
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
		}

		// The written URL's path and query on the server of GAME_SERVER_URL.
		static Uri Target(string url)
		{
			var uri = new Uri(url);
			string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			if (string.IsNullOrEmpty(server)) server = "http://127.0.0.1:5080";
			return new Uri(new Uri(server).GetLeftPart(UriPartial.Authority) + uri.PathAndQuery);
		}

		// Waits (at most 15 s) for this request's answer, for a caller that holds the frame until it is in.
		internal bool AwaitAnswer()
		{
			if (m_task.Wait(TimeSpan.FromSeconds(15))) m_done = true;
			return m_done;
		}

		// Called at the start of each frame: waits (at most 15 s of real time in all) for the requests
		// started before this frame, then marks the finished ones done and forgets them.
		internal static void AwaitPending()
		{
			if (s_pending.Count == 0) return;
			Task.WaitAll(s_pending.Select(r => r.m_task).ToArray(), TimeSpan.FromSeconds(15));
			foreach (var r in s_pending) if (r.m_task.IsCompleted) r.m_done = true;
			s_pending.RemoveAll(r => r.m_done);
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class DownloadHandler
	{
		internal byte[] m_data;
		public string text => m_data == null ? "" : Encoding.UTF8.GetString(m_data);
	}
}
