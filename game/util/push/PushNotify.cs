using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace game.util.push
{
	/// <summary>
	/// Registration with the push notification service: hands the device's registration id to
	/// the caller, which sends it to the server.
	/// </summary>
	public static class PushNotify
	{
		private static string id_;

		/// <summary>Calls onId with the registration id.</summary>
		public static void getId(Action<string> onId)
		{
			if (id_ == null) {
				id_ = makeId();
			}
			onId(id_);
		}

		// This device has no push service: the id is made from the app's data folder, so it stays
		// the same from run to run.
		private static string makeId()
		{
			using (var sha = SHA1.Create()) {
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Application.persistentDataPath));
				return "push-" + BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
			}
		}
	}
}
