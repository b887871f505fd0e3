/*
 * Shows another player's name, rank, HP, attack, five party slots and leader artwork, and lets the
 * viewer close the window or send a friend request. The friend arrives in the selectFriend parcel.
 * onStart stores it, and init fills the window before adjusting depth and adding the button guard
 * and black fade. The opener supplies the back and request actions through setCallbackBack and
 * setCallbackRequest. Each button runs its action if one is set, then destroys the window. The
 * request button is disabled when the player already appears in FriendList.
 */
using System;
using System.Collections.Generic;
using game.character;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.data;
using game.scene.mainmenu;
using game.dialog;
using game.data.friend;

namespace game.scene.raid
{
    public class UiPlayerDetailWindow : SceneBase<UiPlayerDetailWindow>
    {
        [SerializeField]
        private GameObject nameParent_;                         //名前の親オブジェクト
        [SerializeField]
        private GameObject rankParent_;                         //ランクの親オブジェクト
        [SerializeField]
        private GameObject hpParent_;                           //HPの親オブジェクト
        [SerializeField]
        private GameObject attackParent_;                       //力の親オブジェクト
        [SerializeField]
        private List<GameObject> dollIconParentList_;           //アイコンの親オブジェクト
        [SerializeField]
        private List<GameObject> dollIconNoneParentList_;       //ドールが入っていないアイコンの親オブジェクト
        [SerializeField]
        private GameObject dollLeaderImage_;                    //ドール
        [SerializeField]
        private GameObject requestButtonParent_;                //フレンド申請ボタンの親オブジェクト

        //選択したフレンドのデータ
        private game.data.friend.Friend selectFriend_;

        //戻るボタンを押された時のコールバック
        private Action callbackBack_;

        //フレンド申請ボタンを押された時のコールバック
        private Action callbackRequest_;

        //--------------------------------
        // 初期化処理
        //--------------------------------
        public static readonly SceneName moniker = "ui_player_detail_win";

        protected override bool isRequireResident
        {
            get { return false; }
        }

        protected override void onStart(Parcels parcels)
        {
            //前シーンからフレンドのデータを受け取る
            Parcel selectFriendPercel = parcels.get("selectFriend");
            // setupWindow reads this friend directly and indexes party slots 0 to 4, so the friend
            // needs a party with at least five slots.
            selectFriend_ = selectFriendPercel.obtain<game.data.friend.Friend>(new game.data.friend.Friend(string.Empty, 0, null));

            init();

        }



        protected override void onUpdate()
        {


        }

        protected override void onLeave()
        {
        }

        //--------------------------------
        // ボタンイベント
        //--------------------------------

        //×ボタンを押された
        public void onBackButtonPressed()
        {
            //戻るコールバックを呼び出す
            if ( callbackBack_ != null )
            {
                // The action runs while the window still exists. Teardown follows whether or not
                // an action was set.
                callbackBack_();
            }

            removeDestroySceneObject();
            destroySceneObject();
            
        }

        //フレンド申請ボタンを押された
        public void onRequestButtonPressed()
        {
            //フレンド申請コールバックを呼び出す
            if( callbackRequest_ != null )
            {
                callbackRequest_();
            }
            
            removeDestroySceneObject();
            destroySceneObject();
        }

        //--------------------------------
        // ウィンドウ作成処理
        //--------------------------------

        //初期化処理
        private void init()
        {
            //ウィンドウ内部を作成
            setupWindow();

            //UIパネルの深度調整用
            DialogDepthSetter depthSetter_ = new DialogDepthSetter();
            // Depth is adjusted only after setupWindow has filled the labels, icons and leader
            // image.
            depthSetter_.setup(ngui);

            //ボタンガードとブラックフェードを作成
            createButtonGuarderToBack();
            createBlackFade();

        }

        //ウィンドウ内部を作成
        private void setupWindow()
        {
            //名前
            UILabel name = nameParent_.GetComponent<UILabel>();
            name.text = selectFriend_.name;

            //ランク
            UILabel rank = rankParent_.GetComponent<UILabel>();
            rank.text = selectFriend_.rank.ToString();


            //HP
            UILabel hp = hpParent_.GetComponent<UILabel>();
            hp.text = selectFriend_.totalHP.ToString();

            //力
            UILabel attack = attackParent_.GetComponent<UILabel>();
            attack.text = selectFriend_.totalAttack.ToString();

            //パーティのドール作成
            DollIconSetter icons = new DollIconSetter();
            // Only occupied slots contribute IDs, so the icon map is built for the dolls actually
            // present and empty slots add nothing.
            List<int> listIndex = new List<int>();
            foreach(Kajitama doll in selectFriend_.party )
            {
                //ドールが居なかったら何もしない、いたら追加
                if( doll != null )
                {      
                    //ドールのインデックスを追加
                    listIndex.Add(doll.data.id_);
                }
            }

            //アイコンマップをセットアップ。
            icons.setupIconMap(createSceneTexture2d, listIndex);

            //ドールのアイコンの作成
            for (int i = 0; i < 5; i++ )
            {
                // All three lists are read at the same index, from 0 to 4, so each must hold at
                // least five entries or indexing throws.
                GameObject iconParent = dollIconParentList_[i];
                GameObject iconParentNone = dollIconNoneParentList_[i];
                game.character.Kajitama doll = selectFriend_.party[i];

                if( doll != null )
                {
                    //ドールアイコンのある表示に切り替える
                    iconParent.SetActive(true);
                    iconParentNone.SetActive(false);
    
                    //ドールアイコンに渡す情報
                    DollIconParam icon_params = iconParent.AddComponent<DollIconParam>();
                    icon_params.id_ = 0;
                    icon_params.doll_ = doll;
                    icon_params.isEquip_ = false;     //装備中の表示ができない設定
                    icon_params.isCheck_ = false;      //ドール選択状態ができない設定
                   
                    icons.setup(iconParent, icon_params, false, true);
                    icons.setupDepth(iconParent, 38);

                }
                else
                {
                    //ドールアイコンのない表示に切り替える
                    iconParent.SetActive(false);
                    iconParentNone.SetActive(true);
                }
            }

            //フレンド申請の显示/非显示切り替え
            foreach( game.data.friend.Friend friend in FriendList.instance().friends )
            {
                //フレンドリクエストを出したユーザ
                if( friend.uniqueId == selectFriend_.uniqueId )
                {
                    //フレンド申請ボタンを押せないようにする
                    BoxCollider box = requestButtonParent_.GetComponent<BoxCollider>();
                    // Friends are matched by uniqueId. The first match turns off the button's
                    // collider so it cannot be pressed, tints the sprite and the yes_txt label to
                    // half grey, and ends the search. With no match, the button keeps its prefab
                    // state.
                    box.enabled = false;
                    UI2DSprite button = requestButtonParent_.GetComponent<UI2DSprite>();
                    button.color = new Color(0.5f,0.5f,0.5f);
                    GameObject yesLabelObj = requestButtonParent_.transform.FindChild("yes_txt").gameObject;
                    UILabel yesLabel = yesLabelObj.GetComponent<UILabel>();
                    yesLabel.color = new Color(0.5f,0.5f,0.5f);

                    break;
                }
            }


            //リーダードールの立ち絵を作成する
            if( selectFriend_.party[0] != null )
            {
                // Leader artwork is drawn only when slot 0 holds a doll. Otherwise
                // dollLeaderImage_ keeps the sprite it already had.
                setupLeaderDollImage(selectFriend_.party[0]);
            }

        }
    
        //戻るボタン処理を登録する.
        public void setCallbackBack(Action callback)
        {
            // A later call replaces the earlier action. It must be set before the player presses
            // back for it to run.
            callbackBack_ = callback;
        }

        //リーダードールの立ち絵を作成
        private void setupLeaderDollImage(game.character.Kajitama leader)
        {
            
            //リーダードール画像
            const int size = 1024;
            UI2DSprite sprite = dollLeaderImage_.GetComponent<UI2DSprite>();

            // The name pads the doll ID to at least four digits: ID 12 gives doll_0012_real, and
            // 12345 gives doll_12345_real because the format does not truncate.
            string texReal = "doll_" + string.Format("{0:0000}", leader.data.id_) + "_real";
            // A fixed rectangle of the 1024-pixel texture becomes the leader sprite.
            Sprite spritereal = createTexAndSprite(size, texReal, new Rect(339,213,684,779));
            sprite.sprite2D = spritereal;

        }

        //フレンド申請ボタンを押された時のコールバックの設定
        public void setCallbackRequest(Action callback)
        {
            // A later call replaces the earlier action, and nothing runs on a press when none is
            // set.
            callbackRequest_ = callback;
        }

    }
}
