/*
 * Runs the defeat screen after the player falls. It turns off the speed button and plays a sound;
 * for questType 2 it goes straight to RaidEnd with no window. Otherwise it fills the continue
 * window with drop counts, coin total and crystal balance, fades it in with the dim overlay, and
 * only then enables the yes and no buttons. On exit it disables both buttons again and fades the
 * window out, skipping this for questType 2, where the buttons were never looked up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.scene;
using game.character;
using game.save;
using game.util;

namespace game.scene.battle2.state {
    public class PlayerDie : State {
        /// <summary>
        /// Set in initializeWindow and left null when questType is 2, which is why onExit checks
        /// questType before touching these buttons.
        /// </summary>
        private UnityEngine.GameObject okBtn_;
        private UnityEngine.GameObject noBtn_;

        public PlayerDie(Battle system) : base(system) { }
        override protected void onStart() {
            system.setSppedBtnActive(false);
            system.StartCoroutine(wait());
        }
        override protected void onUpdate() { }
        override protected void onExit() {
            if (system.questType != 2) {
            okBtn_.GetComponent<BoxCollider>().enabled = false;
            okBtn_.GetComponent<UIButton>().enabled = false;
            noBtn_.GetComponent<BoxCollider>().enabled = false;
            noBtn_.GetComponent<UIButton>().enabled = false;
            system.StartCoroutine (windowOut ());
            }
        }
        void initializeWindow() {
            // Lookups go by child names in the window hierarchy. If any of these objects is
            // renamed, FindChild returns null and the chained calls throw.
            Transform setTransform = system.inspector.battleContinueWindow.transform.FindChild ("LeftTop");
            Transform setPanel = setTransform.FindChild ("ui_txt_underline_center").FindChild ("ui_white_100");
            // Boxes 1 to 3 copy their counts from dropItemNums[0] to [2], so dropItemNums needs at
            // least three labels.
            for (int i = 1; i <= 3; i++){
                Transform itemIcon = setPanel.FindChild ("ui_b_drop_box_" + i);
                UILabel numObj = itemIcon.FindChild ("txt_x").FindChild ("box_num").GetComponent<UILabel>();
                numObj.text = system.inspector.dropItemNums [i - 1].text;
            }
            game.common.ngui.SystemFontNumber coinNum = setPanel.FindChild("ui_header_barline_sl").FindChild("coin_num").GetComponent<game.common.ngui.SystemFontNumber>();
            coinNum.setValueImmidiate (system.getDropMoney ());
            UILabel ishiNum = setTransform.FindChild("ui_header_barline_sl").FindChild("ishi_num").GetComponent<UILabel>();
            UILabel ishiMax = setTransform.FindChild("ui_header_barline_sl").FindChild("ishi_max").GetComponent<UILabel>();
            int ishiCount = ISingleton<SaveData>.instance().totalCrystal;
            // The shown balance is the count minus 10, and it turns red when negative. With 7
            // crystals the labels read -3 (in red) and 7; with 15 they read 5 and 15.
            if (ishiCount - 10 < 0){
                ishiNum.color = new Color(1,0,0);
            }
            ishiNum.text = (ishiCount - 10).ToString();
            ishiMax.text = ishiCount.ToString();
            okBtn_ = setTransform.FindChild("btn_yes").gameObject;
            noBtn_ = setTransform.FindChild("btn_no").gameObject;
            // The buttons start disabled so they can't be pressed while the window fades in; wait
            // re-enables them afterwards.
            okBtn_.GetComponent<BoxCollider>().enabled = false;
            okBtn_.GetComponent<UIButton>().enabled = false;
            noBtn_.GetComponent<BoxCollider>().enabled = false;
            noBtn_.GetComponent<UIButton>().enabled = false;
        }
        /// <summary>
        /// Fades the panel from alpha 0 to 1 and the dim overlay from 0 to 0.5 over 0.3 s, then
        /// snaps to those end values. It uses plain deltaTime, so battleSpeed does not change its
        /// length.
        /// </summary>
        IEnumerator windowIn(){
            UIPanel panel = system.inspector.battleContinueWindow.GetComponent<UIPanel>();
            panel.gameObject.SetActive(true);
            UI2DSprite fade = system.inspector.battleFadeTop;
            fade.enabled = true;
            float kTime = 0.3f;
            float time = kTime;
            float fadeMax = 0.5f;
            panel.alpha = 0;
            float max = 1f;
            fade.alpha = 0;
            while (time > 0){
                float t = Easing.ease(Easing.time(time,kTime));
                panel.alpha = max*t;
                fade.alpha = fadeMax*t; 
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            panel.alpha = 1f;
            fade.alpha = fadeMax;
            yield break;
        }
        /// <summary>
        /// Mirrors windowIn using 1 - t, then disables the overlay and deactivates the panel so it
        /// is hidden.
        /// </summary>
        IEnumerator windowOut(){
            UIPanel panel = system.inspector.battleContinueWindow.GetComponent<UIPanel>();
            UI2DSprite fade = system.inspector.battleFadeTop;
            float kTime = 0.3f;
            float time = kTime;
            float fadeMax = 0.5f;
            panel.alpha = 1;
            fade.alpha = fadeMax;
            while (time > 0){
                float t = Easing.ease(Easing.time(time,kTime));
                panel.alpha = 1 - t;
                fade.alpha = fadeMax*(1 - t);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            panel.alpha = 0;
            fade.alpha = 0;
            fade.enabled = false;
            panel.gameObject.SetActive(false);
            yield break;
        }

        IEnumerator wait() {
            system.onSe ("me_0004.akb");
            // Raid quests leave right away through RaidEnd and skip the window.
            if (system.questType == 2) {
                system.changeState (new RaidEnd (system));
                yield break;
            }
            initializeWindow ();
            yield return system.StartCoroutine(windowIn());

            okBtn_.GetComponent<BoxCollider>().enabled = true;
            okBtn_.GetComponent<UIButton>().enabled = true;
            noBtn_.GetComponent<BoxCollider>().enabled = true;
            noBtn_.GetComponent<UIButton>().enabled = true;
        }
    }
}
