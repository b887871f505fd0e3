/*
 * Shows and animates the battle's row of turn-order icons, one per entry in the CTB list. The
 * constructor hides every prefab icon object from the inspector, then activates one per CTB entry
 * and wraps its doll_icon2 sprite in an Icon tied to that entry. update re-matches icons to the
 * current CTB order: kept icons slide or rise from below, and new entries get a free sprite. All
 * motion runs as coroutines started on the Battle object and writes through Icon.setOffset, which
 * also refreshes the default and forward positions that FadeIn and FadeOut read. reserve swaps the
 * front icon with a held reserve icon.
 */
using UnityEngine;
using Character = game.character.Character;
using Easing = game.util.Easing;
using lib;
using lib.sprite;
using lib.math;

namespace game.scene.battle2 {

/**
 * ターンのアイコン群
 */
public class NoticeIcons {

	private Battle system_; 		//!< システム
	private CTB ctb_;				//!< 行動順
	private System.Collections.Generic.List<Icon> icons_;	//!< アイコン群
	/// <summary>
	/// Icon taken out of the row by reserve; null until the first reserve call, and from then on
	/// holds the icon last swapped out of the front.
	/// </summary>
	private Icon reserve_;

	/// <summary>
	/// Pairs one UI sprite with its CTB entry and caches the sprite's resting (default) and raised
	/// (forward) local positions.
	/// </summary>
	public class Icon {
		
		private UI2DSprite sprites_;			//!< アイコン
		private CTBItem character_;				//!< キャラクタ
		private Vector2 offset_;
		private Vector3 defaultPosition_;
		private Vector3 forwardPosition_;

		public Icon(UI2DSprite sprites, CTBItem character) {
			sprites_ = sprites;
			character_ = character;
			SetBoxColider(false);
		}

		/**
		 * リセット
		 * @param character キャラクタ
		 * @param weaponIcons 属性アイコン
		 */
		public void reset(CTBItem character, UnityEngine.Sprite[] weaponIcons) {
			// Rebinds the icon to another CTB entry, and that entry's character redraws the same
			// sprite with the given icon set.
			character_ = character;
			character.character.setNoticeIcon(sprites_, weaponIcons);
			SetBoxColider(false);
		}

		/**
		 * アイコンのサイズを設定
		 * @param w 幅
		 * @param h 高さ
		 */
		public void setSize(float w, float h) {
			// The target size is divided by the sprite's own width and height, so w = 75 on a
			// 150-wide sprite gives an x scale of 0.5.
			Vector3 scale = sprites_.transform.localScale;
			sprites_.transform.localScale = new Vector3(w / sprites_.width, h / sprites_.height, scale.z);
		}
		
		/**
		 * アイコンのオフセット
		 * @param x x位置[en]
		 * @param y y位置[en]
		 */
		public void setOffset(float x, float y) {
			// y is taken as a downward distance and negated, so setOffset(x, 20) stores y = -20.
			offset_.x = x;
			offset_.y = -y;
			Vector3 position = sprites_.transform.localPosition;
			sprites_.transform.localPosition = new Vector3(offset_.x, offset_.y, position.z);
			// Every offset change also resets the default position and puts the forward position
			// 10 units above it, so FadeIn and FadeOut use whatever offset was set last.
			defaultPosition_ = sprites_.transform.localPosition;
			forwardPosition_ = defaultPosition_ + new Vector3(0.0f, 10.0f, 0.0f);
		}

		public void setScale(float x, float y) {
			Vector3 scale = sprites_.transform.localScale;
			sprites_.transform.localScale = new Vector3(x, y, scale.z);
		}

		public void SetBoxColider(bool acitve)
		{

		}

		public UI2DSprite sprites {
			get { return sprites_; }
		}

		public CTBItem character {
			get { return character_; }
		}

		/// <summary>
		/// Reads the live local position, not offset_, so its y is already negated and z is
		/// dropped.
		/// </summary>
		public Vector2 offset {
			get {
				return sprites_.transform.localPosition;
			}
		}

		public Vector3 forwardPosition {
			get { return forwardPosition_; }
		}

		public Vector2 defaultPosition {
			get {
				return defaultPosition_;
			}
		}
	}

	/**
	 * コンストラクタ 
	 * @param system バトルシステム
	 */
	public NoticeIcons(Battle system) {
		system_ = system;
		ctb_ = system.ctb;
		icons_ = new System.Collections.Generic.List<Icon>();
		reserve_ = null;
		SpriteCollider collider = new SpriteCollider();
		var list = ctb_.list;
		GameObject[] sprites = system.inspector.noticeIconSprites;
		// Every prefab icon object starts hidden; only the ones bound below are shown again.
		foreach (GameObject obj in sprites)
		{
			obj.transform.gameObject.SetActive(false);
		}
		// One icon per CTB entry, in CTB order; the inspector array needs at least ctb_.count
		// entries or indexing throws.
		for(int i = 0; i < ctb_.count; i++) {
			GameObject[] localSprites = sprites;
			localSprites[i].transform.gameObject.SetActive(true);
			UI2DSprite charaSprite = localSprites[i].transform
						.FindChild("doll_icon2")
						.GetComponent<UI2DSprite>();
			Icon icon = new Icon(charaSprite, list[i]);
			icons_.Add(icon);
			list[i].character.setNoticeIcon(charaSprite,
				   system.inspector.rareritySprites);
		}
		// Taps reported by the collider reach onIntersect, which raises onTouch.
		collider.setTouch(system.touch);
		collider.onIntersect += onIntersect;
	}

	//! アイコン選択時のイベント
	public event System.Action<Icon> onTouch;

	/**
	 * 前衛のアイコンを光らせる
	 */
	public void setForwardKajitamaIcon()
	{
		// Counts only non-enemy icons in row order; the first three of them (count 0 to 2) get the
		// front-attacker highlight.
		int forwardAttackerNum = 0;
		var list = ctb_.list;
		for (int i = 0; i < icons_.Count; i++)
		{
			UI2DSprite sprites = icons_[i].sprites;
			if (icons_[i].character.character.isEnemy() == false)
			{
				if (forwardAttackerNum <= 2)
				{
					((Transform)icons_[i].sprites.transform.parent).transform.FindChild("ui_b_front_attacker_icon").gameObject.SetActive(true);
					game.character.WeaponCategory weaponCategory = icons_[i].character.character.toKajitama().weapon.weaponCategory;
					Transform frontAttackerLight = ((Transform)icons_[i].sprites.transform.parent).transform.FindChild("ui_b_front_attacker_icon");
					Transform child = frontAttackerLight.FindChild("ui_b_front_attacker_light_zan");
					// The weapon category picks which of the three light children is shown and
					// hides the other two; for any other category nothing is toggled and child
					// stays the one found on the line above.
					if (weaponCategory == game.character.WeaponCategory.kSlash)
					{
						child = frontAttackerLight.FindChild("ui_b_front_attacker_light_zan");
						child.gameObject.SetActive(true);
						frontAttackerLight.FindChild("ui_b_front_attacker_light_da").gameObject.SetActive(false);
						frontAttackerLight.FindChild("ui_b_front_attacker_light_totsu").gameObject.SetActive(false);
					}
					else if (weaponCategory == game.character.WeaponCategory.kHit)
					{
						frontAttackerLight.FindChild("ui_b_front_attacker_light_zan").gameObject.SetActive(false);
						child = frontAttackerLight.FindChild("ui_b_front_attacker_light_da");
						child.gameObject.SetActive(true);
						frontAttackerLight.FindChild("ui_b_front_attacker_light_totsu").gameObject.SetActive(false);
					}
					else if (weaponCategory == game.character.WeaponCategory.kPierce)
					{
						frontAttackerLight.FindChild("ui_b_front_attacker_light_zan").gameObject.SetActive(false);
						frontAttackerLight.FindChild("ui_b_front_attacker_light_da").gameObject.SetActive(false);
						child = frontAttackerLight.FindChild("ui_b_front_attacker_light_totsu");
						child.gameObject.SetActive(true);
					}
					// The chosen light is passed on so FadeIn can grow its width while the icon
					// rises.
					system_.StartCoroutine(FadeIn(icons_[i], child.GetComponent<UI2DSprite>(), frontAttackerLight));
				}
				forwardAttackerNum++;
			}
		}
	}


	/**
	 * 前衛のアイコンの光を消す
	 */
	public void clearForwardKajitamaIcon()
	{
		int forwardAttackerNum = 0;
		for (int i = 0; i < icons_.Count; i++)
		{
			if (icons_[i].character.character.isEnemy() == false)
			{
				// Uses the same first-three rule as setForwardKajitamaIcon, so with an unchanged
				// order it lowers the same icons.
				if (forwardAttackerNum <= 2)
				{
					system_.StartCoroutine(FadeOut(icons_[i]));
				}
				forwardAttackerNum++;
			}
		}

	}

	/// <summary>
	/// バトル開始から登場するアニメーション
	/// </summary>
	public void FirstIn()
	{
		system_.StartCoroutine(animateIn());
	}

	/**
	 * 選択時のコールバック
	 * @param s アイコン
	 * @param type タイプ
	 */
	private void onIntersect(	lib.sprite.Sprite s,
												SpriteCollider.TouchType type) {
		// Only taps are forwarded; the Icon is read back from the sprite's extra data.
		if (type == SpriteCollider.TouchType.kTap) {
			Icon icon = s.getExtra<Icon>();
			if (onTouch != null) {
				onTouch(icon);
			}
		}
	}

	public void SetIconColider(bool active)
	{
		for(int i=0; i<icons_.Count; i++)
		{
			// Only the first icon in the row gets the requested state; all others are set to
			// false.
			if(i == 0)
			{
				icons_[i].SetBoxColider(active);
			}
			else
			{
				icons_[i].SetBoxColider(false);
			}
		}
	}

	//! 前衛アイコンが戻る時のアニメーション
	private System.Collections.IEnumerator FadeOut(Icon icon)
	{
		UI2DSprite sprite = icon.sprites;
		float kTime = 0.1f; // アニメーション時間.
		float time = kTime;
		float endPositionY = icon.defaultPosition.y;
		float beginPositionY = icon.forwardPosition.y;
		float rearPositionY = icon.forwardPosition.y;
		
		// Already at rest: snap the y and finish without animating.
		if (endPositionY == sprite.transform.localPosition.y)
		{
			sprite.transform.localPosition = new Vector3(sprite.transform.localPosition.x, endPositionY, sprite.transform.localPosition.z);
			yield break;
		}
		while (time > 0)
		{
			float var = Easing.ease(Easing.time(time, kTime));
			// Equals begin * (1 - var) + end * var; with forward y -10 and default y -20, var 0.5
			// gives -15.
			rearPositionY = beginPositionY - beginPositionY * var + endPositionY * var;
			sprite.transform.localPosition = new Vector3(sprite.transform.localPosition.x, rearPositionY, sprite.transform.localPosition.z);
			yield return new WaitForEndOfFrame();
			// time counts down by frame time, so the loop runs for about kTime seconds and the
			// line after it snaps to the exact end.
			time -= Time.deltaTime;
		}
		sprite.transform.localPosition = new Vector3(sprite.transform.localPosition.x, endPositionY, sprite.transform.localPosition.z);
	}

	//! 前衛アイコンが登場するアニメーション
	private System.Collections.IEnumerator FadeIn(Icon icon, UI2DSprite light, Transform parent)
	{
		UI2DSprite sprite = icon.sprites;
		float kTime = 0.1f; // アニメーション時間.
		float time = kTime;
		float endPositionY = icon.forwardPosition.y;
		float beginPositionY = icon.defaultPosition.y;
		float rearPositionY = icon.defaultPosition.y;
		// The light starts with zero width and grows to its original x scale in step with var.
		float startScale = 0;
		Vector3 endScale = light.transform.localScale;
		light.transform.localScale = new Vector3(startScale, endScale.y, endScale.z); 
		
		if (endPositionY == sprite.transform.localPosition.y)
		{
			light.transform.localScale = new Vector3(endScale.x, endScale.y, endScale.z);
			sprite.transform.localPosition = new Vector3(sprite.transform.localPosition.x, endPositionY, sprite.transform.localPosition.z);
			yield break;
		}
		// Setting a Transform's parent keeps its world transform, so the highlight is briefly
		// parented to the icon to place it at (-11, -48) with scale (1.6, 2.1) relative to the
		// icon, then handed back to its old parent while keeping that placement.
		Transform oldParent = parent.parent;
		parent.parent = sprite.transform;
		parent.localPosition = new Vector3(-11.0f, -48.0f, 0);
		parent.localScale = new Vector3(1.6f, 2.1f, 1.0f);
		parent.parent = oldParent;
		while (time > 0)
		{
			float var = Easing.ease(Easing.time(time, kTime));
			rearPositionY = beginPositionY - beginPositionY * var + endPositionY * var ;
			sprite.transform.localPosition = new Vector3(sprite.transform.localPosition.x, rearPositionY, sprite.transform.localPosition.z);
			light.transform.localScale = new Vector3(endScale.x * var, endScale.y, endScale.z);
			yield return new WaitForEndOfFrame();
			time -= Time.deltaTime;
		}
		sprite.transform.localPosition = new Vector3(sprite.transform.localPosition.x, endPositionY, sprite.transform.localPosition.z);
		light.transform.localScale = new Vector3(endScale.x, endScale.y, endScale.z);
	}



	/**
	 * 登場アニメーション
	 */
	private System.Collections.IEnumerator animateIn() {
		
		int count = 0;
		foreach (Icon icon in icons_)
		{
			// Lays icons out right to left at y 20 and size 75: the first at x 1380, the second at
			// 1305, and so on.
			icon.setOffset(1380 - (75 * count), 20.0f);
			icon.setSize(75, 75);
			++count;
		}
		yield return new WaitForEndOfFrame();
		for (int i = 0; i < icons_.Count; i++) {
			// Each icon i then slides to x = 165 + 75 * (i - 1), so icon 0 goes to 90, icon 1 to
			// 165 and icon 2 to 240.
			system_.StartCoroutine(moveTo(icons_[i], i - 1, 1.0f));
		}
	}

	/**
	 * ターンのアイコンの引き出し移動
	 * @param icon 移動するアイコン
	 */
	private System.Collections.IEnumerator moveToActive(Icon icon) {

		float time = 1.0f;

		while (time > 0f) {

			float t = Easing.ease(Easing.time(time, 1.0f));
			float endPoint = 0;
			// beginPoint is reread from the icon every frame, so each frame covers a fraction of
			// the distance that remains toward x 0.
			float beginPoint = icon.offset.x;
			
			float x = beginPoint + (endPoint - beginPoint) * t;
			float size = 75 + 75 * 0 * t;
			float y = 20 + -20 * t;
			
			icon.setOffset(x, y);
			icon.setSize(size, size);
			yield return new WaitForEndOfFrame();
			time -= Time.deltaTime;
		}

		icon.setSize(75, 75);
	}

    /**
     * ターンのアイコンの移動
     * @param icon 移動するアイコン
     * @param position 目標の位置
     * @param animationTime アニメーションにかける時間
     */
    private System.Collections.IEnumerator moveTo(Icon icon, int position, float animationTime) {
		// Slot n sits at x = 165 + 75 * n, so position 2 ends at 315.
		float endPoint = 165 + 75 * position;

		float beginPoint = icon.offset.x;
		
		float time = animationTime;

		while (time > 0f) {

			// Easing interpolates from beginPoint to endPoint; the result is used directly as the
			// new x.
			float t = Easing.ease(Easing.time(time, animationTime), beginPoint, endPoint);
            
			icon.setOffset(t, 20);
            yield return new WaitForEndOfFrame();

            time -= Time.deltaTime;
        }

		icon.setOffset(endPoint, 20);
    }
	
	/**
     * ターンのアイコンの移動
     * @param icon 移動するアイコン
	 * @param previous 前回の配置場所
     * @param animationTime アニメーションにかける時間
     */
	private System.Collections.IEnumerator moveTo(Icon icon, int previous, int next, float animationTime) {

		// The start is taken from the previous slot index, not the icon's current x, so slot n
		// maps to 165 + 75 * (n - 1): previous 3 and next 2 move it from 315 to 240.
		float endPoint = 165 + (75) * (next - 1);
		float beginPoint = 165 + (75) * (previous - 1);

		float time = animationTime;
		
		icon.setSize(75, 75);
		while (time > 0f) {

			float t = Easing.ease(Easing.time(time, animationTime), beginPoint, endPoint);
            
			icon.setOffset(t, 20);
            yield return new WaitForEndOfFrame();

            time -= Time.deltaTime;
        }

		icon.setOffset(endPoint, 20);
    }
	
	/**
     * ターンのアイコンの下からターンのアイコンのリストに移動
     * @param icon 移動するアイコン
     * @param position リスト内の位置
     * @param animationTime アニメーションにかける時間
     */
    private System.Collections.IEnumerator raiseTo(Icon icon, int position, float animationTime) {

        // The x is fixed at the slot's position; only y animates.
        float x = 165 + (75) * (position - 1);
		float yEnd = 20;

        // Starts far below the row (y 1150, stored as -1150) and eases up to y 20.
        icon.setOffset(x, 1150);
		icon.setSize(75, 75);
        yield return new WaitForEndOfFrame();

        float time = animationTime;

        while (time > 0f) {
			float t = Easing.ease(Easing.time(time, animationTime), 1150, yEnd);
            icon.setOffset(x, t);
            yield return new WaitForEndOfFrame();
            time -= Time.deltaTime;
        }
		
		icon.setOffset(x, yEnd);
    }

	/**
     * 予備行動処理
     */
    public void reserve() {
		Icon icon = icons_ [0];
		// First call: the front icon shrinks and is held as the reserve, and the battle is told to
		// reserve.
		if (reserve_ == null) {
			system_.StartCoroutine (animateToReserveIcon (icon));
			reserve_ = icon;
			system_.reserve ();
		} else {
			// Later calls swap: the held icon returns to the front, the battle swaps in its
			// character, and the current front icon becomes the reserve.
			system_.StartCoroutine (animateChangeIcon (icon, reserve_));
			system_.swapReserved (reserve_.character.character);
			icons_ [0] = reserve_;
			reserve_ = icon;
		}
    }

	private System.Collections.IEnumerator animateToReserveIcon(Icon active) {
		
		float time = 0.3f;

		Affine2D affine = new Affine2D ();

		while (time > 0f) {

			float t = Easing.ease(Easing.time(time, 0.3f));
			// Shrinks from scale 1 toward 0.4 as t goes from 0 to 1.
			float scale = 1f - t * 0.6f;
			
			active.setScale(scale, scale);
			yield return new WaitForEndOfFrame ();
			time -= Time.deltaTime;
		}
		
		affine.scale = new Vector2 (0.4f, 0.4f);
	}

	private System.Collections.IEnumerator animateChangeIcon(Icon active, Icon reserve) {
		
		float time = 0.3f;

		Affine2D activeAffine = new Affine2D ();
		Affine2D reserveAffine = new Affine2D ();
		reserveAffine.scale = new Vector2 (0.4f, 0.4f);

		while (time > 0f) {

			float t = Easing.ease(Easing.time(time, 0.3f));
			// The active icon shrinks from 1 to 0.4 while the reserve icon grows from 0.4 to 1.
			float scale = 1f - t * 0.6f;
			activeAffine.scale = new Vector2(scale, scale);
			active.setScale(scale, scale);
			
			// Grows from 0.4 to 1 and is applied to the reserve icon.
			scale = 0.4f + t * 0.6f;
			reserveAffine.scale = new Vector2 (scale, scale);

			reserve.setScale(scale, scale);
			yield return new WaitForEndOfFrame ();
			time -= Time.deltaTime;
		}
		
		activeAffine.scale = new Vector2 (0.4f, 0.4f);
		// The final scales are set exactly, since the last frame of the loop may stop short of t =
		// 1.
		active.setScale(0.4f, 0.4f);
		reserve.setScale(1f, 1f);
	}

	private int findFreeSprite(GameObject[] sprites, System.Collections.Generic.List<Icon> used, int fallback) {
		for (int k = 0; k < sprites.Length; k++) {
			UI2DSprite s = sprites[k].transform.FindChild("doll_icon2").GetComponent<UI2DSprite>();
			// A slot counts as free when no non-null icon in used holds its doll_icon2 sprite;
			// when every slot is taken, fallback is returned.
			if (!used.Exists(u => u != null && u.sprites == s)) {
				return k;
			}
		}
		return fallback;
	}

    private void updateOffset(lib.sprite.Sprite[] sprites) {
        // Each sprite after the first gets a y offset of -0.7 times the first one's, so an offsetY
        // of 10 gives -7.
        float offsetAmount
                = sprites[0].offsetY * -0.7f;
        for (int i = 1; i < sprites.Length; i++) {
            sprites[i].setOffset(0, offsetAmount);
        }
    }

	/**
	 * アイコンの当たり判定を無効化
	 */
	public void ExitMain()
	{
		foreach(Icon icon in icons_)
		{
			icon.SetBoxColider(false);
		}
	}

	/**
	 * 削除
	 * @param character 対象
	 */
	public void remove(Character character) {
		for (int i = 0; i < icons_.Count; i++) 
		{
			if(icons_[i].character.character.Equals(character) == true)
			{
				// The icon's parent object is hidden before the icon leaves the list.
				icons_[i].sprites.transform.parent.gameObject.SetActive(false);
				icons_.Remove (icons_[i]);
			}
		}
	}

	/**
	 * 更新
	 * @param system バトルシステム
	 */
	public void update(Battle system) {
		var list = ctb_.list;
		System.Collections.Generic.List<int> add = new System.Collections.Generic.List<int>();
		// moves holds one entry per CTB slot and ends up as the new icons_, so icon order follows
		// CTB order.
		System.Collections.Generic.List<Icon> moves = new System.Collections.Generic.List<Icon>(new Icon[ctb_.count]);
		for (int i = 0; i < ctb_.count; i++) {
			CTBItem character = list[i];
			bool notAdded = true;
			for (int j = 0; j < icons_.Count; j++) {
				Icon now = icons_[j];
				// Matches by CTBItem reference; the matched slot in icons_ is nulled so no icon is
				// matched twice.
				if (character == (now == null ? null : now.character)) {
					icons_[j] = null;
					moves[i] = now;
					// An icon that stays within one slot of its old index slides over (from 3 to
					// 2, say); one that jumps further (from 5 to 1) rises from below into its new
					// slot.
					if (i != j + 1 && i != j - 1 && i != j) {
						system_.StartCoroutine(raiseTo(now, i, 0.4f));
					} else {
						system_.StartCoroutine(moveTo(now, j, i, 0.4f));
					}
					notAdded = false;
				}
			}
			// CTB entries with no existing icon are collected and get a new icon below.
			if (notAdded) {
				add.Add(i);
			}
		}
		foreach (int addition in add) {
			GameObject[] sprites = system.inspector.noticeIconSprites;
			// Uses a sprite slot that no kept or newly added icon holds.
			int noticeIconCount = list.Count -1;
			// When no slot is free, the fallback is list.Count - 1, the last CTB index.
			int slot = findFreeSprite(sprites, moves, noticeIconCount);
			sprites[slot].SetActive(true);
			UI2DSprite charaSprite = sprites[slot].transform
													 .FindChild("doll_icon2")
													 .GetComponent<UI2DSprite>();
			Icon icon = new Icon(charaSprite, list[addition]);
			icons_.Add(icon);
			list[addition].character.setNoticeIcon(charaSprite,
				   system.inspector.rareritySprites);
			icons_[icons_.Count - 1] = null;
			icon.reset(list[addition], system_.inspector.rareritySprites);
			// New entries at index 5 or later slide in from the slot to their right; earlier ones
			// rise from below.
			if (addition >= 5) {
				system_.StartCoroutine(moveTo(icon, addition + 1, addition, 0.4f));
			} else {
				system_.StartCoroutine(raiseTo(icon, addition, 0.4f));
			}
			moves[addition] = icon;
		}
		// Icons whose CTB entries are no longer listed are not carried into the new list.
		icons_ = moves;
		
		
	}
}

}
