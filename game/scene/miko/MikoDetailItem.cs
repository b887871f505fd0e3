/*
 * Fills one character's detail panel: labels from a ShrineData record, affection level and
 * experience from a Level, an experience gauge, and a portrait sprite. setup does all the work. It
 * stores the caller's sprite factory first so that setupMikoImage, called near its end, can build
 * the portrait.
 */
using UnityEngine;
using System;
using game.common;
using game.data;

namespace game.scene.miko
{
    public class MikoDetailItem : MonoBehaviour
    {
        //! インスタンスに付与される情報
        //　子要素を設定
        [SerializeField]private GameObject CVParent_;
        [SerializeField]private GameObject mikoNameParent_;
        [SerializeField]private GameObject birthdayParent_;
        [SerializeField]private GameObject heightParent_;
        [SerializeField]private GameObject country1Parent_;
        [SerializeField]private GameObject country2Parent_;
        [SerializeField]private GameObject favoriteParent_;
        [SerializeField]private GameObject dislikeParent_;
        [SerializeField]private GameObject mikoLoveLevelParent_;
        [SerializeField]private GameObject mikoLoveNowParent_;
        [SerializeField]private GameObject mikoLoveMaxParent_;
        [SerializeField]private GameObject mikoImageParent_;
        [SerializeField]private GameObject gaugeSpriteParent_;

        //! バネル内で保持しているデータ
        private game.data.ShrineData shrineData_;

        private Gauge expGauge_;

        /// <summary>
        /// Caller-supplied factory taking an int, a sprite name and a source rect; it decides how
        /// the sprite is made.
        /// </summary>
        private Func<int, string, Rect, Sprite> createSpriteFunc_;

        //! パブリックメソッド
        public void setup( data.ShrineData data, Level level, Func<int, string, Rect, Sprite> createSpriteFunc )
        {
            this.shrineData_ = data;
            this.createSpriteFunc_ = createSpriteFunc;

            UILabel label = this.CVParent_.GetComponent<UILabel>();
            label.text = "CV:"+this.shrineData_.cv;

            label = this.mikoNameParent_.GetComponent<UILabel>();
            label.text = this.shrineData_.mikoName;

            label = this.birthdayParent_.GetComponent<UILabel>();
            label.text = this.shrineData_.birthday;

            label = this.heightParent_.GetComponent<UILabel>();
            label.text = this.shrineData_.height;

            label = this.country1Parent_.GetComponent<UILabel>();
            label.text = this.shrineData_.countryA;

            label = this.country2Parent_.GetComponent<UILabel>();
            label.text = this.shrineData_.countryB;

            label = this.favoriteParent_.GetComponent<UILabel>();
            label.text = this.shrineData_.favorite;

            label = this.dislikeParent_.GetComponent<UILabel>();
            label.text = this.shrineData_.dislike;

            label = this.mikoLoveLevelParent_.GetComponent<UILabel>();
            label.text = level.level.ToString();

            // next and afterNext are the totals at which the current and following level start.
            // nowExp is therefore progress within the level and maxExp its span; for example,
            // thresholds 100 and 250 with 160 total give 60 of 150.
            long next = level.calculateLevelToExperience( level.level );
            long afterNext = level.calculateLevelToExperience( level.level + 1 );
            long nowExp = level.totalExperience - next;
            long maxExp = afterNext - next;
            // From level 50 on, progress is pinned to maxExp so the labels and gauge read full.
            if( level.level >= 50 ) {
                nowExp = maxExp;
            }

            label = this.mikoLoveNowParent_.GetComponent<UILabel>();
            label.text = nowExp.ToString();

            label = this.mikoLoveMaxParent_.GetComponent<UILabel>();
            label.text = maxExp.ToString();

            this.setupMikoImage( data );

            UI2DSprite expGause = this.gaugeSpriteParent_.GetComponent<UI2DSprite>();
            // Zero progress yields 0 without dividing; 60 of 150 gives 0.4.
            float percent = nowExp == 0 ? 0 : (float)nowExp / (float)maxExp;
            // A new Gauge is built on every setup call and set without animation.
            this.expGauge_ = new game.common.Gauge( expGause, expGause.width, 40, 40, false, false );
            this.expGauge_.setRateInstantly( percent );

            game.common.ngui.UI2DSpriteModifier modifier = this.gaugeSpriteParent_.GetComponent<game.common.ngui.UI2DSpriteModifier>();
            Rect gageUV = modifier.uv;
            // The texture UV width is scaled by the same fraction of 378, so a rate of 0.4 shows
            // 151.2 of it.
            gageUV.width = 378.0f * percent;
            modifier.uv = gageUV;
        }

        private void setupMikoImage( data.ShrineData data )
        {
            int realNo = data.realId;
            // realId is padded to four digits, so 181 gives "doll_0181_real".
            string path = "doll_"+string.Format( "{0:0000}", realNo ) + "_real";

            UI2DSprite image = this.mikoImageParent_.GetComponent<UI2DSprite>();
            // Requires createSpriteFunc_, which setup assigns before calling this.
            Sprite sprite = this.createSpriteFunc_(1024, path, new Rect( 339, 213, 684, 779 ) );
            image.sprite2D = sprite;
        }
    }
}
