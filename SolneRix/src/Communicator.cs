using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SolneRix
{
	/// <summary>
	/// The outcome of one request. Error is never null when Success is false.
	/// </summary>
	public class Result<T>
	{
		public bool Success { get; set; }
		/// <summary>The response body as text (also kept when the status is an error).</summary>
		public string Raw { get; set; }
		/// <summary>The body parsed as T (the raw text when T is string).</summary>
		public T Data { get; set; }
		/// <summary>The HTTP status or the exception that ended the request.</summary>
		public Exception Error { get; set; }
	}

	/// <summary>
	/// Sends one action to the games service over HTTP: GET with the parameters in the query
	/// string, POST as a form, both to endPoint/action. Replies are queued and handed to their
	/// callbacks by DispatchCallbacks, which the game calls each frame, so callbacks run on the
	/// game's thread.
	/// </summary>
	public class Communicator
	{
		static readonly HttpClient http = new HttpClient();
		static readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();

		private readonly string endPoint;

		public Communicator(string endPoint)
		{
			this.endPoint = endPoint;
		}

		/// <summary>
		/// Starts the request and returns at once; callback (may be null) gets the result later,
		/// from DispatchCallbacks. Failures land in the result, they are never thrown.
		/// </summary>
		public void SendPayload<T>(string method, string action, Dictionary<string, object> parms, Action<Result<T>> callback)
		{
			Task.Run(async () =>
			{
				var result = await Send<T>(method, action, parms);
				if (callback != null)
					pending.Enqueue(() => callback(result));
			});
		}

		/// <summary>
		/// Runs the callbacks of the replies that have arrived. Called from the game's Update.
		/// </summary>
		public static void DispatchCallbacks()
		{
			Action callback;
			while (pending.TryDequeue(out callback))
			{
				try
				{
					callback();
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("SolneRix: a service callback failed: " + e);
				}
			}
		}

		private async Task<Result<T>> Send<T>(string method, string action, Dictionary<string, object> parms)
		{
			var result = new Result<T>();
			try
			{
				var url = endPoint.EndsWith("/") ? endPoint + action : endPoint + "/" + action;
				var fields = new List<KeyValuePair<string, string>>();
				if (parms != null)
				{
					foreach (var p in parms)
					{
						if (p.Value != null)
							fields.Add(new KeyValuePair<string, string>(p.Key, Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
					}
				}

				HttpResponseMessage response;
				if (string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase))
				{
					var query = new StringBuilder();
					foreach (var f in fields)
					{
						query.Append(query.Length == 0 ? "?" : "&");
						query.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
					}
					response = await http.GetAsync(url + query);
				}
				else
				{
					response = await http.PostAsync(url, new FormUrlEncodedContent(fields));
				}

				using (response)
				{
					result.Raw = await response.Content.ReadAsStringAsync();
					if (!response.IsSuccessStatusCode)
					{
						result.Error = new HttpRequestException(string.Format("HTTP {0} {1}", (int)response.StatusCode, response.ReasonPhrase), null, response.StatusCode);
						return result;
					}
				}

				if (typeof(T) == typeof(string))
					result.Data = (T)(object)result.Raw;
				else
					result.Data = JsonConvert.DeserializeObject<T>(result.Raw);
				if (result.Data == null)
				{
					result.Error = new Exception("The service sent an empty reply to " + action);
					return result;
				}
				result.Success = true;
			}
			catch (Exception e)
			{
				result.Success = false;
				result.Error = e;
			}
			return result;
		}
	}
}
