/*
 * Shows one doll from the player's collection, picked by the id passed in the start parcels, with
 * a panel for stats, skills or resistances. onStart looks the doll up in PlayerParam's list and
 * hands off to init, which sets up the buttons and the experience gauge and fills the name and
 * rarity once. The back, change and character handlers each flip or advance one piece of view
 * state and then call updateChangeWaku. updateChangeWaku hides every panel and redraws only the
 * selected one, so its labels are read fresh from selectDoll_ each time it is shown. Closing
 * removes this scene's objects, shows the resident scene again and returns to the gacha top scene.
 */
using UnityEngine;
using System.Collections.Generic;
using game.data;
using game.save;
using game.character;
using game.common;

namespace game.scene.gacha {
/// <summary>
/// Detail window for a drawn doll: switches between stats (0), skills (1) and resist (2) panels,
/// and can hide the frames.
/// </summary>
public class UiGachaDollDetailWindow : game.common.SceneBase<UiGachaDollDetailWindow> {
	/// <summary>
	/// このシーンを識別するための名前
	/// </summary>
	public static readonly game.common.SceneName moniker = "ui_gacha_doll_detail";

	[SerializeField] private List<UIButton> button_;
	/// <summary>
	/// Indices 0 to 2 are the panels chosen by wakuID_; index 3 is shown alongside whichever panel
	/// is chosen.
	/// </summary>
	[SerializeField] private List<GameObject> wakuObj_;
	[SerializeField] private UILabel dollNameObj_;
	[SerializeField] private UI2DSprite dollRarityObj_;
	/// <summary>
	/// Only element 0 is used here, and it holds the doll's level.
	/// </summary>
	[SerializeField] private List<game.common.ngui.SystemFontNumber> number1_;
	/// <summary>
	/// Used in pairs: 0 and 1 for experience, 2 and 3 for HP, 4 and 5 for attack, 6 and 7 for
	/// weight with the weapon's speed bonus.
	/// </summary>
	[SerializeField] private List<UILabel> labelObj1_;
	/// <summary>
	/// Element 0 carries the experience gauge sprite and element 1 the weapon kind icon.
	/// </summary>
	[SerializeField] private List<UI2DSprite> spriteObj1_;
	[SerializeField] private List<UILabel> labelObj2_;
	/// <summary>
	/// Twelve labels holding six value and bonus pairs, in the order fire, water, wind, dark,
	/// light, none.
	/// </summary>
	[SerializeField] private List<UILabel> labelObj3_;
	[SerializeField] private List<UILabel> labelObj4_;
	[SerializeField] private List<Sprite> weaponKindSprite_;
	[SerializeField] private List<Sprite> raritySprite_;
	[SerializeField] private List<GameObject> otherObj_;

	/// <summary>
	/// シーンマネージャーの初期化が必要かどうか
	/// </summary>
	protected override bool isRequireResident
	{
		get
		{
			return false;
		}
	}

	private long selectDollID_;
	/// <summary>
	/// Every panel and label reads from this doll, so a failed lookup in onStart leaves it null and
	/// the first label update fails.
	/// </summary>
	private game.character.Kajitama selectDoll_;

	/// <summary>
	/// Index of the visible panel, kept within 0 to 2 by onChangeButtonPressed.
	/// </summary>
	private int wakuID_;
	private bool isStory_;
	//ボタンが押され、２回押されるとOFFになる
	private bool isWakuInvisible_;

	/// <summary>
	/// Created once in init, and updated through updateExpGauge each time the stats panel is
	/// redrawn.
	/// </summary>
	private game.common.Gauge expGauge_;

	/// <summary>
	/// シーンが開始されるときの処理
	/// </summary>
	protected override void onStart(game.common.delivery.Parcels parcels)
	{
		if (parcels == null)
		{
			// With no parcels a fixed id is used; if Find gives null, init throws when it reaches
			// the name.
			selectDollID_ = 1278;
		}
		else
		{
			var gachaDollPlayerID = parcels.get("gachaDollPlayerID");
			selectDollID_ = gachaDollPlayerID.obtain<long>(0);
		}


		// The lookup runs on every start, so the details shown always come from the player's
		// current doll list.
		selectDoll_ = PlayerParam.instance().GetDolls().Find(o => o.id == selectDollID_);
		init();
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	protected override void onUpdate () {
	}

	/// <summary>
	/// シーンが終了する時に実行される
	/// </summary>
	protected override void onLeave()
	{}

	/// <summary>
	/// //ステータス・ストーリーボタン
	/// </summary>
	public void onBackButtonPressed()
	{
    isStory_ = !isStory_;
    updateChangeWaku();
  }

  /// <summary>
  /// 変更ボタン
  /// </summary>
  public void onChangeButtonPressed()
  {
    // Cycles 0→1→2→0, in step with the branches in updateChangeWaku.
    wakuID_ = (wakuID_ + 1) % 3;
    updateChangeWaku();
  }

  public void onCloseButtonPressed()
  {
		// The scene objects are removed and destroyed before the resident scene is shown and the
		// scene changes.
		removeDestroySceneObject();
		destroySceneObject();
	  game.scene.main.UiResidentScene.show();
    changeScene(UiGachaTopScene.moniker);
  }

  /// <summary>
  /// 立ち絵ボタン
  /// </summary>
  public void onCharacterButtonPressed()
	{
    isWakuInvisible_ = !isWakuInvisible_;
    updateChangeWaku();
	}
  
  private void init()
  {
    // Only index 0 is passed in the list given to uiButtonSetting.
    var set = new List<int> { 0 };
    CommonSceneFunc.uiButtonSetting(button_, set);
    // View state is reset before the first redraw, so the window always opens on the stats panel
    // with frames visible.
    wakuID_ = 0;
				isStory_ = false;
    isWakuInvisible_ = false;
	  expGauge_ = new Gauge(spriteObj1_[0].GetComponent<UI2DSprite>(), 346, 10, 10, false);
    // Name and rarity are set once here, because updateChangeWaku only toggles the name label's
    // visibility.
    updateDollNameLabel();
    updateDollRarityLabel();
    updateChangeWaku();
  }

  private void updateChangeWaku()
  {
    // Everything is hidden first, so at most the shared frame and one panel end up active.
    foreach (var o in wakuObj_)
    {
      o.gameObject.SetActive(false);
    }

    foreach (var o in otherObj_)
    {
      o.gameObject.SetActive(!isWakuInvisible_);
    }

    // wakuObj_[3] is the shared frame shown with every panel, and otherObj_[1] is forced hidden
    // after the loop.
    otherObj_[0].gameObject.SetActive(!isWakuInvisible_);
    otherObj_[1].gameObject.SetActive(false);
    dollNameObj_.gameObject.SetActive(!isWakuInvisible_);

    // With frames hidden nothing below runs, so the labels of the hidden panel are not refreshed.
    if (!isWakuInvisible_)
    {
      wakuObj_[3].gameObject.SetActive(true);
      // wakuID_ doubles as the index into wakuObj_, which ties the panel order to the branches
      // below.
      wakuObj_[wakuID_].gameObject.SetActive(true);

      if (wakuID_ == 0)
      {
	      updateLevel();
        updateElementIcon();
	      updateExpLabel();
	      updateHPLabel();
	      updateAttackLabel();
	      updateSpeedLabel();
      }
      else if (wakuID_ == 1)
      {
        updateSkillText();
      }
      else if (wakuID_ == 2)
      {
        updateResistParam();
      }
    }
  }

  private void updateDollNameLabel()
  {
			dollNameObj_.text = selectDoll_.name;
  }

  private void updateDollRarityLabel()
  {
			// rare_ counts from 1, so rare_ 1 uses raritySprite_[0].
			dollRarityObj_.sprite2D = raritySprite_[selectDoll_.data.rare_ - 1];
	}
	
	private void updateLevel()
	{
		// The level goes to its number, as MainScene shows a party's levels; labelObj1_[5] is
		// the attack bonus.
		number1_[0].setValueImmidiate(selectDoll_.level.level);
	}

  private void updateElementIcon()
  {
    // weaponSpriteSetting is given the weapon's category, the icon sprite and the sprite list for
    // weapon kinds.
    CommonSceneFunc.weaponSpriteSetting(selectDoll_.weapon.weaponCategory, spriteObj1_[1], weaponKindSprite_);
  }

  private void updateExpLabel()
	{
		long level_exp            = selectDoll_.level.totalExperience;
		// Progress is measured from level-1 to level+1, e.g. totals of 100 and 300 with 150 earned
		// shows 50/200 and a 0.25 gauge.
		long previous_level_exp   = selectDoll_.level.calculateLevelToExperience(selectDoll_.level.level - 1);
		long next_level_exp       = selectDoll_.level.calculateLevelToExperience(selectDoll_.level.level + 1);

		// The two labels show progress within the span and the span's full size.
		labelObj1_[0].text = (level_exp - previous_level_exp).ToString();
		labelObj1_[1].text = (next_level_exp - previous_level_exp).ToString();
		updateExpGauge(((float)(level_exp - previous_level_exp)) / ((float)(next_level_exp - previous_level_exp)));
  }
  
  private void updateExpGauge(float par)
  {
  	expGauge_.setRateInstantly(par);
  }

	private void updateHPLabel()
	{
		game.character.Weapon          weapon = selectDoll_.weapon;

		labelObj1_[2].text = selectDoll_.hp.ToString();
		// A weapon HP of 5, for example, is shown as "(+5)" next to the doll's own value.
		labelObj1_[3].text = "(+" + weapon.hp.ToString() + ')';
	}

	private void updateAttackLabel()
	{
		game.character.Weapon          weapon = selectDoll_.weapon;
		
		labelObj1_[4].text	 = selectDoll_.attack.ToString();
		labelObj1_[5].text	 = "(+" + weapon.attack.ToString() + ')';
	}

	private void updateSpeedLabel()
	{
		game.character.Weapon          weapon = selectDoll_.weapon;
		
		// This slot shows the doll's weight beside the weapon's speed bonus.
		labelObj1_[6].text	 = selectDoll_.weight.ToString();
		labelObj1_[7].text	 = "(+" + weapon.speed.ToString() + ')';
	}

	private void updateResistParam()
	{
		// Each doll value goes to an even label index, with the matching weapon bonus at the next
		// odd index.
		int[]                  seedParam = new int[6];
		game.character.Weapon  weapon;
    Color                  r = new Color32(253, 45, 166, 255);
    Color                  g = new Color32(45, 51, 253, 255);

    seedParam[0]  = selectDoll_.fire;
    seedParam[1]  = selectDoll_.water;
    seedParam[2]  = selectDoll_.wind;
    seedParam[3]  = selectDoll_.dark;
    seedParam[4]  = selectDoll_.light;
    seedParam[5]  = selectDoll_.none;
    weapon        = selectDoll_.weapon;
    
    labelObj3_[0].text = seedParam[0].ToString();
    labelObj3_[1].text = "(+" + weapon.fire.ToString() + ')';
    labelObj3_[2].text = seedParam[1].ToString();
    labelObj3_[3].text = "(+" + weapon.water.ToString() + ')';
    labelObj3_[4].text = seedParam[2].ToString();
    labelObj3_[5].text = "(+" + weapon.wind.ToString() + ')';
    labelObj3_[6].text = seedParam[3].ToString();
    labelObj3_[7].text = "(+" + weapon.dark.ToString() + ')';
    labelObj3_[8].text = seedParam[4].ToString();
    labelObj3_[9].text = "(+" + weapon.light.ToString() + ')';
    labelObj3_[10].text = seedParam[5].ToString();
    labelObj3_[11].text = "(+" + weapon.none.ToString() + ')';
	}

	public static string getResistText(int resist)
	{

		// 100 is neutral: 130 gives "30%▲", 80 gives "20%▼", and 100 gives "± 0%".
		return (resist > 100)
			? (resist - 100) + "%▲"
			: (resist < 100)
				? 100 - resist + "%▼"
				: "± 0%";
	}
	
	private void updateSkillText()
	{
		// Each skill defaults to empty strings, so a missing skill clears the label text left over
		// from a previous doll.
		string      skillRank1 = string.Empty;
    string      skillText1 = string.Empty;
    string      skillRank2 = string.Empty;
    string      skillText2 = string.Empty;
    string      skillRank3 = string.Empty;
    string      skillText3 = string.Empty;
    
    var as_data = selectDoll_.activeSkill;
    if (as_data != null)
    {
      skillRank2 = as_data.name;
      skillText2 = as_data.text;
    }

    var ps_data = selectDoll_.passiveSkill;
    if (ps_data != null)
    {
      skillRank1 = ps_data.name;
      skillText1 = ps_data.text;
    }

    var sb_data = selectDoll_.specialBlow;
    if (sb_data != null)
    {
      skillRank3 = sb_data.name;
      skillText3 = sb_data.text;
    }
    
    // Labels are in the order passive, active, special; a missing skill shows empty text.
    labelObj2_[0].text = skillRank1;
    labelObj2_[1].text = skillText1;
    labelObj2_[2].text = skillRank2;
    labelObj2_[3].text = skillText2;
    labelObj2_[4].text = skillRank3;
    labelObj2_[5].text = skillText3;
	}

	private void updateStoryText()
	{
		//人形のストーリー
    labelObj4_[1].text = selectDoll_.data.text_;
	}
}
}
