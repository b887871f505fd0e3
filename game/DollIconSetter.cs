/*
 * Builds and refreshes doll icons. setupIconMap first registers any missing doll portraits in the
 * shared IconMap, then setup fills one icon object from a DollIconParam. It looks up the portrait,
 * picks a type badge sprite, and pushes level and mark states to the object's DollIconItem.
 * setupDollImage finds a portrait only if setupIconMap registered it beforehand; otherwise it
 * writes a log line and the previous sprite stays. Showing a NEW mark also clears the doll's NEW
 * flag in the save data and sets IsClearNew_.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.character;
using game.common;
using game.data;
using game.icons;
using game.save;

public class DollIconSetter
{
    /// <summary>
    /// Set once any setup call clears a NEW flag and never reset, so callers can check afterwards
    /// whether any flag was cleared.
    /// </summary>
    private bool isClearNew_ = false;

    public DollIconSetter()
    {
        ;
    }

    public bool IsClearNew_
    {
        get { return this.isClearNew_; }
    }

    /// <summary>
    /// Iconデータを用意する。
    /// </summary>
    public void setupIconMap(Func<int, string, string, Texture2D> createTexFunc)
    {
        IconMap iconMap = ISingleton<IconMap>.instance();
        bool isUpdate = false;

        List<Texture2D> texList = new List<Texture2D>();

        foreach (Kajitama doll in PlayerParam.instance().GetDolls())
        {
            int id = doll.data.id_;
            // Only dolls missing from the map get a texture. For example, id 7 gives
            // doll_0007_icon, and id 12345 gives doll_12345_icon because 0000 pads but never
            // truncates.
            string spriteName = string.Format("doll_{0:0000}_icon", id);

            IconMap.Map map = iconMap.findUnit(id);
            if (map == null)
            {
                // The callback is given size 128 and the sprite name twice, and the texture is
                // registered as a full 128x128 rect.
                Texture2D tex = createTexFunc(128, spriteName, spriteName);
                texList.Add(tex);
                iconMap.registerUnit(id, tex, new Rect(0, 0, 128, 128));

                isUpdate = true;
            }
        }

        // update runs once after all registrations, and only when something new was added.
        if (isUpdate == true)
        {
            iconMap.update();
        }

        // The textures are destroyed only after update, so once registered they live just for the
        // length of this call.
        foreach (Texture2D tex in texList)
        {
            UnityEngine.Object.Destroy(tex);
        }
    }

    /// <summary>
    /// Iconデータを用意する。
    /// </summary>
    public void setupIconMap(Func<int, string, string, Texture2D> createTexFunc, List<int> dollList)
    {
        // Works the same as the overload above, but takes an explicit id list instead of the
        // player's owned dolls.
        IconMap iconMap = ISingleton<IconMap>.instance();
        bool isUpdate = false;

        List<Texture2D> texList = new List<Texture2D>();

        foreach (int id in dollList)
        {
            string spriteName = string.Format("doll_{0:0000}_icon", id);

            IconMap.Map map = iconMap.findUnit(id);
            if (map == null)
            {
                Texture2D tex = createTexFunc(128, spriteName, spriteName);
                texList.Add(tex);
                iconMap.registerUnit(id, tex, new Rect(0, 0, 128, 128));

                isUpdate = true;
            }
        }

        if (isUpdate == true)
        {
            iconMap.update();
        }

        foreach (Texture2D tex in texList)
        {
            UnityEngine.Object.Destroy(tex);
        }
    }

    /// <summary>
    /// ドールのアイコン情報をセットする
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="iconParam"></param>
    public void setup(GameObject obj, DollIconParam iconParam, bool isNewCheck = true, bool isIconSet = true)
    {
        NewContentSaveData saveData = ISingleton<NewContentSaveData>.instance();
        // With isNewCheck false the save data is not queried and the NEW mark stays hidden.
        bool isNew = isNewCheck && saveData.isNewUnit(iconParam.doll_.id);

        // The portrait and badge are redrawn when the caller passes isIconSet false or the param
        // has not been drawn yet. The flag is then set, so later calls with isIconSet true refresh
        // only level and marks.
        if (!isIconSet || !iconParam.isIconSet_)
        {
            setupDoll(obj, iconParam.doll_);
            iconParam.isIconSet_ = true;
        }

        setupLevel(obj, iconParam.doll_.level.level);
        setupFavorite(obj, iconParam.doll_.isFavorite);
        setupCheck(obj, iconParam.isCheck_);
        setupEquip(obj, iconParam.isEquip_);
        setupNew(obj, isNew);

        // obj must have a parent, because its layer is copied from there; a parentless object
        // throws here.
        setupLayer(obj, obj.transform.parent.gameObject.layer);

        // The NEW flag is cleared right after the mark has been turned on for this draw.
        if (isNew)
        {
            saveData.clearNewUnit(iconParam.doll_.id);
            this.isClearNew_ = true;
        }

        // アイコンから連続でボタンを押したときに、入力が暫く受け付けられなくなるので、
        // 遷移ボタンの長押し受付時間を0秒にしておく
        UIButton button = obj.GetComponent<UIButton>();
        if (button != null)
        {
            button.duration = 0.0f;
        }
    }

    public void setupDoll(GameObject obj, Kajitama doll)
    {
        setupDollImage(obj, doll);
        setupDollType(obj, doll);
    }
    
    private void setupDollImage(GameObject obj, Kajitama doll)
    {
        IconMap iconMap = ISingleton<IconMap>.instance();

        int id = doll.data.id_;
        IconMap.Map map = iconMap.findUnit(id);

        // データがあれば画像をセットする
        if (map != null)
        {
            DollIconItem iconItem = obj.GetComponent<DollIconItem>();
            iconItem.setupDollImage(map.sprite);
        }
        else
        {
            Debug.Log("IconMapに登録されていません！");
        }
    }

    private void setupDollType(GameObject obj, Kajitama doll)
    {
        string textureName = "textures/ui_common_00";

        WeaponCategory weaponCategory = WeaponCategoryOperator.fromInt(doll.data.weaponCategoryId_);
        string weaponCategoryName = WeaponCategoryOperator.toText(weaponCategory);

        string rare = string.Empty;
        // Rarity 1 to 6 picks a suffix, and any other value leaves it empty. For example, rare_ 4
        // gives d_icon_ + category text + _sr, loaded from textures/ui_common_00.
        switch (doll.data.rare_)
        {
            case 1:
                rare = "_n";    // ノーマル
                break;

            case 2:
                rare = "_hn";   // ハイノーマル
                break;

            case 3:
                rare = "_r";    // レア
                break;

            case 4:
                rare = "_sr";   // スーパーレア
                break;

            case 5:
                rare = "_ssr";  // スーパースペシャルレア
                break;

            case 6:
                rare = "_ur";  // ウルトラレア
                break;
        }

        string spriteName = "d_icon_" + weaponCategoryName + rare;
        Sprite sprite = CommonSceneFunc.loadSprite(textureName, spriteName);

        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupDollType(sprite);
    }
    
    /// <summary>
    /// レベルのセットアップ
    /// </summary>
    public void setupLevel(GameObject obj, int num)
    {
        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupLevelNum(num.ToString());
    }
    
    /// <summary>
    /// お気に入りの設定
    /// </summary>
    public void setupFavorite(GameObject obj, bool enable)
    {
        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupChainMark(enable);
    }

    /// <summary>
    /// 選択状態にする（チェックマーク）
    /// </summary>
    public void setupCheck(GameObject obj, bool enable)
    {
        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupCheckMark(enable);
    }

    /// <summary>
    /// 装備状態にする（装備マーク）
    /// </summary>
    public void setupEquip(GameObject obj, bool enable)
    {
        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupEquipMark(enable);
    }

    /// <summary>
    /// NEWの表示の切り替え
    /// </summary>
    public void setupNew(GameObject obj, bool enable)
    {
        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupNewMark(enable);
    }

    public void setupDepth(GameObject obj, int depth)
    {
        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupDepth(depth);
    }
    
    public void setupColor(GameObject obj, Color color)
    {
        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupColor(color);
    }

    public void setupLayer(GameObject obj, int layer)
    {
        DollIconItem iconItem = obj.GetComponent<DollIconItem>();
        iconItem.setupLayer(layer);
    }

    public void setupGrayOut(GameObject obj, Shader shader)
    {
        // ドールのアイコンをグレーアウト。
        UI2DSprite allDoll = obj.GetComponent<UI2DSprite>();
        // The shader goes on obj's own UI2DSprite and on the child d_icon_zan_sr. That child must
        // exist, or FindChild returns null and the access throws.
        allDoll.shader = shader;

        // マーク等をグレーアウト。
        GameObject ResumptionMark = obj.transform.FindChild("d_icon_zan_sr").gameObject;
        UI2DSprite resumptionMark = ResumptionMark.GetComponent<UI2DSprite>();
        resumptionMark.shader = shader;
    }

    public void setupActive(GameObject obj, bool enable)
    {
        // ボタンを無効にする。
        setupButtonActive(obj, enable);

        // ボックスコライダーを無効にする（選択状態の前後で欄の大きさが変わらないように、コライダーを無効にする）
        setupColliderActive(obj, enable);
    }

    public void setupButtonActive(GameObject obj, bool enable)
    {
        // ボタンを無効にする。
        UIButton button = obj.GetComponent<UIButton>();
        if (button != null)
        {
            button.enabled = enable;
        }
    }

    private void setupColliderActive(GameObject obj, bool enable)
    {
        // ボックスコライダーを無効にする（選択状態の前後で欄の大きさが変わらないように、コライダーを無効にする）
        BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            boxCollider.enabled = enable;
        }
    }

    /// <summary>
    /// 長押し用ボタンコンポーネントをアイコンに付与する
    /// </summary>
    public void setupHoldButton(GameObject obj, Action<GameObject> onHoldPressed)
    {
        // An existing HoldPressButton is reused, so repeated calls don't add a second component;
        // the icon object itself is passed along with the callback.
        HoldPressButton button = obj.GetComponent<HoldPressButton>();
        if(button == null)
        {
            button = obj.AddComponent<HoldPressButton>();
        }

        button.SetActionHoldPress(onHoldPressed, obj);
    }
}
