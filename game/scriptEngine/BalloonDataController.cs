/*
 * Shows and shakes the speech-balloon sprite inside the "message" child of the given parent.
 * Before each update or coroutine, setupBalloonMenber looks up the balloon under "message0", and
 * reset drops that reference. update sets the balloon's visibility and texture by category.
 * updateCoroutine runs the shake given by the data through the passed MonoBehaviour and then calls
 * onDone, and the shared IsCoroutineStop_ flag is checked before each shake cycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using game.common;
namespace game.scriptEngine
{
	public class BalloonDataController : ControllerBase {
		public															const string kTag = "Balloon";

        GameObject parent_;
		private UI2DSprite balloonSprite_;

		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}
		
		public void init(GameObject parent){
            // Only the "message" child is kept here; the balloon sprite itself is looked up on
            // each call.
            parent_ = parent.transform.FindChild( "message" ).gameObject;

			tag_ = kTag;
			
			reset();
		}

  		public void update(BalloonData data){
   		    // If "message0" is missing, the previous sprite reference stays in use, which is null
   		    // after reset.
   		    this.setupBalloonMenber( );

			// _NONE_ leaves the balloon as it is.
			if ( data.Balloon_ != BalloonData.BalloonCategory._NONE_){
				updateBalloonView( data );
			}
       }

  		public IEnumerator updateCoroutine(BalloonData data, MonoBehaviour mono, Action onDone){
       	    this.setupBalloonMenber( );
   
			if ( data.BalloonMove_ != BalloonData.BalloonMoveCategory._NONE_){
				yield return mono.StartCoroutine( updateBalloonMove( data ) );
			}
			if ( onDone != null){
				onDone();
			}
       }

		
		override public void reset(){
			balloonSprite_ = null;
			IsCoroutineStop_ = false;
        }
		
		
		private void updateBalloonView(BalloonData data){
			if ( data.Balloon_ == BalloonData.BalloonCategory.Invisible){
				// Invisible only zeroes alpha; the sprite is kept for the next visible category.
				balloonSprite_.alpha = 0;
			}else{
			    balloonSprite_.alpha = 1;
				string path = "textures/ui_adv";
				string file = string.Empty;
				
				// Strength uses file 3 and Think uses file 2; any other category falls back to the
				// Normal balloon.
				switch ( data.Balloon_ )
				{
					case ( BalloonData.BalloonCategory.Normal ):
                        file = "ui_adv_fukidashi_1";
                        break;
					case ( BalloonData.BalloonCategory.Strength ):
                        file = "ui_adv_fukidashi_3";
                        break;
					case ( BalloonData.BalloonCategory.Think ):
                        file = "ui_adv_fukidashi_2";
                        break;
					default:
                        file = "ui_adv_fukidashi_1";
                        break;
				}
				
				balloonSprite_.sprite2D = CommonSceneFunc.loadSprite( path, file );
			}
		}
		
		private IEnumerator updateBalloonMove(BalloonData data){
			// count is the number of shake cycles, each lasting MoveTime_ seconds with an
			// amplitude of MoveLength_.
			int count = data.MoveCount_;
			int length = data.MoveLength_;
			float time = data.MoveTime_;
			
			GameObject balloonObj = balloonSprite_.gameObject;
			
			Vector3 pos = balloonObj.transform.localPosition;

			while ( count > 0 ){
				if (IsCoroutineStop_){
					yield return new WaitForEndOfFrame();	
				}
				
				float nowTime = time;
				Vector3 move = pos;
				while ( nowTime > 0f ){
					// Ends both loops at once when the balloon's parent is named "message2"; the
					// start position is still restored below.
					string messageBoxName = balloonObj.transform.parent.gameObject.name;
					if ( messageBoxName == "message2" ){
						nowTime = 0;
						count = 0;
						break;
					}
					float rad = 0f; 
					switch ( data.BalloonMove_ ){
						case BalloonData.BalloonMoveCategory.X:
						{					
							// X and Y trace one full sine period per cycle: with time 1 s and
							// length 10, the offset is +10 at 0.25 s and -10 at 0.75 s.
							rad = (( time - nowTime )/time) * 360f * Mathf.Deg2Rad;
							move.x = pos.x + Mathf.Sin(rad) * length;
							break;
						}
						case BalloonData.BalloonMoveCategory.Y:{
							rad = (( time - nowTime )/time) * 360f * Mathf.Deg2Rad;
							move.y = pos.y + Mathf.Sin(rad) * length;
							break;
						}
						case BalloonData.BalloonMoveCategory.Mix:{
							// Mix jitters randomly each frame; integer Random.Range excludes its
							// max, so with length 5 the offset runs from -5 to 4.
							int randx = UnityEngine.Random.Range( 0, length*2 ) - length;
							int randy = UnityEngine.Random.Range( 0, length*2 ) - length;
							move.x = pos.x + randx;
							move.y = pos.y + randy;
							break;
						}
					}
					
					balloonObj.transform.localPosition = move;
					
					nowTime -= Time.deltaTime;
					yield return new WaitForEndOfFrame();
					}
					
				count--;
				// Restores the start position after each cycle, so repeated cycles do not drift.
				balloonObj.transform.localPosition = pos;
			}
		
		}

		private void setupBalloonMenber() {
            if (parent_.transform.FindChild("message0") != null)
            {
                GameObject messageObj = parent_.transform.FindChild( "message0" ).gameObject;
                GameObject fuki = messageObj.transform.FindChild("ui_adv_fukidashi_1").gameObject;
                balloonSprite_ = fuki.GetComponent<UI2DSprite>();
            }
        }
	}

}
