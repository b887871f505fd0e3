/*
 * Remembers, per scene, whether its tutorial is still new, under keys "s." plus the scene name in
 * the record for "mt". A missing key reads as true, and updateNewTutorial stores false.
 */
using game.save;

namespace game.save
{
    /// <summary>
    /// チュートリアルのセーブをするやつ
    /// </summary>
    public sealed class TutorialSaveData : Data<TutorialSaveData>
    {
        private const string kFileName = "mt";

        public TutorialSaveData() : base(kFileName) { }

        private static string getTag(game.common.SceneName tag)
        {
            // For example "adventureDebug" maps to "s.adventureDebug".
            return "s." + tag.name;
        }

        public bool getNewTutorial(game.common.SceneName tag)
        {
            object obj = base.get(getTag(tag));
            if (obj == null)
            {
                UnityEngine.Debug.Log("null");
                return true;
            }
            return (bool)obj; ;
        }

        public void updateNewTutorial(game.common.SceneName tag)
        {
            set(getTag(tag), false);
        }
    }
}
