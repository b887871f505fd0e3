/*
 * Exposes a battle scene's inspector-assigned objects, sprites, labels, colors and tuning values
 * to other code through properties. Unity fills each private [SerializeField] field from the
 * serialized scene or prefab data when the component loads, so the values are set in the editor
 * rather than in code. Every getter returns the stored reference itself, so a caller that writes
 * into a returned array changes what every later caller sees. Only battleSpeed has a setter, and
 * the class runs no logic of its own, so any null or short array comes straight from how the scene
 * was set up.
 */
using UnityEngine;
using game.character;

namespace game.scene.battle2 {
	/// <summary>
	/// No Awake, Start or Update is defined, so the component does nothing per frame; its whole
	/// role is to hold references that other code reads.
	/// </summary>
	public class BattleUnityParameters : MonoBehaviour {
		/// <summary>
		/// A slot left empty in the inspector reads back as null, and the getter passes that null
		/// on with no fallback.
		/// </summary>
		[SerializeField]
		GameObject tutorialParent_;
		public GameObject tutorialParent {
			get {
				return(tutorialParent_);
			}
		}

		/// <summary>
		/// Arrays keep the length and order given in the inspector; nothing here checks an index,
		/// so code that indexes them must stay below that length.
		/// </summary>
		[SerializeField]
		Sprite[] panelSpriteParts_;
		public Sprite[] panelSpriteParts {
			get {
				return(panelSpriteParts_);
			}
		}

		[SerializeField]
		Sprite[] panelLargeSpriteParts_;
		public Sprite[] panelLargeSpriteParts {
			get {
				return(panelLargeSpriteParts_);
			}
		}

		[SerializeField]
		Sprite[] panelEffectSpriteParts_;
		public Sprite[] panelEffectSpriteParts {
			get {
				return(panelEffectSpriteParts_);
			}
		}

		[SerializeField]
		GameObject[] noticeIconSprites_;
		public GameObject[] noticeIconSprites {
			get {
				return(noticeIconSprites_);
			}
		}

		/// <summary>
		/// activeSkillPanels and activeSkillBtns are separate inspector arrays, so matching them by
		/// index works only if the scene lists both in the same order.
		/// </summary>
		[SerializeField]
		GameObject[] activeSkillPanels_;
		public GameObject[] activeSkillPanels {
			get {
				return(activeSkillPanels_);
			}
		}

		/// <summary>
		/// Unity matches serialized data by field name, so renaming this field as spelled would
		/// drop the value stored in the scene unless the old name is mapped over.
		/// </summary>
		[SerializeField]
		Sprite[] rareritySprites_;
		public Sprite[] rareritySprites {
			get {
				return(rareritySprites_);
			}
		}

		/// <summary>
		/// Despite the plural name this is a single sprite widget, not an array.
		/// </summary>
		[SerializeField]
		UI2DSprite skillPanellSprites_;
		public UI2DSprite skillPanellSprites {
			get {
				return(skillPanellSprites_);
			}
		}

		/// <summary>
		/// Font objects like this one, and the roots below, are plain references; the getter
		/// neither copies nor instantiates them, so any cloning is up to the caller.
		/// </summary>
		[SerializeField]
		GameObject damageFont_;
		public GameObject damageFont {
			get {
				return(damageFont_);
			}
		}

		[SerializeField]
		GameObject overKillFont_;
		public GameObject overKillFont {
			get {
				return(overKillFont_);
			}
		}

		[SerializeField]
		GameObject statusRoot_;
		public GameObject statusRoot {
			get {
				return(statusRoot_);
			}
		}

		[SerializeField]
		GameObject damageEnemyFont_;
		public GameObject damageEnemyFont {
			get {
				return(damageEnemyFont_);
			}
		}

		[SerializeField]
		GameObject criticalDamageFont_;
		public GameObject criticalDamageFont {
			get {
				return(criticalDamageFont_);
			}
		}

		[SerializeField]
		GameObject damageFontRoot_;
		public GameObject damageFontRoot {
			get {
				return(damageFontRoot_);
			}
		}

		[SerializeField]
		GameObject damageTotalFontRoot_;
		public GameObject damageTotalFontRoot {
			get {
				return(damageTotalFontRoot_);
			}
		}

		[SerializeField]
		GameObject recoveryFontRoot_;
		public GameObject recoveryFontRoot {
			get {
				return(recoveryFontRoot_);
			}
		}

		[SerializeField]
		GameObject expFontRoot_;
		public GameObject expFontRoot {
			get {
				return(expFontRoot_);
			}
		}

		[SerializeField]
		GameObject criticalFlushRoot_;
		public GameObject criticalFlushRoot {
			get {
				return(criticalFlushRoot_);
			}
		}

		[SerializeField]
		GameObject statusUp_;
		public GameObject statusUp {
			get {
				return(statusUp_);
			}
		}

		[SerializeField]
		GameObject statusDown_;
		public GameObject statusDown {
			get {
				return(statusDown_);
			}
		}

		[SerializeField]
		GameObject danger_;
		public GameObject danger {
			get {
				return(danger_);
			}
		}

		[SerializeField]
		GameObject specialBlow_;
		public GameObject specialBlow {
			get {
				return(specialBlow_);
			}
		}

		[SerializeField]
		GameObject uiEffect_;
		public GameObject uiEffect {
			get {
				return(uiEffect_);
			}
		}

		[SerializeField]
		GameObject effector_;
		public GameObject effector {
			get {
				return(effector_);
			}
		}

		[SerializeField]
		GameObject cutinBack_;
		public GameObject cutinBack {
			get {
				return(cutinBack_);
			}
		}

		[SerializeField]
		GameObject cutinTop_;
		public GameObject cutinTop {
			get {
				return(cutinTop_);
			}
		}

		[SerializeField]
		GameObject enemyRoot_;
		public GameObject enemyRoot {
			get {
				return(enemyRoot_);
			}
		}

		[SerializeField]
		GameObject playerRoot_;
		public GameObject playerRoot {
			get {
				return(playerRoot_);
			}
		}
		
		[SerializeField]
		GameObject rearRoot_;
		public GameObject rearRoot {
			get {
				return(rearRoot_);
			}
		}
		
		[SerializeField]
		GameObject mainIconRoot_;
		public GameObject mainIconRoot {
			get {
				return(mainIconRoot_);
			}
		}

		[SerializeField]
		GameObject shokanBtn_;
		public GameObject shokanBtn {
			get {
				return(shokanBtn_);
			}
		}

		[SerializeField]
		GameObject[] activeSkillBtns_;
		public GameObject[] activeSkillBtns {
			get {
				return(activeSkillBtns_);
			}
		}

		[SerializeField]
		UI2DSprite bgDarkFilter_;
		public UI2DSprite bgDarkFilter {
			get {
				return(bgDarkFilter_);
			}
		}

		[SerializeField]
		UI2DSprite bgPauseFilter_;
		public UI2DSprite bgPauseFilter {
			get {
				return(bgPauseFilter_);
			}
		}

		[SerializeField]
		UI2DSprite bgSekiban_;
		public UI2DSprite bgSekiban {
			get {
				return(bgSekiban_);
			}
		}

		/// <summary>
		/// An array here, unlike bossHpObject below, which is one reference; the number of slots is
		/// whatever length the inspector gave it.
		/// </summary>
		[SerializeField]
		GameObject[] enemyHpObjects_;
		public GameObject[] enemyHpObjects {
			get {
				return(enemyHpObjects_);
			}
		}

		[SerializeField]
		GameObject bossHpObject_;
		public GameObject bossHpObject {
			get {
				return(bossHpObject_);
			}
		}

		/// <summary>
		/// An index at or past the inspector length throws IndexOutOfRangeException, as with any C#
		/// array, so the values used to pick an entry must fit this array.
		/// </summary>
		[SerializeField]
		Sprite[] enemyElementSprites_;
		public Sprite[] enemyElementSprites {
			get {
				return(enemyElementSprites_);
			}
		}

		[SerializeField]
		UI2DSprite playerTaiki_;
		public UI2DSprite playerTaiki {
			get {
				return(playerTaiki_);
			}
		}

		[SerializeField]
		UI2DSprite playerHPBar_;
		public UI2DSprite playerHPBar {
			get {
				return(playerHPBar_);
			}
		}

		[SerializeField]
		UI2DSprite playerHPProspectBar_;
		public UI2DSprite playerHPProspectBar {
			get {
				return(playerHPProspectBar_);
			}
		}

		[SerializeField]
		UILabel playerHPCurrentFont_;
		public UILabel playerHPCurrentFont {
			get {
				return(playerHPCurrentFont_);
			}
		}

		[SerializeField]
		UILabel playerCost_;
		public UILabel playerCost {
			get {
				return(playerCost_);
			}
		}

		[SerializeField]
		UILabel playerHPMaxFont_;
		public UILabel playerHPMaxFont {
			get {
				return(playerHPMaxFont_);
			}
		}

		[SerializeField]
		UI2DSprite changeBtnSprite_;
		public UI2DSprite changeBtnSprite {
			get {
				return(changeBtnSprite_);
			}
		}

		[SerializeField]
		UI2DSprite rearBtnSprite_;
		public UI2DSprite rearBtnSprite {
			get {
				return(rearBtnSprite_);
			}
		}

		[SerializeField]
		UI2DSprite fadeSprite_;
		public UI2DSprite fadeSprite {
			get {
				return(fadeSprite_);
			}
		}

		[SerializeField]
		GameObject breakBui_;
		public GameObject breakBui {
			get {
				return(breakBui_);
			}
		}

		[SerializeField]
		GameObject footer_;
		public GameObject footer {
			get {
				return(footer_);
			}
		}

		[SerializeField]
		UI2DSprite nextTextSprite_;
		public UI2DSprite nextTextSprite {
			get {
				return(nextTextSprite_);
			}
		}

		[SerializeField]
		UI2DSprite backgroundSprite_;
		public UI2DSprite backgroundSprite {
			get {
				return(backgroundSprite_);
			}
		}

		[SerializeField]
		GameObject backgroundObj_;
		public GameObject backgroundObj {
			get {
				return(backgroundObj_);
			}
		}

		[SerializeField]
		UI2DSprite nextBG_;
		public UI2DSprite nextBG {
			get {
				return(nextBG_);
			}
		}

		[SerializeField]
		GameObject[] bairitsuFont_;
		public GameObject[] bairitsuFont {
			get {
				return(bairitsuFont_);
			}
		}

		[SerializeField]
		Sprite[] sparkConnectionSprites_;
		public Sprite[] sparkConnectionSprites {
			get {
				return(sparkConnectionSprites_);
			}
		}

		[SerializeField]
		GameObject result_;
		public GameObject result {
			get {
				return(result_);
			}
		}

		[SerializeField]
		UI2DSprite resultOkButton_;
		public UI2DSprite resultOkButton {
			get {
				return(resultOkButton_);
			}
		}

		[SerializeField]
		GameObject playContinue_;
		public GameObject playContinue {
			get {
				return(playContinue_);
			}
		}

		[SerializeField]
		GameObject[] feverObjects_;
		public GameObject[] feverObjects {
			get {
				return(feverObjects_);
			}
		}

		[SerializeField]
		UI2DSprite playContinueOkButton_;
		public UI2DSprite playContinueOkButton {
			get {
				return(playContinueOkButton_);
			}
		}

		[SerializeField]
		UI2DSprite playContinueCancelButton_;
		public UI2DSprite playContinueCancelButton {
			get {
				return(playContinueCancelButton_);
			}
		}

		[SerializeField]
		GameObject round_;
		public GameObject round {
			get {
				return(round_);
			}
		}

		[SerializeField]
		UILabel roundText_;
		public UILabel roundText {
			get {
				return(roundText_);
			}
		}

		[SerializeField]
		UILabel questTitleText_;
		public UILabel questTitleText {
			get {
				return(questTitleText_);
			}
		}

		[SerializeField]
		GameObject resultExp_;
		public GameObject resultExp {
			get {
				return(resultExp_);
			}
		}

		[SerializeField]
		GameObject[] resultItemIcons_;
		public GameObject[] resultItemIcons {
			get {
				return(resultItemIcons_);
			}
		}

		/// <summary>
		/// dropItems, resultItemIcons and dropItemNums are independent arrays; nothing here keeps
		/// their lengths equal, so pairing them by index depends on the scene data.
		/// </summary>
		[SerializeField]
		Sprite[] dropItems_;
		public Sprite[] dropItems {
			get {
				return(dropItems_);
			}
		}

		[SerializeField]
		UILabel resultMoney_;
		public UILabel resultMoney {
			get {
				return(resultMoney_);
			}
		}

		[SerializeField]
		UILabel dropMoney_;
		public UILabel dropMoney {
			get {
				return(dropMoney_);
			}
		}

		[SerializeField]
		UILabel[] dropItemNums_;
		public UILabel[] dropItemNums {
			get {
				return(dropItemNums_);
			}
		}

		/// <summary>
		/// The initializer applies only when the component has no serialized value; once the scene
		/// stores a number, that number wins, so editing 10 here does not change existing scenes.
		/// </summary>
		[SerializeField]
		int specialPanelCost_ = 10;	// the scene file's value: a break takes ten panels at once (tutorial text)
		/// <summary>
		/// Read-only, so the cost cannot be changed at runtime through this class.
		/// </summary>
		public int specialPanelCost {
			get {
				return(specialPanelCost_);
			}
		}

		/// <summary>
		/// Separate from the panel sprite arrays above; nothing ties its length or order to theirs.
		/// </summary>
		[SerializeField]
		Color[] panelColors_;
		public Color[] panelColors {
			get {
				return(panelColors_);
			}
		}

		/// <summary>
		/// backGroundSystems, backGroundObjs and backGroundDistances are independent arrays; this
		/// class does not keep their lengths or order in step.
		/// </summary>
		[SerializeField]
		GameObject[] backGroundSystems_;
		public GameObject[] backGroundSystems {
			get {
				return(backGroundSystems_);
			}
		}

		[SerializeField]
		GameObject[] backGroundObjs_;
		public GameObject[] backGroundObjs {
			get {
				return(backGroundObjs_);
			}
		}

		[SerializeField]
		GameObject[] backGroundDistances_;
		public GameObject[] backGroundDistances {
			get {
				return(backGroundDistances_);
			}
		}

		[SerializeField]
		GameObject[] chainObjs_;
		public GameObject[] chainObjs {
			get {
				return(chainObjs_);
			}
		}

		[SerializeField]
		GameObject battleResultWindow_;
		public GameObject battleResultWindow {
			get {
				return(battleResultWindow_);
			}
		}

		[SerializeField]
		GameObject battleContinueWindow_;
		public GameObject battleContinueWindow {
			get {
				return(battleContinueWindow_);
			}
		}

		[SerializeField]
		GameObject specialBossWindow_;
		public GameObject specialBossWindow {
			get {
				return(specialBossWindow_);
			}
		}

		[SerializeField]
		GameObject pauseBtn_;
		public GameObject pauseBtn {
			get {
				return(pauseBtn_);
			}
		}

		[SerializeField]
		GameObject pauseMainWindow_;
		public GameObject pauseMainWindow {
			get {
				return(pauseMainWindow_);
			}
		}

		[SerializeField]
		GameObject retireWindow_;
		public GameObject retireWindow {
			get {
				return(retireWindow_);
			}
		}

		[SerializeField]
		GameObject jewelWindow_;
		public GameObject jewelWindow {
			get {
				return(jewelWindow_);
			}
		}

		[SerializeField]
		GameObject tipsWindow_;
		public GameObject tipsWindow {
			get {
				return(tipsWindow_);
			}
		}

		[SerializeField]
		GameObject friendWindow_;
		public GameObject friendWindow {
			get {
				return(friendWindow_);
			}
		}

		/// <summary>
		/// Same naming rule as rareritySprites: the spelling is tied to the serialized value.
		/// </summary>
		[SerializeField]
		UILabel resultDropItemLavel_;
		public UILabel resultDropItemLavel {
			get {
				return(resultDropItemLavel_);
			}
		}

		[SerializeField]
		GameObject speedUpBtn_;
		public GameObject speedUpBtn {
			get {
				return(speedUpBtn_);
			}
		}

		[SerializeField]
		GameObject feverUiText_;
		public GameObject feverUiText {
			get {
				return(feverUiText_);
			}
		}

		[SerializeField]
		UI2DSprite battleFadeTop_;
		public UI2DSprite battleFadeTop {
			get {
				return(battleFadeTop_);
			}
		}

		[SerializeField]
		Sprite[] boxSprites_;
		public Sprite[] boxSprites {
			get {
				return(boxSprites_);
			}
		}

		/// <summary>
		/// As with specialPanelCost, a serialized value overrides the 1f initializer.
		/// </summary>
		[SerializeField]
		float battleSpeed_ = 1f;	// the scene file's value: normal speed (isSpeedupPressed toggles 1 and 1.5)
		public float battleSpeed {
			get {
				return(battleSpeed_);
			}
			// The only setter in the class, so battle speed is the one value here that code
			// changes at runtime; the new value lives in memory only and is not written back into
			// the scene data.
			set {
				battleSpeed_ = value;
			}
		}

		/// <summary>
		/// No initializer, so it is false unless the scene sets it; with no setter, only the
		/// inspector can turn it on.
		/// </summary>
		[SerializeField]
		bool isForceSpecial_;
		public bool isForceSpecial {
			get {
				return(isForceSpecial_);
			}
		}
	}    
}
