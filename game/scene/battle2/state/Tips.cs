/*
 * Shows a tips window during battle. On start it subscribes to touch, resets the window, loads a
 * cut-in and an animated sprite for the given character and picks a random tip. Each touch
 * advances to the next tip, wrapping to the first. On exit it unsubscribes and starts a coroutine
 * that fades the panel and sprite out and then destroys the panel. Titles and texts are parallel
 * arrays indexed by the same tipsNum_.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game.character;
using game.common;
using game.util;

namespace game.scene.battle2.state {

public class Tips : State {
	
	/// <summary>
	/// Upper bound passed to Random.Range, which excludes it for ints, so the start index is 0 to
	/// 5; it has to match the length of both tip arrays.
	/// </summary>
	private const int tipsMax 	= 6;
	
	private game.character.Kajitama kajitama_;
	private SsSprite sprite_;
	private int tipsNum_ = 0;
	public Tips(Battle system, Kajitama kajitama) : base(system) {
		this.kajitama_ = kajitama; 
	}
	
	/// <summary>
	/// Index i of tipsTitles pairs with index i of tipsTexts, so both arrays must keep the same
	/// length and order.
	/// </summary>
	private static readonly string[] tipsTitles = {
		"【武器製作】",
		"【バトルのヒント】ドールの得意武器",
		"【バトルのヒント】必殺技",
		"【バトルのヒント】キャンセル",
		"【バトルのヒント】連携パネル",
		"【バトルのヒント】標的破壊",
	};
	
	private static readonly string[] tipsTexts = {
		"クエストで武器素材を手に入れたら、\n「馬車」内「武器製作」で、武器をどんどん製作してみましょう。\n強い武器を製作してドールに装備させ、バトルを有利に進めよう！",
		"ドールにはそれぞれ得意な武器があります。\n得意武器を装備すると、通常と比べ約1.2倍の\nステータスボーナスがつきます。",
		"武器の持つ必殺技は、バトル中に確率で発動します。\n発動可能になるとドールが光るので、\nそのドールの属性パネルを消し、必殺技を発動させましょう！",
		"一度触ってしまったパネルは、\nパネル画面の外側に指をスライドすることで、\nキャンセルできます。",		
		"白い「連携パネル」を使えば、\n2種類のパネルを一度につなげることができます。",
		"ボス上部にある部位アイコンの属性で「ブレイクアタック」を行い\n一定のダメージを与えると、「標的破壊」ができます。\n「標的破壊」を行うと、レア素材が入手しやすくなります。",
	};
	
	
	protected override void onStart()
	{
		touch.onTouch += onTouch;
		touch.onUp += onUp;
		initializeWindow();
	}
	
	/// <summary>
	/// Looks up the title and body labels by child path on each touch, then steps the index: from 5
	/// it becomes 6, fails the length check and wraps to 0. Any finger and touch number advances
	/// it.
	/// </summary>
	private void onTouch(lib.input.Finger finger, int no)
	{
		Transform front = system.inspector.tipsWindow.transform.FindChild("LeftTop").FindChild("front");
		UILabel title = front.transform.FindChild("tips").FindChild("ui_txt_underline_left").FindChild("name").GetComponent<UILabel>();
		UILabel text = front.transform.FindChild("tips").FindChild("Label").GetComponent<UILabel>();
		tipsNum_++;
		if(tipsNum_>=tipsTitles.Length)tipsNum_=0;
		title.text = tipsTitles[tipsNum_];
		text.text = tipsTexts[tipsNum_];
	}
	
	private void onUp(lib.input.Finger finger, int no)
	{
	}
	
	protected override void onUpdate()
	{
	}
	
	/// <summary>
	/// Handlers are removed before the fade-out starts, so a touch during the animation no longer
	/// changes the text.
	/// </summary>
	protected override void onExit()
	{
		touch.onTouch -= onTouch;
		touch.onUp -= onUp;
		system.StartCoroutine(windowOut());
	}	
		
	private void initializeWindow() {
		UIPanel panel = system.inspector.tipsWindow.GetComponent<UIPanel>();
		// Turning the panel off and then on makes its components see a new enable even when it was
		// already active.
		panel.gameObject.SetActive(false);
		panel.gameObject.SetActive(true);
		
		Transform front = system.inspector.tipsWindow.transform.FindChild("LeftTop").FindChild("front");
		UILabel title = front.transform.FindChild("tips").FindChild("ui_txt_underline_left").FindChild("name").GetComponent<UILabel>();
		UILabel text = front.transform.FindChild("tips").FindChild("Label").GetComponent<UILabel>();
		
		Texture2D tex = TextureHolder.instance().find(kajitama_.uid);
		// Cuts the 512 by 512 region whose lower-left corner is at (512, 512) of the character's
		// texture, with the pivot at that corner, so the texture must reach at least 1024 pixels
		// in each direction.
		Sprite sprite = Sprite.Create(tex,new Rect(512,512,512,512),Vector2.zero);
		UI2DSprite cutin = front.FindChild("chara_cutin").GetComponent<UI2DSprite>();
		cutin.gameObject.SetActive(true);
		cutin.sprite2D = sprite;
		
		tipsNum_ = UnityEngine.Random.Range(0,tipsMax);
		title.text = tipsTitles[tipsNum_];
		text.text = tipsTexts[tipsNum_];
		
		
		GameObject charactObj = front.transform.FindChild("player").gameObject;
		charactObj.transform.localScale = new Vector3(0.5f,-0.5f,1f);
		SsSprite ss = system.playEffectAsync(charactObj,kajitama_.getWaitMotion(),new Vector2(207, 1520),0,(s)=>{});
		ss.transform.localScale = new Vector3(1.6f,1.6f,1);
		Utility.setTransformZ(ss,-3000);
		system.setMaterial(ss,kajitama_.uid);
		// Kept so windowOut and sswait can fade this sprite later.
		sprite_ = ss;
	}
	/// <summary>
	/// Makes the sprite visible with every colour alpha at 0, flags the colours as changed and
	/// forces an update so the transparent state is drawn before ssFadein raises it.
	/// </summary>
	private IEnumerator sswait()
	{
		sprite_.gameObject.SetActive(true);
		for(int i=0;i<sprite_._colors.Length;i++)
		{
			Color c = sprite_._colors[i];
			c.a = 0;
			sprite_._colors[i] = c;
		}
		sprite_._colorChanged = true;
		sprite_.UpdateAlways();
		system.StartCoroutine(system.ssFadein(sprite_));
		yield return new WaitForSeconds(0.1f);
	}
	
	/// <summary>
	/// Over 0.3 seconds, not scaled by battleSpeed, blends the panel alpha toward 1, the fade
	/// overlay toward 0.5 and the root's manual height from activeHeight / 0.7 toward activeHeight,
	/// then writes the end values exactly.
	/// </summary>
	private IEnumerator windowIn() {
		UIPanel panel = system.inspector.tipsWindow.GetComponent<UIPanel>();
		panel.gameObject.SetActive(true);
		
		UI2DSprite fade = system.inspector.battleFadeTop;
		fade.enabled = true;
		
		UIRoot root = panel.GetComponent<UIRoot>();
		float kTime = 0.3f;
		float time  = kTime;
		float fadeMax = 0.5f;
		panel.alpha = 0.0f;
		float min = 0.7f;
		float maxH = root.activeHeight;
		float minH = root.activeHeight / min;
		float max = 1f;
		fade.alpha = 0.0f;
		
		while(time > 0.0f) {
			float t = util.Easing.ease(Easing.time(time,kTime));
			// With activeHeight 700, minH is 1000; at t 0.5 the height is 350 + 1000 - 500 = 850,
			// and the int cast drops any fraction.
			root.manualHeight = (int)((maxH * t) + minH-(minH * t));
			panel.alpha = max * t;
			fade.alpha = fadeMax * t;
			yield return new WaitForEndOfFrame();
			time -= Time.deltaTime;
		}
		root.manualHeight = (int)maxH;
		panel.alpha = 1.0f;
		fade.alpha = fadeMax;
	}
	
	/// <summary>
	/// The sprite fade (0.15 seconds) runs alongside the 0.2 second panel fade; afterwards the
	/// panel is set fully transparent, deactivated and passed to DestoryObject.
	/// </summary>
	private IEnumerator windowOut() {
		UIPanel panel = system.inspector.tipsWindow.GetComponent<UIPanel>();
		
		float kTime = 0.2f;
		float time  = kTime;
		panel.alpha = 1.0f;
		system.StartCoroutine(system.ssFadeout(sprite_,0.15f,true));
		
		while(time > 0.0f) {
			float t = util.Easing.ease(Easing.time(time,kTime));
			panel.alpha = 1.0f - t;
			yield return new WaitForEndOfFrame();
			time -= Time.deltaTime;
		}
		panel.alpha = 0f;
		panel.gameObject.SetActive(false);
		system.DestoryObject(panel.gameObject);
	}
	
	private IEnumerator wait()
	{
		yield return system.StartCoroutine(windowIn());
	}
}
}
