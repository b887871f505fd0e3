/*
 * Shows a read-only profile window for one Friend passed in under "selectFriend". It displays
 * name, rank, total HP and attack, user id, five party slots, and a leader image taken from party
 * slot 0. onStart reads the parcel and calls init, which fills the window through setupWindow
 * before setting dialog depth, a back-button guard and a black fade. onBackButtonPressed runs the
 * callback stored by setCallbackBack, if any, then removes and destroys the window.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using game.common;
using game.common.delivery;

using game.data;
using game.data.friend;

using game.character;


namespace game.scene.menu
{
	public class UiMenuPlayerProfileWindow : SceneBase<UiMenuPlayerProfileWindow>
	{
		public static readonly SceneName moniker = "ui_menu_player_profile";

		[SerializeField] GameObject		nameParent_				= null;
		[SerializeField] GameObject		rankParent_				= null;
		[SerializeField] GameObject		hpParent_				= null;
		[SerializeField] GameObject		attackParent_			= null;
		[SerializeField] List<GameObject>	dollIconParentList_ = null;	// スキットマ
		[SerializeField] List<GameObject>	dollIconNoneParentList_ = null;	// いないよ
		[SerializeField] GameObject		dollLeaderImage_		= null;	// リーダー
		[SerializeField]	 GameObject	userIDParent_			= null;

		Friend	selectFriend_;

		System.Action callbackBack_ = null;

		protected override bool isRequireResident { get { return false; } }

		protected override void onStart(Parcels parcels)
		{
			//　選択したユーザーのデータをとってくる
			var selectFriendParcel = parcels.get("selectFriend");
			// The default handed to obtain is a Friend made from an empty name, 0 and null.
			selectFriend_ = selectFriendParcel.obtain<Friend>(new Friend(string.Empty, 0, null));

			init();
		}

		protected override void onUpdate()
		{
			// NOP.
		}

		protected override void onLeave()
		{
			// NOP.
		}

		/// <summary>
		/// 戻るボタン押下
		/// </summary>
		public void onBackButtonPressed()
		{	
			// The callback fires while the window still exists; only afterwards is the scene
			// object removed and destroyed.
			if(callbackBack_ != null)
			{
				callbackBack_();
			}

			removeDestroySceneObject();
			destroySceneObject();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		void init()
		{
			// ウインドウのステータス初期化
			setupWindow();
			
			DialogDepthSetter	depth = new DialogDepthSetter();
			depth.setup(this.ngui);

			createButtonGuarderToBack();
			createBlackFade();
		}


		/// <summary>
		/// ウインドウステータス初期化.
		/// </summary>
		void setupWindow()
		{
			// 名前
			var name = nameParent_.GetComponent<UILabel>();
			name.text = selectFriend_.name;

			// ランク
			var rank = rankParent_.GetComponent<UILabel>();
			rank.text = selectFriend_.rank.ToString();

			// HP
			var hp = hpParent_.GetComponent<UILabel>();
			hp.text = selectFriend_.totalHP.ToString();

			// ATK
			var attack = attackParent_.GetComponent<UILabel>();
			attack.text = selectFriend_.totalAttack.ToString();

			// ドールアイコンのセットアップ
			var soi = new DollIconSetter();
			// Icon textures for all non-null party members are prepared in a single setupIconMap
			// call before the slot loop. Null slots add no id, so a party with only slots 0 and 3
			// filled yields two ids.
			var ids = new List<int>();
			foreach(var d in selectFriend_.party)
			{
				if(d != null)
				{
					ids.Add(d.data.id_);
				}
			}
			soi.setupIconMap(createSceneTexture2d, ids);

			// Exactly five slots are drawn, so dollIconParentList_, dollIconNoneParentList_ and
			// selectFriend_.party each need at least five entries. A filled slot shows its icon
			// and hides the placeholder; an empty slot does the reverse.
			for(int i = 0 ; i < 5 ; ++i)
			{
				var	dollIconParent		= dollIconParentList_[i];
				var	dollIconNoneParent	= dollIconNoneParentList_[i];
				var	doll = selectFriend_.party[i];
				if(doll != null)
				{
					dollIconParent.SetActive(true);
					dollIconNoneParent.SetActive(false);
					// パラメータ
					var param 		= dollIconParent.AddComponent<DollIconParam>();
					param.id_		= 0; 	// パーティー編成選択のチェック用
					param.doll_ 	= doll;
					param.isEquip_	= false;
					param.isCheck_	= false;
					
					soi.setup(dollIconParent, param, false, true);
					soi.setupDepth(dollIconParent, 38);
				}
				else
				{
					dollIconParent.SetActive(false);
					dollIconNoneParent.SetActive(true);
				}
			}

			var userID = userIDParent_.GetComponent<UILabel>();
			userID.text = selectFriend_.uniqueId;

			// Slot 0 is read as the leader; an empty slot shows no leader image.
			if(selectFriend_.party[0] != null)
			{
				setupLeaderDollImage(selectFriend_.party[0]);
			}
		}

		/// <summary>
		/// ドール(リーダー)画像セットアップ
		/// </summary>
		void setupLeaderDollImage(Kajitama leader)
		{
			var userIcon = dollLeaderImage_.GetComponent<UI2DSprite>();
			// The id is zero-padded to four digits, so id 7 gives "doll_0007_real", while an id of
			// five or more digits is written in full.
			string lTextureKey = "doll_" + string.Format("{0:0000}", leader.data.id_) + "_real";

			// The sprite is cut from a fixed rectangle starting at x 339, y 213, 684 wide and 779
			// high.
			Sprite sprite = createTexAndSprite(1024,lTextureKey,new Rect(339,213, 684, 779));
			userIcon.sprite2D = sprite;
		}

		/// <summary>
		/// 戻るボタンのコールバックを登録
		/// <param name="callback">登録するコールバック</param>
		/// </summary>
		public void setCallbackBack(System.Action callback)
		{
			// Only one callback is kept. A later call replaces the earlier one, and passing null
			// leaves the back button with no callback.
			callbackBack_ = callback;
		}
	}
}
