/*
 * Builds the main menu's background scene. On start it resets its local position and puts a
 * background sprite on a fixed child, cut from a texture picked by the cached menu progress, and
 * on leave it destroys that texture. setupLeaderImage is a separate public entry that shows the
 * first party doll's image from a texture kept in TextureHolder. The background texture belongs to
 * this scene, but the leader texture stays in the shared holder and is not destroyed here.
 */
using UnityEngine;

namespace game.scene.mainmenu
{
    public class MainSceneBg : game.common.SceneBase<MainSceneBg>
    {
        public static readonly game.common.SceneName moniker = "ui_main_bg";
        
        [SerializeField]
        private Transform background_;
        public Transform background { get { return background_; } }
        
        [SerializeField]
        private GameObject leaderImageObj_;
        [SerializeField]
        private UI2DSprite unit_;
        public UI2DSprite unit { get { return unit_; } }
        
        /// <summary>
        /// Created in setupBg on every start and destroyed in onLeave.
        /// </summary>
        private Texture2D textureBg_;
        
        
        protected override bool isRequireResident { get { return false; } }
        
        
        protected override void onStart(game.common.delivery.Parcels parcels)
        {
            Transform trans = transform;
            trans.localPosition = Vector3.zero;

            setupBg();
        }

        protected override void onUpdate()
        {
        }

        protected override void onLeave()
        {
            Destroy(textureBg_);
        }

        public void setupLeaderImage()
        {
            // Slot 0 of the player's party is used as the leader.
            game.character.Kajitama leaderDoll = game.data.PlayerParam.instance().takeKajitama(0);
				
            UI2DSprite image = leaderImageObj_.GetComponent<UI2DSprite>();
            // A doll id of 12 gives "doll_0012_real"; ids above 9999 print with more digits.
            string imageName = "doll_" + string.Format("{0:0000}", leaderDoll.data.id_) + "_real";
				
            Texture2D texture;
            // The texture is cached under a "menuReal" key that includes the image name, and is
            // reused on later calls for the same leader.
            string cacheKey = "menuReal_" + imageName;
            if (game.common.TextureHolder.instance().isContain(cacheKey) == false) {
                texture = createSceneTexture2d(1024, imageName, "menuReal");
                game.common.TextureHolder.instance().add(cacheKey, texture);
            } else {
                texture = game.common.TextureHolder.instance().find(cacheKey);
            }

            // Cuts an 826x731 region at (110, 292) out of the 1024-sized texture, with a
            // bottom-left pivot and 100 pixels per unit.
            Rect rect = new Rect(110, 292, 826, 731);
            Sprite sprite = Sprite.Create(texture, rect, Vector2.zero, 100);

            image.sprite2D = sprite;
            image.enabled = true;
        }

        private void setupBg()
        {
            // Falls back to chapter 7 when no progress is cached; otherwise the "b" entry must
            // hold a boxed int, or the cast throws.
            int chapter = 7;
            var progress = game.common.ISingleton<game.save.MainMenuProgressCache>.instance().progress;
            if (progress != null) {
                chapter = (int)progress["b"];
            }
            // Chapter 7 gives "battle_bg_0007".
            string textureName = "battle_bg_" + string.Format("{0:0000}", chapter);
            textureBg_ = createSceneTexture2d(1024, textureName, "bg");

            // Takes a 320x960 strip at (647, 62) from the background texture.
            Rect rect = new Rect(647, 62, 320, 960);
            // The child is looked up by one fixed name whatever the chapter, so the prefab must
            // keep a child with exactly this name.
            UI2DSprite bg = background_.FindChild("battle_bg_0001_a_bg").GetComponent<UI2DSprite>();
            bg.sprite2D = Sprite.Create(textureBg_, rect, Vector2.zero, 100);
        }
    }
}
