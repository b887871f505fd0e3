/*
 * A dialog lets the player pick one of six sort orders for the material grid and applies the
 * choice when it closes. onStart reads the current sort id from the "sortId" parcel, highlights
 * the matching button, and sets up dialog depth, a background guard and a black fade. Each sort
 * button only records its id and moves the highlight; nothing is applied until the back button
 * destroys the dialog and calls UiSozaiListScene.setSort with the chosen id. The static
 * getSortLabel and sort map an id to a label and to an ordering, and the list scene calls both of
 * them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using game.data;
using game.common;
using game.common.delivery;
using game.util;

namespace game.scene.studio
{
  // ---------------------------------------------------------------------------
  // 素材ソート窓
  // ---------------------------------------------------------------------------
  public class UiSozaiSortWindow: SceneBase<UiSozaiSortWindow>
  {
    public static readonly SceneName moniker = "ui_sozai_sort_win";

    protected override bool isRequireResident { get { return false; } }

    // ソートボタンの有効アクティブオブジェクトのリスト
    [SerializeField] List<GameObject> buttonActiveParentList_;

    // 選択したソートID
    private int selectSortID_;

    // ---------------------------------------------------------------------------
    // 開始時イベント
    // ---------------------------------------------------------------------------
    protected override void onStart(Parcels parcels)
    {
      // デフォルトは0
      selectSortID_ = 0;

      // 引数が渡されてる場合はそちらのIDを参照
      if(parcels != null)
        selectSortID_ = parcels.get("sortId").obtain<int>(selectSortID_);

      // 初期化
      init();
    }

    // ---------------------------------------------------------------------------
    // 更新イベント
    // ---------------------------------------------------------------------------
    protected override void onUpdate()
    {
    }

    // ---------------------------------------------------------------------------
    // 終了時イベント
    // ---------------------------------------------------------------------------
    protected override void onLeave()
    {
    }

    // ---------------------------------------------------------------------------
    // 素材ID順ボタンが押された
    // ---------------------------------------------------------------------------
    public void onSortIDButtonPressed()
    {
      // ソートID
      selectSortID_ = 0;

      // チェックボタンの表示切替
      setupSelectButtonActive();
    }
    // ---------------------------------------------------------------------------
    // 素材入手早い順ボタンが押された
    // ---------------------------------------------------------------------------
    public void onSortGetAscendingButtonPressed()
    {
      // ソートID
      selectSortID_ = 1;

      // チェックボタンの表示切替
      setupSelectButtonActive();
    }
    // ---------------------------------------------------------------------------
    // 素材入手遅い順ボタンが押された
    // ---------------------------------------------------------------------------
    public void onSortGetDiscendingButtonPressed()
    {
      // ソートID
      selectSortID_ = 2;

      // チェックボタンの表示切替
      setupSelectButtonActive();
    }

    // ---------------------------------------------------------------------------
    // 斬属性優先ボタンが押された
    // ---------------------------------------------------------------------------
    public void onSortCategoryZanButtonPressed()
    {
      // ソートID
      selectSortID_ = 3;

      // チェックボタンの表示切替
      setupSelectButtonActive();
    }

    // ---------------------------------------------------------------------------
    // 打属性優先ボタンが押された
    // ---------------------------------------------------------------------------
    public void onSortCategoryDaButtonPressed()
    {
      // ソートID
      selectSortID_ = 4;

      // チェックボタンの表示切替
      setupSelectButtonActive();
    }
    // ---------------------------------------------------------------------------
    // 突属性優先ボタンが押された
    // ---------------------------------------------------------------------------
    public void onSortCategoryTotsuButtonPressed()
    {
      // ソートID
      selectSortID_ = 5;

      // チェックボタンの表示切替
      setupSelectButtonActive();
    }
    // ---------------------------------------------------------------------------
    // 戻るボタンが押された
    // ---------------------------------------------------------------------------
    public void onBackButtonPressed()
    {
      // ダイアログを削除
      removeDestroySceneObject();
      
      // 破棄
      destroySceneObject();


      // 素材リストにソートIDを通知
      UiSozaiListScene.instance().setSort(selectSortID_);
    }

    // ---------------------------------------------------------------------------
    // 初期化
    // ---------------------------------------------------------------------------
    private void init()
    {
      // チェックボタンの表示
      setupSelectButtonActive();

      // ダイアログのコンポーネント
      DialogDepthSetter dialog= new DialogDepthSetter();

      dialog.setup(ngui);

      // 背景操作できないようにキャプチャ生成
      createButtonGuarderToBack();

      createBlackFade();
    }

    /// - setupSelectButtonActive
    /// - ---------------------------------------------------------------------------
    /// - 選択状態のソートボタンをアクティブにする
    /// - 
    /// - ---------------------------------------------------------------------------
    private void setupSelectButtonActive()
    {
      // ボタン状態を全て非アクティブ化にする
      foreach (GameObject obj in buttonActiveParentList_)
      {
        // All highlight objects are switched off, then only the one at index selectSortID_ is
        // switched on, so buttonActiveParentList_ has to be ordered by sort id 0 to 5; an id
        // beyond the list's range throws ArgumentOutOfRangeException.
        obj.SetActive(false);
      }

      // 選択されているソートボタン状態だけアクティブ化
      buttonActiveParentList_[selectSortID_].SetActive(true);
    }



    /// - getSortLabel
    /// - ---------------------------------------------------------------------------
    /// - ソートの表記文字を返却
    /// - 
    /// - ---------------------------------------------------------------------------
    public static string getSortLabel(int id)
    {
      // Any id other than 1 to 5, negatives included, falls through default into case 0 and gets
      // the ID-order label, so a label is always returned.
      switch(id)
      {
        default:
        case 0:
          return "ID順";
        case 1:
          return "入手早い順";
        case 2:
          return "入手遅い順";
        case 3:
          return "斬属性優先";
        case 4:
          return "打属性優先";
        case 5:
          return "突属性優先";
      }
    }

    /// - sort
    /// - ---------------------------------------------------------------------------
    /// - ソート
    /// - 
    /// - ---------------------------------------------------------------------------
    public static void sort(int id, List<UiSozaiIcon> list)
    {
      // The list is sorted in place, and setSort then lays it out. Mode 0 orders by ascending id.
      // An id outside 0 to 5 matches no case and leaves the order untouched.
      switch(id)
      {

        // 全項目ID順
        case 0:

          // ソート
          list.Sort(delegate(UiSozaiIcon lhs, UiSozaiIcon rhs){ return lhs.id - rhs.id; });

          break;
        // 入手順
        case 1:
          // ID 1 changes nothing. The list keeps the order built from PlayerParam's material
          // list.
          break;
        // ID 2 reverses that order.
        case 2:
          // setSort always builds the list from sozaiIconObjList_, which keeps its creation order,
          // so choosing 2 again gives the same layout rather than flipping it back.
          list.Reverse();
          break;

        // 斬属性優先
        case 3:
          
          // ソート
          list.Sort(delegate(UiSozaiIcon lhs, UiSozaiIcon rhs)
                           {
                             // Icons whose kind is 1 come first, and within each group they are
                             // ordered by id. Example: (kind, id) pairs (2,5), (1,9), (1,4) become
                             // (1,4), (1,9), (2,5).
                             if(lhs.kind == 1 && rhs.kind != 1)
                               return -1;
                             else if(lhs.kind != 1 && rhs.kind == 1)
                               return 1;
                             else
                               return lhs.id - rhs.id;
                           });
          break;

        // 打属性優先
        case 4:
          // ソート
          list.Sort(delegate(UiSozaiIcon lhs, UiSozaiIcon rhs)
                           {
                             // The same rule with kind 2 first; like every comparator here it
                             // subtracts ids, which keeps its sign only while the difference stays
                             // within int range.
                             if(lhs.kind == 2 && rhs.kind != 2)
                               return -1;
                             else if(lhs.kind != 2 && rhs.kind == 2)
                               return 1;
                             else
                               return lhs.id - rhs.id;
                           });
          break;

        // 突属性優先
        case 5:
          // ソート
          list.Sort(delegate(UiSozaiIcon lhs, UiSozaiIcon rhs)
                           {
                             // The same rule with kind 3 first.
                             if(lhs.kind == 3 && rhs.kind != 3)
                               return -1;
                             else if(lhs.kind != 3 && rhs.kind == 3)
                               return 1;
                             else
                               return lhs.id - rhs.id;
                           });

          break;
      }
    }
  }
}
