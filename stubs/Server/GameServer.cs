// Stand-in for the game server: HTTP on the loopback address at the URLs of game.Constant.Net.
// The API speaks the wire format of game.net.WebAPI (its top comment), framed by the game's own
// Serializer and ciphered by its BinaryConverter; every reply is keyed "Class#method".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using game.util;

namespace server
{
	/// <summary>
	/// A refusal of one call: the status the reply carries (the codes of the API classes'
	/// getErrorData) and its message.
	/// </summary>
	public class Refusal : Exception
	{
		public readonly int code;
		// The call's own result, for a refusal that still tells something (may be null).
		public readonly Dictionary<string, object> result;

		public Refusal(int code, string message, Dictionary<string, object> result = null) : base(message)
		{
			this.code = code;
			this.result = result;
		}
	}

	public class GameServer
	{
		public const int kStatusOK = 200;
		public const int kStatusTransferred = 301;

		private const string kHeaderUUID = "SP-UUID";
		private const string kHeaderHash = "SP-HASH";
		// Serializer.toHash's key while no session key is set.
		private const string kUnkeyedHashKey = "hhh";
		// The mask ExternalResources.parse takes off an archive's header size.
		private const long kPackHeaderMask = 3476955617879433504L;
		private const int kMaxSessions = 4;

		// A 1x1 PNG for every banner.
		private static readonly byte[] kBanner = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		private readonly string url_;
		private readonly string basePath_;
		private readonly State state_ = new State();
		private readonly Handlers handlers_;
		private readonly object lock_ = new object();
		private HttpListener listener_;
		private Task loop_;

		/// <summary>
		/// url: the base URL, on 127.0.0.1 or localhost (the game's GAME_SERVER_URL).
		/// </summary>
		public GameServer(string url)
		{
			var uri = new Uri(url.TrimEnd('/') + "/");
			if (!uri.IsLoopback || uri.Scheme != "http") {
				throw new ArgumentException("the server answers on http://127.0.0.1 only: " + url);
			}
			url_ = uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
			basePath_ = uri.AbsolutePath.TrimEnd('/');
			handlers_ = new Handlers(state_);
		}

		public string url
		{
			get { return url_; }
		}

		public State state
		{
			get { return state_; }
		}

		/// <summary>
		/// Whether the first login of a day carries the login bonus (default true).
		/// </summary>
		public bool isLoginBonus
		{
			get { return state_.isLoginBonus; }
			set { state_.isLoginBonus = value; }
		}

		/// <summary>
		/// A base URL on a free loopback port, for tests.
		/// </summary>
		public static string freeURL()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return "http://127.0.0.1:" + port;
		}

		public GameServer start()
		{
			listener_ = new HttpListener();
			listener_.Prefixes.Add(url_ + "/");
			listener_.Start();
			loop_ = Task.Run(loop);
			return this;
		}

		public void stop()
		{
			var l = listener_;
			listener_ = null;
			if (l != null) {
				l.Close();
			}
			if (loop_ != null) {
				try {
					loop_.Wait(2000);
				} catch (AggregateException) {
				}
				loop_ = null;
			}
		}

		private async Task loop()
		{
			var l = listener_;
			while (l != null && l.IsListening) {
				HttpListenerContext context;
				try {
					context = await l.GetContextAsync().ConfigureAwait(false);
				} catch (Exception) {
					break;
				}
				_ = Task.Run(() => serve(context));
			}
		}

		private void serve(HttpListenerContext context)
		{
			var request  = context.Request;
			var response = context.Response;
			var path = request.Url.AbsolutePath;
			if (basePath_.Length > 0 && path.StartsWith(basePath_, StringComparison.Ordinal)) {
				path = path.Substring(basePath_.Length);
			}
			string log = request.HttpMethod + " " + path;
			int code = 200;
			try {
				var body = read(request.InputStream);
				if (request.HttpMethod == "POST" && path == "/api") {
					string calls;
					code = serveAPI(request, response, body, out calls);
					log += " " + calls;
				} else if (request.HttpMethod == "POST" && path == "/native/handshake") {
					write(response, 200, "text/plain", Encoding.UTF8.GetBytes(state_.newKey(16)));
				} else if (request.HttpMethod == "POST" && path == "/native/session") {
					code = serveSession(response, body);
				} else if (request.HttpMethod == "GET" && path.StartsWith("/resources/banner/") && path.EndsWith(".png")) {
					write(response, 200, "image/png", kBanner);
				} else if (request.HttpMethod == "GET" && (path.StartsWith("/resources/pack/") || path.StartsWith("/resources/patch/"))) {
					write(response, 200, "application/octet-stream", pack());
				} else if (request.HttpMethod == "GET") {
					code = servePage(response, path, request.QueryString["code"]);
				} else {
					code = 404;
					write(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
				}
			} catch (Exception e) {
				code = 500;
				log += " " + e.GetType().Name + ": " + e.Message;
				try {
					write(response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
				} catch (Exception) {
				}
			}
			Console.WriteLine(log + " " + code);
		}

		// ---- API ----

		/// <summary>
		/// One WebAPI batch: checks the hash with the key of the user's session, runs the calls in
		/// order and answers them in one reply; the first refusal stops the batch and gives the
		/// reply's status.
		/// </summary>
		private int serveAPI(HttpListenerRequest request, HttpListenerResponse response, byte[] body, out string calls)
		{
			calls = "[]";
			var uuid = request.Headers[kHeaderUUID] ?? string.Empty;
			var hash = fromHex(request.Headers[kHeaderHash] ?? string.Empty);

			lock (lock_) {
				UserData user = null;
				Session session = null;
				if (uuid.Length > 0) {
					user = state_.find(uuid);
					if (user != null) {
						session = user.sessions.Find(o => isValidHash(body, hash, o.key));
					}
					if (session == null) {
						write(response, 401, "text/plain", Encoding.UTF8.GetBytes("unknown user or session"));
						return 401;
					}
				} else if (!isValidHash(body, hash, null)) {
					write(response, 400, "text/plain", Encoding.UTF8.GetBytes("bad hash"));
					return 400;
				}
				var key = session != null ? session.key : null;

				Dictionary<string, object> frame;
				try {
					frame = decode(body, key);
				} catch (Exception) {
					frame = null;
				}
				var list = frame == null ? null : frame.ContainsKey("calls") ? frame["calls"] as Dictionary<string, object>[] : null;
				if (list == null) {
					write(response, 400, "text/plain", Encoding.UTF8.GetBytes("unreadable request"));
					return 400;
				}

				var names = new List<string>();
				foreach (var call in list) {
					names.Add(call["class"] + "#" + call["method"]);
				}
				calls = "[" + string.Join(", ", names) + "]";

				var reply = new Dictionary<string, object>();
				int status = kStatusOK;
				string error = null;
				if (user != null && session.fullUnique != user.fullUnique) {
					status = kStatusTransferred;
					error = "the account was transferred to another device";
				} else {
					for (var i = 0; i < list.Length; ++i) {
						var args = list[i].ContainsKey("args") ? list[i]["args"] as Dictionary<string, object> : null;
						try {
							foreach (var pair in handlers_.run(user, names[i], args ?? new Dictionary<string, object>())) {
								reply[pair.Key] = pair.Value;
							}
						} catch (Refusal r) {
							if (r.result != null) {
								reply[names[i]] = r.result;
							}
							status = r.code;
							error = r.Message;
							break;
						} catch (Exception e) {
							status = 500;
							error = names[i] + ": " + e.Message;
							Console.WriteLine(names[i] + ": " + e);
							break;
						}
					}
				}
				reply["status"] = status;
				if (error != null) {
					reply["error"] = error;
				}

				var data = encode(reply, key);
				response.Headers[kHeaderHash] = toHex(Serializer.toHash(data, key ?? kUnkeyedHashKey));
				write(response, 200, "application/octet-stream", data);
				return status;
			}
		}

		private static bool isValidHash(byte[] body, byte[] hash, string key)
		{
			if (hash == null || hash.Length != 20) {
				return false;
			}
			var expected = Serializer.toHash(body, key ?? kUnkeyedHashKey);
			for (var i = 0; i < 20; ++i) {
				if (expected[i] != hash[i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Body to frame: the converter with the session key (none before the session), the
		/// rotate key taken from the body, then the Serializer.
		/// </summary>
		private static Dictionary<string, object> decode(byte[] body, string key)
		{
			var converter = new BinaryConverter();
			converter.setEnvironment(key == null ? null : Encoding.UTF8.GetBytes(key), new byte[32]);
			using (var stream = new MemoryStream(converter.revert(body)))
			using (var reader = new BinaryReader(stream)) {
				return Serializer.make(reader);
			}
		}

		private byte[] encode(Dictionary<string, object> reply, string key)
		{
			var rotate = new byte[32];
			state_.random.NextBytes(rotate);
			var converter = new BinaryConverter();
			converter.setEnvironment(key == null ? null : Encoding.UTF8.GetBytes(key), rotate);
			return converter.convert(Serializer.make(reply));
		}

		// ---- session ----

		/// <summary>
		/// {"UUID": device id, "nativeToken", "deviceType"} to {"nativeSessionId",
		/// "sharedSecurityKey"}, gzipped. A device id of a user this server does not hold (it
		/// restarted) gets a new user with the same ids.
		/// </summary>
		private int serveSession(HttpListenerResponse response, byte[] body)
		{
			string device;
			try {
				using (var json = JsonDocument.Parse(body)) {
					device = json.RootElement.GetProperty("UUID").GetString();
				}
			} catch (Exception) {
				device = null;
			}

			Session session = null;
			lock (lock_) {
				UserData user = null;
				if (!string.IsNullOrEmpty(device) && !state_.devices.TryGetValue(device, out user)) {
					var dash = device.IndexOf('-');
					var id = dash > 0 ? device.Substring(0, dash) : null;
					if (id != null && state_.find(id) == null) {
						user = handlers_.createUser(id, device, "名も無き冒険者", "Android");
						Console.WriteLine("session: user " + id + " made again for its device id");
					}
				}
				if (user != null) {
					session = new Session();
					session.key = state_.newKey(16);
					session.sessionId = state_.newKey(16);
					session.fullUnique = device;
					user.sessions.Add(session);
					if (user.sessions.Count > kMaxSessions) {
						user.sessions.RemoveAt(0);
					}
				}
			}
			if (session == null) {
				write(response, 404, "text/plain", Encoding.UTF8.GetBytes("unknown device"));
				return 404;
			}

			var text = JsonSerializer.Serialize(new Dictionary<string, string> {
				{ "nativeSessionId", session.sessionId },
				{ "sharedSecurityKey", session.key },
			});
			byte[] zipped;
			using (var stream = new MemoryStream()) {
				using (var gzip = new GZipStream(stream, CompressionLevel.Fastest, true)) {
					var b = Encoding.UTF8.GetBytes(text);
					gzip.Write(b, 0, b.Length);
				}
				zipped = stream.ToArray();
			}
			response.Headers["Content-Encoding"] = "gzip";
			write(response, 200, "application/json", zipped);
			return 200;
		}

		// ---- resources and pages ----

		/// <summary>
		/// The resource archive as ExternalResources.parse reads it: the header size masked, the
		/// converted header (count, then count + 1 entries of name, offset and size) and the
		/// converted entries. It holds one entry, "version", the resource version.
		/// </summary>
		private static byte[] pack()
		{
			var converter = new BinaryConverter();
			converter.setEnvironment(null, null);
			var entry = converter.convert(Encoding.UTF8.GetBytes(game.Constant.Net.KResourceVersion.ToString()));
			var name = Encoding.UTF8.GetBytes("version");

			byte[] header;
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream)) {
				writer.Write(0);
				writer.Write((byte)name.Length);
				writer.Write(name);
				writer.Write(0);
				writer.Write(entry.Length);
				writer.Flush();
				header = converter.convert(stream.ToArray());
			}

			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream)) {
				writer.Write((long)header.Length ^ kPackHeaderMask);
				writer.Write(header);
				writer.Write(entry);
				writer.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The web pages the game opens: /bridge/{device id} shows the account's transfer code,
		/// /transfer/{uuid}?code= links a transfer to the account of that code, the others are
		/// plain notices.
		/// </summary>
		private int servePage(HttpListenerResponse response, string path, string code)
		{
			string text;
			int status = 200;
			lock (lock_) {
				UserData user;
				if (path.StartsWith("/bridge/") && state_.devices.TryGetValue(path.Substring(8), out user)) {
					if (user.transferCode == null) {
						user.transferCode = state_.newKey(4).ToUpperInvariant();
					}
					text = "<p>引継ぎコード: <b id=\"code\">" + user.transferCode + "</b></p>";
				} else if (path.StartsWith("/transfer/") && state_.transfers.ContainsKey(path.Substring(10))) {
					var uuid = path.Substring(10);
					user = null;
					foreach (var u in state_.users.Values) {
						if (code != null && u.transferCode == code.Trim().ToUpperInvariant()) {
							user = u;
						}
					}
					if (user != null) {
						state_.transfers[uuid] = user.id;
						text = "<p>引継ぎの準備ができました。ゲームに戻って引継ぎを押してください。</p>";
					} else {
						text = (code != null ? "<p>コードが違います。</p>" : "")
							+ "<form><input name=\"code\"><button>引継ぐ</button></form>";
					}
				} else if (path.StartsWith("/information") || path.StartsWith("/support/")) {
					text = "<p>お知らせはありません。</p>";
				} else {
					status = 404;
					text = "<p>not found</p>";
				}
			}
			write(response, status, "text/html; charset=utf-8",
				Encoding.UTF8.GetBytes("<!DOCTYPE html><html><body>" + text + "</body></html>"));
			return status;
		}

		// ---- helpers ----

		private static byte[] read(Stream input)
		{
			using (var stream = new MemoryStream()) {
				input.CopyTo(stream);
				return stream.ToArray();
			}
		}

		private static void write(HttpListenerResponse response, int status, string type, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.OutputStream.Close();
		}

		private static string toHex(byte[] bytes)
		{
			return Convert.ToHexString(bytes).ToLowerInvariant();
		}

		private static byte[] fromHex(string text)
		{
			try {
				return Convert.FromHexString(text.Trim());
			} catch (FormatException) {
				return null;
			}
		}
	}
}
