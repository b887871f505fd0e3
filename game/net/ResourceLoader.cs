using System;
using System.Collections;

using game.common;
using game.save;
using lib.net;
using UnityEngine;

namespace game.net
{
	/// <summary>
	/// Downloads the resource archive of a version and stores it in ExternalResources.
	/// A full archive is GET Constant.Net.kResourceURL + "pack/" + version and replaces what is
	/// stored; from a version listed as patchable, GET kResourceURL + "patch/" + from + "/" + to
	/// adds to it. The body is the archive as ExternalResources.parse reads it.
	/// </summary>
	public class ResourceLoader : MonoSingleton<ResourceLoader>
	{
		private const int kTimeout = 300;

		private int current_;
		private int version_;
		private int[] patchVersions_;
		private Action onComplete_;
		private Action onError_;
		private Action<int, int, float> onProgress_;

		/// <summary>
		/// Brings the stored archive from version current to version. onProgress gets the entries
		/// stored, their count and the part of the current one (0 while downloading).
		/// </summary>
		public void get(int current, int version, int[] patchVersions, Action onComplete, Action onError, Action<int, int, float> onProgress)
		{
			current_       = current;
			version_       = version;
			patchVersions_ = patchVersions ?? new int[0];
			onComplete_    = onComplete;
			onError_       = onError;
			onProgress_    = onProgress;

			StartCoroutine(load());
		}

		/// <summary>
		/// Repeats the last get.
		/// </summary>
		public void reget()
		{
			StartCoroutine(load());
		}

		private IEnumerator load()
		{
			var isPatch = Array.IndexOf(patchVersions_, current_) >= 0;
			var url = isPatch
				? Constant.Net.kResourceURL + "patch/" + current_ + "/" + version_
				: Constant.Net.kResourceURL + "pack/" + version_;

			var isDone = false;
			byte[] bytes = null;

			var data = new Connector.ConnectionRequireData();
			data.url     = url;
			data.timeout = kTimeout;
			data.onComplete = (WWW www) => {
				bytes  = www.bytes;
				isDone = true;
			};
			data.onError = (WWW www) => {
				Debug.LogWarning("ResourceLoader: " + url + ": " + (www.isDone ? www.error : "timeout"));
				isDone = true;
			};
			data.onConnecting = (WWW www) => {
				progress(0, 0, www.progress);
			};
			Connector.instance().require(data);

			while (!isDone) {
				yield return null;
			}

			if (bytes == null || bytes.Length == 0) {
				error();
				yield break;
			}

			// Entries are stored one a frame, so the gauge moves while they are written.
			var resources = ISingleton<ExternalResources>.instance();
			IEnumerator parse;
			ExternalResources.ParallelContext context;
			try {
				if (!isPatch) {
					resources.remove();
				}
				context = resources.beginToParseParallel(bytes);
				parse   = resources.parseParallel(context);
			} catch (Exception e) {
				Debug.LogWarning("ResourceLoader: " + e.Message);
				error();
				yield break;
			}

			while (true) {
				try {
					if (!parse.MoveNext()) {
						break;
					}
				} catch (Exception e) {
					Debug.LogWarning("ResourceLoader: " + e.Message);
					error();
					yield break;
				}
				// The archive holds count + 1 entries.
				progress(context.current + 1, context.count + 1, 0f);

				yield return parse.Current;
			}

			if (SaveSystem.isError) {
				error();
				yield break;
			}

			if (onComplete_ != null) {
				onComplete_();
			}
		}

		private void progress(int now, int max, float f)
		{
			if (onProgress_ != null) {
				onProgress_(now, max, f);
			}
		}

		private void error()
		{
			if (onError_ != null) {
				onError_();
			}
		}
	}
}
