/*
 * Holds references to the parts of one doll icon and writes sprites, text, visibility, draw depth
 * and tint into them. The parts are the portrait, the type badge, two paired level-label lists and
 * four optional marks. DollIconSetter fetches this component from the icon object and calls these
 * methods. The component keeps no state beyond its inspector references. The portrait, badge and
 * both level lists must be assigned, while unassigned marks are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ドールのアイコンのゲームオブジェクトに付けるスクリプト
/// </summary>
public class DollIconItem : MonoBehaviour
{
    /// <summary>
    /// Object holding the UI2DSprite that shows the doll portrait; setupDollImage, setupDepth and
    /// setupColor read it without a null check, so it must be assigned.
    /// </summary>
    [SerializeField]
    GameObject dollImageParent_;

    [SerializeField]
    GameObject dollTypeParent_;

    /// <summary>
    /// Two label objects whose entries 0 and 1 always receive the same text; both are indexed
    /// directly, so the list needs at least two entries.
    /// </summary>
    [SerializeField]
    List<GameObject> dollLevelTextParent_;

    [SerializeField]
    List<GameObject> dollLevelNumParent_;

    /// <summary>
    /// The chain, check, equip and new mark references are optional: every method null-checks them
    /// before use.
    /// </summary>
    [SerializeField]
    GameObject chainMarkParent_;

    [SerializeField]
    GameObject checkMarkParent_;

    [SerializeField]
    GameObject equipMarkParent_;

    [SerializeField]
    GameObject newMarkParent_;

    /// <summary>
    /// ドールのIcon情報をセットする
    /// </summary>
    /// <param name="sprite"></param>
    public void setupDollImage(Sprite sprite)
    {
        UI2DSprite image = this.dollImageParent_.GetComponent<UI2DSprite>();
        image.sprite2D = sprite;
    }

    /// <summary>
    /// レアリティを表示させる
    /// </summary>
    /// <param name="sprite"></param>
    public void setupDollType(Sprite sprite)
    {
        UI2DSprite image = this.dollTypeParent_.GetComponent<UI2DSprite>();
        image.sprite2D = sprite;
    }

    /// <summary>
    /// Levelのテキスト情報をセットする
    /// </summary>
    /// <param name="text"></param>
    public void setupLevelText(string text)
    {
        // Both labels get identical text; entry 0 and entry 1 differ only in the depth setupDepth
        // gives them.
        UILabel levelBackTxt = this.dollLevelTextParent_[0].GetComponent<UILabel>();
        levelBackTxt.text = text;

        UILabel levelTxt = this.dollLevelTextParent_[1].GetComponent<UILabel>();
        levelTxt.text = text;
    }

    /// <summary>
    /// Levelの数値情報をセットする
    /// </summary>
    /// <param name="text"></param>
    public void setupLevelNum(string text)
    {
        UILabel levelBackNum = this.dollLevelNumParent_[0].GetComponent<UILabel>();
        levelBackNum.text = text;

        UILabel levelNum = this.dollLevelNumParent_[1].GetComponent<UILabel>();
        levelNum.text = text;
    }
    
    /// <summary>
    /// お気に入りマークの可視化をセットする
    /// </summary>
    /// <param name="enable"></param>
    public void setupChainMark(bool enable)
    {
        // An unassigned mark is ignored, so icon prefabs without this mark can still use the
        // script.
        if (chainMarkParent_ != null)
        {
            chainMarkParent_.SetActive(enable);
        }
    }
    
    /// <summary>
    /// チェックマークの可視化をセットする
    /// </summary>
    /// <param name="enable"></param>
    public void setupCheckMark(bool enable)
    {
        if (checkMarkParent_ != null)
        {
            checkMarkParent_.SetActive(enable);
        }
    }
    
    /// <summary>
    /// 装備中マークの可視化をセットする
    /// </summary>
    /// <param name="enable"></param>
    public void setupEquipMark(bool enable)
    {
        if (equipMarkParent_ != null)
        {
            equipMarkParent_.SetActive(enable);
        }
    }
    
    /// <summary>
    /// Newマークの可視化をセットする
    /// </summary>
    /// <param name="enable"></param>
    public void setupNewMark(bool enable)
    {
        if (newMarkParent_ != null)
        {
            newMarkParent_.SetActive(enable);
        }
    }

    /// <summary>
    /// Layerをセットする
    /// </summary>
    /// <param name="layer"></param>
    public void setupLayer(int layer)
    {
        game.util.Utility.setLayer(this.gameObject, layer);
    }

    /// <summary>
    /// 表示を重ねる順番をセットする
    /// </summary>
    /// <param name="depth"></param>
    public void setupDepth(int depth)
    {
        // Depth offsets, e.g. for depth 40: portrait 40, type badge 41, entry 0 of each level list
        // 42, entry 1 of each list 41, and every present mark 41. In this UI system a higher depth
        // draws on top, so entry 0 is drawn above entry 1 and above the badge.
        UI2DSprite image = this.dollImageParent_.GetComponent<UI2DSprite>();
        image.depth = depth;

        UI2DSprite dollType = this.dollTypeParent_.GetComponent<UI2DSprite>();
        dollType.depth = depth + 1;

        UILabel levelBackTxt = this.dollLevelTextParent_[0].GetComponent<UILabel>();
        levelBackTxt.depth = depth + 2;

        UILabel levelTxt = this.dollLevelTextParent_[1].GetComponent<UILabel>();
        levelTxt.depth = depth + 1;

        UILabel levelBackNum = this.dollLevelNumParent_[0].GetComponent<UILabel>();
        levelBackNum.depth = depth + 2;

        UILabel levelNum = this.dollLevelNumParent_[1].GetComponent<UILabel>();
        levelNum.depth = depth + 1;

        if (chainMarkParent_ != null)
        {
            UI2DSprite chainMark = this.chainMarkParent_.GetComponent<UI2DSprite>();
            chainMark.depth = depth + 1;
        }

        if (checkMarkParent_ != null)
        {
            UI2DSprite checkMark = this.checkMarkParent_.GetComponent<UI2DSprite>();
            checkMark.depth = depth + 1;
        }

        if (equipMarkParent_ != null)
        {
            UI2DSprite equipMark = this.equipMarkParent_.GetComponent<UI2DSprite>();
            equipMark.depth = depth + 1;
        }

        if (newMarkParent_ != null)
        {
            UI2DSprite newMark = this.newMarkParent_.GetComponent<UI2DSprite>();
            newMark.depth = depth + 1;
        }
    }

    /// <summary>
    /// カラーをセットする。グレーアウト時などに利用することを想定。
    /// </summary>
    /// <param name="color"></param>
    public void setupColor(Color color)
    {
        UI2DSprite image = this.dollImageParent_.GetComponent<UI2DSprite>();
        image.color = color;

        UI2DSprite dollType = this.dollTypeParent_.GetComponent<UI2DSprite>();
        dollType.color = color;

        // Labels get the colour for both the text and its effect colour, so a grey-out tint also
        // covers the outline or shadow.
        UILabel levelBackTxt = this.dollLevelTextParent_[0].GetComponent<UILabel>();
        levelBackTxt.color = color;
        levelBackTxt.effectColor = color;

        UILabel levelTxt = this.dollLevelTextParent_[1].GetComponent<UILabel>();
        levelTxt.color = color;
        levelTxt.effectColor = color;

        UILabel levelBackNum = this.dollLevelNumParent_[0].GetComponent<UILabel>();
        levelBackNum.color = color;
        levelBackNum.effectColor = color;

        UILabel levelNum = this.dollLevelNumParent_[1].GetComponent<UILabel>();
        levelNum.color = color;
        levelNum.effectColor = color;

        // All four button state colours get the same value, so hovering or pressing keeps the tint
        // instead of switching to another colour. Icons without a UIButton skip this step, and the
        // marks are not recoloured at all.
        UIButton button = this.GetComponent<UIButton>();
        if (button != null)
        {
            button.defaultColor = color;
            button.disabledColor = color;
            button.hover = color;
            button.pressed = color;
        }
    }
}
