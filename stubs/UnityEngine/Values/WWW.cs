// Stand-in for the Unity engine's WWW (headless): real HTTP(S) GET/POST through HttpClient, run on a background task.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		// Host name -> host name or "host:port", applied to every request; the url the code gave is not changed.
		public static Dictionary<string, string> hostNameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private static readonly HttpClient client = CreateClient();

		private sealed class Result
		{
			public byte[] bytes;
			public string error;
			public Dictionary<string, string> headers;
		}

		private static readonly byte[] noBytes = new byte[0];

		private readonly string m_Url;
		private readonly CancellationTokenSource cancel = new CancellationTokenSource();
		private volatile Result result;
		private string m_Text;

		public WWW(string url)
		{
			m_Url = url;
			Start(null);
		}

		public WWW(string url, WWWForm form)
		{
			m_Url = url;
			Start(form == null ? noBytes : form.data);
		}

		public string url { get { return m_Url; } }

		public bool isDone { get { return result != null; } }

		// null on success; for HTTP status >= 400 "<code> <reason>"; for transport failures a short description.
		public string error
		{
			get
			{
				Result r = result;
				return r == null ? null : r.error;
			}
		}

		public byte[] bytes
		{
			get
			{
				Result r = result;
				return r == null ? noBytes : r.bytes;
			}
		}

		public string text
		{
			get
			{
				Result r = result;
				if (r == null)
					return "";
				// Always UTF-8, with a leading byte-order mark dropped. Unity's WWW takes the
				// encoding from the charset in the Content-Type header and falls back to UTF-8
				// only when there is none.
				if (m_Text == null)
					m_Text = Decode(r.bytes);
				return m_Text;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get
			{
				Result r = result;
				return r == null ? new Dictionary<string, string>() : r.headers;
			}
		}

		public void Dispose()
		{
			if (result == null)
				cancel.Cancel();
		}

		private static HttpClient CreateClient()
		{
			HttpClientHandler handler = new HttpClientHandler();
			handler.UseCookies = false;
			handler.AllowAutoRedirect = true;
			handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			// Unity's WWW rejects a server certificate that fails validation, whatever the host.
			// This stub passes such a certificate when the request goes to a loopback address;
			// IsLoopback trims the brackets of an IPv6 host before parsing it.
			handler.ServerCertificateCustomValidationCallback = (request, cert, chain, errors) =>
				errors == SslPolicyErrors.None || IsLoopback(request.RequestUri);
			HttpClient c = new HttpClient(handler);
			// Unity's WWW sets no timeout. Here a request still waiting after 60 seconds ends in
			// HttpClient's TaskCanceledException. The token was not cancelled, so Describe turns
			// it into the error "Request timeout".
			c.Timeout = TimeSpan.FromSeconds(60);
			return c;
		}

		private static bool IsLoopback(Uri uri)
		{
			if (uri == null)
				return false;
			if (uri.IsLoopback)
				return true;
			IPAddress ip;
			return IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip);
		}

		private static Uri MapHost(Uri uri)
		{
			string target;
			if (hostNameMap == null || !hostNameMap.TryGetValue(uri.Host, out target) || string.IsNullOrEmpty(target))
				return uri;
			UriBuilder b = new UriBuilder(uri);
			int colon = target.LastIndexOf(':');
			int port;
			if (colon > 0 && target.IndexOf(']') < colon && int.TryParse(target.Substring(colon + 1), out port))
			{
				b.Host = target.Substring(0, colon);
				b.Port = port;
			}
			else
			{
				b.Host = target;
			}
			return b.Uri;
		}

		private void Start(byte[] postData)
		{
			Uri uri;
			if (string.IsNullOrEmpty(m_Url) || !Uri.TryCreate(m_Url, UriKind.Absolute, out uri)
				|| (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				result = Failure("<url> malformed");
				return;
			}
			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, MapHost(uri));
			if (postData != null)
			{
				ByteArrayContent content = new ByteArrayContent(postData);
				content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				request.Content = content;
			}
			CancellationToken token = cancel.Token;
			Task.Run(() => Send(request, token));
		}

		private async Task Send(HttpRequestMessage request, CancellationToken token)
		{
			Result r;
			try
			{
				using (request)
				using (HttpResponseMessage response = await client.SendAsync(request, token).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
					r = new Result();
					r.bytes = body ?? noBytes;
					r.headers = Headers(response);
					int code = (int)response.StatusCode;
					r.error = code >= 400 ? code + " " + Reason(response) : null;
				}
			}
			catch (Exception e)
			{
				r = Failure(Describe(e, token));
			}
			result = r;
		}

		private static Result Failure(string error)
		{
			Result r = new Result();
			r.bytes = noBytes;
			r.error = error;
			r.headers = new Dictionary<string, string>();
			return r;
		}

		private static string Reason(HttpResponseMessage response)
		{
			return string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase;
		}

		private static Dictionary<string, string> Headers(HttpResponseMessage response)
		{
			Dictionary<string, string> h = new Dictionary<string, string>();
			h["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + Reason(response);
			foreach (KeyValuePair<string, IEnumerable<string>> kv in response.Headers)
				Add(h, kv);
			foreach (KeyValuePair<string, IEnumerable<string>> kv in response.Content.Headers)
				Add(h, kv);
			return h;
		}

		// One value per name, as Unity's dictionary keeps; a repeated header keeps its last value.
		private static void Add(Dictionary<string, string> h, KeyValuePair<string, IEnumerable<string>> kv)
		{
			foreach (string v in kv.Value)
				h[kv.Key.ToUpperInvariant()] = v;
		}

		private static string Describe(Exception e, CancellationToken token)
		{
			if (token.IsCancellationRequested)
				return "Request aborted";
			if (e is TaskCanceledException || e is TimeoutException)
				return "Request timeout";
			for (Exception x = e; x != null; x = x.InnerException)
			{
				SocketException se = x as SocketException;
				if (se != null)
				{
					if (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.NoData || se.SocketErrorCode == SocketError.TryAgain)
						return "Cannot resolve destination host";
					return "Cannot connect to destination host";
				}
				if (x is AuthenticationException)
					return "SSL CA certificate error";
			}
			return e.Message;
		}

		private static string Decode(byte[] data)
		{
			if (data == null || data.Length == 0)
				return "";
			int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(data, skip, data.Length - skip);
		}
	}
}
