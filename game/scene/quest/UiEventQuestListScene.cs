/*
 * Lists the event quests of one area, delivered as areaId by UiEventListScene, and forwards a
 * chosen quest to UiQuestFriendWindow2. Quests are walked from the end of eventQuests to the
 * front, skipped unless isShow accepts the saved progress, and each shown one becomes a
 * QuestListItem whose clear mark comes from QuestProgress.
 */
using UnityEngine;
using System.Collections.Generic;
namespace game.scene.quest
{
	public class UiEventQuestListScene : game.common.SceneBase<UiEventQuestListScene>
    {
		public static readonly game.common.SceneName moniker = "ui_event_quest_list";


        protected override bool isRequireResident
        {	get { return false; } }
        


        [SerializeField] UIPanel scrollView_;
        [SerializeField] GameObject scrollItem_;

        protected override void onStart(game.common.delivery.Parcels parcels)
        {
			int areaId = 0;
				// Without parcels the area id defaults to 0, which must be a key in the master
				// list.
				if(parcels!=null){
					game.common.delivery.Parcel p = parcels.get ("areaId");
					areaId = p.obtain (0);
				}
			game.data.QuestAreaData area = game.data.MasterParam.instance().GetMasterEventQuestAreaList()[areaId];

            Dictionary<string, object> progresses  = game.common.ISingleton<game.save.QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
            List<GameObject> objects = new List<GameObject>();
            int index = 0;
			// The last quest in eventQuests is placed at the top.
			for (int i = (area.eventQuests.Count - 1); i >= 0; i-- )
			{
				game.data.QuestData data = area.eventQuests[i];
				if (!data.isShow(progresses))
				{
					continue;
				}

				game.data.types.QuestStatus status = game.common.ISingleton<game.save.QuestProgress>.instance().getProgress(data.id);
				bool isClear = false;
				if (status == game.data.types.QuestStatus.kCleared)
				{
					isClear = true;
				}
				
				GameObject tmpObj = UnityEngine.Object.Instantiate(scrollItem_) as GameObject;
                game.util.Utility.setLayer(tmpObj, this.scrollView_.transform.gameObject.layer);
				objects.Add(tmpObj);
				tmpObj.transform.parent = scrollView_.transform;
				tmpObj.transform.localScale = UnityEngine.Vector3.one;
				tmpObj.transform.localPosition = new Vector3(-138f, 80 + index * -110, 0f);

				QuestListItem questList = tmpObj.GetComponent<QuestListItem>();
				if (questList != null)
				{
					questList.id = data.id;
					questList.setText(data.text);
					questList.setTitle(data.name);
					questList.setAP(data.ap);
					questList.setClearVisible(isClear);
					questList.setNextVisible(false);
					questList.setCallback(this, "onItemPressed");
					// Quests costing more AP than the player's maximum are greyed and lose their
					// leader_w child, though their callback stays attached.
					if(game.data.PlayerParam.instance().maxAP < data.ap)
					{
						tmpObj.GetComponent<UI2DSprite>().color = new Color(0.3f, 0.3f, 0.3f);
	                    tmpObj.transform.FindChild("leader_w").gameObject.SetActive(false);
					}
				}
				index += 1;
			}

            StartCoroutine(fadeInObjects(objects, new Vector2(200f, 0f), 0.2f, 0.5f, 0.05f));

            NGUITools.UpdateWidgetCollider(scrollView_.gameObject);

            createButtonGuarderToBack();
            createBlackFade();
        }


        protected override void onUpdate()
        {
        }

        protected override void onLeave()
        {
        }

        public void onBackButtonPressed()
        {
            // Back returns to the area list by switching dialogs.
            switchDialog(UiEventListScene.moniker);
        }

		public void onItemPressed(QuestListItem item)
		{
            game.common.delivery.Parcels p = new game.common.delivery.Parcels();
            p.add(game.common.delivery.Parcel.create < int >("questID",item.id));
            // questType is always 1 from this list.
            p.add(game.common.delivery.Parcel.create < int >("questType",1));

            delivery(UiQuestFriendWindow2.moniker, p);

            switchDialog(UiQuestFriendWindow2.moniker);
		}
    }
}
