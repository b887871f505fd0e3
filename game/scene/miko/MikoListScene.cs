/*
 * Lists every master shrine entry as a two-column grid of tappable frames in a scroll view, and a
 * tap moves to the detail scene with that entry's ID. On arrival the scene can play a voice clip
 * passed in by the previous scene, and it keeps the partner-changed flag handed back by the detail
 * scene, which the back button forwards to the top scene under another key. A collider inside the
 * panel is moved every frame to follow the scroll offset.
 */
using UnityEngine;

using game.common;
using game.common.delivery;
using game.common.signal;
using game.scene;
using game.save;
using game.data;
using game.util;

using daltalor;

namespace game.scene.miko
{
	//巫女選択シーン
	public class MikoListScene : SceneBase<MikoListScene>
	{
		//! モニカ
		public static readonly SceneName moniker = "mikoListScene";
		
		//! 巫女枠プレファブ
		[SerializeField]
		private GameObject mikoWakuPrefab_;
		
		//! スクロールビューの親オブジェクト
		[SerializeField]
		private GameObject scrollViewParent_;
		
		//! スクロールビューの親オブジェクト
		[SerializeField]
		private GameObject scrollViewInPanelParent_;

		//! パートナー変更フラグ (戻るボタンにて使用)
		private bool isPartnerChange_;

		//! 巫女枠NGUI開始位置(上段左)
		private Vector3 kMikoWakuObjStart = new Vector3 (-146.0f, 90.0f, 0.0f);
		
		//! 常駐必要か
		protected override bool isRequireResident {
			get { return true; }
		}
		
		//BGM
		protected override string bgm {
			get { return "coach"; }
		}
		
		/** 開始 */
		protected override void onStart (Parcels parcels)
		{
			//引き継ぎ情報から、サウンド名を取得して再生
			string voiceName = string.Empty;
			
			if (parcels != null)
			{
				Parcel sound = parcels.get("voiceName");
				
				// An empty name means no clip is played.
				voiceName = sound.obtain<string>(string.Empty);

				//パートナー変更フラグ取得
				Parcel isPartnerChange = parcels.get("isPartnerChange");
				isPartnerChange_ = isPartnerChange.obtain<bool>(false);
				
				if (voiceName != string.Empty)
				{
					//SE再生情報
					SDSoundManager.PlayingParameter seOneShotSE = new SDSoundManager.PlayingParameter()
						.setVolume(ISingleton<SaveData>.instance().voice / 5.0f)
						.setTag(voiceName);
					
					playExternalSound(voiceName, seOneShotSE);
				}
			}
			
			init ();
		}
		
		/** 更新 */
		protected override void onUpdate ()
		{	
			//スクロール位置調整
			UIPanel scrollViewUIPanel = scrollViewParent_.GetComponent<UIPanel>();
			BoxCollider collider = scrollViewInPanelParent_.GetComponent<BoxCollider>();

			// The collider centre y follows the clip offset so it stays over the visible region. A
			// clipOffset.y of -176 gives -378, and x stays at 156.
			Vector2 basePos = scrollViewUIPanel.clipOffset;
			Vector3 newColliderPos = new Vector3(
				156
				, -202 + basePos.y
				, 0
				);
			collider.center = newColliderPos;
		}
		
		/** 終了 */
		protected override void onLeave ()
		{
		}
		
		//! もどる
		public void onBackButtonPressed ()
		{
			Parcels parcels = new Parcels ();

			//パートナー変更フラグ入力
			parcels.add (Parcel.create("isCoachIn", isPartnerChange_));

			delivery(MikoTopScene.moniker, parcels);
			changeScene (MikoTopScene.moniker, false);
		}

		//巫女枠ボタンコールバック
		public void onMikoWakuButtonPressed (IconParam iconParam)
		{
			Parcels parcels = new Parcels ();
			// The ID comes from the IconParam attached in setupMikoWaku, and the detail scene uses
			// it as its selectMikoID.
			parcels.add (Parcel.create ("selectMikoID", iconParam.id_));

			delivery(MikoDetailScene2.moniker, parcels);
			changeScene(MikoDetailScene2.moniker, false);
		}
		
		/* カスタムメソッド */
		
		//初期化
		private void init ()
		{
			//巫女一覧表示の作成
			setupMikoWakuAll ();
		}

		//巫女一覧描画
		private void setupMikoWakuAll ()
		{
			int obj_ID = 0;

			//Key取得
			ShrineDataSet shrineSet = MasterParam.instance ().GetMasterShrineData ();
			foreach( int key in shrineSet.shrine.Keys )
			{
				//生成＆配置
				GameObject mikoWakuObj = Instantiate(mikoWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				mikoWakuObj.transform.parent = scrollViewParent_.transform;
				Vector3 pos = kMikoWakuObjStart;
				// Even positions go to the left column at -146 and odd ones to the right column at
				// 158; each pair moves down 176. For obj_ID 3, x is 158 and y is 90 - 176 = -86.
				pos.x = obj_ID % 2 == 0 ? -146 : 158;
				pos.y += (obj_ID / 2) * -176;

				mikoWakuObj.transform.localPosition = pos;
				mikoWakuObj.transform.localScale = Vector3.one;
				mikoWakuObj.setLayer(scrollViewParent_.layer);

				obj_ID ++;

				//オブジェクト設定
				setupMikoWaku(mikoWakuObj, shrineSet.shrine [key]);
			}
			
			//スクロール位置をトップへ戻す
			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView> ();
			// Returns the scroll to the top once every frame has been added.
			scrollView.ResetPosition ();
		}
		
		//巫女枠ウィンドウ生成
		private void setupMikoWaku (GameObject obj, ShrineData shrineData)
		{
			//巫女ＩＤをNGUI情報に詰め込む
			GameObject selectMiko = obj.transform.FindChild("leader_w").gameObject;
			// Attaching the entry ID to the button object lets the callback receive it as its
			// argument.
			IconParam param = selectMiko.AddComponent<IconParam>();
			param.id_ = shrineData.id;

			//ボタンリスナー設定
			UIButton mikoWakuButton = selectMiko.GetComponent<UIButton>();
			setButtonCallback(mikoWakuButton, "onMikoWakuButtonPressed", param);

			//巫女キャラ画像設定
			GameObject mikoTexObj = obj.transform.FindChild ("miko_01").gameObject;
			UI2DSprite mikoSprite = mikoTexObj.GetComponent<UI2DSprite> ();
			string atlasName = "textures/ui_miko/miko_list_thumb";
			// The zero-padded two-digit ID picks the thumbnail, so ID 7 gives "miko_07".
			string spriteName = "miko_" + string.Format ("{0:D2}", shrineData.id);
			mikoSprite.sprite2D = CommonSceneFunc.loadSprite (atlasName, spriteName);

			//巫女名設定
			GameObject panel02 = obj.transform.FindChild("ui_txt_underline_left").gameObject;
			GameObject mikoName = panel02.transform.FindChild("miko_name_txt").gameObject;
			UILabel nameLabel= mikoName.GetComponent<UILabel> ();
			nameLabel.text = shrineData.mikoName;

			//巫女レベル設定
			GameObject mikoLoveObj = panel02.transform.FindChild("ui_miko_heart_l").gameObject;
			GameObject lvLabelObj = mikoLoveObj.transform.FindChild("shinai_lv_num").gameObject;

			UILabel levelLabel= lvLabelObj.GetComponent<UILabel> ();
			// The love level is looked up by the same entry ID, so that key must exist there too.
			Level level = PlayerParam.instance().getMikoLove()[shrineData.id];
			levelLabel.text = level.level.ToString();
		}
		
	}
}
