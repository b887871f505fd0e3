/*
 * Shows the mission screen: a scroll of mission-set banners, page marks, and nine mission panels
 * for the selected set. onStart sets dialog depth and a back guard, then init downloads the
 * banners and fills the panels. Banners for sets 1 to tryMissionSetId_ are fetched one after
 * another, and only after the last one loads are the banner objects, marks and centering scroller
 * built. The zero-based selectBannerIndex_ is shared by the drag handler, marks and panels: each
 * drag moves it by at most one, then recenters, relights the marks and refills the panels. Panel
 * buttons dispatch on the item's nextSceneId_; the back button destroys the scene, then runs the
 * stored callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.language;
using game.data;
using game.dialog;
using game.scene.doll;
using game.scene.menu;
using game.scene.miko;
using game.scene.gacha;
using game.scene.map;
using game.scene.studio;
using game.util;

namespace game.scene.mission {
public class UiMission:SceneBase<UiMission> {
    /// <summary>
    /// Both drag handlers do nothing while this is true.
    /// </summary>
    private bool isConnecting_=false; //通信中
    [SerializeField] private UnityEngine.GameObject bannerPrefab_=null;//バナーのプレファブ
    [SerializeField] private UnityEngine.GameObject bannerParent_=null;//バナーを並べる時の親
    [SerializeField] private UnityEngine.GameObject markPointPrefab_=null;//バナーの順番を表すマークのプレハブ
    [SerializeField] private UnityEngine.GameObject markPointParent_=null;//マークを並べる時の親
    /// <summary>
    /// These five panel lists are each indexed by panel 0 to 8, so each needs nine entries.
    /// </summary>
    [SerializeField] private List<UnityEngine.GameObject> panelParentList_=null;//パネルの親リスト
    [SerializeField] private List<UnityEngine.GameObject> panelButtonParentList_=null;//パネルのボタン親リスト
    [SerializeField] private List<UnityEngine.GameObject> panelStampParentList_=null;//パネルのスタンプ親リスト
    [SerializeField] private List<UnityEngine.GameObject> panelTextParentList_=null;//パネルのテキスト親リスト
    [SerializeField] private List<UnityEngine.GameObject> panelJewelNumParentList_=null;//パネルの真珠数親リスト
    /// <summary>
    /// Shown from the start of the banner download until the banner objects are built.
    /// </summary>
    [SerializeField] private UnityEngine.GameObject loadingBunnerParent_=null;//ローディング中のバナー
    [SerializeField] private UnityEngine.GameObject backButtonParent_;
    public static readonly SceneName moniker = "ui_mission";
    override protected bool isRequireResident {
        get { return false; }
    }
    /// <summary>
    /// Created only after every banner sprite has loaded.
    /// </summary>
    MoveToCenterScroll moveToCenter;
    /// <summary>
    /// Zero-based: index 0 is mission set 1, and the item list is requested with index+1.
    /// </summary>
    private int selectBannerIndex_;
    /// <summary>
    /// Filled in download order, so element i is banner_mission_ with number i+1.
    /// </summary>
    private List<UnityEngine.Sprite> bannerSpriteList_;
    /// <summary>
    /// Banner i sits at local x 640*i under bannerParent_.
    /// </summary>
    private List<UnityEngine.GameObject> bannerObjList_;
    private List<UnityEngine.GameObject> markPointList_;
    /// <summary>
    /// Set through setupBackButtonCallback and run after the scene objects are destroyed.
    /// </summary>
    private System.Action backButtonCallback_;

    override protected void onStart(Parcels parcels) {
        DialogDepthSetter setter = new DialogDepthSetter();
        setter.setup(ngui);
        createButtonGuarderToBack();
        init();
    }

    override protected void onUpdate() {
    }

    override protected void onLeave() {
    }

    public void onBackButtonPressed() {
        // The scene objects are destroyed first, and the callback runs last.
        removeDestroySceneObject();
        destroySceneObject();
        if(backButtonCallback_!=null) {
            backButtonCallback_();
        }
    }

    private void onPanelButtonPressed(BannerIconParam iconParam) {
        Parcels parcels = null;
        // The case value is the nextSceneId_ of the pressed mission item, copied into the
        // BannerIconParam by setupMissionPanel.
        switch(iconParam.nextScene_) {
          case 1:onBackButtonPressed();break; /* 遊ぶ */
          case 2:
            // Sends isCoachIn=true to the target scene before changing to it.
            parcels=new Parcels();
            parcels.add(Parcel.create("isCoachIn",true));
            delivery(MikoTopScene.moniker,parcels);
            changeScene(MikoTopScene.moniker,false);
            break; /* ミコはつかのアドバイス */
          case 3:break; /* コードをまちうける */
          case 4:
            changeScene(UiShotaiCodeInput.moniker,false);
            break; /* しょうたコード */
          case 5:
            parcels=new Parcels();
            // Opens a web view dialog on the information URL; its title is set once the dialog is
            // open.
            parcels.add(Parcel.create("webviewHost",Constant.Net.kInformationURL));
            delivery(OneButtonWebviewDialog.moniker,parcels);
            openDialog(OneButtonWebviewDialog.moniker,delegate() {
                    var handle=SceneBase<OneButtonWebviewDialog>.instance();
                    handle.setTitle("お知らせ");
                });
            break; /* お知らせ */
          case 6:
            changeScene(UiGachaTopBScene.moniker,false);
            break; /* 引く */
          case 7:
            changeScene(UiGachaTopScene.moniker,false);
            break; /* 引く */
          case 8:
            parcels=new Parcels();
            // Opens the map area in event status. Case 10 opens the same scene without a parcel.
            parcels.add(Parcel.create("areaStatus",UiMapArea.AreaStatus.kEvent));
            delivery(UiMapArea.moniker,parcels);
            changeScene(UiMapArea.moniker,false); break; /* ミッション */
          case 9:changeScene(UiWeaponWorkListScene.moniker,false);break; /* 造る */
          case 10:changeScene(UiMapArea.moniker,false);break; /* きょうせん */
          case 11:/* カエナ */
            changeScene(UiDollListScene.moniker,false);
            break;
          case 12:/* ソウビカエナ */
            // With no weapons owned, a one-button dialog is shown instead of the weapon list.
            int num=PlayerParam.instance().GetWeapons().Count;
            if(num>0) {
                changeScene(UiStudioWeaponListScene.moniker,false);
            }else {
                openDialog(OneButtonDialogS.moniker,delegate() {
                        var handle=SceneBase<OneButtonDialogS>.instance();
                        handle.setTitle(Language.text(3));
                        handle.setText("武器を\n所持していません");
                        handle.setOKButtonLabel(Language.text(2));
                    });
            }
            break;
          case 13:/* ぱーてぃへんせい */
            changeScene(UiDollPartyScene.moniker,false);
            break;
         case 14:/* ホーム */
            // The home case is the only one here that passes true to changeScene.
            changeScene(UiMenuTopScene.moniker,true);
            break;
         case 15:/* ヘルプ */
            break;
        }
    }

    private void init() {
        // setupBannerObjAll assigns selectBannerIndex_ at its start, before any download, so
        // setupMissionPanel already sees the current set.
        setupBannerObjAll();
        setupMissionPanel();
    }

    //バナー一つ一つのオブジェクトを作成する
    private void setupBannerObjAll() {
        loadingBunnerParent_.SetActive(true);
        // The current set id is 1-based. With 3, files banner_mission_0001 to 0003 are requested
        // and set 3 (index 2) is selected. It must be at least 1, because the loader reads element
        // 0.
        int progress=PlayerParam.instance().GetMissionProgress().tryMissionSetId_;
        selectBannerIndex_=progress-1;
        List<string> fileNameList=new List<string>();
        for(int i=0; i<progress; i++) {
            string fileName=string.Format("banner_mission_{0:D4}",(i+1));
            fileNameList.Add(fileName);
        }
        bannerSpriteList_=new List<Sprite>();
        // Everything in this callback waits until the last sprite has been added.
        setupBunnerSpriteLoadURL(fileNameList,0,delegate() {
                bannerObjList_=new List<GameObject>();
                for(int i=0; i<bannerSpriteList_.Count; i++) {
                    GameObject bannerObj=GameObject.Instantiate(bannerPrefab_,Vector3.zero,Quaternion.identity) as GameObject;
                    bannerObj.transform.parent=bannerParent_.transform;
                    // Banners are 640 units apart, so the drag handler's threshold steps in 640s.
                    bannerObj.transform.localPosition=new Vector3(640*i,0,0);
                    bannerObj.transform.localScale=Vector3.one;
                    Utility.setLayer(bannerObj,bannerParent_.layer);
                    bannerObjList_.Add(bannerObj);
                    var bannerSpt2d=bannerObj.GetComponent<UI2DSprite>();
                    bannerSpt2d.sprite2D=bannerSpriteList_[i];
                }

                // With a single banner the scroll view is disabled.
                if(bannerSpriteList_.Count<=1) {
                    var uiScrollView=bannerParent_.GetComponent<UIScrollView>();
                    uiScrollView.enabled=false;
                }
                moveToCenter=new MoveToCenterScroll(bannerParent_,onScrollDragFinished,onMoveCenterFinished);
                if(selectBannerIndex_>=0 && selectBannerIndex_<bannerObjList_.Count) {
                    // The 48-unit x offset matches the adjust value the drag handler compares
                    // against.
                    moveToCenter.init(bannerObjList_[selectBannerIndex_],new Vector3(48,0,0));
                }
                initArrayMark();
                setupArrayMark();
                loadingBunnerParent_.SetActive(false);
            });
    }

    //バナー画像を読み込んでスプライトを追加する
    private void setupBunnerSpriteLoadURL(List<string> fileNameList,int index,System.Action finishFunc) {
        // Loads one file per call and starts the next from its success callback, so sprites arrive
        // in list order. On a download error the connection error dialog opens and the chain stops
        // there, so finishFunc never runs.
        string fileName=fileNameList[index];
        string url=Constant.Net.kResourceURL+"banner/"+fileName+".png";
        loadTextureURL(url,fileName,
            delegate() {
                var beforeTexture=TextureHolder.instance().find(fileName);
                // Cuts a fixed rectangle from the cached texture, with pivot (0,0) and 100 pixels
                // per unit.
                var sprite=createSprite(beforeTexture,new Rect(1f,323f,510f,188f),new Vector2(0f,0f),100f);
                bannerSpriteList_.Add(sprite);
                index++;
                // Once index reaches the list count, every sprite is in and finishFunc runs.
                if(fileNameList.Count<=index) {
                    if(finishFunc!=null) {
                        finishFunc();
                    }
                }else {
                    setupBunnerSpriteLoadURL(fileNameList,index,finishFunc);
                }
            },
            delegate(string error) {
                var message=Language.text(8);
                openConnectErrorDialog(message,null);
            });
    }


    private void initArrayMark() {
        markPointList_=new List<GameObject>();
        for(int i=0; i<bannerSpriteList_.Count; i++) {
            GameObject markObj=GameObject.Instantiate(markPointPrefab_,Vector3.zero,Quaternion.identity) as GameObject;
            Utility.setLayer(markObj,markPointParent_.layer);
            markObj.transform.parent=markPointParent_.transform;
            Vector3 pos=Vector3.zero;
            // Marks are 24 apart and centered on zero: with three banners they sit at x -24, 0 and
            // 24.
            pos.x+=i*24-(bannerSpriteList_.Count-1)*(12);
            markObj.transform.localPosition=pos;
            markObj.transform.localScale=Vector3.one;
            markPointList_.Add(markObj);
            // Each mark prefab needs mark_on and mark_off children; both are drawn at depth 10 and
            // start in the off state.
            GameObject onPoint=markObj.transform.FindChild("mark_on").gameObject;
            onPoint.SetActive(false);
            var onPointSpt=onPoint.GetComponent<UI2DSprite>();
            onPointSpt.depth=10;
            GameObject offPoint=markObj.transform.FindChild("mark_off").gameObject;
            offPoint.SetActive(true);
            var offString=offPoint.GetComponent<UI2DSprite>();
            offString.depth=10;
        }
    }

    private void setupArrayMark() {
        GameObject onPoint=null;
        GameObject offPoint=null;
        foreach(GameObject markObj in markPointList_) {
            // All marks are reset to off first, so only the selected one ends up lit.
            onPoint=markObj.transform.FindChild("mark_on").gameObject;
            onPoint.SetActive(false);
            offPoint=markObj.transform.FindChild("mark_off").gameObject;
            offPoint.SetActive(true);
        }
        // The selected mark's on and off children are then swapped.
        onPoint=markPointList_[selectBannerIndex_].transform.FindChild("mark_on").gameObject;
        onPoint.SetActive(true);
        offPoint=markPointList_[selectBannerIndex_].transform.FindChild("mark_off").gameObject;
        offPoint.SetActive(false);
    }

    /// <summary>
    /// Compares the parent's x with -640*index+48. For index 1 the threshold is -592: x=-700 moves
    /// to index 2 (if it exists), x=-500 moves to index 0, and exactly -592 changes nothing. At
    /// either end the index stays put, but the view still recenters.
    /// </summary>
    private void onScrollDragFinished() {
        if(!isConnecting_) {
            if(selectBannerIndex_<0 || selectBannerIndex_>=bannerObjList_.Count) {
                return;
            }
            var pos=bannerParent_.transform.localPosition;
            float adjust=48;
            if(pos.x<-640*selectBannerIndex_+adjust ) {
                if(selectBannerIndex_<bannerSpriteList_.Count-1) {
                    selectBannerIndex_++;
                }
                moveToCenter.update(bannerObjList_[selectBannerIndex_]);
                setupArrayMark();
                setupMissionPanel();
            }else if(pos.x>-640*selectBannerIndex_+adjust) {
                if(selectBannerIndex_>0) {
                    selectBannerIndex_--;
                }
                moveToCenter.update(bannerObjList_[selectBannerIndex_]);
                setupArrayMark();
                setupMissionPanel();
            }
        }
    }

    private void onMoveCenterFinished() {
        if(!isConnecting_) {

        }
    }

    private void setupMissionPanel() {
        int progress=PlayerParam.instance().GetMissionProgress().tryMissionSetId_;
        // Needs at least nine items for the selected set, because the loop reads itemList[0] to
        // [8].
        List<MissionItem> itemList=PlayerParam.instance().GetMissionProgress().getTryMissionItemList(selectBannerIndex_+1);
        Dictionary<int,bool> missionProgress=null;
        // Per-mission progress is used only for the current set. For earlier sets it stays null,
        // so every panel shows as completed.
        if(progress==selectBannerIndex_+1) {
            missionProgress=PlayerParam.instance().GetMissionProgress().missionProgressList_;
        }
        for(int i=0; i<9; i++) {
            // This is the mid-grey used to dim completed missions. Open missions use full white.
            Color grey=new Color(0.5f,0.5f,0.5f);
            // A completed panel shows its stamp, greys its texts and graphics, and has its button
            // disabled.
            bool isSuccess=(missionProgress!=null) ? missionProgress[i] : true;
            panelStampParentList_[i].SetActive(isSuccess);
            UILabel labelPanel=panelTextParentList_[i].GetComponent<UILabel>();
            labelPanel.text=itemList[i].text_;
            labelPanel.color=(!isSuccess) ? Color.white : grey;
            UILabel jewelPanel=panelJewelNumParentList_[i].GetComponent<UILabel>();
            jewelPanel.text=" x"+itemList[i].amount_;
            jewelPanel.color=(!isSuccess) ? Color.white : grey;
            var button=panelButtonParentList_[i].GetComponent<UIButton>();
            button.enabled=(!isSuccess);
            if(!isSuccess) {
                // An existing BannerIconParam is reused, so repeated refills do not add more
                // components.
                BannerIconParam iconParam=panelButtonParentList_[i].GetComponent<BannerIconParam>();
                if(iconParam==null) {
                    iconParam=panelButtonParentList_[i].AddComponent<BannerIconParam>();
                }
                iconParam.id_=i;
                iconParam.nextScene_=itemList[i].nextSceneId_;
                // Old click handlers are cleared before rebinding, so a panel refilled after a
                // drag fires only once, with its new nextSceneId_.
                button.onClick.Clear();
                setButtonCallback(button,"onPanelButtonPressed",iconParam);
            }
            UI2DSprite panel=panelParentList_[i].GetComponent<UI2DSprite>();
            panel.color=(!isSuccess) ? Color.white : grey;
            // Each panel must have a ui_header_barline_sl child, holding _sm and _sr children, and
            // an icon_charge child. All of them take the same tint.
            GameObject line01=panelParentList_[i].transform.FindChild("ui_header_barline_sl").gameObject;
            UI2DSprite ui01=line01.GetComponent<UI2DSprite>();
            ui01.color=(!isSuccess) ? Color.white : grey;
            GameObject line02=line01.transform.FindChild("ui_header_barline_sm").gameObject;
            UI2DSprite ui02=line02.GetComponent<UI2DSprite>();
            ui02.color=(!isSuccess) ? Color.white : grey;
            GameObject line03=line01.transform.FindChild("ui_header_barline_sr").gameObject;
            UI2DSprite ui03=line03.GetComponent<UI2DSprite>();
            ui03.color=(!isSuccess) ? Color.white : grey;
            GameObject pearl=panelParentList_[i].transform.FindChild("icon_charge").gameObject;
            UI2DSprite ui04=pearl.GetComponent<UI2DSprite>();
            ui04.color=(!isSuccess) ? Color.white : grey;
        }
    }

    /// <summary>
    /// Replaces any earlier callback; onBackButtonPressed runs only the last one set.
    /// </summary>
    public void setupBackButtonCallback(System.Action callback) {
        backButtonCallback_=callback;
    }
}
} // namespace game.scene.mission
