// Stand-in for the game's online server (the games service), not the real server: a small HTTP server on 127.0.0.1 that keeps everything in memory.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace GamesServer
{
	/// <summary>
	/// Usage: GamesServer [port] (default 5080). The client's endpoint is then
	/// http://127.0.0.1:PORT/ (TKARA_SERVICE_URL); the action is the last segment of the path.
	/// Requests are answered one at a time, so the store needs no locks.
	/// </summary>
	static class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
			var server = new Server();
			while (true)
			{
				var ctx = listener.GetContext();
				try { Answer(server, ctx); }
				catch (HttpListenerException e) { Console.Error.WriteLine("reply not sent: " + e.Message); }
			}
		}

		static void Answer(Server server, HttpListenerContext ctx)
		{
			var req = ctx.Request;
			var parms = HttpUtility.ParseQueryString(req.Url.Query);
			if (req.HasEntityBody)
			{
				using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
					parms.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
			}
			string action = req.Url.Segments[req.Url.Segments.Length - 1].Trim('/');

			int status = 200;
			string body;
			bool json = false;
			try
			{
				object result;
				if (!server.TryRun(action, new Args(parms), out result))
				{
					status = 404;
					body = "unknown action " + action;
				}
				else if (result is string s)
					body = s;
				else
				{
					body = JsonConvert.SerializeObject(result);
					json = true;
				}
			}
			catch (ServerError e) { status = e.Status; body = e.Message; }
			catch (Exception e)
			{
				// Unreadable parameters are the caller's fault; anything else is a fault here.
				status = e is FormatException || e is ArgumentException || e is OverflowException ? 400 : 500;
				body = e.Message;
			}

			Console.WriteLine(req.HttpMethod + " " + action + " -> " + status + (status != 200 ? " " + body : ""));
			var bytes = Encoding.UTF8.GetBytes(body);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = (json ? "application/json" : "text/plain") + "; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}
	}

	/// <summary>An answer other than 200: the status and the text sent with it.</summary>
	class ServerError : Exception
	{
		public int Status;
		public ServerError(int status, string message) : base(message) { Status = status; }
	}

	/// <summary>The request's parameters (query and form together) read as the client writes them.</summary>
	class Args
	{
		readonly NameValueCollection p;
		public Args(NameValueCollection p) { this.p = p; }

		public string S(string key) { return p[key]; }
		public int I(string key, int def = 0) { int v; return int.TryParse(p[key], out v) ? v : def; }
		/// <summary>Bools arrive as True/False.</summary>
		public bool B(string key) { bool v; return bool.TryParse(p[key], out v) && v; }
		/// <summary>Lists arrive "_"-joined; absent gives an empty list.</summary>
		public string[] List(string key) { return string.IsNullOrEmpty(p[key]) ? new string[0] : p[key].Split('_'); }
		public int[] Ints(string key) { return List(key).Select(int.Parse).ToArray(); }
		/// <summary>Dates arrive as "YYYYsMsDsHsMsS"; absent or malformed gives null.</summary>
		public DateTime? Date(string key)
		{
			var f = (p[key] ?? "").Split('s');
			int[] n = new int[6];
			if (f.Length != 6 || f.Where((x, i) => !int.TryParse(x, out n[i])).Any())
				return null;
			try { return new DateTime(n[0], n[1], n[2], n[3], n[4], n[5]); }
			catch (ArgumentOutOfRangeException) { return null; }
		}
	}
}
