/*
 * Sets UI widgets on a given object from numeric weapon ids: a label's text from a weapon type id,
 * and a 2D sprite from a category id.
 */
using UnityEngine;
using game.icons;
using game.common;

public class WeaponParamSetter {
	// 武器タイプ
    public void setupWeaponTypeNameLabel(GameObject obj,int typeID)
    {
        var label = obj.GetComponent<UILabel>();
        // Type ids 1 to 12 map to Japanese weapon names; any other id leaves the label text
        // unchanged.
        switch(typeID)
        {
			case 1:
				label.text = "日本刀";
				break;
			case 2:
				label.text = "斧";
	    		break;
	    	case 3:
				label.text = "片手剣";
				break;
			case 4:
				label.text = "鎌";
	    		break;	
			case 5:
				label.text = "ハンマー";
	    		break;	
			case 6:
				label.text = "棍";
	    		break;	
			case 7:
				label.text = "格闘";
	    		break;	
			case 8:
				label.text = "鞭";
	    		break;	
			case 9:
				label.text = "銃";
	    		break;
			case 10:
				label.text = "弓";
	    		break;
			case 11:
				label.text = "槍";
	    		break;
			case 12:
				label.text = "投げナイフ";
	    		break;
		}
    }
    
    // 武器カテゴリ
    public void setupWeaponCategorySprite(GameObject obj,int categoryID)
    {
        var sprite = obj.GetComponent<UI2DSprite>();
        string path = "textures/ui_battle/battle";
		string iconPath = string.Empty;
		// Ids 1 and 2 map to panels 3 and 2 respectively; any id other than 0, 1 or 2 leaves
		// iconPath empty, and that empty name is still passed to loadSprite.
		switch(categoryID)
		{
			case 0: iconPath = "ui_b_panel_1"; break;
			case 1: iconPath = "ui_b_panel_3"; break;
			case 2: iconPath = "ui_b_panel_2"; break;
		}

        sprite.sprite2D = CommonSceneFunc.loadSprite(path, iconPath);
    }
}
