// Wire format of the game API (one POST to Constant.Net.kAPIURL per connect):
//
// Request
//   body    = Serializer.getEncryptHashedData(Serializer.make(frame))
//   frame   = { "k": string (Constant.k, the nonce of the last login; "" before it),
//               "calls": Dictionary<string,object>[] in the order queued, each
//                 { "class": string ("User"), "method": string (the wire name, "login"),
//                   "args": Dictionary<string,object> (the names each API method gives) } }
//   headers = "content-type: application/octet-stream" (WWWBehaviour),
//             "SP-UUID: " SaveData.unique ("" for a user not created yet, and during transfer),
//             "SP-HASH: " lower-case hex of Serializer.toHash(body), HMAC-SHA1 of the body as sent.
//   Key: Constant.kWebCryptoKey, the sharedSecurityKey of the session reply, or none (null) with
//   SP-UUID "": Title clears the key before createUser and the transfer calls, which go without a
//   user id. So the server keys by SP-UUID: "" unkeyed (toHash then uses Serializer's fallback
//   key), otherwise the last session key of that user (the session names the user by fullUnique).
//
// Reply (HTTP 200)
//   body    = Serializer.getEncryptHashedData(Serializer.make(reply)), with the request's key
//   reply   = { "status": int, "error": string (may be absent),
//               "Class#method": Dictionary, the reply of each call by its wire name ("Unit#evolve") }
//   Values carry the exact types callers cast to (int, long, bool, string, int[], long[],
//   string[], Dictionary<string,object>, Dictionary<string,object>[]).
//   headers = "SP-HASH: " lower-case hex of Serializer.toHash(body), with the request's key.
//
// Codes
//   status 2xx  -> successFunc(status, reply, body); 200 is success.
//   other       -> failureFunc(status, reply["error"], reply): 301 = the account was already
//                  transferred; the other codes are those of the API classes' getErrorData.
//   HTTP error  -> failureFunc(HTTP status, or kErrorNoResponse when there is none, www.error, null).
//   bad reply   -> failureFunc(kErrorInvalidReply, ..., null): empty body, wrong hash, unreadable.
using System;
using System.Collections.Generic;
using System.Text;

using game.common;
using game.save;
using game.util;
using lib.net;
using UnityEngine;

namespace game.net
{
	/// <summary>
	/// Queues the calls of the API classes built on it and sends them in one request.
	/// </summary>
	public class WebAPI
	{
		public const int kStatusOK          = 200;
		public const int kErrorNoResponse   = -1;
		public const int kErrorInvalidReply = -2;

		private const string kHeaderUUID = "SP-UUID";
		private const string kHeaderHash = "SP-HASH";

		private List<Dictionary<string, object>> calls_ = new List<Dictionary<string, object>>();
		private Dictionary<string, object> result_;

		/// <summary>
		/// Queues one call; nothing is sent before connect.
		/// </summary>
		internal void add(string clazz, string method, Dictionary<string, object> args)
		{
			var call = new Dictionary<string, object>();
			call.Add("class", clazz);
			call.Add("method", method);
			call.Add("args", args);

			calls_.Add(call);
		}

		/// <summary>
		/// The reply of one call of the last connect (empty when there is none).
		/// </summary>
		internal Dictionary<string, object> resultOf(string clazz, string method)
		{
			return apiOf(result_, clazz, method);
		}

		/// <summary>
		/// Sends every queued call in one request. parameters, when not null, gets the progress of
		/// the request.
		/// </summary>
		public void connect(string url, Action<float> parameters,
			Action<int, Dictionary<string, object>, byte[]> successFunc,
			Action<int, string, Dictionary<string, object>> failureFunc)
		{
			var frame = new Dictionary<string, object>();
			frame.Add("k", Constant.k ?? string.Empty);
			frame.Add("calls", calls_.ToArray());
			calls_ = new List<Dictionary<string, object>>();

			var body = Serializer.getEncryptHashedData(Serializer.make(frame));

			var data = new Connector.ConnectionRequireData();
			data.url  = url;
			data.body = body;
			data.headers.Add(kHeaderUUID, ISingleton<SaveData>.instance().unique ?? string.Empty);
			data.headers.Add(kHeaderHash, toHex(Serializer.toHash(body)));

			data.onComplete = (WWW www) => {
				onReply(www, successFunc, failureFunc);
			};
			data.onError = (WWW www) => {
				if (failureFunc != null) {
					failureFunc(statusOf(www), www.isDone ? www.error : "timeout", null);
				}
			};
			if (parameters != null) {
				data.onConnecting = (WWW www) => {
					parameters(www.progress);
				};
			}

			Connector.instance().require(data);
		}

		/// <summary>
		/// Downloads a file (a GET on the sub stream, beside the API calls).
		/// </summary>
		public void connectResourceTexture(string url, Action<WWW> onComplete, Action<WWW> onConnecting, Action<WWW> onError)
		{
			var data = new Connector.ConnectionRequireData();
			data.url       = url;
			data.useStream = Connector.kSubStream;

			data.onComplete = (WWW www) => {
				if (onComplete != null) {
					onComplete(www);
				}
			};
			data.onError = (WWW www) => {
				if (onError != null) {
					onError(www);
				}
			};
			if (onConnecting != null) {
				data.onConnecting = (WWW www) => {
					onConnecting(www);
				};
			}

			Connector.instance().require(data);
		}

		/// <summary>
		/// The sub-dictionary of "Class#method" in a reply, or an empty one.
		/// </summary>
		public static Dictionary<string, object> apiOf(Dictionary<string, object> result, string clazz, string method)
		{
			object value;
			if (result != null && result.TryGetValue(clazz + "#" + method, out value)) {
				var api = value as Dictionary<string, object>;
				if (api != null) {
					return api;
				}
			}

			return new Dictionary<string, object>();
		}

		/// <summary>
		/// A dictionary as text, for logs.
		/// </summary>
		public static string dump(Dictionary<string, object> dict)
		{
			var s = new StringBuilder();
			dump(s, dict);

			return s.ToString();
		}

		private static void dump(StringBuilder s, object value)
		{
			if (value == null) {
				s.Append("null");
			} else if (value is Dictionary<string, object>) {
				s.Append("{");
				var first = true;
				foreach (var pair in (Dictionary<string, object>)value) {
					if (!first) {
						s.Append(", ");
					}
					first = false;
					s.Append(pair.Key).Append(": ");
					dump(s, pair.Value);
				}
				s.Append("}");
			} else if (value is string) {
				s.Append('"').Append((string)value).Append('"');
			} else if (value is Array) {
				s.Append("[");
				var first = true;
				foreach (var e in (Array)value) {
					if (!first) {
						s.Append(", ");
					}
					first = false;
					dump(s, e);
				}
				s.Append("]");
			} else {
				s.Append(value);
			}
		}

		private void onReply(WWW www,
			Action<int, Dictionary<string, object>, byte[]> successFunc,
			Action<int, string, Dictionary<string, object>> failureFunc)
		{
			var raw = www.bytes;

			Dictionary<string, object> reply = null;
			if (raw != null && raw.Length > 0 && isValidHash(www, raw)) {
				try {
					reply = Serializer.makeWithDecrypt(raw);
				} catch (Exception e) {
					Debug.LogWarning("WebAPI: unreadable reply: " + e.Message);
					reply = null;
				}
			}

			if (reply == null || !(reply.ContainsKey("status") && reply["status"] is int)) {
				if (failureFunc != null) {
					failureFunc(kErrorInvalidReply, "invalid reply", null);
				}
				return;
			}

			result_ = reply;

			int status = (int)reply["status"];
			if (status / 100 == 2) {
				if (successFunc != null) {
					successFunc(status, reply, raw);
				}
			} else {
				object error;
				reply.TryGetValue("error", out error);
				if (failureFunc != null) {
					failureFunc(status, error as string, reply);
				}
			}
		}

		private static bool isValidHash(WWW www, byte[] body)
		{
			foreach (var header in www.responseHeaders) {
				if (string.Equals(header.Key.Trim(), kHeaderHash, StringComparison.OrdinalIgnoreCase)) {
					var hash = fromHex(header.Value.Trim());
					return hash != null && hash.Length == 20 && Serializer.isValidHash(body, hash);
				}
			}

			return false;
		}

		/// <summary>
		/// The HTTP status of the status line ("HTTP/1.1 404 Not Found"), or kErrorNoResponse.
		/// </summary>
		private static int statusOf(WWW www)
		{
			string line;
			if (www.isDone && www.responseHeaders.TryGetValue("STATUS", out line)) {
				var parts = line.Split(' ');
				int status;
				if (parts.Length > 1 && int.TryParse(parts[1], out status)) {
					return status;
				}
			}

			return kErrorNoResponse;
		}

		private static string toHex(byte[] bytes)
		{
			var s = new StringBuilder(bytes.Length * 2);
			foreach (var b in bytes) {
				s.Append(b.ToString("x2"));
			}

			return s.ToString();
		}

		private static byte[] fromHex(string text)
		{
			if (text.Length % 2 != 0) {
				return null;
			}

			var bytes = new byte[text.Length / 2];
			for (var i = 0; i < bytes.Length; ++i) {
				if (!byte.TryParse(text.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i])) {
					return null;
				}
			}

			return bytes;
		}
	}
}
