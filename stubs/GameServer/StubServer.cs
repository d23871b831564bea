// Stand-in of the game's HTTP server (loopback https, self-signed certificate, in-memory state): start-up, routing, replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GameServerStub
{
	public static class Program
	{
		// dotnet run --project stubs/GameServer -- <https port> [app_version] [http port, default https port + 1]
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 0;
			string version = args.Length > 1 ? args[1] : "1.0.0";
			int httpPort = args.Length > 2 ? int.Parse(args[2]) : (port == 0 ? 0 : port + 1);
			using (var server = StubServer.Start(port, version, httpPort))
			{
				Console.WriteLine(server.UrlRoot);
				Console.WriteLine(server.HttpUrlRoot + " (plain http, for the hard-coded select_server host)");
				server.WaitForShutdown();
			}
		}
	}

	public sealed class StubServer : IDisposable
	{
		static readonly string[] Bundles = { "ingame", "ingame_card", "outgame", "outgamestory", "story/1", "story/2", "story/skip_button", "viewer/1" };

		readonly WebApplication app;
		readonly World world;
		readonly List<string> paths = new List<string>();

		public int Port { get; private set; }
		public int HttpPort { get; private set; }
		/// <summary>"https://127.0.0.1:PORT/" (url_root of the client settings).</summary>
		public string UrlRoot { get { return "https://127.0.0.1:" + Port + "/"; } }
		/// <summary>"http://127.0.0.1:HTTPPORT/": where the host-name map sends the client's http select_server call.</summary>
		public string HttpUrlRoot { get { return "http://127.0.0.1:" + HttpPort + "/"; } }
		/// <summary>When set, every API call answers err_no 800 (maintenance).</summary>
		public bool Maintenance { get { return world.Maintenance; } set { world.Maintenance = value; } }
		/// <summary>Moves the server's clock (stamina, searches, daily bonuses, the serial-code lock) for tests.</summary>
		public TimeSpan ClockOffset { get { return world.ClockOffset; } set { world.ClockOffset = value; } }

		StubServer(int port, string appVersion, int httpPort)
		{
			world = new World(appVersion, Path.Combine(AppContext.BaseDirectory, "MasterData"));
			var cert = MakeCertificate();
			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.ClearProviders();
			builder.WebHost.ConfigureKestrel(o =>
			{
				o.Listen(IPAddress.Loopback, port, l => { l.Protocols = HttpProtocols.Http1; l.UseHttps(cert); });
				o.Listen(IPAddress.Loopback, httpPort);
			});
			app = builder.Build();
			app.Run(Handle);
		}

		public static StubServer Start(int port = 0, string appVersion = "1.0.0", int httpPort = 0)
		{
			var server = new StubServer(port, appVersion, httpPort);
			server.app.StartAsync().GetAwaiter().GetResult();
			foreach (var a in server.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses)
			{
				var uri = new Uri(a);
				if (uri.Scheme == "https") server.Port = uri.Port; else server.HttpPort = uri.Port;
			}
			return server;
		}

		/// <summary>Blocks until the process is asked to stop (Ctrl+C, SIGTERM).</summary>
		public void WaitForShutdown()
		{
			app.Services.GetRequiredService<Microsoft.Extensions.Hosting.IHostApplicationLifetime>().ApplicationStopping.WaitHandle.WaitOne();
		}

		public void Dispose()
		{
			app.StopAsync().GetAwaiter().GetResult();
			((IDisposable)app).Dispose();
		}

		/// <summary>The player's record (live object; read it, don't keep it across calls).</summary>
		public Player GetPlayer(int id)
		{
			lock (world) return world.Players.TryGetValue(id, out var p) ? p : null;
		}

		/// <summary>The paths received so far, in order (e.g. "/home/login", "/master/dt/item").</summary>
		public IReadOnlyList<string> RequestPaths
		{
			get { lock (paths) return paths.ToArray(); }
		}

		static X509Certificate2 MakeCertificate()
		{
			using (var rsa = RSA.Create(2048))
			{
				var req = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var san = new SubjectAlternativeNameBuilder();
				san.AddIpAddress(IPAddress.Loopback);
				san.AddDnsName("localhost");
				san.AddDnsName("api.dev.game.example");
				req.CertificateExtensions.Add(san.Build());
				req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				using (var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
				{
					// Kestrel on Linux needs the key in a form it can use: a PFX round trip gives that.
					return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
				}
			}
		}

		async Task Handle(HttpContext ctx)
		{
			try { await Serve(ctx); }
			catch (Exception e) when (!ctx.Response.HasStarted)
			{
				Console.Error.WriteLine("GameServer: " + ctx.Request.Path + ": " + e.Message);
				ctx.Response.StatusCode = 200;
				ctx.Response.ContentType = "application/json; charset=utf-8";
				await ctx.Response.WriteAsync("{\"err_no\":982,\"err_msg\":\"サーバーでエラーが発生しました。\"}");
			}
		}

		async Task Serve(HttpContext ctx)
		{
			string path = ctx.Request.Path.Value ?? "/";
			lock (paths) paths.Add(path);
			if (path.StartsWith("/ab/"))
			{
				await ServeBundle(ctx, path);
				return;
			}
			string p = null, k = null;
			if (ctx.Request.HasFormContentType)
			{
				var form = await ctx.Request.ReadFormAsync();
				if (form.ContainsKey("p")) p = form["p"];
				if (form.ContainsKey("k")) k = form["k"];
			}
			if (string.IsNullOrEmpty(p)) ReadQuery(ctx.Request.QueryString.Value, ref p, ref k);

			string body, key;
			lock (world) body = world.Answer(path, p, k, ctx.Request.Query["id"], out key);
			if (body == null)
			{
				ctx.Response.StatusCode = 404;
				return;
			}

			var bytes = new UTF8Encoding(false).GetBytes(body);
			ctx.Response.StatusCode = 200;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			if (key != null)
				ctx.Response.Headers["SET-COOKIE"] = "k=" + Uri.EscapeDataString(Crypto.Sign(key, body)) + "; path=/";
			ctx.Response.ContentLength = bytes.Length;
			await ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
		}

		// "?p=<escaped JSON>[&k=<escaped>]"; raw (unescaped) JSON is taken as it is.
		static void ReadQuery(string qs, ref string p, ref string k)
		{
			if (string.IsNullOrEmpty(qs) || !qs.StartsWith("?p=")) return;
			string v = qs.Substring(3);
			int amp = v.LastIndexOf("&k=", StringComparison.Ordinal);
			if (amp >= 0)
			{
				k = Uri.UnescapeDataString(v.Substring(amp + 3));
				v = v.Substring(0, amp);
			}
			p = v.StartsWith("{") || v.StartsWith("[") ? v : Uri.UnescapeDataString(v);
			if (p.StartsWith("%7B", StringComparison.OrdinalIgnoreCase)) p = Uri.UnescapeDataString(p);
		}

		async Task ServeBundle(HttpContext ctx, string path)
		{
			// /ab/<root folder>/list.tsv or /ab/<root folder>/<bundle name>
			string rest = path.Substring(4);
			int slash = rest.IndexOf('/');
			string name = slash < 0 ? "" : rest.Substring(slash + 1);
			ctx.Response.StatusCode = 200;
			if (name == "list.tsv")
			{
				ctx.Response.ContentType = "text/tab-separated-values; charset=utf-8";
				var sb = new StringBuilder();
				foreach (var b in Bundles) sb.Append(b).Append('\t').Append(BundleSize(b)).Append('\t').Append(1).Append('\n');
				await ctx.Response.WriteAsync(sb.ToString());
				return;
			}
			ctx.Response.ContentType = "application/octet-stream";
			var bytes = new byte[Bundles.Contains(name) ? BundleSize(name) : 0];
			ctx.Response.ContentLength = bytes.Length;
			await ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
		}

		static int BundleSize(string name)
		{
			return 256 + 16 * name.Length;
		}
	}
}
