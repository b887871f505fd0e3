/*
 * Lists the raids passed in from the map as rows that slide in, each showing the boss, its level,
 * the remaining time and the attack count. onStart builds one row per RaidBoss from the item
 * template under the scroll panel. It then starts the fade-in and adds the button guard and black
 * fade. Pressing a row opens the friend selection window with that raid's ID and the whole list,
 * and the history button hands the same list to UiRaidHistoryList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using game.common;
using game.common.delivery;
using game.dialog;
using game.data;
using game.character;
using game.util;
using game.scene.quest;
using game.net;


namespace game.scene.raid
{
    public class UiRaidAppearList : SceneBase<UiRaidAppearList>
    {
        [SerializeField] private UIPanel scrollView_;                   //ボスリストのスクロールビュー
        [SerializeField] private GameObject itemBase_;                  //ボスリストアイテムのテンプレート

        private List<RaidBoss> raidList;                                //マップから渡されてきたレイドデータ

        //--------------------------------
        // 初期化処理
        //--------------------------------

        public static readonly SceneName moniker = "ui_raid_appear_list";

        protected override bool isRequireResident
        {
            get { return false; }
        }

        protected override void onStart(Parcels parcels)
        {
            isNotScaling = true;
            if (parcels != null)
            {
                raidList = parcels.get("list").obtain<List<RaidBoss>>(null);
            }
            // When no list arrives, a list with one default RaidBoss is made so a row is still
            // built. A delivered empty list builds no rows.
            if (raidList == null)
            {
                raidList = new List<RaidBoss>();
                raidList.Add(new RaidBoss());
            }

            List<GameObject> moveObjects = new List<GameObject>();

            for (int i = 0; i < raidList.Count; i++)
            {
                //クエストアイテムのGameObjectを作成して初期化
                GameObject item = GameObject.Instantiate(itemBase_) as GameObject;
                item.setLayer(scrollView_.transform.gameObject.layer);

                // Every instance joins the fade-in list. Only instances that have both a
                // RaidAppearItem and a UIWidget are filled, parented to the scroll panel and
                // positioned.
                moveObjects.Add(item);

                RaidAppearItem raidItem = item.GetComponent<RaidAppearItem>();
                UIWidget size = item.GetComponent<UIWidget>();
                if (raidItem != null && size != null)
                {
                    game.character.Enemy enemy = new game.character.Enemy(raidList[i].bossID);
                    // The cast applies to the millisecond difference before dividing. An
                    // escapeTime 90000 after the server time gives 90 seconds, shown as 00:01:30.
                    int sec = (int)(raidList[i].escapeTime - ServerTime.current) / 1000;
                    TimeSpan escapeTimeSpan = new TimeSpan(0, 0, sec);
                    raidItem.setBossInfo(enemy, raidList[i].level);
                    raidItem.setRaidInfo(escapeTimeSpan.ToString(),raidList[i].attackCount,0);
                    raidItem.setCallback(this, "onItemPressed");
                    // onItemPressed reads this raid ID back from the row.
                    raidItem.id = raidList[i].raidID;

                    //アンカー設定、座標登録
                    item.transform.parent = scrollView_.transform;
                    item.transform.localScale = Vector3.one;
                    // Rows stack downward from y 36 with a 10-unit gap. With a height of 80, rows
                    // sit at 36, -54 and -144.
                    item.transform.localPosition = new Vector3(
                        -120, 
                        36 - (size.height + 10) * i, 
                        0);
                }
            }

            //アイテムGameObjectを次々に表示
            StartCoroutine(fadeInObjects(moveObjects,
                                         new Vector2(200.0f, 0.0f),
                                         0.2f,
                                         0.5f,
                                         0.05f));

            // Called after every row has been parented to the scroll panel.
            NGUITools.UpdateWidgetCollider(scrollView_.gameObject);

            //背中のボタンガードを作成
            createButtonGuarderToBack();

            //ブラックフェードを作る
            createBlackFade();

        }

        protected override void onUpdate()
        {
        }

        protected override void onLeave()
        {
        }

        //--------------------------------
        // ボタンリアクション
        //--------------------------------

        //戻るボタンが押されたとき
        public void onBackButtonPressed()
        {
            removeDestroySceneObject();
            destroySceneObject();

        }

        //履歴ボタンが押された時
        public void onHistoryButtonPressed()
        {
            Parcels parcels = new Parcels();
            parcels.add(Parcel.create<List<RaidBoss>>("list", raidList));
            delivery(UiRaidHistoryList.moniker, parcels);
            switchDialog(UiRaidHistoryList.moniker);
        }

        //アイテムが押されたとき
        public void onItemPressed(RaidAppearItem item)
        {
            //選択したクエストをフレンド選択シーンに受け渡しする
            Parcels parcels = new Parcels();
            parcels.add(Parcel.create<long>("raidID", item.id));
            // The raidList key carries the integer 1 here, while the list itself travels under the
            // list key.
            parcels.add(Parcel.create<int>("raidList", 1));
            parcels.add(Parcel.create<List<RaidBoss>>("list", raidList));
            delivery(UiQuestFriendWindow2.moniker, parcels);
            switchDialog(UiQuestFriendWindow2.moniker);
        }
    }
}
