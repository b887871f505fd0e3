/*
 * Debug screen for choosing a scenario position and playing it. Buttons step a main/sub flag,
 * chapter, story and part with wraparound, and updateDebugView redraws four labels after every
 * change. The Go button packs the four values, plus this scene's own moniker as the next scene,
 * into Parcels, delivers them to the adventure scene and switches to it. init resets the selection
 * to main scenario, chapter 1, story 1, part 0.
 */
using System;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.scene.main;

namespace game.scene.adventure
{
	public class AdventureDebugScene : SceneBase<AdventureDebugScene>
    {
        public static readonly SceneName moniker = (SceneName)"adventureDebug";

        // チュートリアルを含めるとしておく
        private const int kTutorialNum = 2;

		/// <summary>
		/// Test entries come after the tutorial entries at the end of the main-scenario part range.
		/// </summary>
		private const int kTestNum = 2;

		[SerializeField]
		private GameObject mainsubLabelObj_;
		[SerializeField]
		private GameObject chapterLabelObj_;
		[SerializeField]
		private GameObject storyLabelObj_;
		[SerializeField]
		private GameObject partLabelObj_;

        /// <summary>
        /// The ranges below depend on this flag, but switching it does not clamp the counters. An
        /// out-of-range value stays until the next add or subtract press wraps it.
        /// </summary>
        private bool isSubScenario_;
        private int chapter_;
        private int story_;
        private int part_;

        protected override bool isRequireResident
        {
            get { return false; }
        }

        public void onChangeMainSubButtonPressed()
        {
            isSubScenario_ = !isSubScenario_;
            updateDebugView();
        }

        public void onChapterAddButtonPressed()
        {
            // Main has chapters 1..8 and sub has 1..12; past the top wraps to 1, so main chapter 8
            // plus one gives 1.
            int maxChapter = isSubScenario_ ? 12 : 8;

            if (chapter_ < maxChapter)
            {
                chapter_++;
            }
            else
            {
                chapter_ = 1;
            }
            
            updateDebugView();
        }

        public void onChapterSubButtonPressed()
        {
            int maxChapter = isSubScenario_ ? 12 : 8;

            if (chapter_ > 1)
            {
                chapter_--;
            }
            else
            {
                // Going below 1 wraps to the current maximum.
                chapter_ = maxChapter;
            }

            updateDebugView();
        }

        public void onStoryAddButtonPressed()
        {
            // Main stories run 1..6 and sub stories 1..5.
            int maxStory = isSubScenario_ ? 5 : 6;

            if (story_ < maxStory)
            {
                story_++;
            }
            else
            {
                story_ = 1;
            }

            updateDebugView();
        }

        public void onStorySubButtonPressed()
        {
            int maxStory = isSubScenario_ ? 5 : 6;

            if (story_ > 1)
            {
                story_--;
            }
            else
            {
                story_ = maxStory;
            }

            updateDebugView();
        }

        public void onPartAddButtonPressed()
        {
            // Main parts run 0..29: 26 lettered parts, then 2 tutorials and 2 tests, so 26 + 2 + 2
            // - 1 = 29. Sub parts run 0..1.
            int maxPart = isSubScenario_ ? 1 : 26 + kTutorialNum + kTestNum - 1;
            if (part_ < maxPart)
            {
                part_++;
            }
            else
            {
                // Parts start at 0, unlike chapters and stories.
                part_ = 0;
            }

            updateDebugView();
        }

        public void onPartSubButtonPressed()
        {
            int maxPart = isSubScenario_ ? 1 : 26 + kTutorialNum + kTestNum - 1;

            if (part_ > 0)
            {
                part_--;
            }
            else
            {
                part_ = maxPart;
            }

            updateDebugView();
        }

        public void onGoScriptButtonPressed()
        {
            Parcels p = new Parcels();
            p.add(Parcel.create<bool>("isSubScenario", isSubScenario_));
            p.add(Parcel.create<int>("chapter", chapter_));
            p.add(Parcel.create<int>("story", story_));
            p.add(Parcel.create<int>("part", part_));
            // The adventure scene receives this scene as the one to return to.
            p.add(Parcel.create<SceneName>("nextScene", AdventureDebugScene.moniker));

            delivery(AdventureScene.moniker, p);
            changeScene(AdventureScene.moniker, false);
        }

        public void onMainMenuButtonPressed()
        {
            changeScene(game.scene.mainmenu.MainScene2.moniker, false);
        }

        protected override void onStart(Parcels parcels)
        {
            init();
        }

        protected override void onUpdate()
        {
        }

		protected override void onLeave()
		{
		}

        public void init()
        {
            UiResidentScene.hide(false);
            // 入ってきた時のボタン見た目数字の反映
            GameObject leftTop = ngui.transform.FindChild("LeftTop").gameObject;

            // set initial
            isSubScenario_ = false;
            // The starting values sit at the bottom of every range, so the first add press moves
            // to chapter 2, story 2 or part B.
            chapter_ = 1;
            story_ = 1;
            part_ = 0;

            updateDebugView();
        }

        private void updateDebugView()
        {
            UILabel mainsubLabel = mainsubLabelObj_.GetComponent<UILabel>();
            UILabel chapterLabel = chapterLabelObj_.GetComponent<UILabel>();
            UILabel storyLabel = storyLabelObj_.GetComponent<UILabel>();
            UILabel partLabel = partLabelObj_.GetComponent<UILabel>();

            // The part index picks the label form: in main, 0..25 give letters, 26 and 27 give
            // Tuto1 and Tuto2, and 28 and 29 give Test1 and Test2.
            if (!isSubScenario_)
            {
                if (part_ < 26)
                {
                    mainsubLabel.text = "メインシナリオ";
                    string chapter = "第" + chapter_ + "章";
                    chapterLabel.text = chapter;
                    string story = "第" + story_ + "話";
                    storyLabel.text = story;
                    // 65 is the character code of 'A', so part 0 shows "Aパート" and part 25 shows
                    // "Zパート".
                    string part = Convert.ToChar(part_ + 65) + "パート";
                    partLabel.text = part;
                }
                else if (part_ == 26 || part_ == 27)
                {
                    // Only the part label changes here; the main, chapter and story labels keep
                    // their previous text. For example, part 27 gives "Tuto" + (27 - 26 + 1) =
                    // "Tuto2".
                    partLabel.text = "Tuto" + (part_ - 26 + 1);
                }
                else
                {
                    partLabel.text = "Test" + (part_ - 28 + 1);
                }
            }
            else
            {
                mainsubLabel.text = "サブシナリオ";
                string chapter = chapter_ + "番";
                chapterLabel.text = chapter;
                string story = "第" + story_ + "話";
                storyLabel.text = story;
                // Sub scenario parts 0 and 1 show as A and B.
                string part = Convert.ToChar(part_ + 65) + "パート";
                partLabel.text = part;
            }
        }
    }
}
