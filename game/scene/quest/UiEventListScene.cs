/*
 * Builds the list of event quest areas open at the current server time and opens the quest list
 * for the area the player taps. onStart filters the master event areas by date range, weekday,
 * day-of-month schedule, a same-day cooldown recorded in DoGuerillaEventQuestCache and an hourly
 * window, then creates one EventListItem per surviving area. Each item calls onItemPressed with
 * itself, which closes this scene and hands the area id to UiEventQuestListScene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using game.net;
namespace game.scene.quest
{
	public class EventListItem : MonoBehaviour
	{
        [SerializeField]
        UILabel title_;

        [SerializeField]
        UILabel time_;

        [SerializeField]
        UIButton button_;

		public int id{ get; set; }

		public void setInfo(string title,string date){
			title_ .text= title;
			time_.text = date;
			// An empty or null date hides the divider bar beside the time label.
			if (string.IsNullOrEmpty (date)) {
				this.gameObject.transform.FindChild ("ui_header_barline_sl").gameObject.SetActive (false);
			}
		}

		public void setCallback(UnityEngine.MonoBehaviour o, string method){
			EventDelegate ed = new EventDelegate(o, method);
			// The target method's first parameter receives this item, so the named method must
			// take one.
			ed.parameters[0].obj = this;
			button_.onClick.Add(ed);
		}
	}

	public class UiEventListScene : game.common.SceneBase<UiEventListScene>
    {
		public static readonly game.common.SceneName moniker = "ui_event_list";


        protected override bool isRequireResident
        {	get { return false; } }


        [SerializeField] UIPanel scrollView_;
        [SerializeField] GameObject scrollItem_;


        protected override void onStart(game.common.delivery.Parcels parcels)
        {
            Dictionary<string, object> progresses  = game.common.ISingleton<game.save.QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
			Dictionary<int,game.data.QuestAreaData> areas = game.data.MasterParam.instance().GetMasterEventQuestAreaList ();
            List<GameObject> objects = new List<GameObject>();
            int index = 0;
			//現在チェック
			System.DateTime nowTime = new System.DateTime(ServerTime.convertSecondToDotNet(ServerTime.current));
			// Server time is shifted by a fixed nine hours before hour and day are read; displayed
			// end times get the same shift.
			nowTime=nowTime.AddHours (9);
			int nowHour = nowTime.Hour;
			int nowDay = nowTime.Day;
			Debug.Log("nowTime:"+nowTime);
			Debug.Log("nowHour:"+nowHour);
			Debug.Log("nowDay:"+nowDay);
            foreach (KeyValuePair<int,game.data.QuestAreaData> area in areas)
			{
				long start=area.Value.start;
				long end=area.Value.end;
				// Both bounds are exclusive.
				if ((start < ServerTime.current) && (ServerTime.current < end))
				{
					//このルートを選択可能している
						if(area.Value.week!=0){
							// A nonzero week limits the area to the matching ServerTime.week.
							if(area.Value.week!=ServerTime.week){
								continue;
							}
						}
						//New 探索版
						bool isDiffDay=false; 
						bool isCooltime=false;
						string date=string.Empty;

						//探索版判定
						string scheduleDay=area.Value.startDay;

						// Otherwise startDay is a comma list of days of the month, e.g. "1,15"
						// shows the area only on the 1st and 15th; int.Parse throws on any entry
						// that is not a number.
						if(scheduleDay.Equals("-")){
							//毎日このエリアは表示される
						}else{
							bool isDay=true;  

							string[] days=scheduleDay.Split(',');
							foreach(string day in days){
								if(int.Parse(day)==nowDay){
									//同じだった
									isDay=false;
									break;
								}
							}

							if(isDay){
								continue;  //対象の日じゃない場合は表示をとばす
							}

							//実行済みか判定
							game.save.DoGuerillaEventQuestCache doGuerillaEventQuestCache = game.common.ISingleton<game.save.DoGuerillaEventQuestCache>.instance();
							// A corrupted cache is ignored and whatever history it holds is used.
							try {
								doGuerillaEventQuestCache.load();
							} catch(game.save.DataCorruptedException) {
							}
							Dictionary<string,object>[] progress = doGuerillaEventQuestCache.history;
							if(progress != null) {
								bool isThrough=false;
								for(int j=0; j < progress.Length; j++) {
									Dictionary<string,object> data = progress[j];
									int id = (int) data["i"];
									// Only the first entry for this area dated today decides;
									// entries from other days are passed over.
									if(area.Value.id==id){
										//この探索版を受けている
										int day = (int) data["d"];
										if(nowDay==day){
											//同じ日に受けている、またはクールタイム
											long endCoolTime = (long) data["t"];
											if(ServerTime.current<endCoolTime){
												//まだクールタイム
												isCooltime=true;
												//クールタイム残り時間計算
												int sa = (int)(endCoolTime-ServerTime.current)/1000; 
												TimeSpan span = new TimeSpan(0,0,sa); //差を時分秒で計算する
												date="あと "+span.ToString();
											}else{
											//クールタイム終わってるのでスルー
												isThrough=true;
											}
											break; //もうないね
										}
									}
								}

								// A cooldown that has already ended today hides the area for the
								// rest of the day.
								if(isThrough){
									continue;
								}
							}

							if(!isCooltime){
								//ここに来てるのは開始時刻になってる
								int aroundHour=area.Value.startHour;
								int limit=area.Value.openTime;

								int endTimes=area.Value.endTime;

									// The window opens at startHour:00 today and lasts endTime
									// minutes: startHour 20 and endTime 90 give 20:00 to 21:30,
									// shown as "M/D  21:30まで".
									DateTime startDate = new DateTime(nowTime.Year,nowTime.Month,nowTime.Day,aroundHour,0,0);

									DateTime finishDate = startDate.AddMinutes(endTimes);

									if ( (startDate <= nowTime) && (nowTime < finishDate) ){

										
										Debug.Log("area.Value.startHour"+area.Value.startHour);
										Debug.Log("area.Value.openTime"+area.Value.openTime);
										Debug.Log("area.Value.endTime"+area.Value.endTime);
										
										Debug.Log("startDate"+startDate);
										Debug.Log("endDate"+finishDate);

									string mili=finishDate.Minute.ToString();
									// A minute of 0 is written as "00".
									if(mili=="0"){
										mili="00";
									}
										date=finishDate.Month+"/"+finishDate.Day+"  "+finishDate.Hour+":"+mili+"まで";
									}else{
										continue;//時刻もこの探索版も違ってるので
									}
								
							}

								// Marks that a schedule date was set, so the always-open branch
								// below keeps it.
								isDiffDay=true;

						}

							GameObject tmpObj = UnityEngine.Object.Instantiate (scrollItem_) as GameObject;
						game.util.Utility.setLayer (tmpObj, this.scrollView_.transform.gameObject.layer);
							objects.Add (tmpObj);
							tmpObj.transform.parent = scrollView_.transform;
							tmpObj.transform.localScale = UnityEngine.Vector3.one;
							// Items stack downward 110 units apiece from y = 80 in the order they
							// pass the filters.
							tmpObj.transform.localPosition = new Vector3 (-138f, 80 + index * -110, 0f);

							EventListItem areaList = tmpObj.GetComponent<EventListItem> ();
							if (areaList != null) {
								areaList.id = area.Value.id;

								// Always-open areas show their area end time unless a schedule
								// date was computed; weekly areas show no time and so lose the
								// divider.
								if(area.Value.week==0){
									//常時解放版
									DateTime untilTime=new DateTime(ServerTime.convertSecondToDotNet(area.Value.end));
									untilTime=untilTime.AddHours(9);
									if(!isDiffDay){
										string mili=untilTime.Minute.ToString();
										if(mili=="0"){
											mili="00";
										}
										date=untilTime.Month+"/"+untilTime.Day+"  "+untilTime.Hour+":"+mili+"まで";
									}

									areaList.setInfo (area.Value.name, date);
								}else{
									areaList.setInfo (area.Value.name,string.Empty);
								}
								areaList.setCallback (this, "onItemPressed");
							}
							index += 1;	
					}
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
            removeDestroySceneObject();
            destroySceneObject();
        }

		public void onItemPressed(EventListItem item)
		{

            removeDestroySceneObject();

            destroySceneObject();

            game.common.delivery.Parcels p = new game.common.delivery.Parcels();
			p.add(game.common.delivery.Parcel.create ("areaId",item.id));
			delivery (UiEventQuestListScene.moniker, p);
			openDialog (UiEventQuestListScene.moniker, () =>
				{
				});
		}
    }
}
