/*
 * Represents one tile on a battle grid. Each tile has grid coordinates and an attack multiplier in
 * a Parameter, eight-direction output and input connection flags, and a weapon category that picks
 * its sprite. Every visual part is a child of the root UI2DSprite, found by name each time it is
 * needed: back_effect, mag_num, line, line_light, back_effect_special and limit_text. Callers
 * place the panel with animateEnter, then moveTo. They draw links with beginLine, lineTo and
 * UpdateLineAnimation, and run the delete and special coroutines. State changes take two steps: a
 * flag is raised first, then setDefault or setOtherWeaponCategory applies the new visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.util;
using game.character;
using game.common.ngui;

namespace game.scene.battle2
{
	public class Panel
	{
		/// <summary>
		/// Per-panel data held by reference. x and y are the grid column and row, and obj is the
		/// root sprite whose children are looked up by name.
		/// </summary>
		public class Parameter
		{
			public int x {get; set;}
			public int y {get; set;}
			
			/// <summary>
			/// Set from the Battle scale tables in the constructor and in setX. It is left
			/// unchanged when x is 0 or the category is kChain.
			/// </summary>
			public float attackScale {get; set;}
			
			// スプライト管理
			public UI2DSprite obj {get; set;}
			public SpriteLine line {get; set;}
			
			// 移動先の座標
			public Vector2 Position {get; set;}
		}
		
		/// <summary>
		/// Plain grid position returned by getValidAroundCoords.
		/// </summary>
		public class Coord
		{
			public Coord(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
			
			public int x {get; set;}
			public int y {get; set;}
		}

        
        /// <summary>
        /// kOK opens a direction and kNG closes it. kOK is the enum's zero value, so a freshly
        /// allocated Condition array starts with every direction open.
        /// </summary>
        public enum Condition
		{
			kOK,
			kNG
		}
        
        /// <summary>
        /// Index into output_, input_ and the rows of kAroundCoords. reverseDirection maps i to 7 -
        /// i, so opposite directions pair up: kLeftTop 0 with kRightBottom 7, and kLeftMiddle 3
        /// with kRightMiddle 4.
        /// </summary>
        public const int kLeftTop = 0;
        public const int kCenterTop = 1;
        public const int kRightTop = 2;
        public const int kLeftMiddle = 3;
        public const int kRightMiddle = 4;
        public const int kLeftBottom = 5;
        public const int kCenterBottom = 6;
        public const int kRightBottom = 7;
        public const int kDirectionCount = 8;
		
		readonly string[] kSpriteName = {
		
			"icon_c1_a",
			"icon_c1_b",
			"icon_c1_c",
			"icon_c1_d",
			"icon_c1_e",
			"icon_c1_f",
			"icon_c1_g",
			"icon_c1_i"
		};

		/// <summary>
		/// Grid offsets (dx, dy) per direction, with y growing downward. Row 1, {0, -1}, is the
		/// cell directly above.
		/// </summary>
		public readonly int[,] kAroundCoords = {
			{ -1, -1 }, // 左上
			{  0, -1 }, // 上
			{  1, -1 }, // 右上
			{ -1,  0 }, // 左
			{  1,  0 }, // 右
			{ -1,  1 }, // 左下
			{  0,  1 }, // 下
			{  1,  1 }  // 右下
		};

		private WeaponCategory				weaponCategory_;
		//	0: 左上
		//	1: 上
		//	2: 右上
		//	3: 左
		//	4: 右
		//	5: 左下
		//	6: 下
		//	7: 右下
		private Panel.Condition[]    						output_ = null;
		/// <summary>
		/// Indexed like output_. could() reads it at the reversed direction.
		/// </summary>
		private Panel.Condition[] 							input_ = null;
		private Panel.Parameter								parameter_;
		
		private bool 						selected_ = false;
		private bool 						isDeleted_ = false;
		/// <summary>
		/// Set by setNext and cleared by activate. While it is set, animateEnter keeps the panel in
		/// the next-preview slot for the whole animation.
		/// </summary>
		private bool 						isNextNotice_ = false;
		/// <summary>
		/// Set by setSpecial and cleared by setDefault and changeOtherWeaponCategory.
		/// changeToDefault reports true only while it is set.
		/// </summary>
		private bool 						isBreak_ = false;
		private bool 						changeToSpecial_ = false;

		private bool						changeToDefault_ = false;

		private bool						changeToOherWeaponCategory_ = false;

		private WeaponCategory				otherWeaponCategory_;

		/// <summary>
		/// Frame index into sparkConnectionSprites, advanced and wrapped by UpdateLineAnimation.
		/// </summary>
		private byte						lineSpritesIndex_ = 0;

		UI2DSprite							sprite_;

		Battle								system_;

		private int							limit_;

		public bool							tutorialActive;
		
		/// <summary>
		/// A null output or input gets a new eight-entry array that is all kOK. setupArrow runs
		/// before standBy, so a panel with every direction closed is hidden before it is shifted
		/// offscreen. The category sprite is loaded only when a Battle is given.
		/// </summary>
		public Panel(Parameter parameter, WeaponCategory weaponCategory, Condition[] output, Condition[] input, Battle system)
		{
			system_ = system;

			isBreak_ = false;
			changeToSpecial_ = false;
			changeToOherWeaponCategory_ = false;

			output_ = (output == null) ? new Panel.Condition[Panel.kDirectionCount] : output ;
			input_ = (input == null) ? new Panel.Condition[Panel.kDirectionCount] : input;

			parameter_ = parameter;

			weaponCategory_ = weaponCategory;
			
			this.setupArrow();
			this.standBy();


			sprite_ = parameter.obj;
			if (system != null)
			{
				sprite_.sprite2D = system.inspector.panelSpriteParts[WeaponCategoryOperator.toInt(weaponCategory_)];
				sprite_.SetDimensions((int) sprite_.sprite2D.rect.width, (int)sprite_.sprite2D.rect.height);
			}

			lineSpritesIndex_ = 0;

			// Link lines, the light and the back effect always start hidden.
			this.hideEffect();
			this.hideLine();
			HideBackEffect();

			UILabel attackScaleText = sprite_.transform.FindChild("mag_num").GetComponent<UILabel>();

			// A multiplier is shown only for columns past 0 and non-chain categories. For x = 2, y
			// = 1 it is panelScaleY[panelId][1] * panelScaleX[panelId][1], rounded to one decimal
			// (1.375 becomes 1.4). The category offset is added after rounding.
			if (x > 0 && weaponCategory_ != WeaponCategory.kChain)
			{
				// 0から始まると計算が楽なので
				int multiplyX = x - 1;

				parameter_.attackScale = (float) Math.Round(Battle.panelScaleY[Battle.panelId][multiplyX] * Battle.panelScaleX[Battle.panelId][y], 1) ;
				setAttackScaleOffset();
				attackScaleText.gameObject.SetActive(true);
				attackScaleText.transform.FindChild("mag_num").GetComponent<UILabel>().text = "×" + parameter_.attackScale.ToString();
				attackScaleText.text = "×" + parameter_.attackScale.ToString();
			}
			else{
				attackScaleText.gameObject.SetActive(false);

			}
			// Tints the back effect for the three basic categories. Any other category keeps the
			// modifier's current color.
			game.common.ngui.UI2DSpriteModifier spriteEmmision = sprite_.transform.FindChild("back_effect").GetComponent<game.common.ngui.UI2DSpriteModifier>();

			if (weaponCategory == WeaponCategory.kSlash)
			{
				spriteEmmision.changeColor(new Color(1.0f, 0.29411766f, 0.29411766f));
			}
			else if (weaponCategory == WeaponCategory.kPierce)
			{
				spriteEmmision.changeColor(new Color(0f, 0.47058824f, 1f));
			}
			else if (weaponCategory == WeaponCategory.kHit)
			{
				spriteEmmision.changeColor(new Color(0.7254902f, 0.7254902f, 0f));
			}
		}
		
		/// <summary>
		/// Passes a null system, so the main constructor skips loading the category sprite
		/// from system.inspector.
		/// </summary>
		public Panel(Parameter parameter)
		:this(parameter, WeaponCategory.kSlash, new Condition[Panel.kDirectionCount], new Condition[Panel.kDirectionCount], null)
		{
			// The base constructor has already run setupArrow and standBy on all-open arrays.
			// Closing every direction and rerunning setupArrow disables the sprite. Calling
			// standBy again moves the panel a further 1000 left, so it ends 2000 to the left in
			// total.
			for (int i = 0; i < Panel.kDirectionCount; i++)
			{
				output_[i] = Condition.kNG;
				input_[i] = Condition.kNG;
			}
			
			this.setupArrow();
			this.standBy();
		}
		
		public void changeElement(WeaponCategory weaponCategory)
		{
		}
		
		public void setNext()
		{
			isNextNotice_ = true;
		}
		
		public bool isNext()
		{
			return isNextNotice_;
		}

		public bool IsBreak()
		{
			return this.isBreak_;
		}
		
		public void activate()
		{
			this.isNextNotice_ = false;
		}
		
		public Panel.Parameter parameter { get { return parameter_; } }
		
		/// <summary>
		/// Recomputes the multiplier from the tables rather than adjusting it, so the offset is
		/// applied once per call. It reads y from the parameter, so y must already hold its final
		/// value.
		/// </summary>
		public void setX(int x)
		{
			parameter_.x = x;

			UILabel attackScaleText = sprite_.transform.FindChild("mag_num").GetComponent<UILabel>();

			if (x > 0 && weaponCategory_ != WeaponCategory.kChain)
			{
				// 0から始まると計算が楽なので
				int multiplyX = x - 1;

				parameter_.attackScale = (float) Math.Round(Battle.panelScaleY[Battle.panelId][multiplyX] * Battle.panelScaleX[Battle.panelId][y], 1) ;
				setAttackScaleOffset();
				attackScaleText.gameObject.SetActive(true);
				attackScaleText.transform.FindChild("mag_num").GetComponent<UILabel>().text = "×" + parameter_.attackScale.ToString();
				attackScaleText.text = "×" + parameter_.attackScale.ToString();
			}
			else{
				attackScaleText.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Adds the Battle-wide offset only for category values 0 to 2 and only when a Battle is
		/// present. The offset is additive, so a repeated call without a recompute stacks it.
		/// </summary>
		private void setAttackScaleOffset()
		{
			int intCategory = (int)weaponCategory_;

			if (intCategory < 3 && system_ != null)
			{
				parameter_.attackScale += system_.getPanelAttackScaleOffsets(intCategory);
			}
		}
		
		public int x { get { return parameter_.x; } }
		public int y { get { return parameter_.y; } }
		
		public WeaponCategory weaponCategory { get { return weaponCategory_; } }
		
		/// <summary>
		/// The panel counts as present if any direction is open in either array. Otherwise the
		/// sprite is disabled, the back effect drops to 0.01 alpha and its modifier stops.
		/// </summary>
		private void setupArrow()
		{
            UI2DSprite obj = parameter.obj;
			obj.enabled = true;
			UI2DSprite backEffect = parameter.obj.transform.FindChild("back_effect").GetComponent<UI2DSprite>();
			game.common.ngui.UI2DSpriteModifier spriteEmmision = parameter.obj.transform.FindChild("back_effect").GetComponent<game.common.ngui.UI2DSpriteModifier>();
			bool valid = false;
			
			for (int i = 0; i < Panel.kDirectionCount; i++)
			{
				Condition output = output_[i];

				if (output == Condition.kNG && input_[i] == Condition.kNG)
				{
					continue;
				}
				
				valid = true;
			}
			
			if (!valid)
			{
                obj.enabled = false;
				backEffect.alpha = 0.01f;
                spriteEmmision.enabled = false;
			}
		}
		
		/// <summary>
		/// Relative shift of 1000 to the left, so repeated calls add up.
		/// </summary>
		public void standBy()
		{
			UI2DSprite obj = this.parameter.obj;
			
			obj.transform.localPosition = new Vector3(obj.transform.localPosition.x - 1000, obj.transform.localPosition.y, obj.transform.localPosition.z);
		}
		
		/// <summary>
		/// time runs from 0 to 1. For a panel that is not the next piece, the first half is
		/// stretched to 0–1 for the slide into the preview slot. The second half is remapped too,
		/// so time 0.75 becomes 0.5 in animateEnterAtNext.
		/// </summary>
		public void animateEnter(float time)
		{
			if ( isNext() )
			{
				this.animateEnterToNext(time);
			}
			else if ( time < 0.5f )
			{
				time = time * 2;
				this.animateEnterToNext(time);
			}
			else
			{
				time = (time - 0.5f) * 2;
				this.animateEnterAtNext(time);
			}
		}
		
		/// <summary>
		/// Drops the panel from 715 above the preview slot at time 0 to 25 above it at time 1, at
		/// 0.4 scale. Grid y grows downward, so it is negated for the transform.
		/// </summary>
		public void animateEnterToNext(float time)
		{
			HideBackEffect();
			Vector2 nextCoord = Battle.calculateNextCoord(this.y);
			
			float x = 4;
			float y = 690.0f * (1.0f - time) + 25.0f;
			
			UI2DSprite obj = this.parameter.obj;
			obj.transform.localPosition = new Vector3(nextCoord.x + x, -nextCoord.y + y, obj.transform.localPosition.z);
			obj.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);
			parameter.Position = obj.transform.localPosition;
		}
		
		/// <summary>
		/// The vertical offset (coord.y - nextCoord.y) * (1 - time) shrinks to 0 as the panel
		/// reaches its grid cell. While time &lt; 1 the scale is 0.4 + 0.8 * time. Once time
		/// reaches 1 the scale is set to 0.9.
		/// </summary>
		public void animateEnterAtNext(float time)
		{
			ShowPanel();
			
			UI2DSprite obj = this.parameter.obj;

			Vector2 nextCoord = Battle.calculateNextCoord(y);
			Vector2 coord = Battle.calculateCoord(x, y);

			float magnitude = ((coord.y - nextCoord.y) * (1.0f - time));

			obj.transform.localPosition = new Vector3(
				coord.x,
			    -coord.y + magnitude,
				obj.transform.localPosition.z);
			
			setBlight();
			
			if (time >= 1.0f)
			{
				obj.transform.localScale = new Vector3(0.9f, 0.9f, 1.0f);
			}
			else
			{
				float s = Mathf.Min(time * 0.8f + 0.4f);
				
				obj.transform.localScale = new Vector3(s, s, 1.0f);
			}
			
			parameter.Position = obj.transform.localPosition;
		}
		
		/// <summary>
		/// True when this panel's output in the given direction is open.
		/// </summary>
		public bool can(int direction)
		{
			return output_[direction] == Condition.kOK;
		}
		
		/// <summary>
		/// Looks from the other side: could(kRightMiddle) reads input_[kLeftMiddle].
		/// </summary>
		public bool could(int direction)
		{
			return input_[Panel.reverseDirection(direction)] == Condition.kOK;
		}
		
		/// <summary>
		/// Clears every pending change flag, so no queued change reports true once the panel is
		/// deleted.
		/// </summary>
		public void delete()
		{
			hidePanel();
			
			
			isDeleted_ = true;
			changeToSpecial_ = false;
			changeToOherWeaponCategory_ = false;
			changeToDefault_ = false;
		}
		
		public bool isDeleted()
		{
			return isDeleted_;
		}
		
		/// <summary>
		/// True only when the flag is set and the panel is not already kPerfect.
		/// </summary>
		public bool changeToSpecial()
		{
			if (weaponCategory_ != WeaponCategory.kPerfect && changeToSpecial_)
				return true;
			else
				return false;
		}

		public bool changeToDefault()
		{
			if (this.isBreak_ && changeToDefault_)
				return true;
			else
				return false;
		}
		
		public bool changeToOherWeaponCategory()
		{
			return this.changeToOherWeaponCategory_;
		}
		
		public void clear()
		{
			this.hideEffect();
			this.hideLine();
		}
		
		public void selected()
		{
			this.selected_ = true;
			
		}
		
		public void deselect()
		{
			this.selected_ = false;
			
		}
		
		public bool isSelected()
		{
			return this.selected_;
		}
		
		/// <summary>
		/// Uses panel sprite 4 and effect sprite 1 from the inspector, so system_ must be non-null.
		/// </summary>
		public void setSpecial()
		{
			sprite_.sprite2D = system_.inspector.panelSpriteParts[4];
			sprite_.SetDimensions((int) sprite_.sprite2D.rect.width, (int)sprite_.sprite2D.rect.height);

			UI2DSprite specilaPanelEffectSprite = sprite_.transform.FindChild("back_effect_special").GetComponent<UI2DSprite>();

			specilaPanelEffectSprite.sprite2D = system_.inspector.panelEffectSpriteParts[1];
			specilaPanelEffectSprite.enabled = true;

			sprite_.enabled = true;
			isBreak_ = true;
		}

		/// <summary>
		/// Restores the category sprite and hides the special effect, undoing setSpecial.
		/// </summary>
		public void setDefault()
		{
			sprite_.sprite2D = system_.inspector.panelSpriteParts[WeaponCategoryOperator.toInt(weaponCategory_)];
			sprite_.SetDimensions((int) sprite_.sprite2D.rect.width, (int)sprite_.sprite2D.rect.height);
			sprite_.enabled = true;
			isBreak_ = false;
			UI2DSprite specilaPanelEffectSprite = sprite_.transform.FindChild("back_effect_special").GetComponent<UI2DSprite>();
			specilaPanelEffectSprite.sprite2D = system_.inspector.panelEffectSpriteParts[1];
			specilaPanelEffectSprite.enabled = false;
		}

		public void changeDefault()
		{
			changeToDefault_ = true;
		}

		/// <summary>
		/// Only records the target category. setOtherWeaponCategory applies it later.
		/// </summary>
		public void changeOtherWeaponCategory(WeaponCategory category)
		{
			this.isBreak_ = false;
			changeToOherWeaponCategory_ = true;

			otherWeaponCategory_ = category;
		}
		
		/// <summary>
		/// The category is switched before setAttackScaleOffset and setX, so the label reflects the
		/// new category. setX recomputes from the tables, so the final multiplier includes a single
		/// offset, and a switch to kChain hides the label.
		/// </summary>
		public void setOtherWeaponCategory()
		{
			UI2DSprite specilaPanelEffectSprite = sprite_.transform.FindChild("back_effect_special").GetComponent<UI2DSprite>();
			specilaPanelEffectSprite.enabled = false;
			UILabel remainingText = sprite_.transform.FindChild("limit_text").GetComponent<UILabel>();
			
			remainingText.enabled = false;

			changeToSpecial_ = false;
			this.weaponCategory_ = otherWeaponCategory_;
			
			sprite_.sprite2D = system_.inspector.panelSpriteParts[(WeaponCategoryOperator.toInt(otherWeaponCategory_))];
			sprite_.SetDimensions((int) sprite_.sprite2D.rect.width, (int)sprite_.sprite2D.rect.height);
			changeToOherWeaponCategory_ = false;

			UI2DSpriteModifier spriteEmmision = sprite_.transform.FindChild("back_effect").GetComponent<UI2DSpriteModifier>();

			if (weaponCategory == WeaponCategory.kSlash)
			{
				spriteEmmision.changeColor(new Color(1.0f, 0.29411766f, 0.29411766f));
				
			}
			else if (weaponCategory == WeaponCategory.kPierce)
			{
				spriteEmmision.changeColor(new Color(0f, 0.47058824f, 1));
				
			}
			else if (weaponCategory == WeaponCategory.kHit)
			{
				spriteEmmision.changeColor(new Color(0.7254902f, 0.7254902f, 0f));
				
			}

			setAttackScaleOffset();
			setX(parameter.x);
		}

		/// <summary>
		/// Label visibility follows the same x and kChain rule as the constructor.
		/// </summary>
		public void ShowPanel()
		{
 			sprite_.enabled = true;
			UILabel attackScaleText = sprite_.transform.FindChild("mag_num").GetComponent<UILabel>();
			
			if (x > 0 && weaponCategory_ != WeaponCategory.kChain)
			{
				attackScaleText.gameObject.SetActive(true);
			}
			else{
				attackScaleText.gameObject.SetActive(false);
			}
		}

		public void ShowBackEffect()
		{
			if (sprite_.enabled)
			{
				UI2DSpriteModifier backEffectSprite = sprite_.transform.FindChild("back_effect").GetComponent<UI2DSpriteModifier>();

				backEffectSprite.enabled = true;
			}
		}

		/// <summary>
		/// Alpha is set to 0.01 rather than 0, and the modifier is stopped.
		/// </summary>
		public void HideBackEffect()
		{
			sprite_.transform.FindChild("back_effect").GetComponent<UI2DSprite>().alpha = 0.01f;
			sprite_.transform.FindChild("back_effect").GetComponent<UI2DSpriteModifier>().enabled = false;
		}

		public void hidePanel()
		{
			sprite_.enabled = false;
			sprite_.transform.FindChild("back_effect_special").GetComponent<UI2DSprite>().enabled = false;
			sprite_.transform.FindChild("limit_text").GetComponent<UILabel>().enabled = false;
			UILabel attackScaleText = sprite_.transform.FindChild("mag_num").GetComponent<UILabel>();
			
			attackScaleText.gameObject.SetActive(false);
		}

		public void SetLarge()
		{
		}
		
		/// <summary>
		/// Zero x scale gives the line no length until lineTo stretches it.
		/// </summary>
		public void beginLine()
		{
			UI2DSprite line = parameter.obj.transform.FindChild("line").GetComponent<UI2DSprite>();
			Vector3 lineLocalScale = line.transform.localScale;
			
			line.transform.localScale = new Vector3(0f, lineLocalScale.y, lineLocalScale.z);
			
			if (!line.enabled)
			{
				line.enabled = true;
			}
			
			UI2DSprite lineLight = parameter.obj.transform.FindChild("line_light").GetComponent<UI2DSprite>();
			lineLight.enabled = true;
			
			if (!lineLight.enabled)
			{
				line.enabled = true;
			}
		}
		
		public void hideEffect()
		{
			UI2DSprite lineLight = parameter.obj.transform.FindChild("line_light").GetComponent<UI2DSprite>();
			if (lineLight.enabled)
			{
				lineLight.enabled = false;
			}
		}
		
		public void hideLine()
		{
			UI2DSprite line = parameter.obj.transform.FindChild("line").GetComponent<UI2DSprite>();
			
			if (line.enabled)
			{
				line.enabled = false;
			}
		}
		
		/// <summary>
		/// point is in the same local space as center. With a point 100 to the right, the angle is
		/// 0° and the x scale is 100 / line.width. With a point 100 above, distanceY is -100, atan2
		/// gives -90°, and the negation turns it to +90° about z.
		/// </summary>
		public void lineTo(Vector2 point)
		{
			float distanceX = point.x - center.x;
			float distanceY = -point.y + center.y;
			float rad = Mathf.Atan2(distanceY, distanceX);
			rad = rad * (180f / Mathf.PI) * -1f;
			
			UI2DSprite line = parameter.obj.transform.FindChild("line").GetComponent<UI2DSprite>();
			Quaternion localRotation = line.transform.rotation;
			line.transform.localRotation = Quaternion.Euler(localRotation.x, localRotation.y, rad);
			
			float len = Mathf.Sqrt(distanceX * distanceX + distanceY * distanceY);
			Vector3 localScale = line.transform.localScale;
			
			line.transform.localScale = new Vector3(len / line.width, localScale.y, localScale.z);
		}

		/// <summary>
		/// Steps one frame per call and wraps to 0 at the array length. It does nothing while the
		/// line is hidden.
		/// </summary>
		public void UpdateLineAnimation()
		{
			UI2DSprite line = parameter.obj.transform.FindChild("line").GetComponent<UI2DSprite>();
		
			if (line.enabled)
			{
				lineSpritesIndex_ ++;
				if (lineSpritesIndex_ >= system_.inspector.sparkConnectionSprites.Length)
				{
					lineSpritesIndex_ = 0;
				}

				line.sprite2D = system_.inspector.sparkConnectionSprites[lineSpritesIndex_];
			}
		}

		public void clearLineAnimation()
		{
			UI2DSprite line = parameter.obj.transform.FindChild("line").GetComponent<UI2DSprite>();
			
			if (line.enabled)
			{
				line.enabled = false;
			}
		}
		
		/// <summary>
		/// Converts the input point by subtracting (249, 359) and flipping y, so (249, 359) maps to
		/// (0, 0). It then tests a circle of radius 38.5 around center.
		/// </summary>
		public bool isCross(Vector2 point)
		{
			Vector2 p = new Vector2(point.x - 249.0f, (point.y - 359.0f) * -1f);
			
			return new game.util.Circle(center, 38.5f).isCross(p);
		}
		
		/// <summary>
		/// begin is used as given and only end is converted. The test circle is smaller, with
		/// radius 27.5.
		/// </summary>
		public bool isSmallCross(Vector2 begin, Vector2 end)
		{
			Vector2 p = new Vector2(end.x - 249.0f, (end.y - 359.0f) * -1f);
			
			return new game.util.Circle(center, 27.5f).isCross(begin, p);
			
		}
		
		public Vector2 center { get {
				
				float x, y;
				x = parameter_.obj.transform.localPosition.x;
				y = parameter_.obj.transform.localPosition.y;
				Vector2 ret = new Vector2(x, y);
				return ret;
				
			} }
		
		/// <summary>
		/// Returns center whatever x and y are passed.
		/// </summary>
		public Vector2 getAnchorPoint(int x, int y)
		{
			return center;
		}
        
        /// <summary>
        /// Waits one frame, then eases only the local y toward the grid row over 0.1 seconds. At
        /// the end it snaps exactly to the row and stores the position.
        /// </summary>
        public IEnumerator moveTo()
		{
            yield return new WaitForEndOfFrame();

			float time = 0.1f;
			
			Vector2 coord = Battle.calculateCoord(x, y);
			UI2DSprite obj = parameter.obj;
			float start = obj.transform.localPosition.y;
			float end = coord.y * -1;

			while (time > 0f)
			{
				float left = Easing.ease(Easing.time(time, 0.1f), start, end);
				obj.transform.localPosition = new Vector3(
					obj.transform.localPosition.x,
					left,
					obj.transform.localPosition.z);
				
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			obj.transform.localPosition = new Vector3(
			    obj.transform.localPosition.x,
			    end,
			    obj.transform.localPosition.z);
			parameter.Position = obj.transform.localPosition;
		}
		
		/// <summary>
		/// After a 0.2 second delay, isChange hides the visuals without marking the panel deleted,
		/// so it stays usable. Otherwise delete() marks it deleted.
		/// </summary>
		public IEnumerator deleteAnimation(bool isChange)
		{
			float time = 0.2f;
			
			while (time > 0f)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			
			sprite_.transform.FindChild("text").GetComponent<UILabel>().enabled = false;

			if (isChange) {
				hidePanel();
				HideBackEffect();
			}
			else {
				this.delete();
			}
		}
		
		/// <summary>
		/// For eased t, the scale is 1 + t and the alpha byte is 160 - 160t. At t = 0.5 that gives
		/// a scale of 1.5 and an alpha of 80, about 0.31 opacity.
		/// </summary>
		public IEnumerator largeAnimation()
		{
			float time = 0.2f;
			
			while (time > 0f)
			{
				float t = Easing.ease(Easing.time(time, 0.2f));
				byte alpha = (byte) Mathf.FloorToInt(160 - 160 * t);
				Vector2 scale = new Vector2(1f + t, 1f + t);
				
				sprite_.transform.localScale = new Vector3(scale.x, scale.y, sprite_.transform.localScale.z);
				
				this.setDark(alpha);
				
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			
			this.SetLarge();
		}
		
		/// <summary>
		/// Swaps to the special sprite only after a 0.2 second delay.
		/// </summary>
		public IEnumerator specialAnimation()
		{
			float time = 0.2f;
			
			while (time > 0f)
			{
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			
			setSpecial();
		}
		
		/// <summary>
		/// Lists neighbours through open outputs, clipped to a 6-column by 4-row grid. At (0, 0)
		/// with all outputs open, it returns only (1, 0), (0, 1) and (1, 1).
		/// </summary>
		public List<Coord> getValidAroundCoords()
		{
			List<Coord> ret = new List<Coord>();
			
			for (int i = 0; i < Panel.kDirectionCount; i++)
			{
				Condition o = output_[i];

				if (o != Condition.kOK) continue;
				
				int dx = x + kAroundCoords[i, 0];
				int dy = y + kAroundCoords[i, 1];
				
				if (dx < 0 || dy < 0) continue;
				
				if (dx >= 6 || dy >= 4) continue;
				
				ret.Add(new Panel.Coord(dx, dy));
			}
			
			return ret;
		}
		
		public void setBlight()
		{
			UI2DSprite sprite = parameter.obj;
		
			sprite.alpha = 1f;
		}
		
		public void setDark()
		{
			UI2DSprite sprite = parameter.obj;
			
			sprite.alpha = 0.5f;
		}
		
		public void setLineAlpha(float alpha)
		{
			UI2DSprite sprite = parameter.obj;
			sprite.transform.FindChild("line").GetComponent<UI2DSprite>().alpha = alpha;
			sprite.transform.FindChild("line_light").GetComponent<UI2DSprite>().alpha = alpha;
		}
		
		/// <summary>
		/// Maps a byte from 0–255 onto alpha 0–1.
		/// </summary>
		public void setDark(byte alpha)
		{
			if (alpha < 0) alpha = 0;
			else if (alpha > 0xFF) alpha = 0xFF;
			
			UI2DSprite sprite = parameter.obj;
			sprite.alpha = alpha / (float)0xFF;
		}
		
		/// <summary>
		/// Returns 7 - direction for indices 0 to 7. Any other index throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static int reverseDirection(int direction)
		{
			int[] arr = new int[] { 7, 6, 5, 4, 3, 2, 1, 0 };
			
			return arr[direction];
		}
	}
}
