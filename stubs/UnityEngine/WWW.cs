// Stand-in for Unity's UnityEngine.WWW and WWWForm: real HTTP requests (written from the game's calls).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
	}

	// The request runs in the background from construction; reading isDone (as a coroutine waiting on it does)
	// waits for the answer, so a request takes no game time and runs repeat.
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		static readonly HttpClient direct = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(20) };  // for this machine
		readonly Task request;
		byte[] body = new byte[0];
		string failure;
		bool disposed;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			request = Task.Run(async () =>
			{
				try
				{
					HttpClient http = new Uri(url).IsLoopback ? direct : client;
					HttpResponseMessage response = form == null ? await http.GetAsync(url) : await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
					body = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					failure = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
			});
		}

		public bool isDone
		{
			get
			{
				if (!disposed) request.Wait();
				return true;
			}
		}

		public string error { get { return isDone && disposed ? "WWW was disposed" : failure; } }
		public string text { get { return isDone && !disposed ? Encoding.UTF8.GetString(body).TrimStart('\uFEFF') : ""; } }
		public Texture2D texture { get { return new Texture2D(); } }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		public void Dispose() { disposed = true; }
	}
}
