/*
 * Builds a list of one area's quests when the scene starts, taking world and area ids from
 * incoming parcels, keeping only quests that saved progress allows to show, and stacking each item
 * top-down under the scroll view. Each frame, onUpdate moves the inner panel's box collider to
 * follow the scroll clip offset. Pressing an item packs world, area and quest ids into parcels for
 * the friend-selection dialog, and the back button removes this scene.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game
{
	namespace scene
	{
		namespace quest
		{
			public class UiQuestListWindow2 : game.common.SceneBase<UiQuestListWindow2>
			{
				public	static readonly game.common.SceneName	moniker = "ui_quest_list";
				protected	override bool	isRequireResident	{	get	{	return true;	}	}
				
				[SerializeField]	private UILabel				title_;
				[SerializeField]	private GameObject			scrollViewParent_;
				[SerializeField]	private GameObject			itemBase_;
				[SerializeField]	private GameObject			scrollViewInPanelParent_;
				
				/// <summary>
				/// Only forwarded to the next dialog; the area id is what picks which quests are
				/// listed.
				/// </summary>
				private	int	selectedWorldId_;
				private	int	selectedAreaId_;
				
								
				//////////////////////////
				//	interface
				//////////////////////////

				protected override void	onStart(game.common.delivery.Parcels parcels)
				{
					// With no parcels, both ids fall back to 1.
					if (parcels == null)
					{
						selectedWorldId_	= 1;
						selectedAreaId_		= 1;
					}
					else
					{
						game.common.delivery.Parcel	parcel;
						parcel				= parcels.get("worldID");
						selectedWorldId_	= parcel.obtain(1);
				
						parcel				= parcels.get("areaID");
						selectedAreaId_		= parcel.obtain(1);
					}
					
					common.SceneBase<game.scene.main.UiResidentScene>.instance().hideLow();
					
					// A null progress table is replaced by an empty one, so isShow always receives
					// a dictionary.
					Dictionary<string, object>	progresses	= game.save.QuestProgress.instance().getProgresses() ?? new Dictionary<string, object>();
					int		newWorldId;
					int		newAreaId;
					int		newQuestId;
					// Only the returned flag is read here; it feeds the cleared marker for every
					// item below.
					bool	isAllCleared	= game.save.QuestProgress.instance().getNextQuest(out newWorldId, out newAreaId, out newQuestId);
	
					game.data.QuestAreaData	questAreaData	= game.data.MasterParam.instance().GetMasterQuestAreaList()[selectedAreaId_];
	
					title_.text				= questAreaData.name;
					// The first item sits at y 84, and each later one moves down by its widget
					// height plus 10; with heights of 100, the second item is at -26 and the third
					// at -136.
					float					quest_list_y	= 216 - 132;	// Y=216 - H=132
					
					Transform				quest_list_parent	= scrollViewParent_.transform;
					List<GameObject>		quest_list			= new List<GameObject>();
					
					// Walks the area's quests from last to first, so the last quest in the data
					// ends up at the top of the list.
					for (int i = questAreaData.quests.Count - 1; i >= 0; i--)
					{
						game.data.QuestData	quest = questAreaData.quests[i];
						if (!quest.isShow(progresses)) continue;
						
						GameObject	questListItemObject	= Instantiate(itemBase_) as GameObject;
						quest_list.Add(questListItemObject);
						
						QuestListItem questListItem = questListItemObject.GetComponent<QuestListItem>();
					
						util.Utility.setLayer(questListItemObject, gameObject.layer);

						data.types.QuestStatus	status	= (data.types.QuestStatus)game.save.QuestProgress.instance().getProgress(quest.id);
						
						bool	nextVisible		= false;
						bool	clearVisible	= false;
						// The cleared marker shows for every listed quest once the last story quest
						// is cleared, whatever this quest's own status. The next marker shows only
						// for an uncleared quest while the last story quest is not yet cleared.
						if (status == data.types.QuestStatus.kCleared || isAllCleared)
						{
							clearVisible	= true;
						}
						else
						{
							nextVisible		= true;
						}
						
						questListItem.setText(quest.text);
						questListItem.setTitle(quest.name);
						questListItem.setAP(quest.ap);
						questListItem.setClearVisible(clearVisible);
						questListItem.setNextVisible(nextVisible);
						questListItem.setCallback(this, "onItemPressed");
						questListItem.id	= quest.id;
						
						// A quest costing more than the player's maximum AP stays listed but is
						// greyed out, and its button is disabled.
						if (data.PlayerParam.instance().maxAP < quest.ap)
						{
							UI2DSprite	sprite	= questListItemObject.GetComponent<UI2DSprite>();
							sprite.color	= new Color(0.3f, 0.3f, 0.3f);
							UIButton	button	= questListItemObject.transform.FindChild("leader_w").GetComponent<UIButton>();
							button.enabled		= false;
						}
							
						// The parent is set first, so the scale and position that follow are local
						// to the list parent.
						questListItemObject.transform.parent		= quest_list_parent;
						questListItemObject.transform.localScale	= Vector3.one;
						questListItemObject.transform.localPosition	= new Vector3(-138, quest_list_y, 0);
						
						quest_list_y -= questListItemObject.GetComponent<UIWidget>().height + 10;
					}
					
					StartCoroutine(fadeInObjects(quest_list, new Vector2(200.0f, 0.00f), 0.20f, 0.5f, 0.05f));
					
					
					// Runs after every item is placed, so the collider is sized to the whole list.
					NGUITools.UpdateWidgetCollider(scrollViewParent_);
					createButtonGuarderToBack();
					createBlackFade();					
				}
				protected override void	onUpdate()
				{
					{
						UIPanel		panel	= scrollViewParent_.GetComponent<UIPanel>();
						
						BoxCollider	collider	= scrollViewInPanelParent_.GetComponent<BoxCollider>();
						float		offsetY		= panel.clipOffset.y;
						
						// The y value is -210 plus the clip offset; an offset of -50 gives -260,
						// keeping the collider aligned with the scrolled content.
						Vector3		center	= new Vector3(138, -94 - 116 + offsetY, 0);
						collider.center		= center;
					}
				}
				protected override void	onLeave()
				{
				}
				
				public void	onBackButtonPressed()
				{
					// Unregisters the scene object before destroying it.
					removeDestroySceneObject();
					destroySceneObject();
				}
				
				public void	onItemPressed(QuestListItem item)
				{
					playMetaSeYes();
					
					game.common.delivery.Parcels	parcels	= new game.common.delivery.Parcels();
					// Uses the same worldID and areaID keys that onStart reads, and adds the
					// chosen item's questID.
					parcels.add(game.common.delivery.Parcel.create("worldID",      selectedWorldId_));
					parcels.add(game.common.delivery.Parcel.create("areaID",       selectedAreaId_));
					parcels.add(game.common.delivery.Parcel.create("questID",      item.id));

					// The parcels are delivered to the friend dialog first, and only then does the
					// switch to it happen.
					delivery(UiQuestFriendWindow2.moniker, parcels);
					switchDialog(UiQuestFriendWindow2.moniker);
				}
			}
		}
	}
}
