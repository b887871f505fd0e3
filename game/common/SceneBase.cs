/*
 * Serves as the common base for every scene and dialog controller: Awake and Start register a
 * per-type static instance, gather touch, sound and renderer handles, and check storage before
 * onStartCallback hands the subclass the Parcels that Depot holds under the scene's name. Update
 * forwards to onUpdate only while isPause is false, so transitions and an active Fader freeze the
 * subclass. Scene and dialog changes load additively through changeScenePreload, holding
 * activation until progress reaches 0.9. A dialog is itself a scene flagged by an "isBaseDialog"
 * parcel, animated in by fadeIn and out by fadeOut. Textures, sprites and sounds loaded through
 * the helpers are tracked in per-scene collections and released in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using game.common.scene;
using game.common.signal;
using game.common.spritestudio;
using lib.input;
using lib.sprite;
using daltalor;
using game.util;
using game.common.delivery;
using game.character;
using lib.net;
using System.IO;
using game.save;
using game.common.language;
using game.scene;

namespace game.common
{
	/// <summary>
	/// T_ must be the deriving class itself so that instance() returns the concrete type; because
	/// statics are per closed generic type, SceneBase&lt;A&gt; and SceneBase&lt;B&gt; each hold
	/// their own instance_ and preloadSceneName_.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]
	public abstract class SceneBase<T_> : MonoBehaviour
		where T_ : SceneBase<T_>
	{
		/// <summary>
		/// SpriteStudio animation source read by playEffect, playEffectAsync and switchAnimation;
		/// those methods dereference it without a check, so it must be assigned in the inspector
		/// before they are used.
		/// </summary>
		[SerializeField]
		private CustomSsAssetDataBase spriteStudio_ = null;
		/// <summary>
		/// Per-scene sound list searched by the playSe family; Start substitutes an empty list when
		/// none is assigned, so find calls later on never see null.
		/// </summary>
		[SerializeField]
		private AudioClipList	audioFiles_ = null;

		protected AudioClipList audioFiles{ get{ return audioFiles_; } }


		/// <summary>
		/// Moniker passed to the last preloadScene call, compared in changeScene to decide whether
		/// the held asynchronous load can be activated instead of starting a new load; Start resets
		/// it.
		/// </summary>
		private static SceneName preloadSceneName_ = null;

		/// <summary>
		/// Set in Awake and again in Start, cleared in OnDestroy, so instance() returns null before
		/// Awake and after destruction; waitResidentScene and the dialog helpers poll or read it to
		/// find a live scene of a given type.
		/// </summary>
		private static T_				instance_		= null;
		public static T_ instance()
		{
			return instance_;
		}



		/// <summary>
		/// Stays null unless a TouchSystem component sits on the same GameObject.
		/// </summary>
		private TouchGesture			touch_		= null;
		protected SDSoundManager		sound_		= null;
		protected lib.system.Renderer2D		system_		= null;

		public TouchGesture touch{ get { return touch_; } }
		public SDSoundManager sound{ get { return sound_; } }
		public lib.system.Renderer2D system{ get { return system_; } }

		/// <summary>
		/// Set by changeSceneFade and startTransition and cleared by endTransition and
		/// onStartCallback; while true, isPause suppresses onUpdate and button callbacks.
		/// </summary>
		private bool isTransition_ = false;
		/// <summary>
		/// Asynchronous additive load started by preloadScene with allowSceneActivation false;
		/// changeScene releases it by setting activation true.
		/// </summary>
		private AsyncOperation preloadingScene_ = null;


		/// <summary>
		/// When true, onStartCallback shows the resident UI scene and waits for it before choosing
		/// BGM.
		/// </summary>
		abstract protected bool isRequireResident { get; }

		/// <summary>
		/// Receives the Parcels delivered under this scene's name, or null when nothing was
		/// delivered or the concrete type has no public static moniker field.
		/// </summary>
		abstract protected void onStart( Parcels parcels );

		abstract protected void onUpdate();

		/// <summary>
		/// Called through leave only on the non-dialog path of destroySceneObject, just before
		/// destroySelf.
		/// </summary>
		abstract protected void onLeave();


		/// <summary>
		/// NGUI root whose panel, child "Camera" and layer the fade, guarder and layer-rental code
		/// all use; createButtonGuarder throws when it is null.
		/// </summary>
		[SerializeField] private UIRoot ngui_ = null;

		/// <summary>
		/// Full-screen collider object that blocks touches; it is created once, then reused by
		/// toggling it active and changing its depth.
		/// </summary>
		[System.NonSerialized]
		private GameObject buttonGuarder_ = null;

		public UIRoot ngui{ get{ return ngui_; } }


		/// <summary>
		/// Sets the application-wide frame-rate target and registers the instance early so that
		/// other objects' Start methods can already reach it through instance().
		/// </summary>
		private void Awake()
		{
			Application.targetFrameRate = 30;

			instance_ = (T_)this;
		}

		/**
		 * 破棄処理
		 */
		private void OnDestroy()
		{
			// Returns the layer rented in Start so that another scene can rent it.
			ISingleton<LayerReserver>.instance().payOff( this.gameObject );

			onDestroy();

			// Each collection is created in Start, so these null checks cover an object destroyed
			// before its Start ran.
			if( loadedTexture_ != null )
			{
				foreach( Texture2D eachTexture in loadedTexture_ )
				{
					UnityEngine.Object.Destroy( eachTexture );
				}
				loadedTexture_.Clear();
			}

			// Releases the sprites createSprite registered under this.name; the name must be the
			// same here as when they were registered.
			ISingleton<SpriteDestroyer>.instance().destroy( this.name );

			if( loadBgms_ != null )
			{
				foreach( KeyValuePair<string, TextAsset> eachTexture in loadBgms_ )
				{
					Resources.UnloadAsset( eachTexture.Value );
				}
				loadBgms_.Clear();
			}

			if( loadSounds_ != null )
			{
				foreach( KeyValuePair<string, TextAsset> eachTexture in loadSounds_ )
				{
					Resources.UnloadAsset( eachTexture.Value );
				}
				loadSounds_.Clear();
			}

			if( loadAssetTextures_ != null )
			{
				foreach( KeyValuePair<string, Texture2D> eachTexture in loadAssetTextures_ )
				{
					Resources.UnloadAsset( eachTexture.Value );
				}
				loadAssetTextures_.Clear();
			}

			instance_ = null;

			// GC.GetTotalMemory(true) forces a collection before measuring; integer division
			// truncates, so 52,428,800 bytes logs as 50MB.
			Debug.Log( "totalMemory:" + GC.GetTotalMemory( true ) / 1024 / 1024 + "MB" );
		}
			
		private void Start()
		{
			if( ngui_ != null )
			{
				// Two frames later, rents a layer for the NGUI root. If rental returns kMax, the
				// layer setup is skipped. Otherwise the panel camera culls and receives events
				// only on that layer; for example, layer 9 gives the mask 1 << 9 = 512.
				StartCoroutine( waitSignal( new FrameSignal( 2 ), () =>
					{
						if( ISingleton<LayerReserver>.instance().rental( ngui_.gameObject ) != LayerReserver.kMax )
						{
							// The NGUI root must have a child Camera that carries a UICamera
							// component, or these lines throw.
							Camera panelCamera  = ngui_.GetComponentInChildren<Camera>();
							panelCamera.cullingMask = 1 << ngui_.gameObject.layer;
							panelCamera.GetComponent<UICamera>().eventReceiverMask = panelCamera.cullingMask;

							// Moves the scene root onto the rented layer so that its objects
							// render with the NGUI camera.
							this.gameObject.layer = ngui_.gameObject.layer;
						}
					} ) );
			}

			// Created here rather than at declaration, so createSceneTexture2d, playExternalSound
			// and the BGM loaders throw if called before Start.
			loadedTexture_		= new List<Texture2D>();

			loadBgms_			= new Dictionary<string, TextAsset>();
			loadSounds_			= new Dictionary<string, TextAsset>();
			loadAssetTextures_  = new Dictionary<string, Texture2D>();

			// 未定義なら作っとく
			if( this.audioFiles_ == null )
			{
				this.audioFiles_ = ScriptableObject.CreateInstance<AudioClipList>();
			}

			instance_ = (T_)this;

			// Registers with SceneDestroyer so that a later changeScene or changeScenePreload from
			// any scene tears this one down.
			addDestroySceneObject();

			// Drops preload state left over from an earlier scene of the same T_, because
			// preloadSceneName_ is static.
			preloadingScene_ = null;
			preloadSceneName_ = null;

			TouchSystem touchSystem = this.GetComponent<TouchSystem>();
			if( touchSystem != null )
			{
				this.touch_ = touchSystem.getTouchGesture();
			}
			// Takes the shared sound-manager singleton; system_ may remain null, which destroySelf
			// allows for.
			sound_ = SDSoundManager.instance();
			system_ = GetComponent<lib.system.Renderer2D>();

			buttonGuarder_ = null;

			// Chooses how to start: dialogs and valid storage start at once, and an already-set
			// storage-error flag also starts at once. Otherwise the flag is set, a connecting
			// indicator shows, and a warning dialog is raised; the subclass starts only when its
			// OK is pressed, or at once if the dialog cannot be opened.
			if( isDialog_ || SaveSystem.isValidStorage() )
			{
				onStartCallback();
			}
			else if( isStorageError_ )
			{
				onStartCallback();
			}
			else
			{
				isStorageError_ = true;

				game.scene.loading.Loading.showConnecting();
				StartCoroutine( waitSignal( 
					new MergedParalleledSignal( new Signal[] { new WaitLoadLevelSignal(), new FrameSignal(1) } ),  //読み込み中絡みの理由で1frame遅らせる
					() =>	
					{
						game.scene.loading.Loading.hide();
						// The warning opens only when no OneButtonDialogS scene is alive and no
						// level is loading, so a second dialog never stacks on the first.
						if( SceneBase<game.dialog.OneButtonDialogS>.instance() == null
							&& !Application.isLoadingLevel )
						{
							openDialog( game.dialog.OneButtonDialogS.moniker, () =>
								{
									game.scene.loading.Loading.hide();
									var dialog = SceneBase<game.dialog.OneButtonDialogS>.instance();
									dialog.setTitle( "警告" );
									dialog.setText( "ストレージ容量が不足しています。\n予期せぬエラーが発生する可能性がございます。" );
									dialog.setOKButtonLabel( Language.text( 0 ) );
									dialog.autoClose = true;
									dialog.onOK += ( button ) =>
									{
										onStartCallback();
									};

								} );
						}
						else
						{
							onStartCallback();
						}
					}
					) );
			}
	}

		/// <summary>
		/// Runs the subclass start sequence. It re-enables scene changes, resolves the scene name
		/// through the concrete type's static moniker field, pulls the delivered Parcels, and
		/// decides from the "isBaseDialog" parcel whether this scene is a dialog. Only then does it
		/// call onStart, start fadeIn for animated dialogs, and bring up the resident scene when
		/// required.
		/// </summary>
		private void onStartCallback()
		{
			isTransition_ = false;
			isValidChangeScene_ = true;

			// Reflection searches only the concrete type with Static|Public; without
			// FlattenHierarchy, a moniker field declared on an intermediate base class is not
			// found.
			System.Reflection.FieldInfo monikerField = this.GetType().GetField( "moniker", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public );

			isDialog_ = false;

			if( monikerField != null )
			{
				// The GameObject name becomes the key for Depot, SpriteDestroyer and
				// MaterialHolder, so delivery must target the same moniker name. A moniker field
				// that is not a SceneName throws at this cast.
				this.name = ( (SceneName)monikerField.GetValue( null ) ).name;
				Parcels parcels = ISingleton<Depot>.instance().get( this.name );

				if( parcels != null )
				{
					// openDialog adds "isBaseDialog"; parcels delivered to a scene lack it (false).
					Parcel isBaseDialog = parcels.get( "isBaseDialog" );
					isDialog_ = isBaseDialog.obtain<bool>( false );
					if( isDialog_ )
					{
						// Once set, isAnimatedDialog_ is never cleared in this class, so every
						// dialog start afterwards also runs fadeIn.
						isAnimatedDialog_ = true;
					}
				}

				onStart( parcels );
			}
			else
			{
				onStart( null );
			}

			if( isDialog_ && isAnimatedDialog_ )
			{
				StartCoroutine( fadeIn() );
			}

			if( isRequireResident )
			{
				game.scene.main.UiResidentScene.show();

				StartCoroutine( waitResidentScene() );
			}
		}

		/// <summary>
		/// Polls once per frame until the resident scene registers its instance, then selects its
		/// BGM from the bgm property.
		/// </summary>
		private IEnumerator waitResidentScene()
		{
			while( SceneBase<game.scene.main.UiResidentScene>.instance() == null )
			{
				yield return new WaitForEndOfFrame();
			}

			if( bgm != null ) // <-- bgmはnullを拾いうるので
			{
				// "coach" plays the coach BGM; any other non-null value, including the default
				// empty string, plays the periphery BGM. An override must return null to leave the
				// music unchanged.
				switch( bgm )
				{
				case "coach":
					game.scene.main.UiResidentScene.instance().playCoachBGM();
					break;
				default:
					game.scene.main.UiResidentScene.instance().playPeripheryBGM();
					break;
				}
			}
		}

		protected virtual string bgm { get { return string.Empty; } }

		private void Update()
		{
			if( isPause == false )
			{
				onUpdate();
			}
		}

		protected bool isPause
		{
			get
			{
				// With no Fader instance, only the transition flag counts; an active Fader
				// GameObject pauses this scene even when no transition is flagged.
				return isTransition_ || ( Fader.instance() != null && Fader.instance().gameObject.activeInHierarchy == true );
			}
		}

		virtual protected void onDestroy()
		{

		}

		private void leave()
		{
			Debug.Log( "leave" );
			onLeave();
		}

		/// <summary>
		/// Waits until no level is loading, then starts an additive load whose activation is held
		/// back, and calls onDone through waitPreload. preloadSceneName_ is set at once, but
		/// preloadingScene_ is set only when the signal fires, so a changeScene issued before then
		/// loads normally.
		/// </summary>
		protected void preloadScene( SceneName moniker, Action onDone )
		{
			StartCoroutine( waitSignal( new WaitLoadLevelSignal(), () => 
				{
					AsyncOperation operation = Application.LoadLevelAdditiveAsync( moniker.name );
					operation.allowSceneActivation = false;
					preloadingScene_ = operation;

					StartCoroutine( waitPreload( operation, onDone ) );
				} ) );

			SceneBase<T_>.preloadSceneName_ = moniker;
		}

		/// <summary>
		/// While activation is held, the load halts at 0.9 progress and isDone stays false, so the
		/// stall counter ends the loop. Once progress stops changing for more than 5 consecutive
		/// frames (the sixth unchanged check), onDone runs.
		/// </summary>
		private IEnumerator waitPreload( AsyncOperation operation, Action onDone )
		{
			float oldProgress = operation.progress;

			int sameCount = 0;

			while( operation.isDone == false )
			{
				if( Mathf.Abs( oldProgress - operation.progress ) < float.Epsilon )
				{
					if( ++sameCount > 5 )
					{
						break;
					}
				}
				else
				{
					sameCount = 0;
					oldProgress = operation.progress;
				}

				yield return new WaitForEndOfFrame();
			}

			if( onDone != null )
			{
				onDone();
			}
		}

		/**
		 * 即時遷移
		 */
		protected void changeScene( SceneName moniker )
		{
			// Tears down every registered scene, this one included, before loading. The held
			// preload is activated only if it exists and its moniker matches; any other target is
			// loaded with LoadLevelAdditive instead.
			ISingleton<SceneDestroyer>.instance().destroy();

			if( preloadingScene_ == null || SceneBase<T_>.preloadSceneName_ != moniker )
			{
				Application.LoadLevelAdditive( moniker.name );
			}
			else
			{
				preloadingScene_.allowSceneActivation = true;
				preloadingScene_ = null;
			}
		}

		/// <summary>
		/// Shared loader for scene changes and dialogs. It waits until no other level is loading,
		/// starts an additive load, and holds activation until progress reaches 0.9. A dialog keeps
		/// the current scene and schedules onDone. A plain change destroys the loading scene and
		/// every registered scene first. Activation is released last.
		/// </summary>
		private IEnumerator changeScenePreload( SceneName moniker, bool isDialog, bool isFade, Action onDone )
		{
			if( isDialog )
			{
				game.scene.loading.Loading.showConnecting();
			}

			while( Application.isLoadingLevel )
			{
				yield return new WaitForEndOfFrame();
			}

			AsyncOperation load = Application.LoadLevelAdditiveAsync( moniker.name );
			load.allowSceneActivation = false;

			while( load.progress < 0.9f )
			{
				yield return new WaitForEndOfFrame();
			}

			// onDone is not called here but after a WaitLoadLevelSignal, and waitSignal yields at
			// least one frame, so it runs after activation is allowed below.
			if( isDialog )
			{
				if( onDone != null )
				{
					StartCoroutine( waitSignal( new WaitLoadLevelSignal(), () =>
						{
							onDone();
						} ) );
				}
			}
			else
			{
				game.scene.loading.Loading.destroy();

				ISingleton<SceneDestroyer>.instance().destroy();
			}

			if( isFade )
			{
				Fader.instance().beginFadeIn();
			}
	
			load.allowSceneActivation = true;
		}


		/**
		 * シーン切り替え
		 */
		protected void changeSceneFade( SceneName moniker )
		{
			// The flag pauses onUpdate and button callbacks for the rest of this scene's life; the
			// load starts only from the fade-out completion callback and requests a fade-in
			// afterwards.
			isTransition_ = true;
			Fader.instance().beginFadeOut( () =>
				{
					StartCoroutine( changeScenePreload( moniker, false, true, null ) );
				} );
		}

		/**
		 * シーン切り替え
		 */
		protected void changeScene( SceneName moniker, bool isFade )
		{
			// Every call takes the fading path through changeSceneFade; the dialog buttons in this
			// class all use this overload.
			changeSceneFade( moniker );
		}

		private IEnumerator waitValidChangeScene( SceneName moniker )
		{
			// Waits until onStartCallback or setValidChangeScene has enabled scene changes, then
			// fades in and switches.
			while( isValidChangeScene_ == false )
			{
				yield return new WaitForEndOfFrame();
			}
			Fader.instance().beginFadeIn();

			changeScene( moniker, false );
		}
		private bool isValidChangeScene_ = false;

		protected void setValidChangeScene( bool isValid )
		{
			isValidChangeScene_ = isValid;
		}

		public void openDialog( SceneName moniker )
		{
			// Delivers the "isBaseDialog" flag under the dialog's name so that the dialog's own
			// onStartCallback marks it as a dialog and animates it in.
			Parcels parcels = new Parcels();
			parcels.add( Parcel.create<bool>( "isBaseDialog", true ) );
			delivery( moniker, parcels );

			StartCoroutine( changeScenePreload( moniker, true, false, null ) );
		}

		//error:エラー文
		//callback:OKボタンを押した時に呼ぶ関数
		public void openConnectErrorDialog( string error, Action callback = null )
		{
			// The dialog's instance exists only after its scene loads, so its configuration must
			// run inside the onDone callback; without a callback, onOK gets no handler here.
			openDialog( game.dialog.OneButtonDialogS.moniker, () =>
				{
					var dialog = SceneBase<game.dialog.OneButtonDialogS>.instance();
					dialog.setTitle( Language.text( 7 ) );
					dialog.setText( error );
					dialog.setOKButtonLabel( Language.text( 0 ) );
					if( callback != null )
					{
						dialog.onOK += ( button ) =>
							{
								callback();
							};
					}
				} );

		}

		//通信エラー用ダイアログ（再通信）
		//error:エラー文
		//callback:OKボタンを押した時に呼ぶ関数
		public void openConnectErrorDialogReconnect( string error, Action callback = null )
		{
			// Differs from openConnectErrorDialog only in the OK button label.
			openDialog( game.dialog.OneButtonDialogS.moniker, () =>
				{
					var dialog = SceneBase<game.dialog.OneButtonDialogS>.instance();
					dialog.setTitle( Language.text( 7 ) );
					dialog.setText( error );
					dialog.setOKButtonLabel( "再通信" );
					if( callback != null )
					{
						dialog.onOK += ( button ) =>
							{
								callback();
							};
					}
				} );
		}

		/**
		 * ショップへの分岐ダイアログ
		 */
	public void openShopDialog()
	{
		// Only OK gets a handler, which fades to the shop top scene; the other button gets none
		// here.
		openDialog( game.dialog.TwoButtonDialog.moniker, () =>
			{
				var dialog = SceneBase<game.dialog.TwoButtonDialog>.instance();
				dialog.setTitle( Language.text( 3 ) );
				dialog.setText( "神晶石が不足しています。" );
				dialog.setOKButtonLabel( "ショップ" );
				dialog.setNGButtonLabel( "戻る" );
				dialog.onOK += ( button ) =>
				{
					changeScene( game.scene.shop.ShopTop.moniker, true );
				};
			} );
	}

	public void openUnitDialog()
	{
		// The left button's handler is empty, the centre fades to the doll list and the right
		// fades to the shop top.
		openDialog( game.dialog.ThreeButtonDialog.moniker, () =>
			{
				var dialog = SceneBase<game.dialog.ThreeButtonDialog>.instance();
				dialog.setTitle( Language.text( 3 ) );
				dialog.setText( "ドールが所持限界を\n超えています。\n\n所持枠を拡張するか、\n売却･強化などを行ってください。" );
				dialog.setLeftLabel( "戻る" );
				dialog.setCenterLabel( "売却･強化" );
				dialog.setRightLabel( "拡張" );
				dialog.onLeft += ( button ) =>
					{
				};
				dialog.onCenter += ( button ) =>
				{
					changeScene( game.scene.doll.UiDollListScene.moniker, true );
				};
				dialog.onRight += ( button ) =>
				{
					changeScene( game.scene.shop.ShopTop.moniker, true );
				};

			} );
	}

		public void openWeaponDialog()
		{
			// Same layout as openUnitDialog, except that the centre button fades to the weapon
			// list scene.
			openDialog( game.dialog.ThreeButtonDialog.moniker, () =>
				{
					var dialog = SceneBase<game.dialog.ThreeButtonDialog>.instance();
					dialog.setTitle( Language.text( 3 ) );
					dialog.setText( "武器が所持限界を\n超えています。\n\n所持枠を拡張するか、\n売却・強化などを行ってください。" );
					dialog.setLeftLabel( "戻る" );
					dialog.setCenterLabel( "売却・強化" );
					dialog.setRightLabel( "拡張" );
					dialog.onLeft += ( button ) =>
						{
						};
					dialog.onCenter += ( button ) =>
					{
						changeScene( game.scene.studio.UiStudioWeaponListScene.moniker, true );
					};
					dialog.onRight += ( button ) =>
					{
						changeScene( game.scene.shop.ShopTop.moniker, true );
					};
				} );
		}

	/// <summary>
	/// onDone runs once the dialog scene has loaded, which is when
	/// SceneBase&lt;Dialog&gt;.instance() can be used to configure it.
	/// </summary>
	public void openDialog( SceneName moniker, Action onDone )
		{
			StartCoroutine( preloadDialog( moniker, onDone ) );
		}

		private IEnumerator preloadDialog( SceneName moniker, Action onDone )
		{
			Parcels parcels = new Parcels();
			parcels.add( Parcel.create<bool>( "isBaseDialog", true ) );
			delivery( moniker, parcels );

			yield return StartCoroutine( changeScenePreload( moniker, true, false, onDone ) );
		}

		/**
		 * ダイアログからダイアログへ移動
		 */
		protected void switchDialog( SceneName moniker )
		{
			// Lowering this camera's depth makes the incoming dialog's camera render after it, so
			// the new dialog draws on top; once it loads, this dialog waits one frame and goes
			// through destroySceneObject, which fades it out.
			ngui.GetComponentInChildren<Camera>().depth--;

			openDialog( moniker, () => {
				// 直の遷移にはしない
				StartCoroutine( waitSignal( new FrameSignal( 1 ),
					() =>
					{
					// 自身を削除
					destroySceneObject();
					} ) );
			} );
		}




		/**
		 * フェード
		 */
		public IEnumerator fadeIn()
		{
			// Blocks touches during the animation with a front guarder (depth 100, z -5), then
			// hides the loading indicator after the short wait. Over 0.25 s it raises alpha to 1
			// while the camera size goes from 1.3 to 1 by 1.3 − 0.3t; for example, t = 0.5 gives
			// 1.15.
			createButtonGuarderToFront();

			UIPanel panel = this.ngui.GetComponent<UIPanel>();
			panel.alpha = 0f;

			float kTime = 0.25f;
			float time = kTime;

			yield return new WaitForSeconds( 0.3f );  //読み込み中表示を映すために短いウェイト

			game.scene.loading.Loading.hide();

			float startSize = 1.3f;
			Camera panelCamera = ngui_.transform.FindChild( "Camera" ).GetComponent<Camera>();

			while( time > 0f )
			{
				float t = Easing.ease( Easing.time( time, kTime ), 0, 1 );

				panel.alpha = t;
				if( !isNotScaling )
				{
					panelCamera.orthographicSize = startSize - startSize * t + 1 * t;
				}

				yield return new WaitForEndOfFrame();

				time -= Time.deltaTime;
			}

			// The loop stops on remaining time, so the last eased t may fall short of 1; these
			// assignments pin the exact end state.
			panel.alpha = 1f;
			panelCamera.orthographicSize = 1f;

			// The backdrop darkens to 0.4 alpha only when scaling is on and isDialogFade is set;
			// afterwards, the guarder is moved to depth 0 and z 5 and left active.
			if( !isNotScaling && isDialogFade )
			{
				UI2DSprite fade = createDialogBlackFade();

				float maxFadeAlpha = 0.4f;

				kTime = 0.25f;
				time = kTime;
				while( time > 0f )
				{
					float t = Easing.ease( Easing.time( time, kTime ) );

					fade.alpha = maxFadeAlpha * t;

					yield return new WaitForEndOfFrame();

					time -= Time.deltaTime;
				}

				fade.alpha = maxFadeAlpha;
			}

			removeButtonGuarder();
			createButtonGuarderToBack();
		}

		/// <summary>
		/// Reverses fadeIn: it removes the backdrop, then fades alpha to 0 while the camera size
		/// grows by 1 + 0.3t up to 1.3.
		/// </summary>
		private IEnumerator fadeOut()
		{
			if( ngui.transform.FindChild( "guarderFade" ) != null )
			{
				UnityEngine.Object.DestroyObject( ngui.transform.FindChild( "guarderFade" ).gameObject );
			}

			UIPanel panel = this.ngui.GetComponent<UIPanel>();
			panel.alpha = 1f;

			float kTime = 0.25f;
			float time = kTime;

			float endSize = 1.3f;
			Camera panelCamera = ngui_.transform.FindChild( "Camera" ).GetComponent<Camera>();

			while( time > 0f )
			{
				float t = Easing.ease( Easing.time( time, kTime ) );

				panel.alpha = 1f - t;
				if( !isNotScaling )
				{
					panelCamera.orthographicSize = 1f - 1f * t + endSize * t;
				}

				yield return new WaitForEndOfFrame();

				time -= Time.deltaTime;
			}

			panel.alpha = 0f;
			panelCamera.orthographicSize = endSize;

			// Clearing the flag first makes destroySceneObject take its non-dialog branch, which
			// destroys the scene instead of starting fadeOut again.
			isDialog_ = false;

			// 自身を削除
			destroySceneObject();
		}
		/// <summary>
		/// True for scenes opened through openDialog, as read from the delivered parcel;
		/// destroySceneObject uses it to choose between fading out and immediate destruction.
		/// </summary>
		protected bool isDialog_;

		protected bool isAnimatedDialog_;

		/// <summary>
		/// Gates the black backdrop at the end of fadeIn and sceneDialogFadeIn.
		/// </summary>
		protected bool isDialogFade = true;

		/// <summary>
		/// When set, skips the camera zoom and also the black backdrop, since the backdrop requires
		/// scaling to be on.
		/// </summary>
		protected bool isNotScaling = false;

		/// <summary>
		/// Same animation as fadeIn, but it first activates the NGUI root; its pair,
		/// sceneDialogfadeOut, ends by deactivating the root rather than destroying the scene, so
		/// the two can be run repeatedly on one scene.
		/// </summary>
		protected IEnumerator sceneDialogFadeIn()
		{
			ngui_.gameObject.SetActive( true );

			createButtonGuarderToFront();

			UIPanel panel = this.ngui.GetComponent<UIPanel>();
			panel.alpha = 0f;

			float kTime = 0.25f;
			float time = kTime;

			yield return new WaitForSeconds( 0.3f );  //読み込み中表示を映すために短いウェイト

			game.scene.loading.Loading.hide();

			float startSize = 1.3f;
			Camera panelCamera = ngui_.transform.FindChild( "Camera" ).GetComponent<Camera>();

			while( time > 0f )
			{
				float t = Easing.ease( Easing.time( time, kTime ), 0, 1 );

				panel.alpha = t;
				if( !isNotScaling )
				{
					panelCamera.orthographicSize = startSize - startSize * t + 1 * t;
				}

				yield return new WaitForEndOfFrame();

				time -= Time.deltaTime;
			}

			panel.alpha = 1f;
			panelCamera.orthographicSize = 1f;

			if( !isNotScaling && isDialogFade )
			{
				UI2DSprite fade = createDialogBlackFade();

				float maxFadeAlpha = 0.4f;

				kTime = 0.25f;
				time = kTime;
				while( time > 0f )
				{
					float t = Easing.ease( Easing.time( time, kTime ) );

					fade.alpha = maxFadeAlpha * t;

					yield return new WaitForEndOfFrame();

					time -= Time.deltaTime;
				}

				fade.alpha = maxFadeAlpha;
			}

			removeButtonGuarder();
			createButtonGuarderToBack();
		}

		protected IEnumerator sceneDialogfadeOut()
		{
			// The guarder is deactivated before the animation, so touches are not blocked while
			// this fade-out runs.
			removeButtonGuarder();

			if( ngui.transform.FindChild( "guarderFade" ) != null )
			{
				DestroyObject( ngui.transform.FindChild( "guarderFade" ).gameObject );
			}

			UIPanel panel = this.ngui.GetComponent<UIPanel>();
			panel.alpha = 1f;

			float kTime = 0.25f;
			float time = kTime;

			float endSize = 1.3f;
			Camera panelCamera = ngui_.transform.FindChild( "Camera" ).GetComponent<Camera>();

			while( time > 0f )
			{
				float t = Easing.ease( Easing.time( time, kTime ) );

				panel.alpha = 1f - t;
				if( !isNotScaling )
				{
					panelCamera.orthographicSize = 1f - 1f * t + endSize * t;
				}

				yield return new WaitForEndOfFrame();

				time -= Time.deltaTime;
			}

			panel.alpha = 0f;
			panelCamera.orthographicSize = endSize;

			ngui_.gameObject.SetActive( false );
		}

		/**
		 * 複数ゲームオブジェクトのフェードイン
		 * @return
		 */
		protected IEnumerator fadeInObjects( List<GameObject> objs, Vector2 offset, float time = 0.2f, float startWaitTime = 0.5f, float listWaitTime = 0.05f )
		{
			// Hides every non-null object, waits startWaitTime, then starts each fade staggered by
			// listWaitTime. With the defaults and 3 objects, the fades start at 0.5, 0.55 and 0.6
			// s and each lasts 0.2 s. The coroutine ends when the last fade starts, not when it
			// finishes.
			foreach( GameObject obj in objs )
			{
				if( obj != null ) obj.SetActive( false );
			}

			yield return new WaitForSeconds( startWaitTime );

			foreach( GameObject obj in objs )
			{
				StartCoroutine( fadeInObject( obj, offset, time ) );

				yield return new WaitForSeconds( listWaitTime );
			}

		}

		/**
		 * フェードアウト
		 * @return
		 */
		protected IEnumerator fadeOutObjects( List<GameObject> objs, Vector2 offset, float time, float startWaitTime, float listWaitTime )
		{

			// Objects are not hidden first, and every entry must be non-null and carry a
			// UI2DSprite.
			yield return new WaitForSeconds( startWaitTime );

			foreach( GameObject obj in objs )
			{
				StartCoroutine( fadeOutObject( obj, offset, time ) );

				yield return new WaitForSeconds( listWaitTime );
			}
		}

		/**
		 * ラベルのフェードイン
		 * @return
		 */
		private IEnumerator fadeInLabel( GameObject obj, Vector2 offset, float kTime )
		{
			// The label starts at its position plus offset and slides back as t rises; with offset
			// (0, -20), it starts 20 units below and is 10 below at t = 0.5. Entries need a
			// UILabel and must be non-null.
			float time = kTime;

			obj.SetActive( true );
			UILabel panel = obj.GetComponent<UILabel>();

			panel.alpha = 0f;

			Vector3 position = obj.transform.localPosition;
			obj.transform.localPosition = new Vector3( position.x + offset.x, position.y + offset.y, position.z );

			while( time > 0f )
			{
				float t = Easing.ease( Easing.time( time, kTime ) );

				panel.alpha = t;
				obj.transform.localPosition = new Vector3( position.x + offset.x * ( 1 - t ), position.y + offset.y * ( 1 - t ), position.z );

				yield return new WaitForEndOfFrame();

				time -= Time.deltaTime;
			}

			panel.alpha = 1f;
			obj.transform.localPosition = new Vector3( position.x, position.y, position.z );
		}

		/**
		 * 複数ラベルのフェードイン
		 * @return
		 */
		protected IEnumerator fadeInLabels( List<GameObject> objs, Vector2 offset, float time, float startWaitTime, float listWaitTime )
		{
			// Every entry must be non-null, because SetActive is called on each one before the
			// wait.
			foreach( GameObject obj in objs )
			{
				obj.SetActive( false );
			}

			yield return new WaitForSeconds( startWaitTime );

			foreach( GameObject obj in objs )
			{
				StartCoroutine( fadeInLabel( obj, offset, time ) );

				yield return new WaitForSeconds( listWaitTime );
			}

		}


		/**
		 * フェードイン
		 * @return
		 */
		private IEnumerator fadeInObject( GameObject obj, Vector2 offset, float kTime )
		{
			// Null entries end at once, which lets fadeInObjects accept lists containing nulls;
			// non-null objects must carry a UI2DSprite.
			if( obj == null )
			{
				yield break;
			}

			float time = kTime;

			obj.SetActive( true );
			UI2DSprite panel = obj.GetComponent<UI2DSprite>();

			panel.alpha = 0f;

			Vector3 position = obj.transform.localPosition;
			obj.transform.localPosition = new Vector3( position.x + offset.x, position.y + offset.y, position.z );

			while( time > 0f )
			{
				float t = Easing.ease( Easing.time( time, kTime ) );

				panel.alpha = t;
				obj.transform.localPosition = new Vector3( position.x + offset.x * ( 1 - t ), position.y + offset.y * ( 1 - t ), position.z );

				yield return new WaitForEndOfFrame();

				time -= Time.deltaTime;
			}

			panel.alpha = 1f;
			obj.transform.localPosition = new Vector3( position.x, position.y, position.z );

		}

		/**
		 * フェードアウト
		 * @return
		 */
		private IEnumerator fadeOutObject( GameObject obj, Vector2 offset, float kTime )
		{
			// Slides toward position plus offset while fading out. At the end it restores full
			// alpha and the original position, then deactivates the object, so a later fade-in
			// starts from the original place.
			float time = kTime;

			UI2DSprite panel = obj.GetComponent<UI2DSprite>();

			panel.alpha = 1f;

			Vector3 position = obj.transform.localPosition;
			obj.transform.localPosition = new Vector3( position.x, position.y, position.z );

			while( time > 0f )
			{
				float t = Easing.ease( Easing.time( time, kTime ) );

				panel.alpha = 1f - t;
				obj.transform.localPosition = new Vector3( position.x + offset.x * ( t ), position.y + offset.y * ( t ), position.z );

				yield return new WaitForEndOfFrame();

				time -= Time.deltaTime;
			}

			panel.alpha = 1f;
			obj.transform.localPosition = new Vector3( position.x, position.y, position.z );

			obj.SetActive( false );
		}

		/**
		 * 共通データ配送
		 */
		protected void delivery( SceneName moniker, Parcels parcels )
		{
			// Depot is keyed by the target's moniker name, which the target reads back in
			// onStartCallback under its own GameObject name.
			ISingleton<Depot>.instance().add( moniker.name, parcels );
		}

		protected void startTransition()
		{
			isTransition_ = true;
		}

		protected void endTransition()
		{
			isTransition_ = false;
		}

		protected IEnumerator waitSignal( Signal signal, Action onFire )
		{
			do
			{
				// The do-while yields at least one frame before the first check, so a signal that
				// has already fired still delays onFire by one frame.
				yield return new WaitForEndOfFrame();
			} while( signal.isFire() == false );

			if( onFire != null )
			{
				onFire();
			}
		}

		/**
		 * ２次元スプライトを検索
		 */
		static public lib.sprite.Sprite find( IEnumerable<lib.sprite.Sprite> list, string name )
		{
			return Utility.find( list, name );
		}

		/**
		 * スプライトスタジオ
		 */
		protected CustomSsAssetDataBase spritestudio
		{
			get { return spriteStudio_; }
		}

		public SsSprite playEffect( GameObject parent, string effectName, Vector2 coord, int count = 1 )
		{
			// The effect becomes a child rotated 180° about Y and Z, on the parent's layer, so the
			// parent's camera renders it; the animation is loaded synchronously.
			GameObject obj = new GameObject( effectName );
			obj.transform.parent = parent.transform;
			obj.transform.localRotation = Quaternion.Euler( 0, 180, 180 );
			obj.transform.localPosition = coord;
			obj.transform.localScale = Vector3.one;
			obj.layer = parent.layer;

			var sprite = obj.AddComponent<SsSprite>();
			sprite.Animation = spriteStudio_.GetOrLoadAnime( effectName );
			foreach( var imageFile in sprite._animation.ImageList )
			{
				foreach( var materials in imageFile.materials )
				{
					if( materials != null )
					{
						materials.mainTexture = imageFile.texture;
						// The shader name is the text after the last '_', so a material named
						// "fx_Mix" would get "Ss/Mix"; a name without '_' uses the whole name,
						// because LastIndexOf returns -1.
						var sName = materials.name.Substring( materials.name.LastIndexOf( '_' ) + 1 ); //-　Add shader &lt; シェーダ名を取り出す
						materials.shader = Shader.Find( "Ss/" + sName );
					}
				}
			}
			sprite.DestroyAtEnd = true;
			// Negative counts clamp to 0, so -3 becomes 0.
			sprite.PlayCount = Mathf.Max( 0, count );

			return sprite;
		}

		/**
		 * スプライトスタジオ
		 */
		public void changeSpriteShader( SsSprite sprite, string old, string after )
		{
			// Every material gets its image texture again, but the shader is swapped only where
			// the suffix after the last '_' equals old.
			foreach( var imageFile in sprite._animation.ImageList )
			{
				foreach( var materials in imageFile.materials )
				{
					if( materials != null )
					{
						materials.mainTexture = imageFile.texture;
						var sName = materials.name.Substring( materials.name.LastIndexOf( '_' ) + 1 ); //-　Add shader &lt; シェーダ名を取り出す
						if( sName == old )
						{
							sName = after;
							materials.shader = Shader.Find( "Ss/" + sName );
						}
					}
				}
			}
		}

		/**
		 * マテリアル変更
		 */
		public void changeSpriteMaterial( SsSprite sprite, string shaderName, Texture texture )
		{
			// Only the texture changes, and only on materials whose suffix matches shaderName;
			// shaders are left as they are.
			foreach( var imageFile in sprite._animation.ImageList )
			{
				foreach( var materials in imageFile.materials )
				{
					if( materials != null )
					{
						var sName = materials.name.Substring( materials.name.LastIndexOf( '_' ) + 1 ); //-　Add shader &lt; シェーダ名を取り出す
						if( sName == shaderName )
						{
							materials.mainTexture = texture;
						}
					}
				}
			}
		}

		/**
		 * スプライトスタジオ
		 */
		public SsSprite playEffectAsync( GameObject parent, string effectName, Vector2 coord, int count, Action<SsSprite> onDone )
		{
			// Returns the sprite at once without an animation; DestroyAtEnd and PlayCount are set
			// before the animation arrives. When loading finishes, onDone, which must be non-null,
			// runs before the material shaders are assigned, though still within the same
			// callback.
			GameObject obj = new GameObject( effectName );
			obj.transform.parent = parent.transform;
			obj.transform.localRotation = Quaternion.Euler( 0, 180, 180 );
			obj.transform.localPosition = coord;
			obj.transform.localScale = Vector3.one;
			obj.layer = parent.layer;

			SsSprite sprite = obj.AddComponent<SsSprite>();
			StartCoroutine( spriteStudio_.GetOrLoadAnimeAsync( effectName, ( animation ) =>
				{
					sprite.Animation = animation;
					onDone( sprite );
					foreach( var imageFile in sprite._animation.ImageList )
					{
						foreach( var materials in imageFile.materials )
						{
							if( materials != null )
							{
								materials.mainTexture = imageFile.texture;
								var sName = materials.name.Substring( materials.name.LastIndexOf( '_' ) + 1 ); //-　Add shader &lt; シェーダ名を取り出す
								materials.shader = Shader.Find( "Ss/" + sName );
							}
						}
					}

				} ) );
			sprite.DestroyAtEnd = true;
			sprite.PlayCount = Mathf.Max( 0, count );

			return sprite;
		}

		protected void switchAnimation( SsSprite sprite, string effectName, Action<SsSprite> onDone )
		{
			// Unlike playEffectAsync, onDone runs after the materials are set up; it must be
			// non-null.
			StartCoroutine( spriteStudio_.GetOrLoadAnimeAsync( effectName, ( animation ) =>
				{
					sprite.Animation = animation;

					foreach( var imageFile in sprite._animation.ImageList )
					{
						foreach( var materials in imageFile.materials )
						{
							if( materials != null )
							{
								materials.mainTexture = imageFile.texture;
								var sName = materials.name.Substring( materials.name.LastIndexOf( '_' ) + 1 ); //-　Add shader &lt; シェーダ名を取り出す
								materials.shader = Shader.Find( "Ss/" + sName );
							}
						}
					}

					onDone( sprite );
				} ) );
		}

		public static void changeAnimationColor( SsSprite sprite, ColorOffset color )
		{
			Color targetColor = color.toColor();
			// Writes one colour into every vertex-colour slot; the flag makes the sprite apply the
			// change.
			for( int i = 0; i < sprite._colors.Length; ++i )
			{
				sprite._colors[i] = targetColor;
			}
			sprite._colorChanged = true;
		}


		/// <summary>
		/// Polls each frame until an animation is assigned, then repeats setupMaterial with the
		/// same name.
		/// </summary>
		private IEnumerator setupMaterialShift( SsSprite sprite, string name )
		{
			while( sprite.Animation == null )
			{
				yield return new WaitForEndOfFrame();
			}
			setupMaterial( sprite, name );
		}

		/// <summary>
		/// The sprite is renamed to name, which setupMaterial(sprite) later reuses. TextureHolder
		/// can return null, so the default pack texture stands in. If the animation has not
		/// arrived, setup is deferred through setupMaterialShift, but the texture is still swapped
		/// and returned at once.
		/// </summary>
		protected Texture setupMaterial( SsSprite sprite, string name )
		{
			sprite.name = name;

			Texture2D texture2d = TextureHolder.instance().find( name ) ?? AsyncLoader.TexturePack.defaultTexture;

			if( sprite.Animation == null )
			{
				TextureHolder.instance().swap( name, texture2d );
				StartCoroutine( setupMaterialShift( sprite, name ) );
				return texture2d;
			}

			Dictionary<Material, Material> materialList = new Dictionary<Material, Material>();
			foreach( var pair in Range.array<Material>( sprite._materials, true ) )
			{
				var target = pair.value;
				// Only materials whose main texture name contains "doll" are replaced. Copies are
				// cached in MaterialHolder under this sprite name and the material name, so later
				// calls reuse the copy and only retexture it. HideFlags.DontSave keeps the copies
				// out of scene saving.
				if( target.mainTexture != null && target.mainTexture.name.Contains( "doll" ) )
				{
					var newHolder = MaterialHolder.instance().get( name );
					if( !newHolder.ContainsKey( target.name ) )
					{
						Material material;
						if( !materialList.TryGetValue( target, out material ) )
						{
							material = UnityEngine.Object.Instantiate( target ) as Material;
							material.hideFlags = HideFlags.DontSave;
							materialList.Add( target, material );
							material.mainTexture = texture2d;

							newHolder[target.name] = material;
						}
						sprite._materials[pair.index] = material;
					}
					else
					{
						newHolder[target.name].mainTexture = texture2d;
						sprite._materials[pair.index] = newHolder[target.name];
					}
				}
			}

			sprite._matChanged = true;
			sprite.UpdateMaterials();

			TextureHolder.instance().swap( name, texture2d );

			return texture2d;
		}

		/// <summary>
		/// Same replacement scheme as setupMaterial, but it matches on spriteMaterial and caches
		/// under the scene's name. A cached copy is reused without being retextured, so a later
		/// call for the same material name keeps the first texture.
		/// </summary>
		protected void changeMaterial( SsSprite sprite, string spriteMaterial, Texture2D texture )
		{
			Dictionary<Material, Material> materialList = new Dictionary<Material, Material>();
			foreach( var pair in Range.array<Material>( sprite._materials, true ) )
			{
				var target = pair.value;
				if( target.mainTexture != null && target.mainTexture.name.Contains( spriteMaterial ) )
				{
					var newHolder = MaterialHolder.instance().get( this.name );
					if( !newHolder.ContainsKey( target.name ) )
					{
						Material material;
						if( !materialList.TryGetValue( target, out material ) )
						{
							material = UnityEngine.Object.Instantiate( target ) as Material;

							material.hideFlags = HideFlags.DontSave;

							materialList.Add( target, material );

							material.mainTexture = texture;

							newHolder[target.name] = material;
						}
						sprite._materials[pair.index] = material;
					}
					else
					{
						sprite._materials[pair.index] = newHolder[target.name];
					}
				}
			}

			sprite._matChanged = true;
			sprite.UpdateMaterials();
		}

		/// <summary>
		/// 名前で探して挿し替え
		/// </summary>
		public void setupMaterial( SsSprite sprite )
		{
			// Uses the sprite's current name as the texture and cache key.
			setupMaterial( sprite, sprite.name );
		}

		/// <summary>
		/// The replacement texture comes from TextureHolder under the kajitama uid and may be null;
		/// the Kajitama fills the rule list, and the sibling methods below differ only in which
		/// fill method they call.
		/// </summary>
		public AsyncLoader.TexturePack makePackedTextureRule( Kajitama kajitama )
		{
			Texture2D replace = TextureHolder.instance().find( kajitama.uid );
			List<AsyncLoader.TexturePack.Rule> rule = new List<AsyncLoader.TexturePack.Rule>();

			kajitama.AddPackedTextureRule( rule );

			return new AsyncLoader.TexturePack( replace, rule );
		}
		public AsyncLoader.TexturePack makePackedAdventureTextureRule( Kajitama kajitama )
		{
			Texture2D replace = TextureHolder.instance().find( kajitama.uid );
			List<AsyncLoader.TexturePack.Rule> rule = new List<AsyncLoader.TexturePack.Rule>();

			kajitama.AddAdventureTextureRule( rule );

			return new AsyncLoader.TexturePack( replace, rule );
		}
		public AsyncLoader.TexturePack makePackedTipsTextureRule( Kajitama kajitama )
		{
			Texture2D replace = TextureHolder.instance().find( kajitama.uid );
			List<AsyncLoader.TexturePack.Rule> rule = new List<AsyncLoader.TexturePack.Rule>();

			kajitama.AddPackedTipsTexture( rule );

			return new AsyncLoader.TexturePack( replace, rule );
		}
		public AsyncLoader.TexturePack makePackedGachaTextureRule( Kajitama kajitama )
		{
			Texture2D replace = TextureHolder.instance().find( kajitama.uid );
			List<AsyncLoader.TexturePack.Rule> rule = new List<AsyncLoader.TexturePack.Rule>();

			kajitama.AddPackedGachaTextureRule( rule );

			return new AsyncLoader.TexturePack( replace, rule );
		}
		/// <summary>
		/// Uses the enemy's own Kajitama and also passes the enemy texture and the weapon id to the
		/// rule builder.
		/// </summary>
		public AsyncLoader.TexturePack makePackedEnemyTextureRule( Enemy enemy )
		{
			Kajitama kajitama = enemy.enemyKajitama;
			Texture2D replace = TextureHolder.instance().find( kajitama.uid );
			List<AsyncLoader.TexturePack.Rule> rule = new List<AsyncLoader.TexturePack.Rule>();

			kajitama.AddPackedEnemyTextureRule( rule, enemy.data.texture_, kajitama.weapon.data.id_ );

			return new AsyncLoader.TexturePack( replace, rule );
		}




		/// <summary>
		/// Textures built from external bytes; OnDestroy destroys them.
		/// </summary>
		private List<Texture2D> loadedTexture_ = null;
		/// <summary>
		/// Resource assets keyed by the requested path so that repeat requests reuse them;
		/// OnDestroy unloads them.
		/// </summary>
		private Dictionary<string, TextAsset> loadSounds_ = null;
		private Dictionary<string, TextAsset> loadBgms_ = null;
		private Dictionary<string, Texture2D> loadAssetTextures_ = null;

		/// <summary>
		/// Set the first time storage is found invalid in Start, so the next branch of that check
		/// starts without raising the warning again.
		/// </summary>
		private bool isStorageError_ = false;
		/**
		 * 外部用テクスチャ生成
		 */
		public Texture2D createSceneTexture2d( int size, string file, string name )
		{
			// External resources are looked up by file name alone, so "ui/a.png" is searched as
			// "a.png"; on a miss, Resources.Load uses the full path. A cached null from a missing
			// resource is then returned on later calls.
			byte[] bytes = ISingleton<ExternalResources>.instance().load( Path.GetFileName( file ) );
			Texture2D tex = null;
			if( bytes != null )
			{
				tex = new Texture2D( size, size, TextureFormat.Alpha8, false, true );
				tex.name = name;
				tex.wrapMode = TextureWrapMode.Clamp;
				tex.anisoLevel = 1;

				// LoadImage replaces the texture's size and format with those of the image, so
				// size only shapes the initial allocation; name is applied only on this branch.
				tex.LoadImage( bytes );

				loadedTexture_.Add( tex );
			}
			else
			{
				if( !loadAssetTextures_.ContainsKey( file ) )
				{
					tex = Resources.Load( file ) as Texture2D;
					loadAssetTextures_.Add( file, tex );
				}
				else
				{
					tex = loadAssetTextures_[file];
				}
			}

			bytes = null;

			return tex;
		}
		public void loadTextureURL( string url, string name, Action finishFunc, Action<string> errorFunc )
		{
			// A name already in TextureHolder calls finishFunc at once without downloading. An
			// empty response logs and returns without calling either callback. The second
			// containment check covers a second download of the same name that finished first.
			if( !TextureHolder.instance().isContain( name ) )
			{
				game.net.WebAPI web = new game.net.WebAPI();
				web.connectResourceTexture( url, ( WWW www ) =>
				{
					if( www.bytes.Length <= 0 )
					{
						Debug.Log( "失敗" );
						return;
					}

					Texture2D temp = www.texture;

					temp.name = name;
					temp.wrapMode = TextureWrapMode.Clamp;
					temp.anisoLevel = 1;

					if( !TextureHolder.instance().isContain( name ) )
					{
						TextureHolder.instance().add( name, temp );
					}

					if( finishFunc != null )
					{
						finishFunc();
					}

				}, ( WWW www ) =>
				{
				}, ( WWW www ) =>
				{
					if( errorFunc != null )
					{
						errorFunc( www.error );
					}
				} );

			}
			else
			{
				if( finishFunc != null )
				{
					finishFunc();
				}
			}
		}


		/**
		 * スプライト生成
		 */
		public UnityEngine.Sprite createSprite( Texture2D tex, Rect rect, Vector2 pivot, float pixelsToUnits = 100, uint extrude = 0, bool destroy = true )
		{
			// A null texture gives a null sprite. When destroy is true, the sprite is registered
			// under this.name and released in OnDestroy.
			if( tex == null )
			{
				return null;
			}

			UnityEngine.Sprite sprite = UnityEngine.Sprite.Create( tex, rect, pivot, pixelsToUnits, extrude, SpriteMeshType.FullRect );
			if( destroy )
			{
				ISingleton<SpriteDestroyer>.instance().register( this.name, sprite );
			}

			return sprite;
		}

		/**
		 * テクスチャ・スプライト生成
		 */
		public UnityEngine.Sprite createTexAndSprite( int size, string file, Rect rect )
		{
			// The file path doubles as the texture name; a failed load yields a null sprite.
			Texture2D tex = createSceneTexture2d( size, file, file );
			UnityEngine.Sprite sprite = createSprite( tex, rect, Vector2.zero, 100, 0, true );

			//生成したら即使うので、そのものは返すようにする
			return sprite;
		}

		/**
		 * SE再生
		 */
		public void playSe( string name, bool resident = true )
		{
			// Appends ".akb" unless the name contains it anywhere: "se_0011" becomes
			// "se_0011.akb". When resident is true and the resident scene exists, its list is
			// searched instead of this scene's. A miss falls back to the sound manager playing by
			// name.
			if( !name.Contains( ".akb" ) )
				name += ".akb";

			TextAsset target = null;
			if( !resident || game.scene.main.UiResidentScene.instance() == null )
			{
				target = audioFiles_.find( name );
			}
			else
			{
				target = game.scene.main.UiResidentScene.instance().audioFiles_.find( name );
			}

			if( target != null )
			{
				AudioClipData audioClip = AudioClipData.createFromMemory( name, target.bytes );
				sound_.play( audioClip );
			}
			else
			{
				this.sound.play( name );
			}
		}

		/**
		 * SE再生
		 */
		public void playSe( string name, SDSoundManager.PlayingParameter parameter, bool resident = true )
		{
			// Adds a second fallback, findBytes on this scene's own list, before playing by name.
			if( !name.Contains( ".akb" ) )
				name += ".akb";

			TextAsset target = null;
			if( !resident || game.scene.main.UiResidentScene.instance() == null )
			{
				target = audioFiles_.find( name );
			}
			else
			{
				target = game.scene.main.UiResidentScene.instance().audioFiles_.find( name );
			}
			if( target != null )
			{
				AudioClipData audioClip = AudioClipData.createFromMemory( name, target.bytes );
				sound_.play( audioClip, parameter );
			}
			else
			{
				byte[] bytes = audioFiles_.findBytes( name );
				if( bytes != null )
				{
					AudioClipData audioClip = AudioClipData.createFromMemory( name, bytes );
					sound_.play( audioClip, parameter );
				}
				else
				{
					this.sound.play( name, parameter );
				}
			}
		}

		/**
		 * SE再生(メタ画面
		 */
		public void playMetaSe( string name, bool resident = true )
		{
			// Volume is the saved SE setting divided by 5, so a setting of 5 gives 1.0 and 3 gives
			// 0.6; the clip name doubles as the tag.
			float volume = ISingleton<SaveData>.instance().se / 5f;
			SDSoundManager.PlayingParameter param = new SDSoundManager.PlayingParameter()
				.setVolume( volume )
				.setTag( name );

			playSe( name, param, resident );
		}

		/**
		 * SE再生
		 */
		public void playBattleSe( string name, SDSoundManager.PlayingParameter parameter )
		{
			// Searches only this scene's list and does not append ".akb".
			TextAsset target = audioFiles_.find( name );
			if( target != null )
			{
				AudioClipData audioClip = AudioClipData.createFromMemory( name, target.bytes );
				sound_.play( audioClip, parameter );
			}
			else
			{
				byte[] bytes = audioFiles_.findBytes( name );
				if( bytes != null )
				{
					AudioClipData audioClip = AudioClipData.createFromMemory( name, bytes );
					sound_.play( audioClip, parameter );
				}
				else
				{
					this.sound.play( name, parameter );
				}
			}
		}

		public void playExternalSound( string name, SDSoundManager.PlayingParameter parameter )
		{
			// External bytes take priority. The Resources fallback is cached per name in
			// loadSounds_ and unloaded in OnDestroy.
			byte[] bytes = ISingleton<ExternalResources>.instance().load( Path.GetFileName( name ) );
			if( bytes == null )
			{
				if( !loadSounds_.ContainsKey( name ) )
				{
					TextAsset ta = Resources.Load( name ) as TextAsset;
					loadSounds_.Add( name, ta );

					bytes = ta.bytes;
				}
				else
				{
					bytes = loadSounds_[name].bytes;
				}
			}


			if( bytes != null )
			{
				AudioClipData audioClip = AudioClipData.createFromMemory( name, bytes );
				sound_.play( audioClip, parameter );
			}

			bytes = null;
		}


		/**
		 * BGM再生
		 */
		public void playBgm( string name, int port = 0 )
		{
			// Plays from this scene's list when the clip is found there, otherwise by name through
			// the sound manager.
			TextAsset target = audioFiles_.find( name );
			if( target != null )
			{
				AudioClipData audioClip = AudioClipData.createFromMemory( name, target.bytes );
				sound_.playBGM( audioClip, port );
			}
			else
			{
				sound_.playBGM( name, port );
			}
		}

		/**
		 * 外部サウンド生成
		 */
		public void playExternalBgm( string file, int port, SDSoundManager.PlayingParameter parameter = null )
		{
			// Resources.Load runs on every call; loadBgms_ only records the asset once so that
			// OnDestroy can unload it.
			byte[] bytes = ISingleton<ExternalResources>.instance().load( Path.GetFileName( file ) );
			if( bytes == null )
			{
				TextAsset ta = Resources.Load( file ) as TextAsset;
				if( !loadBgms_.ContainsKey( file ) )
				{
					loadBgms_.Add( file, ta );
				}

				bytes = ta.bytes;
			}
			if( bytes == null )
			{
				return;
			}

			sound_.playBGM( bytes, port, parameter );

			bytes = null;
		}

		/**
		 * 外部サウンド生成
		 */
		public void crossFadeBGM( string file, int fadeOutPort, int fadeInPort, int timeMillisec, SDSoundManager.PlayingParameter parameter = null, bool isPause = false )
		{
			// Loads bytes the same way as playExternalBgm.
			byte[] bytes = ISingleton<ExternalResources>.instance().load( Path.GetFileName( file ) );
			if( bytes == null )
			{
				TextAsset ta = Resources.Load( file ) as TextAsset;
				if( !loadBgms_.ContainsKey( file ) )
				{
					loadBgms_.Add( file, ta );
				}

				bytes = ta.bytes;
			}
			if( bytes == null )
			{
				return;
			}

			// The caller's parameter object is modified. The outgoing port is stopped or paused
			// over the same fadeIn time as the new track, so 1000 ms gives a 1000 ms crossfade.
			parameter = parameter ?? new SDSoundManager.PlayingParameter();
			parameter.setFadeIn( timeMillisec );

			sound_.playBGM( bytes, fadeInPort, parameter );
			if( isPause )
			{
				sound_.pauseBGM( fadeOutPort, parameter.fadeIn );
			}
			else
			{
				sound_.stopBGM( fadeOutPort, parameter.fadeIn );
			}

			bytes = null;
		}

		/// <summary>
		/// Stops immediately with a zero fade.
		/// </summary>
		public void stopBgm( int port = 0 )
		{
			sound_.stopBGM( port, 0 );
		}
		/// <summary>
		/// Affects port 0 only.
		/// </summary>
		public void setVolume( float vol )
		{
			sound_.setBGMVolume( 0, vol, 0 );
		}



		/// <summary>
		/// Queues each resource in the static AsyncLoader and registers onDone, then loads the
		/// AsyncLoader scene right away.
		/// </summary>
		public void loadAsync( IEnumerable<AsyncLoader.Information> resources, Action onDone )
		{
			foreach( var each in resources )
			{
				AsyncLoader.load( each );
			}
			AsyncLoader.setDoneCallback( onDone );
			Application.LoadLevelAdditive( AsyncLoader.kName.name );
		}
		/// <summary>
		/// Also queues texture packs; unlike the other overload, it loads the AsyncLoader scene
		/// only after no other level is loading.
		/// </summary>
		public void loadAsync( IEnumerable<AsyncLoader.Information> resources, IEnumerable<AsyncLoader.TexturePack> pack, Action onDone )
		{
			foreach( var each in resources )
			{
				AsyncLoader.load( each );
			}
			foreach( var each in pack )
			{
				AsyncLoader.packTexture( each );
			}

			AsyncLoader.setDoneCallback( onDone );

			StartCoroutine( waitSignal( new WaitLoadLevelSignal(), 
				() => {
					Application.LoadLevelAdditive( AsyncLoader.kName.name );
				} ) );
		}

		/**
		 * シーンオブジェクトの自動解放リストに登録する
		 */
		protected void addDestroySceneObject()
		{
			// Registers this scene so that SceneDestroyer.destroy tears it down on the next scene
			// change.
			ISingleton<SceneDestroyer>.instance().register( this );
		}
		/**
		 * シーンオブジェクトの自動解放リストから解除する
		 */
		protected void removeDestroySceneObject()
		{
			ISingleton<SceneDestroyer>.instance().unregister( this );
		}
		/**
		 * シーンオブジェクトの破棄
		 */
		protected void destroySceneObject()
		{
			// A dialog fades out first, and fadeOut clears isDialog_ and calls back here. Other
			// scenes are unregistered, notified through onLeave, then destroyed.
			if( isDialog_ )
			{
				StartCoroutine( fadeOut() );
			}
			else
			{
				Animator animator = ( ngui_ != null ) ? ngui_.GetComponent<Animator>() : null;

				removeDestroySceneObject();
				leave();

				if( animator != null )
				{
					destroySelf();
				}
				else
				{
					destroySelf();
				}
			}

		}

		private IEnumerator reserveDestroy()
		{
			yield return new WaitForSeconds( 0.5f );

			destroySelf();
		}

		/// <summary>
		/// Destroys the NGUI root, lets the renderer release its resources, then destroys the
		/// topmost ancestor of this GameObject unless that ancestor is the NGUI root, which is
		/// already destroyed. Object.Destroy takes effect at the end of the frame.
		/// </summary>
		private void destroySelf()
		{
			if( ngui_ != null )
			{
				UnityEngine.Object.Destroy( ngui_.gameObject );
			}
			//NGUIルートやライフリミットデータプレハブが受け皿となってるので破棄すると消えてしまう
			//ライフリミットデータプレハブは破棄しない設計にしてるが、致命的なゲームオブジェクトは破棄しないほうがいいのではないかと

			if( system_ != null )
			{
				system_.destroy();
			}

			// Climbs parent links to the hierarchy root so that the whole tree containing this
			// scene is removed.
			GameObject parent = this.gameObject;

			if( parent != null )
			{
				if( parent.transform.parent != null )
				{
					while( parent.transform.parent != null )
					{
						parent = parent.transform.parent.gameObject;
					}
				}

				if( ngui_ == null || parent != ngui_.gameObject )
				{
					UnityEngine.Object.Destroy( parent );
				}
			}

			//loadedTexture_ に入っているテクスチャは、このさえばんで使われるので消さない
		}

		/**
		 * ボタンのコールバックを登録
		 */
		public void setButtonCallback( UIButton button, string method, UnityEngine.Object parameter, int se = 1, int invalidSe = 0 )
		{
			// Until a ButtonMapper is supplied through notifyButtonMapper, mappings are cached in
			// registration order.
			Mapping map = new Mapping( method, button, parameter, se, invalidSe );

			if( buttonMapper_ == null )
			{
				cachedButtonMappings_ = cachedButtonMappings_ ?? new List<Mapping>();
				cachedButtonMappings_.Add( map );
			}
			else
			{
				buttonMapper_.addMap( map );
			}
		}

		/// <summary>
		/// Presses are ignored while paused. A valid mapping invokes its method on this GameObject
		/// through SendMessage, passing the argument only when it is non-null. An invalid mapping
		/// invokes nothing and plays no sound.
		/// </summary>
		private void internal_OnButtonPressed( Mapping mapping )
		{
			if( isPause == false )
			{
				string se = null;
				if( !mapping.isValid )
				{
				}
				else
				{
					se = mapping.se;
					if( mapping.argument != null )
					{
						SendMessage( mapping.method, mapping.argument );
					}
					else
					{
						SendMessage( mapping.method );
					}
				}

				// Only "yes" and "no" play a sound; any other value is silent.
				if( !string.IsNullOrEmpty( se ) )
				{
					switch( se )
					{
					case "yes": playMetaSeYes(); break;
					case "no": playMetaSeNo(); break;
					}
				}
			}
		}

		/// <summary>
		/// Plays three clips at once through playMetaSe, so each gets the saved SE volume and a tag
		/// equal to its name.
		/// </summary>
		public void playMetaSeYes()
		{
			playMetaSe( "se_0011", true );
			playMetaSe( "sse_0018", true );
			playMetaSe( "sse_0032", true );
		}

		public void playMetaSeNo()
		{
			playMetaSe( "se_0011", true );
			playMetaSe( "sse_0018", true );
			playMetaSe( "sse_0032", true );
		}

		/// <summary>
		/// Stores the mapper and flushes cached mappings in order; clearing the cache sends later
		/// setButtonCallback calls directly to the mapper.
		/// </summary>
		private void notifyButtonMapper( ButtonMapper mapper )
		{
			this.buttonMapper_ = mapper;

			if( cachedButtonMappings_ != null )
			{
				foreach( Mapping each in cachedButtonMappings_ )
				{
					mapper.addMap( each );
				}

				cachedButtonMappings_ = null;
			}
		}

		/// <summary>
		/// Null until notifyButtonMapper has run.
		/// </summary>
		public ButtonMapper buttons
		{
			get { return buttonMapper_ ?? null; }
		}

		private ButtonMapper buttonMapper_ = null;

		private List<Mapping> cachedButtonMappings_ = null;

		/**
		 * ボタン押下を無効化するオブジェクトを生成
		 */
		protected void createButtonGuarderToFront()
		{
			// Front position: depth 100 and z -5, used during animations.
			createButtonGuarder( 100, -5 );
		}
		
		/**
		 * ボタン押下を無効化するオブジェクトを生成
		 */
		protected void createButtonGuarderToBack()
		{
			createButtonGuarder( 0, 5 );
		}

		/**
		 * ボタン押下を無効化するオブジェクトを生成
		 */
		protected void createButtonGuarder( int depth, float z )
		{
			// An existing guarder is reactivated and only its depth and z change; its layer and
			// size stay as they were when it was created.
			if( buttonGuarder_ != null )
			{
				buttonGuarder_.gameObject.SetActive( true );
				buttonGuarder_.GetComponent<UIPanel>().depth = depth;

				Utility.setTransformZ( buttonGuarder_, z );
			}
			else
			{
				if( this.ngui != null )
				{
					// The fixed 640×1136 area is placed with its top-left at (-320, 568), so it is
					// centred on the NGUI root.
					float width = 640f;
					float height = 1136f;

					GameObject obj = new GameObject( "ButtonGuarder" );
					UIPanel panel = obj.AddComponent<UIPanel>();

					obj.transform.parent = this.ngui.transform;
					obj.layer = this.ngui.gameObject.layer;

					panel.name = "ButtonGuarder";
					panel.depth = depth;

					obj.transform.localPosition = new Vector3( -width / 2, height / 2, z );
					obj.transform.localScale = Vector3.one;
					obj.transform.localRotation = Quaternion.identity;

					//BoxCollider機能
					BoxCollider collider = obj.AddComponent<BoxCollider>();
					// The region spans x 0..640 and y 0..-1136, so the collider centre is (320,
					// -568) and its size is (640, 1136), covering the whole area.
					Vector4 drawRegion = new Vector4( 0, 0, width, -height );
					collider.center = new Vector3( ( drawRegion.x + drawRegion.z ) * 0.5f, ( drawRegion.y + drawRegion.w ) * 0.5f );
					collider.size = new Vector3( drawRegion.z - drawRegion.x, Mathf.Abs( drawRegion.w - drawRegion.y ) );

					buttonGuarder_ = obj;
				}
				else
				{
					throw new System.InvalidOperationException( "NGUI is null." );
				}
			}
		}

		/// <summary>
		/// Builds a black, initially transparent sprite over the same 640×1136 area at depth -1. It
		/// is named "guarderFade" so that fadeOut and sceneDialogfadeOut can find and destroy it;
		/// each fadeIn call creates a new one.
		/// </summary>
		private UI2DSprite createDialogBlackFade()
		{
			float width = 640f;
			float height = 1136f;

			GameObject obj = new GameObject( "guarderFade" );
			obj.transform.parent = this.ngui.transform;

			UI2DSprite sprite = obj.AddComponent<UI2DSprite>();
			sprite.SetRect( 0, 0, width, height );
			sprite.color = new Color( 0, 0, 0 );
			sprite.alpha = 0;
			sprite.pivot = UIWidget.Pivot.TopLeft;
			sprite.depth = -1;

			obj.transform.localPosition = new Vector3( -width / 2, height / 2, 0 );

			return sprite;
		}

		protected void createBlackFade()
		{
		}


		/**
		 * ボタン押下を無効化するオブジェクトを破棄
		 */
		protected void removeButtonGuarder()
		{
			// Deactivates instead of destroying, so createButtonGuarder can reuse the object.
			if( buttonGuarder_ != null )
			{
				buttonGuarder_.gameObject.SetActive( false );
			}
		}
	}
}
