/*
 * Builds the main menu from the player's current party. On start, init zeroes the friend and
 * message counters and writes each party member's level. It then loads portraits, weapon icons and
 * rarity icons for party slots 0 to 4, greys out and hides the first two buttons, and binds each
 * of the five portraits to onDollButtonPressed with its slot index. Last, it sets up the rhombus
 * banner list. The enableButton_ flag gates the button handlers: init sets it true at the end, and
 * the doll handler clears it until the detail dialog's open callback sets it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.data;
using game.common.delivery;
using game.common.language;
using game.scene.doll;
using game.scene.gacha;
using game.scene.mission;
using game.scene.menu;
using game.scene.miko;
using game.scene.map;
using game.scene.studio;
using game;
using game.net;
using game.util;
using game.character;
using game.dialog;
using game.common;
using game.common.ngui;

// メインシーン
namespace game.scene.mainmenu {
public class MainScene:SceneBase<MainScene> {
    /// <summary>
    /// Index 0 and 1 are switched off and greyed in init; the whole list goes through
    /// uiButtonSetting first.
    /// </summary>
    [SerializeField] List<UIButton> button_=null;                         // 各種ボタン
    /// <summary>
    /// One entry per party slot 0 to 4, filled with that member's level.
    /// </summary>
    [SerializeField] List<game.common.ngui.SystemFontNumber> number_=null;// 各種数字
    [SerializeField] UI2DSprite leaderObj_=null;                          // リーダーのオブジェクト
    /// <summary>
    /// Slots 1 to 4 use index slot-1 here, so this list needs at least four entries.
    /// </summary>
    [SerializeField] List<UI2DSprite> dollIconObj_=null;                  // カエナのオブジェクト
    [SerializeField] UI2DSprite leaderKindIconObj_=null;                  // 武器のオブジェクト
    [SerializeField] List<Sprite> leaderKindIconSprite_=null;             // 武器のスプライト
    /// <summary>
    /// Indexed by slot directly, 0 for the leader through 4, so it needs five entries.
    /// </summary>
    [SerializeField] List<UI2DSprite> rarityIconObj_=null;                // レアリティのオブジェクト
    /// <summary>
    /// Indexed by rare_-1: rarity 1 shows element 0, and rarity 3 shows element 2.
    /// </summary>
    [SerializeField] List<Sprite> raritySprite_=null;                     // レアリティのスプライト
    /// <summary>
    /// Like dollIconObj_, indexed by slot-1 for slots 1 to 4.
    /// </summary>
    [SerializeField] List<UI2DSprite> kindIconObj_=null;                  // 武器出力のオブジェクト
    [SerializeField] List<Sprite> kindIconSprite_=null;                   // 武器出力のスプライト
    /// <summary>
    /// Element 0 holds the friend count and element 1 the message count.
    /// </summary>
    [SerializeField] List<UILabel> labelObj_=null;                        // 文字のオブジェクト
    /// <summary>
    /// Stays false until init has bound every portrait callback, and is false again while the doll
    /// detail dialog is opening.
    /// </summary>
    private bool enableButton_=false;                                     // ボタン切り替え
    [SerializeField] RhombusManager rhombusMng_=null;                     // ひし形リスト
    /// <summary>
    /// Passed to the rhombus list as the number of items to lay out.
    /// </summary>
    private readonly int kBannerNum=1;                                    // バナー枚数

    /// <summary>
    /// Also sent to the detail window as the fromScene parcel value.
    /// </summary>
    public static readonly SceneName moniker="main";
    override protected bool isRequireResident {
        get { return true; }
    }
    override protected void onStart(Parcels parcels) {
        // init runs first, so all icons and callbacks are in place before anything else in the
        // scene.
        init();
        // Logs, for each of the five dollIDs of party 0, the owned doll whose id matches.
        for(int i=0; i<5; ++i) {
            Debug.Log(PlayerParam.instance().GetDolls().Find((o) =>
                o.id== PlayerParam.instance().GetParties()[0].getDollIDs()[i]).ToString());
        }
    }
    override protected void onUpdate() {
    }
    override protected void onLeave() {
    }

    public void onFriendButtonPressed() {
        if(enableButton_) {
        }
    }

    public void onMessageButtonPressed() {
        if(enableButton_) {
        }
    }

    /// <summary>
    /// GameObject.Find guards against opening a second detail window. Buttons stay off until the
    /// dialog's open callback shows the doll of the pressed slot and turns them back on.
    /// </summary>
    public void onDollButtonPressed(DollIconParam param) {
        // Presses that come in before init finishes, or while a detail dialog is opening, fall
        // through here with no effect.
        if(enableButton_) {
            var dollDetailWindow=GameObject.Find("ui_doll_detail");
            if(dollDetailWindow==null) {
                enableButton_=false;
                // The parcel naming this scene under fromScene is delivered before the dialog is
                // opened.
                Parcels parcel=new Parcels();
                parcel.add(Parcel.create("fromScene",moniker));
                delivery(UiDollDetailWindow.moniker,parcel);//画面遷移
                openDialog(UiDollDetailWindow.moniker,delegate() {
                        // param.id_ is the slot index set in init, so slot 0 shows the leader and
                        // slot 3 shows dollIconObj_[2]'s doll.
                        SceneBase<UiDollDetailWindow>.instance().play(PlayerParam.instance().getPartyMember(param.id_));
                        enableButton_=true;
                    });
            }
        }
    }

    private void init() {
        // Counters, levels and portraits are filled before any button is set up or enabled.
        updateFriendNum();
        updateMessageNum();
        updatePartyLevel();
        updatePartyIcon();

        CommonSceneFunc.uiButtonSetting(button_,null);                                  // ボタンの初期化
        // ガチャボタン
        button_[0].isEnabled=false;                                                     // 一時的に使用不可
        int num=button_[0].gameObject.transform.childCount;                             // ボタンの子供の数を取得
        for(int l=0; l<num; l++) {                                                      // ボタンの子供の数ループ
            Transform trans=button_[0].gameObject.transform.GetChild(l);                // 子供を取得
            var r2dspt=trans.GetComponent<UI2DSprite>();                                // UI2DSpriteのコンポーネントを取得
            if(r2dspt!=null) {                                                          // nullチェック
                r2dspt.color=Color.gray;                                                // 全体的に灰色にする
            }
        }
        // リミテッドボタン
        button_[1].isEnabled=false;                                                     // 一時的に使用不可
        num=button_[1].gameObject.transform.childCount;                                 // ボタンの子供の数を取得
        for(int l=0; l<num; l++) {                                                      // ボタンの子供の数ループ
            Transform trans=button_[1].gameObject.transform.GetChild(l);                // 子供を取得
            var r2dspt=trans.GetComponent<UI2DSprite>();                                // UI2DSpriteのコンポーネントを取得
            if(r2dspt!=null) {                                                          // nullチェック
                r2dspt.color=Color.gray;                                                // 全体的に灰色にする
            }
        }
        // 予備の非表示化
        for(int l=0; l<num; l++) {                                                      // ボタンの子供の数ループ
            Transform trans=button_[0].gameObject.transform.GetChild(l);                // 子供を取得
            var r2dspt=trans.GetComponent<UI2DSprite>();                                // UI2DSpriteのコンポーネントを取得
            if(r2dspt!=null) {                                                          // nullチェック
                r2dspt.gameObject.SetActive(false);                                     // false
            }
            var label=trans.GetComponent<UILabel>();                                    // UILabelのコンポーネントを取得
            if(label!=null) {                                                           // nullチェック
                label.gameObject.SetActive(false);                                      // false
            }
        }
        // 予備の非表示化
        for(int l=0; l<num; l++) {                                                      // ボタンの子供の数ループ
            Transform trans=button_[1].gameObject.transform.GetChild(l);                // 子供を取得
            var r2dspt=trans.GetComponent<UI2DSprite>();                                // UI2DSpriteのコンポーネントを取得
            if(r2dspt!=null) {                                                          // nullチェック
                r2dspt.gameObject.SetActive(false);                                     // false
            }
            var label=trans.GetComponent<UILabel>();                                    // UILabelのコンポーネントを取得
            if(label!=null) {                                                           // nullチェック
                label.gameObject.SetActive(false);                                      // false
            }
        }
        int usePartyIndex=PlayerParam.instance().GetUsePartyID();
        List<PlayerPartyData> partyList=PlayerParam.instance().GetParties();
        // Five slots: slot 0 is the leader portrait and slots 1 to 4 map to dollIconObj_[0] to
        // [3].
        for(int i=0; i<5; i++) {
            GameObject obj;
            if(i==0) {
                obj=leaderObj_.gameObject;
            }else {
                obj=dollIconObj_[i-1].gameObject;
            }

            DollIconParam iconParam=obj.AddComponent<DollIconParam>();
            int memberID=int.Parse(partyList[usePartyIndex].pDollID_.Split(',')[i]);
            // Stores the slot index, not the doll id. onDollButtonPressed turns it back into a
            // member through getPartyMember.
            iconParam.id_=i;
            UIButton button=obj.GetComponent<UIButton>();
            // Binds the portrait's UIButton to onDollButtonPressed by name, passing this slot's
            // iconParam.
            setButtonCallback(button,"onDollButtonPressed",iconParam);
        }
        // Enabled only after all five callbacks are attached.
        enableButton_=true;
        initRhombusList();
    }

    // 友達の人数を表示
    private void updateFriendNum() {
        // Always shows zero.
        labelObj_[0].text="0";
    }

    // メッセージの人数を表示
    private void updateMessageNum() {
        labelObj_[1].text="0";
    }

    private void updatePartyLevel() {

        for(int d=0; d<5; d++) {                                                        // ループ
            // getPartyMember(d) returns the member in slot d, the same lookup onDollButtonPressed
            // uses.
            Kajitama kajitama=PlayerParam.instance().getPartyMember(d);
            int levelNum=kajitama.level.level;                      // レベルの値を取得
            number_[d].setValueImmidiate(levelNum);                                     // 数値を設置する

        }
    }

    // カエナのアイコンを配置
    private void updatePartyIcon() {
        for(int d=0; d<5; d++) {                                                                                           // ループ
            Kajitama kajitama=PlayerParam.instance().getPartyMember(d);
            if(d==0) {
                Element elemnt=kajitama.element;
                string path="textures/ui_main_chara/";
                string elemntstr=CommonSceneFunc.getElementText(elemnt);
                // The id is padded to four digits: with id 12 the name is doll_0012_real_ followed
                // by the element text.
                string fulename ="doll_"+string.Format("{0:0000}",kajitama.data.id_)+"_real_"+elemntstr;
                Debug.Log(fulename);
                // The leader uses the sprite named with the _l suffix inside that asset. Members
                // use _s.
                leaderObj_.sprite2D=CommonSceneFunc.loadSprite(path+fulename,fulename+"_l");
                CommonSceneFunc.weaponSpriteSetting(kajitama.weapon.weaponCategory,leaderKindIconObj_,leaderKindIconSprite_);   // 武器の種類を合わせて表示
                // rare_ must be at least 1 here, since 1 selects raritySprite_[0].
                rarityIconObj_[0].sprite2D=raritySprite_[kajitama.data.rare_-1];                                                   // レアリティを合わせて表示
            }else {
                Element elemnt=kajitama.element;
                string path="textures/ui_main_chara/";
                string elemntstr=CommonSceneFunc.getElementText(elemnt);
                string fulename ="doll_"+string.Format("{0:0000}",kajitama.data.id_)+"_real_"+elemntstr;
                dollIconObj_[d-1].sprite2D=CommonSceneFunc.loadSprite(path+fulename,fulename+"_s");
                CommonSceneFunc.weaponSpriteSetting(kajitama.weapon.weaponCategory,kindIconObj_[d-1],kindIconSprite_);         // 武器の種類を合わせて表示
                // Member rarity goes to rarityIconObj_[d], not d-1, because element 0 belongs to
                // the leader.
                rarityIconObj_[d].sprite2D=raritySprite_[kajitama.data.rare_-1];                                                   // レアリティを合わせて表示
            }
        }
    }

    // ひし形リストの初期化
    private void initRhombusList() {
        // The list is built under the LeftTop child of the scene's ngui root.
        GameObject baseObj=(ngui.transform.FindChild("LeftTop")).gameObject;    // 基本のオブジェクト
        // Items are laid out between these two positions, which differ only in x (244 to 384) at y
        // -752.
        Vector3 start=new Vector3(244f,-752f,0);                                // 始まりの位置指定
        Vector3 end=new Vector3(384f,-752f,0);                                  // 終わりの位置指定
        int num=kBannerNum;                                                     // 表示数

        rhombusMng_.initRhombus(baseObj,start,end,num);                         // 初期設定
        // Selects item 0 right after layout.
        rhombusMng_.updateRhombus(0);                                           // 更新

    }
}
} // namespace game.scene.mainmenu
