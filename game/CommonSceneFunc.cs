/*
 * Static helpers shared by scenes: loading one named sprite from a resource path, turning an
 * element into a lowercase text key, picking element or weapon-category icons from a sprite list
 * supplied by the caller, and giving NGUI buttons an instant press response with an optional
 * shrink. The methods hold no state and do not call each other. The two icon setters rely on the
 * caller ordering its list to match the fixed indices they read.
 */
using System;
using UnityEngine;
using game;
using System.Collections.Generic;

public class CommonSceneFunc
{
    //Spriteのロード（生成された場所によって、パッキングされてたりされてなかったりするので、ここで一括で取得）
    public static Sprite loadSprite(String fileName, String spriteName)
    {
        // LoadAll returns every sprite under the path, so this works for a single sprite or a
        // packed sheet. The match is then made by exact name.
        Sprite[] loadSpriteList = Resources.LoadAll<Sprite>(fileName);
        
        // Array.Find returns the first sprite whose name matches, or null when none does. If a
        // sheet holds two sprites with the same name, the earlier one in the array wins.
        Sprite loadSprite = System.Array.Find<Sprite>(loadSpriteList, (sprite) =>
                                                      { return sprite.name.Equals(spriteName); });

        // A miss is only logged, and the null is still returned to the caller.
        if (loadSprite == null) { Debug.LogError("Fail to load:" + fileName + "/" + spriteName); }

        return loadSprite;
    }

    //属性ストリング取得
    public static string getElementText(game.character.Element element)
    {
        // kHoly and any unlisted value both give "light", so an unknown element shows as holy
        // instead of failing.
        switch (element)
        {
            case game.character.Element.kHoly:   //HOLY
                return "light";
            
            case game.character.Element.kWater:   //Water
                return "water";

            case game.character.Element.kWind:   //Wind
                return "wind";
            
            case game.character.Element.kFire:   //FIRE
                return "fire";
                
            case game.character.Element.kDark:   //DARK
                return "dark";
            
            case game.character.Element.kNone:   //ZERO
                return "zero";

            default:   //HOLY
                return "light";
        }
    }

    // element属性のスプライトセッティング
    public static void elementSpriteSetting(game.character.Element element, UI2DSprite spriteObj, List<Sprite> list)
    {
        // The list must hold six sprites in the order fire, water, wind, dark, holy, none. For
        // example, kDark takes list[3]. Any other element leaves sprite2D unchanged.
        switch (element)
        {
            case game.character.Element.kFire:
                spriteObj.sprite2D = list[0];
                break;

            case game.character.Element.kWater:
                spriteObj.sprite2D = list[1];
                break;
                
            case game.character.Element.kWind:
                spriteObj.sprite2D = list[2];
                break;

            case game.character.Element.kDark:
                spriteObj.sprite2D = list[3];
                break;

            case game.character.Element.kHoly:
                spriteObj.sprite2D = list[4];
                break;

            case game.character.Element.kNone:
                spriteObj.sprite2D = list[5];
                break;
        }

    }

    //武器カテゴリーのスプライトセッティング
    public static void weaponSpriteSetting(game.character.WeaponCategory category, UI2DSprite spriteObj, List<Sprite> list)
    {

        // The list must hold at least three sprites in the order slash, hit, pierce. An unknown
        // category falls back to list[0] and logs an error.
        switch (category)
        {
            case game.character.WeaponCategory.kSlash:
                spriteObj.sprite2D = list[0];
                break;
                
            case game.character.WeaponCategory.kHit:
                spriteObj.sprite2D = list[1];
                break;
            
            case game.character.WeaponCategory.kPierce:
                spriteObj.sprite2D = list[2];
                break;

            default:
                spriteObj.sprite2D = list[0];
                Debug.LogError("category error in weaponSpriteSetting func");
                break;
        }
    }

    /// <summary>
    /// disableScaleAnim holds positions in the button list. For example, [1] leaves only the second
    /// button without scale and offset components. Null gives them to every button.
    /// </summary>
    public static void uiButtonSetting(List<UIButton> button, List<int> disableScaleAnim = null)
    {
		int i = 0;
        foreach (UIButton uiButton in button) {
			uiButton.duration = 0;
			
			bool isEnableScale = true;
			if (disableScaleAnim != null && disableScaleAnim.IndexOf(i) >= 0) {
				isEnableScale = false;
			}
			if (isEnableScale) {
				// The components are added without checking for existing ones, so a second call on
				// the same button adds a second pair.
				UIButtonScale uiButtonScale = uiButton.gameObject.AddComponent<UIButtonScale>();
				// Hover keeps full size, while pressing shrinks the button to 90 percent in x and
				// y. The offset is zero in both states.
				uiButtonScale.hover = new Vector3(1f, 1f, 1f);
				uiButtonScale.pressed = new Vector3(0.9f, 0.9f, 1f);
				uiButtonScale.duration = 0;

				UIButtonOffset uiButtonOffset = uiButton.gameObject.AddComponent<UIButtonOffset>();
				uiButtonOffset.hover = new Vector3(0, 0, 0);
				uiButtonOffset.pressed = new Vector3(0, 0, 0);
				uiButtonOffset.duration = 0;
			}
			i++;
        }
    }

    /// <summary>
    /// In this single-button form, true skips the scale and offset components, just as a listed
    /// index does in the list overload.
    /// </summary>
    public static void uiButtonSetting(UIButton button, bool disableScaleAnim)
    {
        button.duration = 0;
        
        if (!disableScaleAnim) {
            UIButtonScale uiButtonScale = button.gameObject.AddComponent<UIButtonScale>();
            uiButtonScale.hover = new Vector3(1f, 1f, 1f);
            uiButtonScale.pressed = new Vector3(0.9f, 0.9f, 1f);
            uiButtonScale.duration = 0;
            
            UIButtonOffset uiButtonOffset = button.gameObject.AddComponent<UIButtonOffset>();
            uiButtonOffset.hover = new Vector3(0, 0, 0);
            uiButtonOffset.pressed = new Vector3(0, 0, 0);
            uiButtonOffset.duration = 0;
        }
    }
}
