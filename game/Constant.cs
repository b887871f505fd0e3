using System;

namespace game
{
	/// <summary>
	/// Keys of the current session and the server's addresses.
	/// </summary>
	public static class Constant
	{
		/// <summary>
		/// Shared key of the session (Title sets it from the session reply); null sends unkeyed.
		/// </summary>
		public static string kWebCryptoKey = null;

		/// <summary>
		/// Nonce of the last login.
		/// </summary>
		public static string k = string.Empty;

		public static class Net
		{
			/// <summary>
			/// Base URL of the game server: the environment variable GAME_SERVER_URL, or this
			/// machine's loopback address. Every URL below derives from it.
			/// </summary>
			public static readonly string kServerURL = serverURL();

			public static readonly string kAPIURL         = kServerURL + "/api";
			public static readonly string kHandshakeURL   = kServerURL + "/native/handshake";
			public static readonly string kSessionURL     = kServerURL + "/native/session";
			public static readonly string kResourceURL    = kServerURL + "/resources/";
			public static readonly string kInformationURL = kServerURL + "/information/";

			/// <summary>
			/// This is the Android build.
			/// </summary>
			public static readonly bool IsApple_ = false;

			/// <summary>
			/// Version of the resource archive; the cache clear sets the saved one to 0, so it is
			/// never 0.
			/// </summary>
			public static readonly int KResourceVersion = 1;

			/// <summary>
			/// Versions that a patch can update from, instead of a full download.
			/// </summary>
			public static readonly int[] KResourcePatchVersions = new int[0];

			public static string getGachaInformationURL(int id)
			{
				return kInformationURL + "gacha/" + id;
			}

			public static string getTransferUrl(string uuid)
			{
				return kServerURL + "/transfer/" + uuid;
			}

			public static string getSupportURL(string uuid)
			{
				return kServerURL + "/support/" + uuid;
			}

			public static string getRegisterBridgeUrl(string uuid)
			{
				return kServerURL + "/bridge/" + uuid;
			}

			private static string serverURL()
			{
				var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
				if (string.IsNullOrEmpty(url)) {
					url = "http://127.0.0.1:8080";
				}

				return url.TrimEnd('/');
			}
		}
	}
}
