/*
 * Tests GlobalServices end to end against a loopback HttpListener that Serve starts for each test.
 * Each test subscribes to a completed event, makes the call, pumps Communicator.DispatchCallbacks
 * through RunFramesUntil until the handler fires, then asserts on the captured request and the
 * event data.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using SolneRix;
using SolneRix.MinetixGamesServiceReference;
using Xunit;

namespace TKara.Tests
{
	/// <summary>
	/// GlobalServices calls sent through Communicator to a loopback HttpListener.
	/// </summary>
	public class ServiceClientTests
	{
		[Fact]
		public void SignIn_UserDataComesBackParsed()
		{
			string path = null, platform = null;
			// The handler runs on the listener's background task. path and platform are read only
			// after the completed event arrives, which comes after the reply.
			using (var listener = Serve((req, form) =>
			{
				path = req.HttpMethod + " " + req.Url.AbsolutePath;
				platform = form["platform"];
				var user = new UserData { UserName = form["username"], DisplayName = "Player " + form["username"], UserID = 42, UserKey = "key42" };
				return (200, JsonConvert.SerializeObject(user));
			}, out var services))
			{
				UserDataEventArgs got = null;
				services.SignInCompletedEvent += (s, e) => got = e;
				services.SignIn("alice", "secret", -1, null, 7);
				RunFramesUntil(() => got != null);

				Assert.NotNull(got);
				Assert.Equal("POST /GS/service.ashx/SignInSecurePlatform", path);
				Assert.Equal("3", platform);
				Assert.Equal("alice", got.userData.UserName);
				Assert.Equal("Player alice", got.userData.DisplayName);
				Assert.Equal(42, got.userData.UserID);
				Assert.Null(got.userData.Error);
			}
		}

		[Fact]
		public void RefusedCall_EventStillComesWithTheError()
		{
			// Every request gets status 500. This checks that a failed call still raises the
			// completed event, with the status in Error, instead of leaving got null.
			using (var listener = Serve((req, form) => (500, "server broke"), out var services))
			{
				UserDataEventArgs got = null;
				services.CreateUserCompletedEvent += (s, e) => got = e;
				services.CreateUser("bob", "bob@example.org", "secret", -1, null, 7);
				RunFramesUntil(() => got != null);

				Assert.NotNull(got);
				Assert.Contains("500", got.userData.Error);
			}
		}

		/// <summary>Drains the replies as the game's Update does each frame, for up to 10 s.</summary>
		static void RunFramesUntil(Func<bool> done)
		{
			var end = DateTime.UtcNow.AddSeconds(10);
			// Stops when done holds or after ten seconds. A timeout does not throw, so callers
			// follow it with Assert.NotNull.
			while (!done() && DateTime.UtcNow < end)
			{
				Communicator.DispatchCallbacks();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Starts a listener on a free loopback port that answers each request with answer(request,
		/// form or query fields), and creates GlobalServices with TKARA_SERVICE_URL pointing at it.
		/// </summary>
		static HttpListener Serve(Func<HttpListenerRequest, System.Collections.Specialized.NameValueCollection, (int, string)> answer, out GlobalServices services)
		{
			// Binding port 0 lets the OS pick a free port. The probe is stopped so the
			// HttpListener can bind that number.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					// GetContextAsync throws once the listener is disposed at the end of the
					// test's using block, and that ends this loop.
					try { ctx = await listener.GetContextAsync(); } catch { return; }
					var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
					// For GET the fields come from the URL query, otherwise from the urlencoded
					// body, so answer gets the same kind of collection either way.
					var (status, reply) = answer(ctx.Request, HttpUtility.ParseQueryString(ctx.Request.HttpMethod == "GET" ? ctx.Request.Url.Query : body));
					ctx.Response.StatusCode = status;
					var bytes = Encoding.UTF8.GetBytes(reply);
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				}
			});

			var old = Environment.GetEnvironmentVariable("TKARA_SERVICE_URL");
			// The variable is set only around the constructor and then put back, so other code
			// sees its previous value.
			Environment.SetEnvironmentVariable("TKARA_SERVICE_URL", "http://127.0.0.1:" + port + "/GS/service.ashx");
			services = new GlobalServices();
			Environment.SetEnvironmentVariable("TKARA_SERVICE_URL", old);
			return listener;
		}
	}
}
