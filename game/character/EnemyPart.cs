/*
 * Models the breakable parts of an enemy, built from master parts data whose enemyId matches the
 * enemy. createParts builds the parts, then setHp sizes each part's hp from the parent's max hp
 * and setPartsReward rolls its drops. makeDummy gives a placeholder with no data and zero hp.
 * Damage goes through hurt into the hp parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using game.data;
using game.util;
using game.common;

namespace game.character
{
	public class EnemyPart
	{
		public string name { get; private set; }
		public ReadOnlyCollection<string> partsNames { get; private set; }
		public int id { get; private set; }
		public EnemysPartsData data { get; private set; }
		ParameterValue<int, IntBasicArithmetic> hp_;
		public ParameterValue<int, IntBasicArithmetic> hp {
			get { return hp_; }
		}
		public List<EnemysPartsData.DropItem> dropItems;	// 落ちたアイテム
		public bool breakMark { get; set; }		// 誰かが壊した確認用これを使ってください
		Enemy parent_;

		// Low: partの生成以外に2次元の構築があるので分けておいた
		public void setPartsReward(int boost) {
			if (data != null) {
				dropItems = new List<EnemysPartsData.DropItem>();
				foreach (EnemysPartsData.DropItem item in data.dropItems) {
					int rate = item.rate;
					// Range(0, 100) yields 0 to 99, so rate 30 with boost 10 keeps the item on
					// rolls 0 to 39, a 40% chance.
					if (UnityEngine.Random.Range(0, 100) < rate + boost) {
						dropItems.Add(item);
					}
				}
			}
		}

		// Low: partの生成以外に2次元の構築があるので分けておいた
		public void setHp() {
			// partsHitPoint is a percentage of the parent's max hp, truncated: max 2000 at 25
			// gives 500.
			int hp = (int)(parent_.hp.max * (data.partsHitPoint * 0.01f));
			hp_ = new ParameterValue<int, IntBasicArithmetic>(hp);
		}

		// 初期化
		private EnemyPart(Enemy parent, EnemysPartsData data)
		{
			this.parent_ = parent;
			if (data != null) {
				this.data = data;
				this.id = data.id;
				this.name = data.breakName;
				// Entries equal to "0" are dropped from the names.
				this.partsNames = new List<string>(data.partsNames.Where((o) => { return o != "0"; })).AsReadOnly();
			} else {
				this.id = 0;
				this.name = string.Empty;
				this.partsNames = Array.AsReadOnly(new string[]{string.Empty});
				hp_ = new ParameterValue<int, IntBasicArithmetic>(1);
				// The dummy's hp starts at max 1 and is then set to 0.
				hp_.set(0);
			}
		}

		// パーツの作成
		public static List<EnemyPart> createParts(Enemy enemy)
		{
			List<EnemyPart> result = new List<EnemyPart>();
			int enemyId = enemy.data.id_;
			var data = MasterParam.instance().GetMasterEnemysPartsData();
			// Parts are returned without hp or drops; setHp and setPartsReward fill those in
			// later.
			var parts = data.Where((o) => { 
				return o.Value.enemyId == enemyId;
			}).Select((o) => {
				return o.Value;
			});
			foreach (EnemysPartsData d in parts) {
				EnemyPart tmp = new EnemyPart(enemy, d);
				result.Add(tmp);
			}
			return result;
		}
	
		// エラー回避用のダミーのパーツを作る
		public static EnemyPart makeDummy(Enemy parent, int id)
		{
			Debug.LogWarning(string.Format("ダミーパーツの生成が行われています[{0}] / enemy=[{1}:{2}]", id, parent.id, parent.data.name_));
			return new EnemyPart(parent, null);
		}

		// 部位に対する最も弱い属性の判別
		public WeaponCategory weekCategory {
			get {
				// hpBWC is read by the same index as breakableWeaponCategory, and the first
				// maximum wins: hpBWC [10, 40, 40] gives index 1.
				int max = Mathf.Max(data.hpBWC.ToArray());
				foreach (int i in Range.each(data.breakableWeaponCategory.Count)) {
					if (max == data.hpBWC[i])
						return WeaponCategoryOperator.fromInt(data.breakableWeaponCategory[i]);
				}
				return WeaponCategory.kSlash; // 存在しなかったらスラッシュにしました
			}
		}

		public bool hurt(int damage, Weapon weapon)
		{
			return hp_.damage(damage);
		}

		public WeaponCategory breakableWeaponCategory()
		{
			// Takes only the first listed category, cast directly rather than through fromInt.
			return (WeaponCategory)data.breakableWeaponCategory[0];
		}
	}
}
