/*
 * Keeps the colour of the "backdrop" sprite under the given parent. init finds the sprite and
 * reset makes it black. update switches it to white or black by the data's category and leaves it
 * unchanged for any other category.
 */
using UnityEngine;

namespace game.scriptEngine
{
	public class BackDropDataController : ControllerBase {
		public															const string kTag = "BackDrop";

		private UI2DSprite backDropSprite_;
	   
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}

		public void init(GameObject parent){
			GameObject backDropObj = parent.transform.FindChild("backdrop").gameObject;
			backDropSprite_ = backDropObj.GetComponent<UI2DSprite>();
			
			tag_ = kTag;
			
			reset();
		}

		public void update(BackDropData data){
			if ( data.BackDrop_ == BackDropData.BackDropCategory.White){
				backDropSprite_.color = Color.white;
			}else if (data.BackDrop_ == BackDropData.BackDropCategory.Black){
				backDropSprite_.color = Color.black;
			}
		}
		
		override public void reset(){
			backDropSprite_.color = Color.black;
		}
	}

}
