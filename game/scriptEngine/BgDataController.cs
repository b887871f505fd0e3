/*
 * Displays and shakes the adventure background, which is held in two sprite objects, "background"
 * and "background2", under the given parent. init finds both and stores the sprite factory,
 * initDefine supplies the name-to-id table, and update shows the named background or hides both
 * for "Clear". Sprites are cut by rectangles from a 1024 texture and registered with
 * SpriteDestroyer under the adventure scene's name. updateCoroutine shakes both objects through
 * the passed MonoBehaviour and then calls onDone; reset hides both and clears the pause flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using game.common;
using game.data;
using game.scene.adventure;

namespace game.scriptEngine
{
	public class BgDataController : ControllerBase {
		public															const string kTag = "Bg";

		private Dictionary<string, DefineBgData.Param> defineBg_ = null;

		private GameObject bgParent_;
		private GameObject bgParent2_;

		/// <summary>
		/// Called with a texture size, a resource path and a region, and returns the cut sprite.
		/// </summary>
		private Func<int, string, Rect, Sprite> createSpriteFunc_;
		
	    // Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}

		public void init(GameObject parent, Func<int, string, Rect, Sprite> createSpriteFunc) {
			bgParent_ = parent.transform.FindChild("background").gameObject;
			bgParent2_ = parent.transform.FindChild("background2").gameObject;
		    createSpriteFunc_ = createSpriteFunc;

			tag_ = kTag;

            reset();
		}

		public void initDefine(Dictionary<string, DefineBgData.Param> define){
			defineBg_ = define;
		}



		public void update(BgData data){
			// An empty name leaves the background untouched.
			if ( data.BgName_ != string.Empty){
				updateBgView( data );
			}
		}

        /// <summary>
        /// Sets one shader on both halves so they render alike.
        /// </summary>
        public void updateBgSpriteShader(Shader shader)
        {
            UI2DSprite sprite1 = bgParent_.GetComponent<UI2DSprite>();
            sprite1.shader = shader;

            UI2DSprite sprite2 = bgParent2_.GetComponent<UI2DSprite>();
            sprite2.shader = shader;
        }
		public IEnumerator updateCoroutine(BgData data, MonoBehaviour mono, Action onDone){
			if ( data.BgMove_ != BgData.BgMoveCategory._NONE_){
				yield return mono.StartCoroutine( updateBgMove( data ) );
			}
			if ( onDone != null){
				onDone();
			}
		}

		
		
		override public void reset(){
			bgParent_.SetActive( false );
			bgParent2_.SetActive( false );
			IsCoroutineStop_ = false;
		}

		private void updateBgView(BgData data){
			// "Clear" hides both objects and skips the lookup.
			if ( data.BgName_ == "Clear") {
				bgParent_.SetActive( false );
				bgParent2_.SetActive( false );
			} else {
				// Both objects are activated before the lookup, so an unknown name or a missing
				// master entry leaves whatever sprites they held visible.
				bgParent_.SetActive( true );
				bgParent2_.SetActive( true );

				Debug.Log("name = " + data.BgName_);

				if ( defineBg_.ContainsKey(data.BgName_)){
					int bgId = defineBg_[data.BgName_].id_;
					
					UI2DSprite bgSprite = bgParent_.GetComponent<UI2DSprite>();
					UI2DSprite bgSprite2 = bgParent2_.GetComponent<UI2DSprite>();
					var QuestBgDic = MasterParam.instance().GetMasterBackgroundData();
					if ( QuestBgDic.ContainsKey ( bgId ) ){
						// The id is zero-padded to four digits, so id 12 loads
						// "textures/battle_bg/battle_bg_0012".
						string texName = "battle_bg_" + string.Format("{0:0000}", bgId);
						string bgFile = "textures/battle_bg" + "/" + texName;
                        // For systemId 3 a single 640x960 region goes on the first object only;
                        // the second object stays active with its previous sprite.
                        if (QuestBgDic[bgId].systemId == 3)
                        {
                            Rect rect1 = new Rect(1, 63, 640, 960);
                            Sprite sprite = createSpriteFunc_(1024, bgFile, rect1);
                            bgSprite.sprite2D = sprite;
                            string moniker = AdventureScene.moniker.name;
                            ISingleton<common.scene.SpriteDestroyer>.instance().register(moniker, sprite);
                        }
                        else
                        {
                            // Other backgrounds are cut into two regions of the same 1024 texture:
                            // 320x960 at (2, 62) for the first object and 320x480 at (325, 542)
                            // for the second.
                            Rect rect = new Rect(  2, 62, 320, 960);
							Sprite sprite = createSpriteFunc_( 1024, bgFile, rect );
							bgSprite.sprite2D = sprite;

							Rect rect2 = new Rect( 325, 542, 320, 480);
							Sprite sprite2 = createSpriteFunc_( 1024, bgFile, rect2 );
							bgSprite2.sprite2D = sprite2;

							string moniker = AdventureScene.moniker.name;
                            ISingleton<game.common.scene.SpriteDestroyer>.instance().register(moniker, sprite);
                            ISingleton<game.common.scene.SpriteDestroyer>.instance().register(moniker, sprite2);

						}
					}
				}
			}
		}
		
		private IEnumerator updateBgMove(BgData data){
			int count = data.MoveCount_;
			int length = data.MoveLength_;
			float time = data.MoveTime_;
			
			Vector3 pos = bgParent_.transform.localPosition;
			
			while ( count > 0 ){
				// While paused, no cycle starts and count does not drop, so the shake resumes
				// after the pause.
				if (IsCoroutineStop_){
					yield return new WaitForEndOfFrame();	
				}else{
					float nowTime = time;
					Vector3 move = pos;
					while ( nowTime > 0f ){
						float rad = 0f; 
						switch ( data.BgMove_ ){
							case BgData.BgMoveCategory.X:
							{
								// One sine period per cycle: with time 2 s and length 8, the first
								// object is offset by +8 at 0.5 s and by -8 at 1.5 s.
								rad = (( time - nowTime )/time) * 360f * Mathf.Deg2Rad;
								move.x = pos.x + Mathf.Sin(rad) * length;
								break;
							}
							case BgData.BgMoveCategory.Y:{
								rad = (( time - nowTime )/time) * 360f * Mathf.Deg2Rad;
								move.y = pos.y + Mathf.Sin(rad) * length;
								break;
							}
							case BgData.BgMoveCategory.Mix:{
								// Mix picks new random integer offsets each frame, from -length up
								// to length - 1.
								int randx = UnityEngine.Random.Range( 0, length*2 ) - length;
								int randy = UnityEngine.Random.Range( 0, length*2 ) - length;	
								move.x = pos.x + randx;
								move.y = pos.y + randy;
								break;
							}
						}
						
						bgParent_.transform.localPosition = move;
						// The second object is placed at half of the first object's whole
						// position, offset included; a move of (8, 100) puts it at (4, 50).
						bgParent2_.transform.localPosition = move * 0.5f;
						
						nowTime -= Time.deltaTime;
						yield return new WaitForEndOfFrame();
						}
						
					count--;
					// After each cycle both objects are set to the first object's start position.
					bgParent_.transform.localPosition = pos;
					bgParent2_.transform.localPosition = pos;
				}
			}
		}
	}

}
