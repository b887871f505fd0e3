using System;
using UnityEngine;

namespace game.scene.doll
{
	/// <summary>
	/// UIドール入替確認ウィンドウ.
	/// </summary>
	public class UiDollChangeWindow : game.common.SceneBase<UiDollChangeWindow>
	{
		/// <summary>
		/// Registered name of this dialog; openers refer to the window by this moniker, so it has
		/// to stay unique among scenes.
		/// </summary>
		public new static readonly game.common.SceneName moniker = (game.common.SceneName)"ui_doll_change_win";
		
		/// <summary>The doll name before parent.</summary>
		[SerializeField]
		private GameObject dollNameBeforeParent_;
		
		/// <summary>The doll name after parent.</summary>
		[SerializeField]
		private GameObject dollNameAfterParent_;
		
		/// <summary>The doll hp before parent.</summary>
		[SerializeField]
		private GameObject dollHPBeforeParent_;
		
		/// <summary>The doll hpafter parent.</summary>
		[SerializeField]
		private GameObject dollHPAfterParent_;
		
		/// <summary>The doll attack before parent.</summary>
		[SerializeField]
		private GameObject dollAttackBeforeParent_;
		
		/// <summary>The doll attack after parent.</summary>
		[SerializeField]
		private GameObject dollAttackAfterParent_;
		
		/// <summary>The doll icon before parent.</summary>
		[SerializeField]
		private GameObject dollIconBeforeParent_;
		
		/// <summary>The doll icon after parent.</summary>
		[SerializeField]
		private GameObject dollIconAfterParent_;
		
		/// <summary>The select before doll.</summary>
		private game.character.Kajitama selectBeforeDoll_;
		
		/// <summary>The select after doll.</summary>
		private game.character.Kajitama selectAfterDoll_;
		
		/// <summary>The callback back.</summary>
		private Action callbackBack_;
		
		/// <summary>The callback ok.</summary>
		private Action callbackOK_;

		/// <summary>
		/// 外部から常駐が必須かどうかを取得する。
		/// </summary>
		protected override bool isRequireResident {
			get {
				return false;
			}
		}

		/// <summary>
		/// 開始時に呼ばれる.
		/// </summary>
		/// <param name="parcels">Parcels.</param>
		protected override void onStart(game.common.delivery.Parcels parcels)
		{
			// ドール情報
			game.common.delivery.Parcel parcel_before = parcels.get("selectBeforeDoll");
			// Both characters come only from the parcels under these keys; a missing parcel leaves
			// nothing to fill the labels with in setupWindow.
			this.selectBeforeDoll_ = parcel_before.obtain <game.character.Kajitama>();
			game.common.delivery.Parcel parcel_after = parcels.get("selectAfterDoll");
			this.selectAfterDoll_ = parcel_after.obtain <game.character.Kajitama>();
			
			// init runs after both characters are stored, because setupWindow reads them straight
			// away.
			this.init();
		}

		/// <summary>
		/// 更新時に呼ばれる.
		/// </summary>
		protected override void onUpdate()
		{
		}
		
		/// <summary>
		/// 終了時に呼ばれる.
		/// </summary>
		protected override void onLeave()
		{
		}
		
		/// <summary>
		/// 戻るボタンを押したときのアクション
		/// </summary>
		public void onBackButtonPressed()
		{
			// The callback runs before the window tears itself down, so it can still read this
			// window's state; with no callback set the window just closes.
			if(this.callbackBack_ != null) {
				this.callbackBack_();
			}
			
			// 破棄
			this.removeDestroySceneObject();
			this.destroySceneObject();
		}
		
		/// <summary>
		/// OKボタンを押したときのアクション
		/// </summary>
		public void onOKButtonPressed()
		{
			if(this.callbackOK_ != null) {
				this.callbackOK_();
			}
			
			// 破棄
			this.removeDestroySceneObject();
			this.destroySceneObject();
		}
		
		/// <summary>
		/// 初期化
		/// </summary>
		private void init()
		{
			//ウィンドウ
			this.setupWindow();

			// ダイアログの深度を設定
			var dialogDepth = new DialogDepthSetter();
			// Depth is set after the labels and icons are filled in, so it covers the widgets
			// setupWindow creates.
			dialogDepth.setup( this.ngui );
			
			//ボタン押させないオブジェクト生成
			this.createButtonGuarderToBack();
			
			// フェードパネル
			this.createBlackFade();
		}
		
		/// <summary>
		/// ウィンドウの設定
		/// </summary>
		private void setupWindow()
		{
			// ドール名
			UILabel name_before = this.dollNameBeforeParent_.GetComponent<UILabel>();
			name_before.text = this.selectBeforeDoll_.getName ();
			
			// ドール名
			UILabel name_after = this.dollNameAfterParent_.GetComponent<UILabel>();
			name_after.text = this.selectAfterDoll_.getName ();
			
			// 選択中カジタマアイコン
			var iconSetter = new DollIconSetter();
			// One icon setter is shared by both icons and loads its textures through this scene,
			// so they are released with it.
			iconSetter.setupIconMap( this.createSceneTexture2d );
			
			// AddComponent runs on every setupWindow call, so the window is built once per opening
			// and a second call would add a second parameter component.
			var dollIconBefore = this.dollIconBeforeParent_.AddComponent<DollIconParam>();
			dollIconBefore.id_ = 0;
			dollIconBefore.doll_ = this.selectBeforeDoll_;
			iconSetter.setup( this.dollIconBeforeParent_, dollIconBefore, false, true );
			
			var dollIconAfter = this.dollIconAfterParent_.AddComponent<DollIconParam>();
			dollIconAfter.id_ = 0;
			dollIconAfter.doll_ = this.selectAfterDoll_;
			iconSetter.setup( this.dollIconAfterParent_, dollIconAfter, false, true );
			
			// ドールステータス
			UILabel hp_before = this.dollHPBeforeParent_.GetComponent<UILabel> ();
			hp_before.text = this.selectBeforeDoll_.hp.ToString ();
			
			UILabel attack_before = this.dollAttackBeforeParent_.GetComponent<UILabel>();
			attack_before.text = this.selectBeforeDoll_.attack.ToString();
			
			UILabel hp_after= this.dollHPAfterParent_.GetComponent<UILabel> ();
			hp_after.text = this.selectAfterDoll_.hp.ToString ();
			
			UILabel attack_after = this.dollAttackAfterParent_.GetComponent<UILabel>();
			attack_after.text = this.selectAfterDoll_.attack.ToString();
		}
		
		/// <summary>
		/// 戻るボタン押下時のコールバック処理を登録
		/// </summary>
		/// <param name="callback">押下時のコールバック。</param>
		public void setCallbackBack(Action callback)
		{
			this.callbackBack_ = callback;
		}
		
		/// <summary>
		/// OKボタン押下時のコールバック処理を登録
		/// </summary>
		/// <param name="callback">押下時のコールバック。</param>
		public void setCallbackOK(Action callback)
		{
			this.callbackOK_ = callback;
		}
	}
}
