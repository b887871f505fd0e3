/*
 * Builds a scrolling message history. init locates the backlog, its scroll view and its panel, and
 * creates the entry list, so it has to run before the other methods. Each update instantiates one
 * entry from the prefab that shows the speaker name and the message. show and hide toggle the
 * whole backlog, and reset destroys all entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game.scriptEngine
{
	public class BackLogController : ControllerBase {
		public															const string kTag = "BackLog";

		private GameObject backlogObj_;
		private GameObject backlogPrefab_;
		private GameObject backlogParent_;
		private GameObject backlogPanelObj_;
		
		private List< GameObject > backlogList_;
		
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}
		
		public void init (GameObject parent, GameObject backlogPrefab ) {
			backlogObj_ = parent.transform.FindChild("backlog").gameObject;
			backlogParent_ = backlogObj_.transform.FindChild("ScrollView").gameObject;
			backlogPanelObj_ = backlogParent_.transform.FindChild("Panel").gameObject;
			backlogPrefab_ = backlogPrefab;
			tag_ = kTag;

			backlogList_ = new List<GameObject>();

		}
		
		public void show(){
			backlogObj_.SetActive( true );
		}
		
		public void hide(){
			backlogObj_.SetActive( false );
		}
		
		public void update( MessageData data){
			GameObject backlog = UnityEngine.Object.Instantiate( backlogPrefab_, Vector3.zero, Quaternion.identity ) as GameObject;
			
			backlog.layer = backlogParent_.layer;
			backlog.transform.parent = backlogParent_.transform;
			// Entries stack downward 100 units apart from y = 420: the first is at 420, the second
			// at 320 and the third at 220. The count is read before Add, so each new entry uses
			// its own index.
			backlog.transform.localPosition = new Vector3( -240 , backlogList_.Count * -100 + 420 );
			backlog.transform.localScale = Vector3.one;
			
			backlogList_.Add( backlog );
			
			UILabel name = backlog.GetComponent<UILabel>();
			name.text = data.Name_;
			
			GameObject messageObj = backlog.transform.FindChild("txt").gameObject;
			UILabel message = messageObj.GetComponent<UILabel>();
			message.text = data.Message_;
			
			// Panel height grows by 100 per entry; with three entries it is 300, the panel y
			// becomes 480 - 150 = 330, and the collider is 640 by 300.
			float panelheight = backlogList_.Count * 100;
			
			Vector3 pos = backlogPanelObj_.transform.localPosition;
			pos.y = 480 - panelheight * 0.5f;
			
			backlogPanelObj_.transform.localPosition = pos;
			BoxCollider col = backlogPanelObj_.GetComponent<BoxCollider>();
			col.size = new Vector3( 640 , panelheight );
		}

		/// <summary>
		/// Destroys every entry and empties the list, so the next entry starts again at y = 420;
		/// the panel position and collider keep their last values until the next update.
		/// </summary>
		override public void reset(){
			foreach ( GameObject backlog in backlogList_ ){
				UnityEngine.Object.Destroy( backlog );
			}
			backlogList_.Clear();
		}
	}

}
