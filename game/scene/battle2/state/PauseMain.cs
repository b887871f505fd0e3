/*
 * Runs the battle's pause menu, which has three sound sliders for BGM, SE and voice, each set in
 * six steps from 0 to 5. onStart builds the gauges from the saved steps, places each slider handle
 * and wires every arrow button to a step handler. It then starts a coroutine that fades the window
 * in and only after that enables the window's three buttons. Each frame, onUpdate reads each
 * handle's x position back into a step, redraws the gauge and arrows, and applies the BGM step as
 * the battle BGM volume; pressing an arrow snaps a handle to that step instead. onExit disables
 * the buttons and saves all three steps.
 */
using UnityEngine;
using System.Collections;
using game.save;
using game.common;
using game.common.ngui;
using game.util;
using game.scene.battle2.state;

namespace game.scene.battle2.state{
    /*
     * ゲームの一時停止時の動作
     * */
	public class PauseMain : State {
        /// <summary>
        /// Handle travel range in local x: minX is step 0 and maxX is step 5. The span is 420
        /// units, so each of the five intervals is 84 units, the spacing the arrow handlers use.
        /// </summary>
        private const float minX = 50f;
        private const float maxX = 470f;
        /// <summary>
        /// Full bar size used by setVolume, where only the width is scaled by the rate; the width
        /// is also passed to each Gauge.
        /// </summary>
        private const int barWidth_ = 419;
        private const int barHeight_ = 6;
        
        private GameObject okBtn_;
        private GameObject retireBtn_;
        private GameObject jewelBtn_;
        
        private GameObject bgmView_;              //BGMビューオブジェクト
        private GameObject seView_;              //SEビューオブジェクト
        private GameObject voiceView_;              //ボイスビューオブジェクト
        private UI2DSprite bgmBar_;               //バーオブジェクト
        private UI2DSprite seBar_;               //バーオブジェクト
        private UI2DSprite voiceBar_;               //バーオブジェクト
        
        
        private float oldBgmVol_ = 1f;
        private float oldSeVol_ = 1f;
        private float oldVoiceVol_ = 1f;
        
        
        private Gauge bgmGauge_;
        /// <summary>
        /// Each channel's current step from 0 to 5. onExit writes these step values, not volumes,
        /// to SaveData, and setupSoundGauge divides the saved value by 5 to restore it.
        /// </summary>
        private int bgmNum_ = 0;
        private Gauge seGauge_;
        private int seNum_ = 0;
        private Gauge voiceGauge_;
        private int voiceNum_ = 0;

        private UI2DSpriteModifier bgmModifier_;
        private UI2DSpriteModifier seModifier_;
        private UI2DSpriteModifier voiceModifier_;
        
		public PauseMain(Battle system):base(system)
		{

		}
		
		/// <summary>
		/// setupSoundGauge must come first because it creates the gauges and modifiers that
		/// onUpdate and the arrow handlers use. The window's own buttons stay disabled until the
		/// coroutine's fade ends.
		/// </summary>
		protected override void onStart()
		{
            setupSoundGauge();
            setupSoundGaugeNumberButton();

            system.StartCoroutine(wait());
		}

        /// <summary>
        /// Every frame each slider position is turned back into a step. Example: a handle at x =
        /// 218 gives rate (218 - 50) / 420 = 0.4 and step Round(2.0) = 2. Mathf.Round sends halves
        /// to the even number, so x = 260 (rate 0.5, 2.5) gives step 2.
        /// </summary>
        protected override void onUpdate()
        {
            PauseMenuParameters parameter = system.pauseParameter;
            {
                float x = parameter.bgmBarParent_.transform.localPosition.x;
                float rate = (x - minX) / (maxX - minX);
                bgmNum_ = (int)Mathf.Round(rate * 5);
                bgmGauge_.setRateInstantly(bgmNum_ / 5.0f);
                var uv = bgmModifier_.uv;
                uv.width = 2;
                bgmModifier_.uv = uv;
                // The clamp keeps a handle dragged past minX or maxX on a valid arrow index.
                // bgmBarArrow_ must hold at least six entries, because step 5 is reached at maxX.
                if (bgmNum_ < 0)
                {
                    bgmNum_ = 0;
                }
                else if (bgmNum_ > 5)
                {
                    bgmNum_ = 5;
                }
                // Only the BGM channel is applied live while paused; the SE and voice steps stay
                // in their fields until onExit saves them.
                system.setBattleBgmVolume(bgmNum_ / 5.0f );

                // Every arrow is dimmed to alpha 2/255 with its collider on. Then the arrow for
                // the current step is shown at full alpha and made unclickable, so it stands out
                // as the selection.
                foreach (GameObject obj in parameter.bgmBarArrow_)
                {
                    UI2DSprite sprite = obj.GetComponent<UI2DSprite>();
                    sprite.alpha = (2.0f/255.0f);
                    BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
                    boxCollider.enabled = true;
                }
                UI2DSprite sprite2 = parameter.bgmBarArrow_[bgmNum_].GetComponent<UI2DSprite>();
                sprite2.alpha = 1;
                BoxCollider boxCollider2 = parameter.bgmBarArrow_[bgmNum_].GetComponent<BoxCollider>();
                boxCollider2.enabled = false;
            }


            {
                // Uses the same mapping as the BGM block, but nothing is sent to the system here;
                // seBarArrow_ also needs indices 0 to 5.
                float x = parameter.seBarParent_.transform.localPosition.x;
                float rate = (x - minX) / (maxX - minX);
                seNum_ = (int)Mathf.Round(rate * 5);
                seGauge_.setRateInstantly(seNum_ / 5.0f);
                var uv = seModifier_.uv;
                uv.width = 2;
                seModifier_.uv = uv;
                if (seNum_ < 0)
                {
                    seNum_ = 0;
                }
                else if (seNum_ > 5)
                {
                    seNum_ = 5;
                }
                foreach (GameObject obj in parameter.seBarArrow_)
                {
                    UI2DSprite sprite = obj.GetComponent<UI2DSprite>();
                    sprite.alpha = (2.0f / 255.0f);
                    BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
                    boxCollider.enabled = true;
                }
                UI2DSprite sprite2 = parameter.seBarArrow_[seNum_].GetComponent<UI2DSprite>();
                sprite2.alpha = 1;
                BoxCollider boxCollider2 = parameter.seBarArrow_[seNum_].GetComponent<BoxCollider>();
                boxCollider2.enabled = false;
            }

            {
                // The voice slider is handled like the SE block, including the need for six
                // arrows.
                float x = parameter.voiceBarParent_.transform.localPosition.x;
                float rate = (x - minX) / (maxX - minX);
                voiceNum_ = (int)Mathf.Round(rate * 5);
                voiceGauge_.setRateInstantly(voiceNum_ / 5.0f);
                var uv = voiceModifier_.uv;
                uv.width = 2;
                voiceModifier_.uv = uv;
                if (voiceNum_ < 0)
                {
                    voiceNum_ = 0;
                }
                else if (voiceNum_ > 5)
                {
                    voiceNum_ = 5;
                }
                foreach (GameObject obj in parameter.voiceBarArrow_)
                {
                    UI2DSprite sprite = obj.GetComponent<UI2DSprite>();
                    sprite.alpha = (2.0f / 255.0f);
                    BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
                    boxCollider.enabled = true;
                }
                UI2DSprite sprite2 = parameter.voiceBarArrow_[voiceNum_].GetComponent<UI2DSprite>();
                sprite2.alpha = 1;
                BoxCollider boxCollider2 = parameter.voiceBarArrow_[voiceNum_].GetComponent<BoxCollider>();
                boxCollider2.enabled = false;
            }
        }

        /// <summary>
        /// Converts a view's x into a 0 to 1 rate and sizes the bar to match. Example: x = 260
        /// gives 210 / 420 = 0.5 and width (int)(419 * 0.5) = 209. Rates at or below 0.01 snap to
        /// 0, so positions close to minX draw an empty bar.
        /// </summary>
        private float setVolume(GameObject view, UI2DSprite bar)
        {
            float x = view.transform.localPosition.x - minX;
            float xMax = maxX - minX;
            float rate = x / xMax;
            if (rate <= 0.01f)
            {
                rate = 0;
            }
            if (rate >= 1)
            {
                rate = 1;
            }
            bar.SetDimensions((int)(barWidth_ * rate), barHeight_);
            return rate;
        }
		
		/// <summary>
		/// Saves the step fields as they stand, so whatever onUpdate or the last arrow press left
		/// in them becomes the stored setting. save() is called on every exit, whether or not
		/// anything changed.
		/// </summary>
		protected override void onExit()
		{
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			retireBtn_.GetComponent<UIButton>().enabled = false;
			jewelBtn_.GetComponent<UIButton>().enabled = false;
			
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			retireBtn_.GetComponent<UIButton>().enabled = false;
			jewelBtn_.GetComponent<UIButton>().enabled = false;
			ISingleton<SaveData>.instance().bgm = bgmNum_;
			ISingleton<SaveData>.instance().se = seNum_;
			ISingleton<SaveData>.instance().voice = voiceNum_;
			ISingleton<SaveData>.instance().save();
		}
		
		/// <summary>
		/// Runs initializeWindow, waits for the whole fade-in, then enables the buttons, so they
		/// cannot be pressed while the window is still appearing. okBtn_ is switched through its
		/// BoxCollider, while the other two use their UIButton component.
		/// </summary>
		public IEnumerator wait()
		{
			initializeWindow();
			yield return system.StartCoroutine(windowIn());
			
			okBtn_.GetComponent<BoxCollider>().enabled = true;
			retireBtn_.GetComponent<UIButton>().enabled = true;
			jewelBtn_.GetComponent<UIButton>().enabled = true;
			
			okBtn_.GetComponent<BoxCollider>().enabled = true;
			retireBtn_.GetComponent<UIButton>().enabled = true;
			jewelBtn_.GetComponent<UIButton>().enabled = true;
		}
		
		void initializeWindow()
		{
			// All three buttons are found by child name under LeftTop; if a name in the hierarchy
			// changes, FindChild returns null and the lines that follow fail.
			Transform topTransform = system.inspector.pauseMainWindow.transform.FindChild("LeftTop");
			
			okBtn_ = topTransform.FindChild("btn_back").gameObject;
			retireBtn_ = topTransform.FindChild("ui_txt_underline_left").FindChild("btn_common").gameObject;
			jewelBtn_ = topTransform.FindChild("ui_txt_underline_right").FindChild("btn_common").gameObject;
			
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			retireBtn_.GetComponent<UIButton>().enabled = false;
			jewelBtn_.GetComponent<UIButton>().enabled = false;
			
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			retireBtn_.GetComponent<UIButton>().enabled = false;
			jewelBtn_.GetComponent<UIButton>().enabled = false;
		}
		
		/// <summary>
		/// Fades the pause window and the shared battleFadeTop overlay in together over kTime = 0.3
		/// s. time counts down by Time.deltaTime after each end of frame, and the eased value t
		/// scales the panel toward alpha 1 and the overlay toward 0.5. The assignments after the
		/// loop pin both alphas to their end values, since the last frame's t need not land exactly
		/// there.
		/// </summary>
		IEnumerator windowIn()
		{
			UIPanel panel = system.inspector.pauseMainWindow.GetComponent<UIPanel>();
			panel.gameObject.SetActive(true);
			
			UI2DSprite fade = system.inspector.battleFadeTop;
			fade.enabled = true ;
			
			const float kTime = 0.3f;
			float time = kTime;
			float fadeMax = 0.5f ;
			
			panel.alpha = 0 ;
			float max = 1f ;
			fade.alpha = 0 ;
			while(time > 0)
			{
				float t = Easing.ease(Easing.time(time,kTime));
				panel.alpha = max * t ;
				fade.alpha = fadeMax * t ;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			
			panel.alpha = 1 ;
			fade.alpha = fadeMax ;
		}

        /// <summary>
        /// Snaps the BGM slider to the pressed arrow's step. The handle moves to minX + step * 84;
        /// for example, step 3 gives x = 302, which onUpdate maps back to (302 - 50) / 420 = 0.6,
        /// step 3. So the next frame keeps the choice, and that is where setBattleBgmVolume picks
        /// it up.
        /// </summary>
        public void onBgmNumberButtonPressed(IconParam iconParam)
        {
            PauseMenuParameters parameter = system.pauseParameter;
            bgmNum_ = iconParam.id_;
            bgmGauge_.setRateInstantly(bgmNum_ / 5.0f);
            var uv = bgmModifier_.uv;
            uv.width = 2;
            bgmModifier_.uv = uv;
            foreach (GameObject obj in parameter.bgmBarArrow_)
            {
                UI2DSprite sprite = obj.GetComponent<UI2DSprite>();
                sprite.alpha = (2.0f / 255.0f);
                BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
                boxCollider.enabled = true;
            }
            UI2DSprite sprite2 = parameter.bgmBarArrow_[bgmNum_].GetComponent<UI2DSprite>();
            sprite2.alpha = 1;
            BoxCollider boxCollider2 = parameter.bgmBarArrow_[bgmNum_].GetComponent<BoxCollider>();
            boxCollider2.enabled = false;

            Vector3 pos = parameter.bgmBarParent_.transform.localPosition;
            pos.x = minX + bgmNum_ * 84;
            parameter.bgmBarParent_.transform.localPosition = pos;

            UIPanel panel = parameter.bgmBarParent_.GetComponent<UIPanel>();
            // The clip offset is the negative of the handle's shift from minX (step 3 gives -252),
            // so the clip area is moved opposite to the handle's movement.
            Vector2 offset = new Vector2(-pos.x + minX, 0);
            panel.clipOffset = offset;
        }
        /// <summary>
        /// SE counterpart of the BGM handler; the step is only stored here and is saved in onExit.
        /// </summary>
        public void onSeNumberButtonPressed(IconParam iconParam)
        {
            PauseMenuParameters parameter = system.pauseParameter;
            seNum_ = iconParam.id_;
            seGauge_.setRateInstantly(seNum_ / 5.0f);
            var uv = seModifier_.uv;
            uv.width = 2;
            seModifier_.uv = uv;
            foreach (GameObject obj in parameter.seBarArrow_)
            {
                UI2DSprite sprite = obj.GetComponent<UI2DSprite>();
                sprite.alpha = (2.0f / 255.0f);
                BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
                boxCollider.enabled = true;
            }
            UI2DSprite sprite2 = parameter.seBarArrow_[seNum_].GetComponent<UI2DSprite>();
            sprite2.alpha = 1;
            BoxCollider boxCollider2 = parameter.seBarArrow_[seNum_].GetComponent<BoxCollider>();
            boxCollider2.enabled = false;

            // y and z are kept from the SE handle's own position before being written to
            // seBarParent_.
            Vector3 pos = parameter.seBarParent_.transform.localPosition;
            pos.x = minX + seNum_ * 84;
            parameter.seBarParent_.transform.localPosition = pos;

            UIPanel panel = parameter.seBarParent_.GetComponent<UIPanel>();
            Vector2 offset = new Vector2(-pos.x + minX, 0);
            panel.clipOffset = offset;
        }
        /// <summary>
        /// Voice counterpart, with the same positioning and clip offset as the other two handlers.
        /// </summary>
        public void onVoiceNumberButtonPressed(IconParam iconParam)
        {
            PauseMenuParameters parameter = system.pauseParameter;
            voiceNum_ = iconParam.id_;
            voiceGauge_.setRateInstantly(voiceNum_/ 5.0f);
            var uv = voiceModifier_.uv;
            uv.width = 2;
            voiceModifier_.uv = uv;
            foreach (GameObject obj in parameter.voiceBarArrow_)
            {
                UI2DSprite sprite = obj.GetComponent<UI2DSprite>();
                sprite.alpha = (2.0f / 255.0f);
                BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
                boxCollider.enabled = true;
            }
            UI2DSprite sprite2 = parameter.voiceBarArrow_[voiceNum_].GetComponent<UI2DSprite>();
            sprite2.alpha = 1;
            BoxCollider boxCollider2 = parameter.voiceBarArrow_[voiceNum_].GetComponent<BoxCollider>();
            boxCollider2.enabled = false;

            Vector3 pos = parameter.voiceBarParent_.transform.localPosition;
            pos.x = minX + voiceNum_ * 84;
            parameter.voiceBarParent_.transform.localPosition = pos;

            UIPanel panel = parameter.voiceBarParent_.GetComponent<UIPanel>();
            Vector2 offset = new Vector2(-pos.x + minX, 0);
            panel.clipOffset = offset;
        }

        /// <summary>
        /// Restores each channel from its saved step. step / 5 is the gauge rate, and the handle
        /// goes to minX + rate * 420, the same x as minX + step * 84 in the arrow handlers.
        /// Example: a saved bgm of 4 gives rate 0.8 and x = 386. The modifiers fetched here are the
        /// ones onUpdate and the handlers adjust.
        /// </summary>
        private void setupSoundGauge()
        {
            PauseMenuParameters parameter = system.pauseParameter;

            float bgmrate = (float)ISingleton<SaveData>.instance().bgm / 5.0f;
            UI2DSprite bgmsg = parameter.bgmGaugeSpriteParent_.GetComponent<UI2DSprite>();
            bgmGauge_ = new Gauge(bgmsg, barWidth_, 40f, 40f, false, false);
            bgmGauge_.setRateInstantly(bgmrate);

            bgmModifier_ = parameter.bgmGaugeSpriteParent_.GetComponent<UI2DSpriteModifier>();

            Vector3 pos = parameter.bgmBarParent_.transform.localPosition;
            pos.x = minX + bgmrate * 420;
            parameter.bgmBarParent_.transform.localPosition = pos;

            UIPanel panel0 = parameter.bgmBarParent_.GetComponent<UIPanel>();
            Vector2 offset0 = new Vector2(-pos.x + minX, 0);
            panel0.clipOffset = offset0;

            float serate = (float)ISingleton<SaveData>.instance().se / 5.0f;
            UI2DSprite sesg = parameter.seGaugeSpriteParent_.GetComponent<UI2DSprite>();
            seGauge_ = new Gauge(sesg, barWidth_, 40f, 40f, false, false);
            seGauge_.setRateInstantly(serate);

            seModifier_ = parameter.seGaugeSpriteParent_.GetComponent<UI2DSpriteModifier>();

            // The SE handle keeps y and z from its own position.
            Vector3 pos2 = parameter.seBarParent_.transform.localPosition;
            pos2.x = minX + serate * 420;
            parameter.seBarParent_.transform.localPosition = pos2;

            UIPanel panel2 = parameter.seBarParent_.GetComponent<UIPanel>();
            Vector2 offset2 = new Vector2(-pos2.x + minX, 0);
            panel2.clipOffset = offset2;

            float voicerate = (float)ISingleton<SaveData>.instance().voice / 5.0f;
            UI2DSprite voicesg = parameter.voiceGaugeSpriteParent_.GetComponent<UI2DSprite>();
            voiceGauge_ = new Gauge(voicesg, barWidth_, 40f, 40f, false, false);
            voiceGauge_.setRateInstantly(voicerate);

            voiceModifier_ = parameter.voiceGaugeSpriteParent_.GetComponent<UI2DSpriteModifier>();

            Vector3 pos3 = parameter.voiceBarParent_.transform.localPosition;
            pos3.x = minX + voicerate * 420;
            parameter.voiceBarParent_.transform.localPosition = pos3;

            UIPanel panel3 = parameter.voiceBarParent_.GetComponent<UIPanel>();
            Vector2 offset3 = new Vector2(-pos3.x + minX, 0);
            panel3.clipOffset = offset3;
        }

        /// <summary>
        /// Gives each arrow an IconParam whose id_ is its position in the list, so list order
        /// decides which arrow selects which step. Each handler is passed as a method-name string,
        /// so these strings must match the public handler names above.
        /// </summary>
        private void setupSoundGaugeNumberButton()
        {
            PauseMenuParameters parameter = system.pauseParameter;
            int count = 0;
            foreach (GameObject obj in parameter.bgmBarArrow_)
            {
                UIButton button = obj.GetComponent<UIButton>();
                IconParam iconParam = obj.AddComponent<IconParam>();
                iconParam.id_ = count;

                system.setButtonCallback(button, "onBgmNumberButtonPressed", iconParam, 1, 0);
                count++;
            }

            int count2 = 0;
            foreach (GameObject obj in parameter.seBarArrow_)
            {
                UIButton button = obj.GetComponent<UIButton>();
                IconParam iconParam = obj.AddComponent<IconParam>();
                iconParam.id_ = count2;

                system.setButtonCallback(button, "onSeNumberButtonPressed", iconParam, 1, 0);
                count2++;
            }

            int count3 = 0;
            foreach (GameObject obj in parameter.voiceBarArrow_)
            {
                UIButton button = obj.GetComponent<UIButton>();
                IconParam iconParam = obj.AddComponent<IconParam>();
                iconParam.id_ = count3;

                system.setButtonCallback(button, "onVoiceNumberButtonPressed", iconParam, 1, 0);
                count3++;
            }
        }
	}
}
