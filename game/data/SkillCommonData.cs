/*
 * Base for skill definitions such as special blows and summons: the protected constructor parses
 * one data row into scalar fields and read-only views over integer arrays, and subclasses pass
 * their row straight through. Every key is required; a missing key throws KeyNotFoundException,
 * and a value not boxed as the cast type throws InvalidCastException. All setters are private, so
 * the fields can't be reassigned from outside.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// スキルデータの基底クラス
	/// </summary>
	public class SkillCommonData
	{
		//コンストラクタ　
		protected SkillCommonData(Dictionary<string, object> data)
		{
			// The constructor is protected, so only derived classes create instances.
			id              				= (int)data["id"];
			name              				= (string)data["name"];
			text              				= (string)data["text"];
			// Array.AsReadOnly wraps the int[] from the row without copying, so later writes to
			// that array through the dictionary still show through these collections.
			targetUnitType              	= Array.AsReadOnly((int[])data["targetunittype"]);
			targetElementType               = Array.AsReadOnly((int[])data["targetelementtype"]);
			// A null array in the row makes Array.AsReadOnly throw ArgumentNullException.
			targetParameter              	= Array.AsReadOnly((int[])data["targetparameter"]);
			originUnitType              	= Array.AsReadOnly((int[])data["originunittype"]);
			originElementType              	= Array.AsReadOnly((int[])data["originelementtype"]);
			originParameter              	= Array.AsReadOnly((int[])data["originparameter"]);
			addType              			= Array.AsReadOnly((int[])data["addtype"]);
			addValue              			= Array.AsReadOnly((int[])data["addvalue"]);
			time              				= Array.AsReadOnly((int[])data["time"]);
			// conditionHp, conditionCost and motion are single ints, unlike the array-valued
			// effect fields above.
			conditionHp              		= (int)data["conditionhp"];
			conditionCost              		= (int)data["conditioncost"];
			motion              			= (int)data["motion"];
		}
		
		/// <summary>
		/// スキルID
		/// </summary>
		public int id
		{
			get; private set;
		}
		
		/// <summary>
		/// スキル名
		/// </summary>
		public string name
		{
			get; private set;
		}
		
		/// <summary>
		/// スキル効果テキスト
		/// </summary>
		public string text
		{
			get; private set;
		}
		
		/// <summary>
		/// スキル効果対象
		/// ユニットタイプ
		/// </summary>
		public ReadOnlyCollection<int> targetUnitType
		{
			get; private set;
		}
		
		/// <summary>
		/// スキル効果対象
		/// 属性
		/// </summary>
		public ReadOnlyCollection<int> targetElementType
		{
			get; private set;
		}
		
		/// <summary>
		/// スキル効果対象
		/// パラメータ
		/// </summary>
		public ReadOnlyCollection<int> targetParameter
		{
			get; private set;
		}
		
		/// <summary>
		/// 発動源
		/// ユニットタイプ
		/// </summary>
		public ReadOnlyCollection<int> originUnitType
		{
			get; private set;
		}
		
		/// <summary>
		/// 発動源
		/// 属性
		/// </summary>
		public ReadOnlyCollection<int> originElementType
		{
			get; private set;
		}
		
		/// <summary>
		/// 発動源
		/// パラメータ
		/// </summary>
		public ReadOnlyCollection<int> originParameter
		{
			get; private set;
		}
		
		/// <summary>
		/// 加算タイプ
		/// </summary>
		public ReadOnlyCollection<int> addType
		{
			get; private set;
		}
		
		/// <summary>
		/// 加算値
		/// </summary>
		public ReadOnlyCollection<int> addValue
		{
			get; private set;
		}
		
		/// <summary>
		/// 効果時間
		/// </summary>
		public ReadOnlyCollection<int> time
		{
			get; private set;
		}
		
		/// <summary>
		/// HP条件
		/// </summary>
		public int conditionHp
		{
			get; private set;
		}
		
		/// <summary>
		/// コスト条件
		/// </summary>
		public int conditionCost
		{
			get; private set;
		}
		
		/// <summary>
		/// モーション
		/// </summary>
		public int motion
		{
			get; private set;
		}
	}
}
