/*
 * Fills a summon beast icon object, which has no DollIconItem, by finding its children by name and
 * writing sprite, mark visibility, depth, tint and input state into them. setup finds the portrait
 * through the summon master data and then the enemy master data. It then hides the level labels,
 * shows only the equip and NEW marks, forces a white tint and enables input. As with dolls,
 * showing NEW clears the beast's NEW flag in the save data and sets IsClearNew_. Children named
 * Lv_txt, Lv_num and ui_txt_equip must exist, while ui_lock_chain, ui_weapon_check and txt_new are
 * optional.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.data;
using game.icons;
using game.save;

public class SummonBeastIconSetter
{
    /// <summary>
    /// Becomes true once setup clears a NEW flag and is never reset.
    /// </summary>
    private bool isClearNew_ = false;

    public SummonBeastIconSetter()
    {
        ;
    }

    public bool IsClearNew_
    {
        get { return this.isClearNew_; }
    }

    /// <summary>
    /// アイコン情報をセットする
    /// </summary>
    /// <param name="createSpriteFunc"></param>
    /// <param name="obj"></param>
    /// <param name="iconParam"></param>
    /// <param name="isSummonImage"></param>
    public void setup(Func<int, string, Rect, Sprite> createSpriteFunc, GameObject obj, SummonBeastIconParam iconParam, bool isSummonImage = true)
    {
        NewContentSaveData saveData = ISingleton<NewContentSaveData>.instance();
        bool isNew = saveData.isNewSummonBeast(iconParam.summonBeast_.id);

        // With the default isSummonImage true, the sprite is rebuilt on every call. Passing false
        // skips the rebuild only when the param's isIconSet_ is already true, and this class never
        // sets that flag itself.
        if (isSummonImage || !iconParam.isIconSet_)
        {
            setupSummonBeastImage(createSpriteFunc, obj, iconParam.summonBeast_);
        }

        setupLevel(obj, 0);
        setupFavorite(obj, false);
        setupCheck(obj, false);
        setupEquip(obj, iconParam.isEquip_);
        setupNew(obj, isNew);
        // Colour and input are reset to white and enabled on each setup, so a caller that greys
        // out or disables an icon must do so after calling setup.
        setupColor(obj, new Color(1, 1, 1));
        setupActive(obj, true);

        setupLayer(obj, obj.transform.parent.gameObject.layer);

        if (isNew)
        {
            saveData.clearNewSummonBeast(iconParam.summonBeast_.id);
            this.isClearNew_ = true;
        }

        // アイコンから連続でボタンを押したときに、入力が暫く受け付けられなくなるので、
        // 遷移ボタンの長押し受付時間を0秒にしておく
        UIButton button = obj.GetComponent<UIButton>();
        if(button != null)
        {
            button.duration = 0.0f;
        }
    }

    public void setupSummonBeastImage(Func<int, string, Rect, Sprite> createSpriteFunc, GameObject obj, SummonBeastData summonBeast)
    {
        // Lookup chain: beastId to SummonData, its first targetElementType to an enemy id, then
        // that enemy's texture_ to a name; e.g. texture_ 42 gives summon_0042. If either id is
        // missing, the existing sprite is left as is and nothing is logged.
        int summonId = summonBeast.beastId;
        Dictionary<int, SummonData> summonDataDic = MasterParam.instance().GetMasterSummonData();
        if (summonDataDic.ContainsKey(summonId))
        {
            SummonData summonData = summonDataDic[summonId];
            // targetElementType must have at least one entry.
            int enemyId = summonData.targetElementType[0];
            Dictionary<int, EnemyData> enemyDataDic = MasterParam.instance().GetMasterEnemyData();
            if (enemyDataDic.ContainsKey(enemyId))
            {
                int textureId = enemyDataDic[enemyId].texture_;
                string spriteName = string.Format("summon_{0:0000}", textureId);
                Sprite sprite = createSpriteFunc(128, spriteName, new Rect(0, 0, 128, 128));

                UI2DSprite image = obj.GetComponent<UI2DSprite>();
                image.sprite2D = sprite;
            }
        }
    }

    /// <summary>
    /// num is ignored; both level objects are hidden whatever value is passed.
    /// </summary>
    public void setupLevel(GameObject obj, int num)
    {
        GameObject levelTxt = obj.transform.FindChild("Lv_txt").gameObject;
        levelTxt.SetActive(false);

        GameObject levelNum = obj.transform.FindChild("Lv_num").gameObject;
        levelNum.SetActive(false);
    }

    public void setupFavorite(GameObject obj, bool enable)
    {
        // Optional children are searched twice, once to test for them and once to use them.
        if (obj.transform.FindChild("ui_lock_chain") != null)
        {
            GameObject favoriteMark = obj.transform.FindChild("ui_lock_chain").gameObject;
            favoriteMark.SetActive(enable);
        }
    }

    public void setupCheck(GameObject obj, bool enable)
    {
        if (obj.transform.FindChild("ui_weapon_check") != null)
        {
            GameObject checkMark = obj.transform.FindChild("ui_weapon_check").gameObject;
            checkMark.SetActive(enable);
        }
    }

    public void setupEquip(GameObject obj, bool enable)
    {
        // ui_txt_equip is required: a missing child makes FindChild return null and this line
        // throws.
        GameObject equipMark = obj.transform.FindChild("ui_txt_equip").gameObject;
        equipMark.SetActive(enable);
    }

    /// <summary>
    /// NEWの表示の切り替え
    /// </summary>
    public void setupNew(GameObject obj, bool enable)
    {
        if (obj.transform.FindChild("txt_new") != null)
        {
            GameObject newMark = obj.transform.FindChild("txt_new").gameObject;
            newMark.SetActive(enable);
        }
    }

    public void setupDepth(GameObject obj, int depth)
    {
        UI2DSprite image = obj.GetComponent<UI2DSprite>();
        image.depth = depth;

        // Each level object has a child of the same name. The outer label gets depth+2 and the
        // inner one depth+1, so depth 46 gives 48 and 47, with the marks at 47.
        GameObject levelTxt = obj.transform.FindChild("Lv_txt").gameObject;
        UILabel levelBackTxt = levelTxt.GetComponent<UILabel>();
        levelBackTxt.depth = depth + 2;

        GameObject levelImageBackTxtObj = levelTxt.transform.FindChild("Lv_txt").gameObject;
        UILabel levelImageBackTxt = levelImageBackTxtObj.GetComponent<UILabel>();
        levelImageBackTxt.depth = depth + 1;

        GameObject levelNum = obj.transform.FindChild("Lv_num").gameObject;
        UILabel levelBackNum = levelNum.GetComponent<UILabel>();
        levelBackNum.depth = depth + 2;

        GameObject levelImageBackNumObj = levelNum.transform.FindChild("Lv_num").gameObject;
        UILabel levelImageBackNum = levelImageBackNumObj.GetComponent<UILabel>();
        levelImageBackNum.depth = depth + 1;

        // ******************************
        // *以下、持っている場合のみ表示*
        // ******************************

        if (obj.transform.FindChild("ui_lock_chain") != null)
        {
            GameObject favoriteMark = obj.transform.FindChild("ui_lock_chain").gameObject;
            UI2DSprite favoriteBackMark = favoriteMark.GetComponent<UI2DSprite>();
            favoriteBackMark.depth = depth + 1;
        }

        if (obj.transform.FindChild("ui_weapon_check") != null)
        {
            GameObject checkMark = obj.transform.FindChild("ui_weapon_check").gameObject;
            UI2DSprite checkBackMark = checkMark.GetComponent<UI2DSprite>();
            checkBackMark.depth = depth + 1;
        }

        // txt_new is given no depth here and keeps the value set in the prefab.
        GameObject equipMark = obj.transform.FindChild("ui_txt_equip").gameObject;
        UI2DSprite equipMarkBack = equipMark.GetComponent<UI2DSprite>();
        equipMarkBack.depth = depth + 1;
    }

    public void setupColor(GameObject obj, Color color)
    {
        UI2DSprite image = obj.GetComponent<UI2DSprite>();
        image.color = color;

        GameObject levelBackTxt = obj.transform.FindChild("Lv_txt").gameObject;
        UILabel levelImageTxt2 = levelBackTxt.GetComponent<UILabel>();
        levelImageTxt2.color = color;
        levelImageTxt2.effectColor = color;

        GameObject levelImageTxtObj = levelBackTxt.transform.FindChild("Lv_txt").gameObject;
        UILabel levelImageTxt = levelImageTxtObj.GetComponent<UILabel>();
        levelImageTxt.color = color;
        levelImageTxt.effectColor = color;

        GameObject levelBackNum = obj.transform.FindChild("Lv_num").gameObject;
        UILabel levelImageNum2 = levelBackNum.GetComponent<UILabel>();
        levelImageNum2.color = color;
        levelImageNum2.effectColor = color;

        GameObject levelImageNumObj = levelBackNum.transform.FindChild("Lv_num").gameObject;
        UILabel levelImageNum = levelImageNumObj.GetComponent<UILabel>();
        levelImageNum.color = color;
        levelImageNum.effectColor = color;

        // obj must carry a UIButton, as there is no null check here. All four state colours get
        // the same value so that button state changes keep the tint.
        UIButton button = obj.GetComponent<UIButton>();
        button.defaultColor = color;
        button.disabledColor = color;
        button.hover = color;
        button.pressed = color;
    }

    public void setupGrayOut(GameObject obj)
    {
        string shaderPath = "shaders/AddAlphaGrayScale";
        // The shader is loaded from Resources on every call, and if none exists at the path, null
        // is assigned. Only the main sprite changes; labels and marks keep their shader.
        Shader shader = Resources.Load(shaderPath) as Shader;

        // 召喚獣のアイコンをグレーアウト。
        UI2DSprite allDoll = obj.GetComponent<UI2DSprite>();
        allDoll.shader = shader;
    }

    public void setupLayer(GameObject obj, int layer)
    {
        game.util.Utility.setLayer(obj, layer);
    }

    public void setupActive( GameObject obj, bool enable )
    {
        // Both UIButton and BoxCollider are required, and neither is null-checked.
        UIButton button = obj.GetComponent<UIButton>();
        button.enabled = enable;

        // ボックスコライダーを無効にする（選択状態の前後で欄の大きさが変わらないように、コライダーを無効にする）
        BoxCollider myCollider = obj.GetComponent<BoxCollider>();
        myCollider.enabled = enable;
    }

    /// <summary>
    /// 長押し用ボタンコンポーネントをアイコンに付与する
    /// </summary>
    public void setupHoldButton(GameObject obj, Action<GameObject> onHoldPressed)
    {
        // An existing HoldPressButton is reused rather than stacked, and the icon object is passed
        // with the callback.
        HoldPressButton button = obj.GetComponent<HoldPressButton>();
        if(button == null)
        {
            button = obj.AddComponent<HoldPressButton>();
        }

        button.SetActionHoldPress(onHoldPressed, obj);
    }
}
