using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using game.util;
using game.save;


namespace game {
	namespace common {
		/// <summary>
		/// アセットの非同期ロードを行うシーン.
		/// 
		/// 使用場所: あらゆる場所
		/// 依存: ExternalResources, PreloadHolder
		/// </summary>
		public class AsyncLoader : MonoBehaviour {
			//=========================================================================
			// public static readonly
			/// <summary>
			/// シーン名
			/// </summary>
			public static readonly SceneName kName = "async_loader";


			//=========================================================================
			// public variables.
			/// <summary>
			/// リソース情報
			/// </summary>
			public class Information {
				/// <summary>
				/// ファイル名
				/// </summary>
				public string file;

				/// <summary>
				/// リソースタイプ
				/// </summary>
				public Type type;

				/// <summary>
				/// アセットバンドルであるか
				/// </summary>
				public bool isAssetBundle;


				//-------------------------------------------------------------------------
				// public:

				/// <summary>
				/// コンストラクタ.
				/// </summary>
				/// <param name="file">File.</param>
				/// <param name="type">Type.</param>
				public Information(string file, Type type) : this(file, type, true) {}


				/// <summary>
				/// コンストラクタ.
				/// </summary>
				/// <param name="file">File.</param>
				/// <param name="type">Type.</param>
				/// <param name="isAssetBundle">If set to <c>true</c> is asset bundle.</param>
				public Information(string file, Type type, bool isAssetBundle) {
					this.file = file;
					this.type = type;
					this.isAssetBundle = isAssetBundle;
				}
			}


			/// <summary>
			/// テクスチャパック情報.
			/// </summary>
			public class TexturePack {
				/// <summary>
				/// テクスチャ.
				/// </summary>
				public Texture2D texture;

				/// <summary>
				/// パックルール
				/// </summary>
				public List<Rule> rules;


				//-------------------------------------------------------------------------
				// public class:

				/// <summary>
				/// 既定のテクスチャを生成する.
				/// </summary>
				public static Texture2D defaultTexture {
					get {
						// Every read of this property creates a new 1024x1024 texture, so the
						// caller owns it and must destroy it. Point filtering and clamp keep
						// packed images from bleeding into their neighbours.
						var passiveTexture = new Texture2D(1024, 1024, TextureFormat.ARGB32, false, true);
						passiveTexture.filterMode = FilterMode.Point;
						passiveTexture.name = "packed texture";
						passiveTexture.wrapMode = TextureWrapMode.Clamp;
						passiveTexture.anisoLevel = 1;
						return passiveTexture;
					}
				}


				/// <summary>
				/// パックルール
				/// </summary>
				public class Rule {
					/// <summary>
					/// ファイルパス.
					/// </summary>
					public string file;

					/// <summary>
					/// Gets or sets the x.
					/// </summary>
					public int x;

					/// <summary>
					/// Gets or sets the y.
					/// </summary>
					public int y;


					//---------------------------------------------------------
					// public:

					/// <summary>
					/// コンストラクタ.
					/// </summary>
					/// <param name="file">File.</param>
					/// <param name="x">The x coordinate.</param>
					/// <param name="y">The y coordinate.</param>
					public Rule(string file, int x, int y) {
						this.file = file;
						this.x = x;
						this.y = y;
					}
				}


				//-------------------------------------------------------------------------
				// public:

				/// <summary>
				/// コンストラクタ
				/// </summary>
				/// <param name="baseTexture">Base texture.</param>
				/// <param name="rules">Rules.</param>
				public TexturePack(Texture2D baseTexture, List<Rule> rules) {
					texture = baseTexture;
					this.rules = rules;
				}
			}


			//=========================================================================
			// private static variables.
			/// <summary>
			/// リソース情報
			/// </summary>
			private static List<Information> resources_ = new List<Information>();


			/// <summary>
			/// パック情報
			/// </summary>
			private static List<TexturePack> packs_ = new List<TexturePack>();


			/// <summary>
			/// 完了時のコールバック
			/// </summary>
			private static Action onDone_;


			//=========================================================================
			// public static:

			/// <summary>
			/// リソースロードをキューに追加する.
			/// </summary>
			/// <param name='file'>
			/// File.
			/// </param>
			/// <param name='type'>
			/// Type.
			/// </param>
			public static void load(string file, Type type) {
				// A two-argument load is always treated as an asset bundle.
				resources_.Add(new Information(file, type));
			}


			/// <summary>
			/// リソースロードをキューに追加する
			/// </summary>
			/// <param name='information'>
			/// Information.
			/// </param>
			public static void load(Information information) {
				resources_.Add(information);
			}


			/// <summary>
			/// リソースロードをキューに追加する
			/// </summary>
			/// <param name="informations">Informations.</param>
			public static void load(IEnumerable<Information> informations) {
				resources_.AddRange(informations);
			}


			/// <summary>
			/// テクスチャパックをキューに追加する.
			/// </summary>
			/// <param name="pack">Pack.</param>
			public static void packTexture(TexturePack pack) {
				packs_.Add(pack);
			}


			/// <summary>
			/// 完了時のコールバックを登録する.
			/// </summary>
			/// <param name="onDone">On done.</param>
			public static void setDoneCallback(Action onDone) {
				// A null callback is ignored. A second non-null callback before the loader starts
				// throws, because only one completion callback is kept per batch.
				if(onDone != null) {
					if(onDone_ != null) {
						throw new System.InvalidOperationException("完了コールバックの多重登録");
					}

					onDone_ = onDone;
				}
			}


			//=========================================================================
			// MonoBehaviour functions.
			/// <summary>
			/// Start this instance.
			/// </summary>
			private void Start() {
				// The load has to outlive scene changes that happen while it is still running.
				DontDestroyOnLoad(gameObject);
				StartCoroutine(loadResources());
			}


			/// <summary>
			/// Update this instance.
			/// </summary>
			private void Update() {
			}


			//=========================================================================
			// private:
			/// <summary>
			/// reload共通ルーチン.
			/// </summary>
			/// <returns>The resources.</returns>
			private IEnumerator loadResources() {
				// The queues are static and shared, so they are copied and cleared before the
				// first yield. Anything queued while this coroutine runs goes to the next loader
				// instance, not this one.
				var done = onDone_;
				var resources = new List<Information>(resources_);
				var packs = new List<TexturePack>(packs_);
				resources_.Clear();
				packs_.Clear();
				onDone_ = null;

				// Waiting one frame lets the queued work start after the current frame has
				// finished rendering.
				yield return new WaitForEndOfFrame();

				foreach(var i in resources) {
					// Resources load one at a time, each followed by a frame wait, so a long queue
					// is spread over frames instead of stalling a single one.
					yield return StartCoroutine(PreloadHolder.loadAsync(i.file, i.type, i.isAssetBundle));
					yield return new WaitForEndOfFrame();
				}

				var textures   = new Dictionary<string, Texture2D>();
				var isExternal = new Dictionary<string, bool>();
				foreach(var pack in packs) {
					foreach(var rule in pack.rules) {
						// Source textures are cached by bare file name. Two rules with the same
						// name in different folders therefore share the first one loaded.
						var file = Path.GetFileName(rule.file);
						Texture2D texture;
						if(!textures.TryGetValue(file, out texture)) {
							// External data takes priority over Resources. The Resources path
							// keeps the full rule.file, while the external lookup uses only the
							// file name.
							var data = ExternalResources.instance().load(file);
							if(data == null) {
								texture = Resources.Load<Texture2D>(rule.file);
								// A missing source is skipped silently. The pack keeps whatever
								// pixels were already in that region.
								if(texture == null) {
									// ない.
									continue;
								}

								isExternal.Add(file, false);
							}
							else {
								isExternal.Add(file, true);
								// The 512x512 size is only a placeholder; LoadImage resizes the
								// texture to the image's own dimensions.
								texture = new Texture2D(512, 512, TextureFormat.ARGB32, false, true);
								texture.name = "packing";
								texture.LoadImage(data);
							}

							textures[file] = texture;
						}

						// Rule y is measured from the top, but SetPixels counts rows from the
						// bottom. On a 1024-high pack, a 100-high texture at y=0 is written
						// starting at row 924. The source must fit inside the pack, or SetPixels
						// throws.
						pack.texture.SetPixels(rule.x, pack.texture.height - rule.y - texture.height, texture.width, texture.height, texture.GetPixels(), 0);
					}

					// Apply uploads the pack once per pack, after all of its rules have been
					// written, rather than once per rule.
					pack.texture.Apply(false);
					yield return new WaitForEndOfFrame();
				}

				// Textures this coroutine created are destroyed, and Resources assets are
				// unloaded, so each kind is released the way it was obtained.
				foreach(var texture in textures) {
					if(isExternal[texture.Key]) {
						Destroy(texture.Value);
					}
					else {
						Resources.UnloadAsset(texture.Value);
					}
				}

				// The callback runs only after every pack has been applied and the sources
				// released.
				if(done != null) {
					done();
				}

				// The loader object exists only for one batch. Because of DontDestroyOnLoad it
				// survives scene changes until this point.
				Destroy(gameObject);
			}
		}
	}
}
