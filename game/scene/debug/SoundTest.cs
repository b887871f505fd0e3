/*
 * Debug scene that lists BGM, sound effect and voice clips as NGUI buttons and plays the one
 * pressed. Each list handler empties a scroll panel, keeps one template button as the panel's
 * child, and clones it once per entry through setup. setup labels each clone and binds a callback,
 * chosen by name, that receives the clone as its argument. The callbacks read the clip name back
 * from the label, look up its bytes in the matching AudioClipList, build clip data from memory and
 * pass it to the sound manager created in onStart. Voices take two levels: the first list shows
 * characters, and choosing one records it in selectedVoiceCharacter_ and fills the second panel
 * with that character's clips.
 */
using UnityEngine;
using game.common;
using game.common.delivery;
using game.save;
using game.net;
using game.util;
using daltalor;

namespace game.scene.debug
{
    public class SoundTest : SceneBase<SoundTest>
    {
        public static readonly SceneName moniker = "soundTest";

		override protected bool isRequireResident { get { return false; } }
        /// <summary>
        /// Moved on X by the handlers: 0 while only the first list is in view, and -320 while a
        /// voice character's clips fill the second list beside it.
        /// </summary>
        [SerializeField] private GameObject root_ = null;
        /// <summary>
        /// scroll1_ and scrollPanel1_ hold the BGM, SE or character list; scroll2_ and
        /// scrollPanel2_ hold only the clips of the chosen voice character.
        /// </summary>
        [SerializeField] private UIScrollView scroll1_ = null;
        [SerializeField] private UIScrollView scroll2_ = null;
        [SerializeField] private UIPanel scrollPanel1_ = null;
        [SerializeField] private UIPanel scrollPanel2_ = null;
        /// <summary>
        /// Template buttons: each list handler keeps one under its panel and clones it per entry.
        /// The clone's first child must carry the UILabel whose text becomes the clip or character
        /// name.
        /// </summary>
        [SerializeField] private GameObject button1_ = null;
        [SerializeField] private GameObject button2_ = null;

        [SerializeField] private AudioClipList bgmList_ = null;
        [SerializeField] private AudioClipList seList_ = null;
        /// <summary>
        /// One AudioClipList per voice character, each named with the ForSoundTest_Voice_ prefix.
        /// The character list strips that prefix for display and onVoiceCharacter adds it back.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<AudioClipList> voiceList_ = null;
        
        override protected void onStart(Parcels parcels)
        {
            sound_ = SDSoundManager.create();

            // Both scroll views start hidden and appear only once a list button is pressed.
            scroll1_.gameObject.SetActive(false);
            scroll2_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Places the clone under the panel at (x, y) with unit scale and writes the name into the
        /// label on its first child. It then adds an NGUI EventDelegate that calls the method named
        /// cb on this scene, with its first parameter set to the button itself so the callback can
        /// read the label back. cb must name a method of this class taking one GameObject.
        /// </summary>
        private void setup(GameObject parent, GameObject button, float x, float y, string file, string cb)
        {
            button.transform.parent = parent.transform;
            button.transform.localPosition = new Vector3(x, y, 0);
            button.transform.localScale = Vector3.one;
            button.transform.GetChild(0).GetComponent<UILabel>().text = file;

            UIButton button_ = button.GetComponent<UIButton>();
            EventDelegate ed = new EventDelegate(this, cb);
            ed.parameters[0].obj = button;
            button_.onClick.Add(ed);
        }
 
        /// <summary>
        /// Passed to crossFadeBGM by onBGM together with its other value, then flipped, so it runs
        /// 0, 1, 0, 1 across picks.
        /// </summary>
        private int activeBGMPort = 0;

        override protected void onUpdate()
        {
        }

        /// <summary>
        /// Reads the pressed button's label and calls stopAll before playing the clip with that
        /// name.
        /// </summary>
        private void onButtonPushed(GameObject o)
        {
            string name = o.transform.GetChild(0).GetComponent<UILabel>().text;
            sound_.stopAll();
            playSe(name, true);
        }

        override protected void onLeave()
        {
        }

        public void onBGMButtonPressed()
        {
            Utility.setTransformX(root_, 0);
            scroll1_.gameObject.SetActive(true);
            scroll2_.gameObject.SetActive(false);

            var a = bgmList_.clips;

            // The template is detached first so the loop does not destroy it. Each child is
            // detached before Destroy because Unity destroys objects only at the end of the frame;
            // without the detach, childCount would never drop and the loop would not end.
            button1_.transform.parent = null;
            while (scrollPanel1_.cachedTransform.childCount > 0)
            {
                var t = scrollPanel1_.cachedTransform.GetChild(0);
                t.parent = null;
                Destroy(t.gameObject);
            }
            // Reattached at the origin with unit scale; setup then moves each clone to its own
            // row.
            button1_.transform.parent = scrollPanel1_.cachedTransform;
            button1_.transform.localPosition = Vector3.zero;
            button1_.transform.localScale = Vector3.one;

            for(var i=0; i< a.Count; i++)
            {
                var t = a[i];
                var x = 0;
                // Rows are 80 units apart, starting 120 below the template: entry 0 at -120, entry
                // 1 at -200, entry 2 at -280.
                var y = -(80 * i + 120);

                var b = Instantiate(button1_) as GameObject;
                setup(scrollPanel1_.gameObject, b, x, y, t.name, "onBGM");
            }

            // Colliders are refreshed and the scroll view reset only after all new buttons exist.
            NGUITools.UpdateWidgetCollider(scrollPanel1_.gameObject);
            scroll1_.ResetPosition();
        }

        public void onBGM(GameObject button)
        {
            string name = button.transform.GetChild(0).GetComponent<UILabel>().text;

            // find is called for the label's name; if no clip matches, reading .bytes throws.
            Debug.Log(bgmList_.find(name));
            var clip = AudioClipData.createFromMemory(name, bgmList_.find(name).bytes);
            // The first pick passes ports 0 and 1 and leaves activeBGMPort at 1; the next passes 1
            // and 0 and leaves 0.
            sound_.crossFadeBGM(clip, activeBGMPort, activeBGMPort ^ 1, 500);
            activeBGMPort = activeBGMPort ^ 1;
        }

        public void onStopBGMButtonPressed()
        {
            // Both ports are stopped, since onBGM may have left music on either one.
            sound_.stopBGM(0,500);
            sound_.stopBGM(1,500);
        }

        /// <summary>
        /// Same rebuild as the BGM list, fed from seList_ and bound to onSE.
        /// </summary>
        public void onSEButtonPressed()
        {
            Utility.setTransformX(root_, 0);
            scroll1_.gameObject.SetActive(true);
            scroll2_.gameObject.SetActive(false);

            var a = seList_.clips;

            button1_.transform.parent = null;
            while (scrollPanel1_.cachedTransform.childCount > 0)
            {
                var t = scrollPanel1_.cachedTransform.GetChild(0);
                t.parent = null;
                Destroy(t.gameObject);
            }
            button1_.transform.parent = scrollPanel1_.cachedTransform;
            button1_.transform.localPosition = Vector3.zero;
            button1_.transform.localScale = Vector3.one;

            for (var i=0; i< a.Count; i++)
            {
                var t = a[i];
                var x = 0;
                var y = -(80 * i + 120);

                var b = Instantiate(button1_) as GameObject;
                setup(scrollPanel1_.gameObject, b, x, y, t.name, "onSE");
            }

            NGUITools.UpdateWidgetCollider(scrollPanel1_.gameObject);
            scroll1_.ResetPosition();
        }

        public void onSE(GameObject button)
        {
            var name = button.transform.GetChild(0).GetComponent<UILabel>().text;
            var clip = AudioClipData.createFromMemory(name, seList_.find(name).bytes);
            // No stopAll comes first here, unlike onButtonPushed.
            sound_.play(clip);
        }

        public void onVoiceButtonPressed()
        {
            Utility.setTransformX(root_, 0);
            scroll1_.gameObject.SetActive(true);
            scroll2_.gameObject.SetActive(false);

            // Lists characters, not clips: one button per AudioClipList in voiceList_.
            var a = voiceList_;

            button1_.transform.parent = null;
            while (scrollPanel1_.cachedTransform.childCount > 0)
            {
                var t = scrollPanel1_.cachedTransform.GetChild(0);
                t.parent = null;
                Destroy(t.gameObject);
            }
            button1_.transform.parent = scrollPanel1_.cachedTransform;
            button1_.transform.localPosition = Vector3.zero;
            button1_.transform.localScale = Vector3.one;

            for (var i = 0; i < a.Count; i++)
            {
                var t = a[i];
                var x = 0;
                var y = -(80 * i + 120);

                var b = Instantiate(button1_) as GameObject;
                // The label shows the list name without its prefix; a list named
                // ForSoundTest_Voice_A shows A. A name shorter than the prefix makes Substring
                // throw.
                string name = t.name.Substring("ForSoundTest_Voice_".Length);
                setup(scrollPanel1_.gameObject, b, x, y, name, "onVoiceCharacter");
            }

            NGUITools.UpdateWidgetCollider(scrollPanel1_.gameObject);
            scroll1_.ResetPosition();
        }

        /// <summary>
        /// Full prefixed list name of the character chosen last. onVoice resolves clips against it,
        /// and voice clip buttons are only created after it is set.
        /// </summary>
        private string selectedVoiceCharacter_ = string.Empty;

        public void onVoiceCharacter(GameObject button)
        {
            string name = "ForSoundTest_Voice_" + button.transform.GetChild(0).GetComponent<UILabel>().text;

            // List.Find returns null when no list has that name, and reading voiceList.clips then
            // throws.
            var voiceList = voiceList_.Find(o => o.name == name);

            selectedVoiceCharacter_ = name;
            
            // Shifts the root 320 to the left and shows both scrolls, so the character list stays
            // visible beside the clip list.
            Utility.setTransformX(root_, -320);
            scroll1_.gameObject.SetActive(true);
            scroll2_.gameObject.SetActive(true);

            var data = voiceList.clips;

            // Same detach-and-destroy rebuild as the first panel, on the second panel with
            // button2_ as the template.
            button2_.transform.parent = null;
            while (scrollPanel2_.cachedTransform.childCount > 0)
            {
                var t = scrollPanel2_.cachedTransform.GetChild(0);
                t.parent = null;
                Destroy(t.gameObject);
            }
            button2_.transform.parent = scrollPanel2_.cachedTransform;
            button2_.transform.localPosition = Vector3.zero;
            button2_.transform.localScale = Vector3.one;

            for(var i=0; i<data.Count; ++i)
            {
                var t = data[i];
                var x = 0;
                var y = -(80 * i + 120);
                var b = Instantiate(button2_) as GameObject;
                setup(scrollPanel2_.gameObject, b, x, y, t.name, "onVoice");
            }

            NGUITools.UpdateWidgetCollider(scrollPanel2_.gameObject);
            scroll2_.ResetPosition();
        }

        public void onVoice(GameObject button)
        {
            var name = button.transform.GetChild(0).GetComponent<UILabel>().text;
            // The character is looked up again by the stored name rather than from the button.
            var parent = voiceList_.Find(o => o.name == selectedVoiceCharacter_);
            var child = parent.find(name);
            var clip = AudioClipData.createFromMemory(name, child.bytes);
            sound_.play(clip);
        }

        public void onBackList1()
        {
            Utility.setTransformX(root_, 0);
            scroll1_.gameObject.SetActive(false);
            scroll2_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides only the clip list and moves the root back to 0; the character list in scroll1_
        /// stays shown.
        /// </summary>
        public void onBackList2()
        {
            Utility.setTransformX(root_, 0);
            scroll2_.gameObject.SetActive(false);
        }
    }
}
