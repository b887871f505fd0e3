/*
 * Pushes display values for one weapon icon into NGUI widgets on child objects wired in the
 * inspector: a weapon sprite, a type sprite, two paired level-text labels, two paired level-number
 * labels and four optional marks. Each setter calls GetComponent on every call, so nothing is
 * cached and a missing component throws at that call. The chain, check, equip and new marks are
 * null-checked everywhere, while the image, the type sprite and both label lists are required.
 */
using System.Collections.Generic;
using UnityEngine;
using game.save;
using game.data;
using game.util;

public class WeaponIconItem : MonoBehaviour
{
	[SerializeField] private GameObject weaponImageParent_;
	[SerializeField] private GameObject weaponTypeParent_;
	/// <summary>
	/// Needs at least two entries, because indices 0 and 1 always receive the same text and color
	/// and fewer entries throw in any label setter; weaponLevelNumParent_ follows the same rule.
	/// </summary>
	[SerializeField] private List<GameObject> weaponLevelTextParent_;
	[SerializeField] private List<GameObject> weaponLevelNumParent_;
	[SerializeField] private GameObject chainMarkParent_;
	[SerializeField] private GameObject checkMarkParent_;
	[SerializeField] private GameObject equipMarkParent_;
	[SerializeField] private GameObject newMarkParent_;

	public WeaponIconItem()
	{
	}

	public void setupWeaponImage(Sprite sprite)
	{
		UI2DSprite outsprite = weaponImageParent_.GetComponent<UI2DSprite>();
		outsprite.sprite2D = sprite;
	}

	public void setupWeaponType(Sprite sprite)
	{
		UI2DSprite outsprite = weaponTypeParent_.GetComponent<UI2DSprite>();
		outsprite.sprite2D = sprite;
	}

	public void setupLevelText(string text)
	{
		UILabel outlabel = weaponLevelTextParent_[0].GetComponent<UILabel>();
		outlabel.text = text;
		UILabel outlabel2 = weaponLevelTextParent_[1].GetComponent<UILabel>();
		outlabel2.text = text;
	}

	public void setupLevelNum(string text)
	{
		UILabel outlabel = weaponLevelNumParent_[0].GetComponent<UILabel>();
		outlabel.text = text;
		UILabel outlabel2 = weaponLevelNumParent_[1].GetComponent<UILabel>();
		outlabel2.text = text;
	}

	/// <summary>
	/// Like the other mark setters, does nothing when the mark is not assigned, so an icon prefab
	/// may leave any mark out.
	/// </summary>
	public void setupChainMark(bool enable)
	{
		if (chainMarkParent_ != null) {
			chainMarkParent_.SetActive(enable);
		}
	}

	public void setupCheckMark(bool enable)
	{
		if (checkMarkParent_ != null) {
			checkMarkParent_.SetActive(enable);
		}
	}

	public void setupEquipMark(bool enable)
	{
		if (equipMarkParent_ != null) {
			equipMarkParent_.SetActive(enable);
		}
	}

	public void setupNewMark(bool enable)
	{
		if (newMarkParent_ != null) {
			newMarkParent_.SetActive(enable);
		}
	}

	public void setupLayer(int layer)
	{
		Utility.setLayer(this.gameObject, layer);
	}

	/// <summary>
	/// Stacks widgets upward from the given depth so that each first label draws over its pair. For
	/// example, with depth 10 the image sits at 10, the type sprite, label [1] and the marks at 11,
	/// and label [0] at 12.
	/// </summary>
	public void setupDepth(int depth)
	{
		UI2DSprite outsprite = weaponImageParent_.GetComponent<UI2DSprite>();
		outsprite.depth = depth;
		UI2DSprite outtype = weaponTypeParent_.GetComponent<UI2DSprite>();
		outtype.depth = depth + 1;
		UILabel outlabel = weaponLevelTextParent_[0].GetComponent<UILabel>();
		outlabel.depth = depth + 2;
		UILabel outlabel2 = weaponLevelTextParent_[1].GetComponent<UILabel>();
		outlabel2.depth = depth + 1;
		UILabel outname = weaponLevelNumParent_[0].GetComponent<UILabel>();
		outname.depth = depth + 2;
		UILabel outname2 = weaponLevelNumParent_[1].GetComponent<UILabel>();
		outname2.depth = depth + 1;
		if (chainMarkParent_ != null) {
			UI2DSprite outchain = chainMarkParent_.GetComponent<UI2DSprite>();
			outchain.depth = depth + 1;
		}
		if (checkMarkParent_ != null) {
			UI2DSprite outcheck = checkMarkParent_.GetComponent<UI2DSprite>();
			outcheck.depth = depth + 1;
		}
		if (equipMarkParent_ != null) {
			UI2DSprite outequip = equipMarkParent_.GetComponent<UI2DSprite>();
			outequip.depth = depth + 1;
		}
		if (newMarkParent_ != null) {
			UI2DSprite outnew = newMarkParent_.GetComponent<UI2DSprite>();
			outnew.depth = depth + 1;
		}
	}

	/// <summary>
	/// Applies one tint to every widget, and sets effectColor on the labels as well so that
	/// outlines or shadows match the text.
	/// </summary>
	public void setupColor(Color color)
	{
		UI2DSprite outsprite = weaponImageParent_.GetComponent<UI2DSprite>();
		outsprite.color = color;
		UI2DSprite outtype = weaponTypeParent_.GetComponent<UI2DSprite>();
		outtype.color = color;
		UILabel outlabel = weaponLevelTextParent_[0].GetComponent<UILabel>();
		outlabel.color = color;
		outlabel.effectColor = color;
		UILabel outlabel2 = weaponLevelTextParent_[1].GetComponent<UILabel>();
		outlabel2.color = color;
		outlabel2.effectColor = color;
		UILabel outname = weaponLevelNumParent_[0].GetComponent<UILabel>();
		outname.color = color;
		outname.effectColor = color;
		UILabel outname2 = weaponLevelNumParent_[1].GetComponent<UILabel>();
		outname2.color = color;
		outname2.effectColor = color;
		// An optional UIButton on the icon gets the same color for all four of its states, so
		// hovering, pressing or disabling it keeps the tint.
		UIButton outbutton = this.GetComponent<UIButton>();
		if (outbutton != null) {
			outbutton.defaultColor = color;
			outbutton.disabledColor = color;
			outbutton.hover = color;
			outbutton.pressed = color;
		}
	}

}
