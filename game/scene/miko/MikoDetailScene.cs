/*
 * Shows the profile of one character chosen in the list scene and lets the player page through
 * every entry of the master shrine table or make the shown one the partner. onStart reads the
 * selected id, the partner id and the affection Level dictionary from the delivered parcels. It
 * then fills the panel and builds one page mark per shrine entry. The left and right buttons wrap
 * selectMikoID_ over 1 to Count and refresh marks and panel. Leaving, by the back button or after
 * a successful partner request, delivers a partner id and the affection dictionary back to the
 * list scene.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game.scene.miko
{
	//========================================================================
	//! クラス
	//========================================================================
	public class MikoDetailScene : game.common.SceneBase<MikoDetailScene>
	{
		//! static定数

        //! 定数
		public static readonly game.common.SceneName moniker = (game.common.SceneName)"mikoDetailScene";

		//! 内部データ
        [SerializeField] private List<GameObject> mikoDetailParamParent_;

        /// <summary>
        /// Hidden whenever no portrait texture is mapped for the current id.
        /// </summary>
        [SerializeField] private GameObject mikoSpriteParent_;

        [SerializeField] private GameObject mikoLoveGaugeParent_;

        /// <summary>
        /// Instantiated once per shrine entry by initArrayMark; each copy needs children named
        /// mark_on and mark_off.
        /// </summary>
        [SerializeField] private GameObject markPointPrefab_;
        [SerializeField] private GameObject markPointParent_;
        /// <summary>
        /// Marks in creation order. setupArrayMark maps the selected id to an index by its position
        /// among the shrine table's keys.
        /// </summary>
        private List<GameObject> markPointList_;

        protected override bool isRequireResident { get { return true; } }

        protected override string bgm { get { return "shrine"; } }

        //! プロトコル

        //! 巫女詳細プロトコル開始
        private void mikoDetailScene_Protocol_Start()
        {
            // initArrayMark must run before setupArrayMark because it creates markPointList_.
            this.setupMikoDetail();

            this.initArrayMark();
            this.setupArrayMark();
        }

        private void setupMikoDetail()
        {
            // The shrine table is indexed by selectMikoID_, so the id must be one of its keys.
            game.data.ShrineData data = game.data.MasterParam.instance().GetMasterShrineData().shrine[this.selectMikoID_];

            // Only slot 1 comes from the shrine record and slots 8 to 10 from the Level; the other
            // slots get fixed strings.
            this.mikoDetailParamParent_[0].GetComponent<UILabel>().text = "CV: 山田　太郎";
            this.mikoDetailParamParent_[1].GetComponent<UILabel>().text = data.mikoName;
            this.mikoDetailParamParent_[2].GetComponent<UILabel>().text = "7月2日";
            this.mikoDetailParamParent_[3].GetComponent<UILabel>().text = "16";
            this.mikoDetailParamParent_[4].GetComponent<UILabel>().text = "158cm";
            this.mikoDetailParamParent_[5].GetComponent<UILabel>().text = "和の国";
            this.mikoDetailParamParent_[6].GetComponent<UILabel>().text = "小型のもの";
            this.mikoDetailParamParent_[7].GetComponent<UILabel>().text = "男性（苦手）";

            // mikoLoveList_ needs an entry for every id the player can page to, because it is read
            // with the indexer.
            game.common.Level level = this.mikoLoveList_[this.selectMikoID_];
            this.mikoDetailParamParent_[8].GetComponent<UILabel>().text = level.level + "";

            // Same split as in MikoDetailItem: thresholds 100 and 250 with 160 total show 60 and
            // 150. Here there is no cap at level 50.
            long next = level.calculateLevelToExperience( level.level );
            long nowExp = this.mikoLoveList_[this.selectMikoID_].totalExperience - next;
            long afterNext = level.calculateLevelToExperience( level.level + 1 );
            long maxExp = afterNext - next;

            this.mikoDetailParamParent_[9].GetComponent<UILabel>().text = nowExp + "";
            this.mikoDetailParamParent_[10].GetComponent<UILabel>().text = maxExp + "";

            // The gauge is created on first use and reused while paging.
            if( this.expGauge_ == null ) {
                UI2DSprite speedSprite = this.mikoLoveGaugeParent_.GetComponent<UI2DSprite>();
                this.expGauge_ = new game.common.Gauge( speedSprite, speedSprite.width, 40, 40, false, false );
            }

            float percent = nowExp == 0 ? 0 : (float)nowExp / (float)maxExp;
            this.expGauge_.setRateInstantly( percent );

            string norTexture = string.Empty;
            string portraitTexture = string.Empty;
            // Only shrine id 3 maps to a texture and sprite name; any other id leaves norTexture
            // empty, and the portrait is hidden.
            switch( data.id )
            {
            case 3:
                norTexture = "textures/chara/doll_real/doll_0181_real_m";
                portraitTexture = "doll_0181_miko_detail";
                break;
            }

            if( norTexture != string.Empty )
            {
                this.mikoSpriteParent_.SetActive( true );
                UI2DSprite sprite = this.mikoSpriteParent_.GetComponent<UI2DSprite>();
                sprite.sprite2D = CommonSceneFunc.loadSprite( norTexture, portraitTexture );
            }
            else
            {
                this.mikoSpriteParent_.SetActive( false );
            }
        }

        /// <summary>
        /// 現在選択中の巫女No
        /// </summary>
        private int selectMikoID_;
        /// <summary>
        /// Received from the list scene and passed back unchanged by the back button.
        /// </summary>
        private int partnerMikoID_;
        /// <summary>
        /// Affection Level per shrine id, received from the list scene and handed back to it.
        /// </summary>
        private Dictionary<int, game.common.Level> mikoLoveList_;

        private game.common.Gauge expGauge_;

        public void onChangeRightButtonPressed()
        {
            this.selectMikoID_++;
            // Ids are treated as running from 1 to Count; with Count 5, pressing right on 5
            // selects 1.
            if( this.selectMikoID_ > game.data.MasterParam.instance().GetMasterShrineData().shrine.Count ) {
                this.selectMikoID_ = 1;
            }
            this.setupArrayMark();
            this.setupMikoDetail();
        }

        public void onChangeLeftButtonPressed()
        {
            this.selectMikoID_--;
            // Pressing left on 1 wraps to Count.
            if( this.selectMikoID_ <= 0 ) {
                this.selectMikoID_ = game.data.MasterParam.instance().GetMasterShrineData().shrine.Count;
            }
            this.setupArrayMark();
            this.setupMikoDetail();
        }

        public void onBackButtonPressed()
        {
            game.common.delivery.Parcels parcels = new game.common.delivery.Parcels();
            // The list scene gets back the partner and the affection dictionary; the browsed id is
            // not returned.
            parcels.add( game.common.delivery.Parcel.create<int>( "partnerMikoID", this.partnerMikoID_ ) );
            parcels.add( game.common.delivery.Parcel.create<Dictionary<int,game.common.Level>>( "mikoLoveList", this.mikoLoveList_ ) );
            this.delivery( game.scene.miko.MikoListScene.moniker, parcels );
            this.changeScene( game.scene.miko.MikoListScene.moniker, false );
        }

		//========================================================================
		//! プロトコル
		//========================================================================
		//! プロトコル開始
		protected override void onStart( game.common.delivery.Parcels parcels )
		{
            // Each parcel has a default when absent: id 1, partner 1, and an empty dictionary.
            this.selectMikoID_ = parcels.get( "selectMikoID" ).obtain<int>( 1 );
            this.partnerMikoID_ = parcels.get( "partnerMikoID" ).obtain<int>( 1 );
            this.mikoLoveList_ = parcels.get( "mikoLoveList" ).obtain<Dictionary<int,game.common.Level>>( new Dictionary<int, game.common.Level>() );

            this.mikoDetailScene_Protocol_Start();
		}

        #region Event

        //! パートナー巫女登録
        public void onPartnerButtonPressed()
        {
            // The id is copied so the callback delivers the one that was requested, even if the
            // selection changes before the reply.
            int mikoID = this.selectMikoID_;
            // The list scene opens only on success. The failure handler in connectSetPartner is
            // empty, so on failure this scene stays as it is.
            this.connectSetPartner( mikoID, () => {
                game.common.delivery.Parcels parcels = new game.common.delivery.Parcels();
                parcels.add( game.common.delivery.Parcel.create<int>( "partnerMikoID", mikoID ) );
                parcels.add( game.common.delivery.Parcel.create<Dictionary<int,game.common.Level>>( "mikoLoveList", this.mikoLoveList_ ) );
                this.delivery( game.scene.miko.MikoListScene.moniker, parcels );
                this.changeScene( game.scene.miko.MikoListScene.moniker, false );
            } );
        }

        protected override void onUpdate()
		{
		}

		//! extension 終了
        protected override void onLeave()
		{
		}
        #endregion
        #region attach

        private void initArrayMark()
        {
            int shrineCount = game.data.MasterParam.instance().GetMasterShrineData().shrine.Count;
            this.markPointList_ = new List<GameObject>();
            for( int idx = 0 ; idx < shrineCount ; ++ idx )
            {
                // Each mark is parented to markPointParent_ and takes its layer. Local scale is
                // reset because assigning transform.parent keeps world scale.
                GameObject obj = UnityEngine.Object.Instantiate( this.markPointPrefab_, Vector3.zero, Quaternion.identity ) as GameObject;
                obj.layer = this.markPointParent_.layer;
                obj.transform.parent = this.markPointParent_.transform;

                Vector3 pos = Vector3.zero;
                // Marks sit 24 units apart, centred on the parent; for 5 entries x is -48, -24, 0,
                // 24, 48.
                pos.x += idx * 24 - (((shrineCount-1)) * 12);
                obj.transform.localPosition = pos;
                obj.transform.localScale = Vector3.one;

                this.markPointList_.Add( obj );

                // off
                GameObject markOn = obj.transform.FindChild( "mark_on" ).gameObject;
                // Every mark starts unselected, and both of its sprites get depth 6.
                markOn.SetActive( false );
                UI2DSprite spriteOn = markOn.GetComponent<UI2DSprite>();
                spriteOn.depth = 6;

                // on
                GameObject markOff = obj.transform.FindChild( "mark_off" ).gameObject;
                markOff.SetActive( true );
                UI2DSprite spriteOff = markOff.GetComponent<UI2DSprite>();
                spriteOff.depth = 6;
            }
        }

        private void setupArrayMark()
        {
            int nowIdx = 0;
            // nowIdx ends as the position of selectMikoID_ in key enumeration order. If the id is
            // not a key, it ends at Count, past the last mark, so the id must be a key.
            foreach( int key in game.data.MasterParam.instance().GetMasterShrineData().shrine.Keys ) {
                if( this.selectMikoID_ == key ) { break; }

                nowIdx++;
            }

            GameObject markOn = null;
            GameObject markOff = null;

            // All marks are reset to off before the selected one is switched on, leaving exactly
            // one shown as selected.
            foreach( GameObject obj in this.markPointList_ )
            {
                // off
                markOn = obj.transform.FindChild( "mark_on" ).gameObject;
                markOn.SetActive( false );

                // off
                markOff = obj.transform.FindChild( "mark_off" ).gameObject;
                markOff.SetActive( true );
            }

            // 選択
            markOn = this.markPointList_[nowIdx].transform.FindChild( "mark_on" ).gameObject;
            markOn.SetActive( true );
            markOff = this.markPointList_[nowIdx].transform.FindChild( "mark_off" ).gameObject;
            markOff.SetActive( false );
        }
        #endregion

        #region Net
        //! パートナー巫女情報を取得
        private void connectSetPartner( int mikoID, System.Action onFinish )
        {
            //----------------------------------------------
            // WebAPI
            //----------------------------------------------
            game.net.WebAPI webAPI = new game.net.WebAPI();

            // A fresh WebAPI per request; setPartner queues the Shrine call, and connect sends it
            // to Constant.Net.kAPIURL.
            game.net.api.Shrine api = new game.net.api.Shrine( webAPI );

            api.setPartner( mikoID );

            webAPI.connect( Constant.Net.kAPIURL, null,
            // success
            ( int code, System.Collections.Generic.Dictionary<string,System.Object> result, byte[] raw ) =>
            {
                // サーバーから
                if( onFinish != null ) {
                    // onFinish runs only on success and only when non-null; the failure lambda
                    // below does nothing.
                    onFinish();
                }
            },
            // failure
            ( int code, string error, System.Collections.Generic.Dictionary<string,System.Object> result ) =>
            {
            } );
        }
        #endregion
    }
}
