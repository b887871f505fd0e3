using System;
using UnityEngine;

namespace game.scene.doll
{
	/// <summary>
	/// UIドール装備入替確認ウィンドウ.
	/// </summary>
	public class UiDollEquipChangeWindow : game.common.SceneBase<UiDollEquipChangeWindow>
	{
		/// <summary>
		/// Registered name of this dialog; openers refer to the window by this moniker.
		/// </summary>
		public new static readonly game.common.SceneName moniker = (game.common.SceneName)"ui_doll_equip_change_win";
		
		/// <summary>The weapon name parent.</summary>
		[SerializeField]
		private GameObject weaponNameParent_;
		
		/// <summary>The weapon icon parent.</summary>
		[SerializeField]
		private GameObject weaponIconParent_;
		
		/// <summary>The equip info1 parent.</summary>
		[SerializeField]
		private GameObject equipInfo1Parent_;

		/// <summary>The equip info2 parent.</summary>
		[SerializeField]
		private GameObject equipInfo2Parent_;
		
		/// <summary>The select weapon.</summary>
		private game.character.Weapon selectWeapon_;
		
		/// <summary>The callback back.</summary>
		private Action callbackBack_;
		
		/// <summary>The callback change.</summary>
		private Action callbackChange_;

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
			// 選択中武器の受け取り
			game.common.delivery.Parcel parcel = parcels.get("selectWeapon");
			// The weapon comes only from the "selectWeapon" parcel, and setupWindow needs it.
			this.selectWeapon_ = parcel.obtain <game.character.Weapon>();
			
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
			// The callback runs before teardown, and the window closes whether or not a callback
			// was set.
			if(this.callbackBack_ != null) {
				this.callbackBack_();
			}
			
			// 破棄
			this.removeDestroySceneObject();
			this.destroySceneObject();
		}
		
		/// <summary>
		/// 入替ボタンを押したときのアクション
		/// </summary>
		public void onChangeButtonPressed()
		{
			// Swapping is left to the registered callback; this window only shows the confirmation
			// and closes.
			if(this.callbackChange_ != null) {
				this.callbackChange_();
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
			// Depth is set after setupWindow has added the icon component.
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
			//装備武器名
			var name = this.selectWeapon_.data.name_;
			UILabel label = this.weaponNameParent_.GetComponent<UILabel>();
			label.text = name;
			
			//装備武器アイコン
			var iconSetter = new WeaponIconSetter();
			// The icon map is built from every weapon the player owns, not just the selected one.
			iconSetter.setupIconMap( game.data.PlayerParam.instance().GetWeapons (), this.createSceneTexture2d);

			var weaponIcon = this.weaponIconParent_.AddComponent<WeaponIconParam>();
			weaponIcon.id_ = 0;
			weaponIcon.weapon_ = this.selectWeapon_;
			iconSetter.setup( this.weaponIconParent_, weaponIcon, true );
			
			//装備カジタマ名
			game.character.Kajitama doll = game.data.PlayerParam.instance().getEquipped(this.selectWeapon_);
			var dollName = doll.getName();
			UILabel info1 = this.equipInfo1Parent_.GetComponent<UILabel>();
			info1.text =  "すでに「" + dollName + "」が装備しています。";
			UILabel info2 = this.equipInfo2Parent_.GetComponent<UILabel>();
			// The second line names both the current holder and the weapon, and asks whether to
			// unequip it and move it over.
			info2.text = "「" + dollName + "」の装備を外し\n【" + name + "】を装備しますか？";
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
		/// 入替ボタン押下時のコールバック処理を登録
		/// </summary>
		/// <param name="callback">押下時のコールバック。</param>
		public void setCallbackChange(Action callback)
		{
			this.callbackChange_ = callback;
		}
	}
}
