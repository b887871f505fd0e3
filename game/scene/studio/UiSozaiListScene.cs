/*
 * Shows the player's owned materials as a grid of icons in a scroll view and lets the player pick
 * one, sell it through a disposal dialog, or change the order through a sort window, then returns
 * to the weapon-making scene. onStart stores the incoming parcels and the slot index, builds the
 * grid from PlayerParam's materials, clears the selection and applies sort 0. setupIconList,
 * selectSozai and setSort share sozaiIconObjList_ and selectSozai_; each rebuild here is followed
 * by selectSozai(null), so the selection never refers to a destroyed icon. On leaving,
 * createWeaponMakeParcels copies the original parcels forward, replacing only the slot named by
 * index_ when a material was chosen.
 */
using UnityEngine;
using System.Collections.Generic;
using game.data;
using game.common;
using game.common.delivery;
using game.util;

namespace game.scene.studio
{
  // ---------------------------------------------------------------------------
  // 素材選択画面
  // ---------------------------------------------------------------------------
  public class UiSozaiListScene: SceneBase<UiSozaiListScene>
  {
    public static readonly SceneName moniker = "ui_sozai_list";

    protected override bool isRequireResident { get { return false; } }

    // スクロールビュー
    [SerializeField] UIPanel scrollView_;
    // スクロールビューのアイテム
    [SerializeField] GameObject scrollItem_;

    // ソート表記
    [SerializeField] UILabel sortLabel_;
    // 素材数
    [SerializeField] UILabel sozaiNum_;
    // 素材最大数
    [SerializeField] UILabel sozaiMax_;
    // 素材名
    [SerializeField] UILabel selectSozaiName_;
    // 素材効果テキスト
    [SerializeField] UILabel selectSozaiText_;
    // ヒントテキスト
    [SerializeField] UILabel selectSozaiHint_;

    // 素材アイコン
    [SerializeField] UiSozaiIcon selectSozaiIcon_;

    // 購入ボタン
    [SerializeField] UIButton buttonBuy_;
    // ＯＫボタン
    [SerializeField] UIButton buttonOK_;

    // 矢印用オブジェクト
    [SerializeField] GameObject corsolParent_;

    // 選択タッチ用オブジェクト親
    [SerializeField] GameObject scrollViewInPanelParent_;
    
    // 引数保持
    private Parcels parcels_;

    // 引数インデックス
    private int     index_;

    /// <summary>
    /// Grid icon currently chosen, or null; it is set only through selectSozai and is read when
    /// building the parcels for the weapon-making scene and inside the sell callback.
    /// </summary>
    private UiSozaiIcon selectSozai_;

    // ソートID
    private int sortId_;

    // 素材リスト
    List<GameObject> sozaiIconObjList_;

    // ---------------------------------------------------------------------------
    // 開始時イベント
    // ---------------------------------------------------------------------------
    protected override void onStart(Parcels parcels)
    {
      // 引数をローカルに退避
      parcels_ = parcels ?? new Parcels();

      // 引数が無ければ0
      index_ = 0;

      // 引数が有れば取得
      if(parcels != null)
        index_ = parcels.get("iconIndex").obtain<int>(index_);

      // リスト作成
      setupIconList();

      // 素材を選択したい状態にする
      selectSozai(null);

      // 素材数を表示
      setSozaiNum(sozaiIconObjList_.Count, 999);

      // ソートを設定
      setSort(0);
    }

    // ---------------------------------------------------------------------------
    // 更新イベント
    // ---------------------------------------------------------------------------
    protected override void onUpdate()
    {
      // スクロールビューのパネムコンポーネント取得
      UIPanel panel           = scrollView_.GetComponent<UIPanel>();

      // タッチ用親オブジェクトにアタッチされているコンポーネントを取得
      BoxCollider collider    = scrollViewInPanelParent_.GetComponent<BoxCollider>();

      // スクロールビューのY軸取得
      float clipOffsetY       = panel.clipOffset.y;

      // 親のBoxColliderのCenterを更新
      Vector3 boxColliderPosY = new Vector3(164f,
                                            -150f+clipOffsetY,0f);
      // The touch collider is re-centred every frame by the panel's clip offset so it follows the
      // scrolled content; with clipOffset.y = -200 the centre becomes (164, -350, 0).
      collider.center = boxColliderPosY;
    }

    // ---------------------------------------------------------------------------
    // 終了時イベント
    // ---------------------------------------------------------------------------
    protected override void onLeave()
    {
    }

    // ---------------------------------------------------------------------------
    // 戻るボタンが押された
    // ---------------------------------------------------------------------------
    public void onBackButtonPressed()
    {
      // 選択した素材なしで画面遷移
      delivery(UiWeaponMakeScene.moniker, createWeaponMakeParcels(null));
      // Passing null forwards all four slot ids and counts unchanged from the incoming parcels, so
      // backing out keeps the weapon-making scene's earlier choices.
      changeScene(UiWeaponMakeScene.moniker, false);
    }

    // ---------------------------------------------------------------------------
    // 売ボタンが押された
    // ---------------------------------------------------------------------------
    public void onSellButtonPressed()
    {
      // 素材が選択されていれば売却ダイアログを開く
      if(selectSozaiIcon_ != null)
      {
        // 引数作成
        Parcels param = new Parcels();
        // The disposal window receives the detail-panel icon component under the key "sozai", not
        // the grid icon.
        param.add(Parcel.create<UiSozaiIcon>("sozai", selectSozaiIcon_));

        // 引数を渡す
        delivery(UiSozaiDisposalWindow.moniker, param);

        // ダイアログを開く
        openDialog(UiSozaiDisposalWindow.moniker, () =>
        {
          // アイコンObj
          GameObject obj                = GameObject.Find(UiSozaiDisposalWindow.moniker.name);

          // アイコンスクリプト
          UiSozaiDisposalWindow iconWin = obj.GetComponent<UiSozaiDisposalWindow>();

          // コールバックをセット
          iconWin.setCallbackBack(() =>
          {
            // By the time this runs the player's material amounts have already changed, so the
            // callback reads PlayerParam to see whether the selected material's amount has dropped
            // to zero or below.
            bool isRemove = false;

            // 素材リストの数を取得
            foreach (MaterialItemData item in PlayerParam.instance().GetMaterials())
            {
              // 素材IDが等しい場合
              if(item.materialId == selectSozai_.id)
              {
                // 合計が0の場合
                if(item.amount <= 0)
                {
                  isRemove = true;
                  break;
                }
              }
            }

            // A used-up material must vanish from the grid, so the whole list is rebuilt, which
            // destroys every icon object and therefore also clears the selection; setSort is not
            // called, so the rebuilt grid is in PlayerParam order. Otherwise only the matching
            // icon's count is refreshed and it is selected again so the detail panel shows the new
            // amount.
            if(isRemove)
            {
              // リスト作成
              setupIconList();

              // 素材選択に戻す
              selectSozai(null);

              // 素材数を表示
              setSozaiNum(sozaiIconObjList_.Count, 999);
            }
            else
            {
              // 所持数がすでに更新されているのでリストに反映
              MaterialItemData materialItem = PlayerParam.instance().GetMaterials().Find(o => o.materialId == selectSozai_.id);
              // The loop stops at the first icon whose kind equals the material id.
              foreach (GameObject o in sozaiIconObjList_)
              {
                UiSozaiIcon icon = o.GetComponent<UiSozaiIcon>();

                if(materialItem.materialId == icon.kind)
                {
                  icon.setAttribute(materialItem.materialId,
                                    materialItem.amount,
                                    999);
                  selectSozai(icon);
                  break;
                }
              }
            }
          });
        });
      }
    }

    // ---------------------------------------------------------------------------
    // 決定ボタンが押された
    // ---------------------------------------------------------------------------
    public void onDecideButtonPressed()
    {
      // 引数を作成して画面遷移
      delivery(UiWeaponMakeScene.moniker, createWeaponMakeParcels(selectSozai_));
      // Unlike the back button, the current selection is passed, so slot index_ receives the
      // chosen material; the OK button is enabled only while selectSozai_ is non-null.
      changeScene(UiWeaponMakeScene.moniker, false);
    }

    // ---------------------------------------------------------------------------
    // ソート変更ボタンが押された
    // ---------------------------------------------------------------------------
    public void onSortButtonPressed()
    {
      // 引数
      Parcels param = new Parcels();
      // ソートID
      param.add(Parcel.create<int>("sortId", sortId_));

      // 引数を渡す
      delivery(UiSozaiSortWindow.moniker, param);
      // ダイアログオープン
      openDialog(UiSozaiSortWindow.moniker, () => {});
    }


    // ---------------------------------------------------------------------------
    // アイコンが押されたイベント
    // ---------------------------------------------------------------------------
    public void onSozaiButtonPressed(UiSozaiIcon item)
    {
      playMetaSe("sse_0011", true);
      playMetaSe("sse_0032", true);

      selectSozai(item);
    }

    // ---------------------------------------------------------------------------
    // 引数作成
    // ---------------------------------------------------------------------------
    private Parcels createWeaponMakeParcels(UiSozaiIcon selectSozai)
    {
      // The weapon-making scene gets "list" and "listIndex" passed through from the incoming
      // parcels (defaulting to null and 0), followed by four slot pairs. Each slot keeps its
      // incoming id and count unless it is slot index_ and a material was chosen. Example: index_
      // = 2 with an icon of kind 15 gives sozai3id = 15 and sozai3cnt = 0, while slots 1, 2 and 4
      // keep their earlier values, with missing keys becoming 0.
      Parcels param = new Parcels();

      // 作製したい武器リスト
      param.add(Parcel.create<Dictionary<string, object>>("list", parcels_.get("list").obtain<Dictionary<string, object>>(null)));

      // 作製したい武器リストの選択武器Index
      param.add(Parcel.create<int>("listIndex", parcels_.get("listIndex").obtain<int>(0)));

      // 素材１
      if(index_ == 0 && selectSozai != null)
      {
        param.add(Parcel.create<int>("sozai1id", selectSozai.kind));
        param.add(Parcel.create<int>("sozai1cnt", 0));          // 元々のHPからパーセンテージをかけるので０
      }
      else
      {
        param.add(Parcel.create<int>("sozai1id", parcels_.get("sozai1id").obtain<int>(0)));
        param.add(Parcel.create<int>("sozai1cnt", parcels_.get("sozai1cnt").obtain<int>(0)));
      }

      // 素材２
      if(index_ == 1 && selectSozai != null)
      {
        param.add(Parcel.create<int>("sozai2id", selectSozai.kind));
        param.add(Parcel.create<int>("sozai2cnt", 0));          // 元々のHPからパーセンテージをかけるので０
      }
      else
      {
        param.add(Parcel.create<int>("sozai2id", parcels_.get("sozai2id").obtain<int>(0)));
        param.add(Parcel.create<int>("sozai2cnt", parcels_.get("sozai2cnt").obtain<int>(0)));
      }

      // 素材３
      if(index_ == 2 && selectSozai != null)
      {
        param.add(Parcel.create<int>("sozai3id", selectSozai.kind));
        param.add(Parcel.create<int>("sozai3cnt", 0));          // 元々のHPからパーセンテージをかけるので０
      }
      else
      {
        param.add(Parcel.create<int>("sozai3id", parcels_.get("sozai3id").obtain<int>(0)));
        param.add(Parcel.create<int>("sozai3cnt", parcels_.get("sozai3cnt").obtain<int>(0)));
      }

      // 素材４
      if(index_ == 3 && selectSozai != null)
      {
        param.add(Parcel.create<int>("sozai4id", selectSozai.kind));
        param.add(Parcel.create<int>("sozai4cnt", 0));          // 元々のHPからパーセンテージをかけるので０
      }
      else
      {
        param.add(Parcel.create<int>("sozai4id", parcels_.get("sozai4id").obtain<int>(0)));
        param.add(Parcel.create<int>("sozai4cnt", parcels_.get("sozai4cnt").obtain<int>(0)));
      }

      // 引数作成して返す
      return param;
    }

    // ---------------------------------------------------------------------------
    // 素材アイコン設定
    // ---------------------------------------------------------------------------
    private void setupIconList()
    {
      // The list is created once; each later call destroys every icon object spawned before and
      // clears the list, so the grid is never doubled.
      if(sozaiIconObjList_ == null)
        sozaiIconObjList_ = new List<GameObject>();
      else
      {
        foreach(GameObject obj in sozaiIconObjList_)
          GameObject.Destroy(obj);

        sozaiIconObjList_.Clear();
      }

      // 素材リスト
      List<MaterialItemData> itemList = PlayerParam.instance().GetMaterials();

      // 素材要素数
      int listNum = itemList.Count;

      // 表示数のインデックス
      int index = 0;

      // 素材数分ループ
      for(int i=0; i<listNum; ++i)
      {
        // 一時保持
        int id = itemList[i].materialId;

        // 素材ID 1～3は表示しない
        if(id == 1 || id == 2 || id == 3)
          continue;

        // アイテムがない場合
        if(itemList[i].amount <= 0)
          continue;

        // アイコン生成
        GameObject itemIcon = Instantiate(scrollItem_) as GameObject;

        // スクロールビューのレイヤー
        int layer = scrollView_.transform.gameObject.layer;

        // スクロールビューに追加
        Utility.setLayer(itemIcon, layer);
        itemIcon.transform.parent = scrollView_.transform;

        // スケール
        itemIcon.transform.localScale = Vector3.one;

        // 表示数のインデックスからx軸を算出( -135 始点 ) ( +100 個数 )
        int posX  = -135 + (index%6)*100;
        // Icons go six to a row, 100 units apart: x = -135 + (index % 6) * 100 runs from -135 to
        // 365, and y = 44 - (index / 6) * 100. For example, index 7 lands at (-35, -56). setSort
        // repeats the same formula.
        int posY  = 44 + (index/6)*-100;

        // インデックスからY軸のポジションを決定
        itemIcon.transform.localPosition = new Vector3(posX, posY , 0);

        // スクロールビューのアイテムにアタッチされているアイコンコンポーネント取得
        UiSozaiIcon icon = itemIcon.GetComponent<UiSozaiIcon>();
        if(icon != null)
        {
          icon.id = id;
          // The callback is given as a method-name string, so it has to match onSozaiButtonPressed
          // on this scene.
          icon.setCallback(this, "onSozaiButtonPressed");
          icon.setAttribute(id, itemList[i].amount, 999);
        }

        // アイテムオブジェクト
        sozaiIconObjList_.Add(itemIcon);

        // index only advances for icons that are actually created, so the skipped materials (ids 1
        // to 3, or an amount of zero or less) leave no gaps in the grid.
        index++;
      }

      // Dragging is turned off when the grid holds 24 icons or fewer, which is up to four full
      // rows of six; nothing in this class turns it back on.
      int memberNum = sozaiIconObjList_.Count;

      // メンバー数によってScrollの有無をかえる
      if(memberNum <= 24)
      {
        // スクロールビューのUIScrollViewを取得
        UIScrollView scrollview = scrollView_.gameObject.GetComponent<UIScrollView>();

        // ドラッグをfalse
        scrollview.enabled      = false;
      }
    }

    // ---------------------------------------------------------------------------
    // 素材の個数テキストを設定
    // ---------------------------------------------------------------------------
    private void setSozaiNum(int num, int max)
    {
      // 数表示
      sozaiNum_.text = num.ToString();

      // 最大表示
      sozaiMax_.text = max.ToString();
    }

    // ---------------------------------------------------------------------------
    // 素材を選択状態に
    // ---------------------------------------------------------------------------
    private void selectSozai(UiSozaiIcon sozai)
    {
      // With an icon, the name and text come from the master material table indexed by the icon's
      // id, the detail icon copies the grid icon, and the arrow sits at the icon's position offset
      // by (-10, +10). An icon at (65, -56) puts the arrow at (55, -46). With null, the arrow is
      // hidden.
      selectSozai_ = sozai;

      if(sozai != null)
      {
        // マスターデータから素材名とテキストをセット
        MaterialData data   = MasterParam.instance().GetMaterialData()[sozai.id];

        // 名前
        selectSozaiName_.text   = data.name;

        // テキスト
        selectSozaiText_.text   = data.text;

        // ヒントを消す
        selectSozaiHint_.enabled = false;

        // アイコン
        selectSozaiIcon_.setAttribute(sozai);

        // アクティブをtrue
        corsolParent_.SetActive(true);

        // 親のポジションからx軸のオフセットを引いてx軸を決定
        int posX  = (int)sozai.transform.localPosition.x - 10;

        // 親のポジションにy軸のオフセットを足してy軸を決定
        int posY  = (int)sozai.transform.localPosition.y + 10;

        // 座標を決定
        corsolParent_.transform.localPosition = new Vector3(posX,posY, 0);
      }
      else
      {
        // アクティブをfalse
        corsolParent_.SetActive(false);
      }

      // 選択されていない場合
      selectSozaiName_.gameObject.SetActive(sozai != null);

      // The name, text, hint and detail icon objects, and both buttons below, are shown or enabled
      // only while something is selected.
      selectSozaiText_.gameObject.SetActive(sozai != null);

      selectSozaiHint_.gameObject.SetActive(sozai != null);

      selectSozaiIcon_.gameObject.SetActive(sozai != null);

      // ボタン
      buttonBuy_.isEnabled = sozai != null;

      buttonOK_.isEnabled = sozai != null;
    }


    // ---------------------------------------------------------------------------
    // ソート設定
    // ---------------------------------------------------------------------------
    public void setSort(int id)
    {

      // Called with 0 at start and by UiSozaiSortWindow when it closes. It gathers the icon
      // components in list order, lets UiSozaiSortWindow.sort reorder that copy, and then moves
      // each object to the grid slot for its new rank. Only positions change; sozaiIconObjList_
      // keeps its creation order. The arrow is hidden, but selectSozai_ and the detail panel stay
      // as they were.
      sortId_ = id;
     
      // ソートの文字表記
      sortLabel_.text = UiSozaiSortWindow.getSortLabel(id);

      // リスト
      List<UiSozaiIcon> list = new List<UiSozaiIcon>();

      // ソート条件
      foreach (GameObject o in sozaiIconObjList_)
      {
        list.Add(o.GetComponent<UiSozaiIcon>());
      }

      // ソート
      UiSozaiSortWindow.sort(id, list);

      // リストの中にあるアイテムを再配置
      for (int i = 0; i < list.Count; ++i)
      {
        GameObject obj = list[i].gameObject;
        
        // Slot i follows sorted order, so the first icon goes to (-135, 44), the same origin used
        // by setupIconList.
        obj.transform.localPosition = new Vector3(-135 + (i % 6) * 100,
                                                  44 + (i / 6) * -100, 0);
      }

      // 選択状態を解除
      corsolParent_.SetActive(false);
    }
  }
}
