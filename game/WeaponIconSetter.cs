/*
 * Builds weapon icon textures into the shared IconMap, then configures a game object's
 * WeaponIconItem from a WeaponIconParam. setupIconMap must register a weapon's texture number
 * before setupWeaponImage can find its sprite. If it has not, the image step is skipped. setup is
 * the main entry point: it sets the image and category once per param, refreshes the per-item
 * marks on every call, enables the button and collider, and clears the weapon's new flag in
 * NewContentSaveData. The smaller setup methods can also be called alone to change one part of an
 * icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.icons;
using game.save;

public class WeaponIconSetter
{
    /// <summary>
    /// Becomes true once setup has cleared any weapon's new flag; nothing in this class sets it
    /// back to false, so it reports whether at least one clear happened during this setter's
    /// lifetime.
    /// </summary>
    private bool isClearNew_ = false;
    
    public bool IsClearNew_
    {
        get { return isClearNew_; }
    }
    
    /// <summary>
    /// Texture numbers come from each passed weapon plus the fixed numbers 1 to 12, so those twelve
    /// are always included, and duplicates may appear in the list. Only numbers the map lacks get a
    /// created texture, named like weapon_00003 for number 3.
    /// </summary>
    public void setupIconMap(List<game.character.Weapon> weapons, Func<int,string,string,Texture2D> createTexFunc)
    {
        // 描画アイコンリストアップ(所持武器+通常武器)
        List<int> texNos = new List<int>();
        foreach (game.character.Weapon weapon in weapons)
        {
            texNos.Add(weapon.data.texture_);
        }
            
        for (int i = 0; i < 12; ++i)
        {
            texNos.Add(i+1);
        }

        // 構築開始
        List<Texture2D> destroy_texs = new List<Texture2D>();
        IconMap icon_map = ISingleton<IconMap>.instance();
        // Records whether anything was registered, so icon_map.update runs at most once, and only
        // when at least one texture was added.
        bool is_update = false;
        foreach (int texNo in texNos)
        {
            if (icon_map.findWeapon(texNo) == null)
            {
                // テクスチャ名(weapon_xxxxx)
                string tex_name = String.Format("weapon_{0:00000}", texNo);
                
                // 検索
                var m = icon_map.findWeapon(texNo);
                if (m == null)
                {
                    // 武器アイコンのテクスチャを生成して登録する
                    var wTex = createTexFunc.Invoke(512, tex_name, tex_name);
                    // Every created texture is registered with the same size argument and the same
                    // Rect, whatever its number.
                    icon_map.registerWeapon(texNo, wTex, new Rect(1, 383, 128, 128));
                    is_update = true;
                
                    destroy_texs.Add(wTex);
                }
            }
        }
        
        // 更新
        if (is_update){ icon_map.update(); }
        
        // テクスチャを消す
        foreach (Texture2D tex in destroy_texs)
        {
            UnityEngine.Object.Destroy(tex);
        }
    }
    
    public void setup(GameObject obj, WeaponIconParam iconParam, bool isIconSet = true)
    {
        NewContentSaveData NewContentSave = ISingleton<NewContentSaveData>.instance();
        // Read before the flag is cleared below, so the new mark still shows on this call.
        bool isNew = NewContentSave.isNewWeapon(iconParam.weapon_.id);
        
        // Image and category are set when the caller passes isIconSet as false or when this param
        // has not been set yet; the flag then makes later calls skip that work.
        if(!isIconSet || !iconParam.isIconSet_)
        {
            setupWeapon(obj,iconParam.weapon_);
            iconParam.isIconSet_ = true;
        }
        
        // 共通しない
        setupLevel(obj,iconParam.weapon_.level.level);
        setupFavorite(obj,iconParam.weapon_.isFavorite);
        setupCheck(obj,iconParam.isCheck_);
        setupEquip(obj,iconParam.equipDoll_ != null);
        setupNew(obj,isNew);

        // 共通
        setupColor(obj,new Color(1.0f,1.0f,1.0f));
        setupActive(obj,true);
        // Copies the parent's layer, so obj must have a parent transform.
        setupLayer(obj,obj.transform.parent.gameObject.layer);
        
        // Clearing happens after setupNew, so the mark shows once and is off the next time setup
        // runs for the same weapon.
        if (isNew)
        {
            NewContentSave.clearNewWeapon(iconParam.weapon_.id);
            isClearNew_ = true;
        }

        // アイコン色固定用：ボタンはduration止める
        var bttobj = obj.GetComponent<UIButton>();
        if (bttobj != null)
        {
            bttobj.duration = 0;
        }
    }

    // 武器セットアップ
    public void setupWeapon(GameObject obj, game.character.Weapon weapon)
    {
        setupWeaponImage(obj,weapon);
        setupWeaponCategory(obj,weapon);
    }
    
    // 武器画像設定
    private void setupWeaponImage(GameObject obj, game.character.Weapon weapon)
    {
        var icon_map = ISingleton<IconMap>.instance();
        int texNo = weapon.data.texture_;
        var weapon_map = icon_map.findWeapon(texNo);
        
        // If setupIconMap never registered this texture number, the image is left unchanged.
        if (weapon_map != null)
        {
            var icon_obj = obj.GetComponent<WeaponIconItem>();
            icon_obj.setupWeaponImage(weapon_map.sprite);
        }
    }
    
    // 武器カテゴリ・レア設定
    private void setupWeaponCategory(GameObject obj,game.character.Weapon weapon)
    {
        var iconAtlasPath = "textures/ui_common_00";
        string weaponCategory = game.character.WeaponCategoryOperator.toText(weapon.weaponCategory);
        string rare = string.Empty;
        // Rare values 1 to 6 pick a suffix, for example rare 4 gives d_icon_<category>_sr; any
        // other value leaves the suffix empty and gives d_icon_<category>.
        switch(weapon.data.rare_)
        {
            case 1: rare = "_n"; break;
            case 2: rare = "_hn"; break;
            case 3: rare = "_r"; break;
            case 4: rare = "_sr"; break;
            case 5: rare = "_ssr"; break;
            case 6: rare = "_ur"; break;
        }

        var spriteName = "d_icon_" + weaponCategory + rare;
        var spr = CommonSceneFunc.loadSprite(iconAtlasPath, spriteName);
        
        // セット
        var iconObj = obj.GetComponent<WeaponIconItem>();
        iconObj.setupWeaponType(spr);
    }

    // 武器レベル設定
    public void setupLevel(GameObject obj,int num)
    {
        var iconObj = obj.GetComponent<WeaponIconItem>();
        // The level is shown as its plain decimal text, so 15 becomes "15".
        iconObj.setupLevelNum(num.ToString());
    }
    
    // 武器お気に入り設定
    public void setupFavorite(GameObject obj,bool enable)
    {
        var iconObj = obj.GetComponent<WeaponIconItem>();
        iconObj.setupChainMark(enable);
    }

    // 武器チェックマーク設定
    public void setupCheck(GameObject obj,bool enable)
    {
        var iconObj = obj.GetComponent<WeaponIconItem>();
        iconObj.setupCheckMark(enable);
    }
    
    // 装備マーク設定
    public void setupEquip(GameObject obj, bool enable)
    {
    	var iconObj = obj.GetComponent<WeaponIconItem>();
    	iconObj.setupEquipMark(enable);
    }   

    // 新マーク設定
    public void setupNew(GameObject obj, bool enable)
    {
        var iconObj = obj.GetComponent<WeaponIconItem>();
        iconObj.setupNewMark(enable);
    }       

    // 共通
    // ------------------------------------------------
    // 描画順設定
    public void setupDepth(GameObject obj,int depth)
    {
        var iconObj = obj.GetComponent<WeaponIconItem>();
        iconObj.setupDepth(depth);
    }
    
    // 武器カラー設定
    public void setupColor(GameObject obj, Color color)
    {
        var iconObj = obj.GetComponent<WeaponIconItem>();
        iconObj.setupColor(color);
    }
    
    // レイヤー設定
    public void setupLayer(GameObject obj, int layer)
    {
        var iconObj = obj.GetComponent<WeaponIconItem>();
        iconObj.setupLayer(layer);
    }
    
    // 有効設定
    public void setupActive(GameObject obj, bool enable)
    {
        // The button and collider are toggled together; if either component is missing, it is
        // skipped.
        setupButtonActive(obj,enable);
        setupColliderActive(obj,enable);
    }

    // 有効設定(ボタン)
    public void setupButtonActive(GameObject obj, bool enable)
    {
        var button_obj = obj.GetComponent<UIButton>();
        if(button_obj != null)
        {
            button_obj.enabled = enable;
        }
    }

    // 有効設定(コライダー)
    private void setupColliderActive(GameObject obj, bool enable)
    {
        // 有効化していない状態でコライダーを機能させない
        var collider_obj = obj.GetComponent<BoxCollider>();
        if(collider_obj != null)
        {
            collider_obj.enabled = enable;
        }
    }
    
    // ホールドボタンセットアップ
    public void setupHoldButton(GameObject obj, Action<GameObject> onHoldPressed)
    {
        // Reuses an existing HoldPressButton, so repeated calls replace the action instead of
        // adding another component.
        HoldPressButton holdButton = obj.GetComponent<HoldPressButton>();
        if (holdButton == null)
        {
            holdButton = obj.AddComponent<HoldPressButton>();
        }
        holdButton.SetActionHoldPress(onHoldPressed, obj);
    }
}
