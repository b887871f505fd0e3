/*
 * Picks an icon sprite for an item from its type and id, then puts it on the given UI sprite. Most
 * types build a sprite name and ask the caller's factory for a 128-square region. Weapon and
 * summon types first look up texture ids in master data, and the crystal type loads from a fixed
 * resource path without the factory. If no sprite results, from an unmatched type or a null from
 * the factory, the UI sprite keeps its current image.
 */
using System;
using game.data;
using UnityEngine;

public class ItemIconSetter {
	public void setup(Func<int, string, Rect, Sprite> createSpriteFunc, UI2DSprite iconSprite, int itemId, int itemType) {
		Sprite item_icon = null;
		string name = string.Empty;
		switch ((game.data.types.ItemType)itemType) {
		case game.data.types.ItemType.kMaterial:
			// D4 zero-pads the id, so itemId 7 gives "sozai_icon_0007".
			name = string.Format ("sozai_icon_{0:D4}", itemId);
			item_icon = createSpriteFunc (128, name, new Rect(0f, 0f, 128f, 128f));
			break;
		case game.data.types.ItemType.kMoney:
			name = "icon_coinpouch";
			item_icon = createSpriteFunc (128, name, new Rect(0f, 0f, 128f, 128f));
			break;
		case game.data.types.ItemType.kItem:
			// Only ids 2, 3, 4, 7 and 8 get a name here; for any other id the factory is still
			// called with the empty name.
			if (itemId == 2) {
				name = "icon_bp_1p";
			} else if(itemId == 3 || itemId == 4) {
				name = "icon_bp_5p";
			} else if(itemId == 7) {
				name = "icon_ticket_01";
			} else if (itemId == 8) {
				name = "icon_ticket_02";
			}
			item_icon = createSpriteFunc (128, name, new Rect(0f, 0f, 128f, 128f));
			break;
		case game.data.types.ItemType.kPresent:
			name = string.Format ("present_icon_{0:D2}", itemId);
			item_icon = createSpriteFunc (128, name, new Rect(0f, 0f, 128f, 128f));
			break;
		case game.data.types.ItemType.kWeapon:
			// The name comes from the weapon record's texture id, not the item id: texId 42
			// becomes "weapon_00042". It is cut from a 512 texture at (1, 383).
			int texId = MasterParam.instance ().GetMasterWeaponData () [itemId].texture_;
			name = string.Format ("weapon_{0:00000}", texId);
			item_icon = createSpriteFunc (512, name, new Rect(1f, 383f, 128f, 128f));
			break;
		case game.data.types.ItemType.kUnit:
			name = string.Format ("doll_{0:0000}_icon", itemId);
			item_icon = createSpriteFunc (128, name, new Rect(0f, 0f, 128f, 128f));
			break;
		case game.data.types.ItemType.kSummon:
			var summonData = MasterParam.instance ().GetMasterSummonData () [itemId];
			// The first target element of the summon record is used as an enemy id, and that
			// enemy's texture id names the sprite.
			int enemyId = summonData.targetElementType [0];
			int enemyTexId = MasterParam.instance ().GetMasterEnemyData () [enemyId].texture_;
			name = string.Format ("summon_{0:0000}", enemyTexId);
			item_icon = createSpriteFunc (128, name, new Rect(0f, 0f, 128f, 128f));
			break;
		case game.data.types.ItemType.kCrystal:
			string prePath = "textures/chara/";
			string nameCrystal = "icon_shinshoseki";
			// The path and the sprite name are both built from the same fixed name.
			item_icon = CommonSceneFunc.loadSprite(prePath + nameCrystal, nameCrystal);
			break;
		case game.data.types.ItemType.kFriendPoint:
			name = "icon_friendpt";
			item_icon = createSpriteFunc (128, name, new Rect(0f, 0f, 128f, 128f));
			break;
		case game.data.types.ItemType.kRaidPoint:
			// Raid points reuse the friend point icon.
			name = "icon_friendpt";
			item_icon = createSpriteFunc (128, name, new Rect(0f, 0f, 128f, 128f));
			break;
		}
		// Only a found sprite replaces the current one.
		if (item_icon != null) {
			iconSprite.sprite2D = item_icon;
		}
	}
}
