/*
 * Lets the player set material counts for one workbench and start a weapon build on the server.
 * onStart reads the work list, the workbench index and the Key material's id and count from the
 * incoming parcels, fixes the other three material ids, and then fills the owned-amount labels,
 * icons, count frames, coin cost and create button. Each plus/minus handler changes a count
 * through sozaiNumMove, which redraws that frame and the create button, and then refreshes the
 * coin label. The Make button posts the build through Smithy and, on success, updates money, the
 * smithy cache, local material amounts and the work list before returning to
 * UiWeaponWorkListScene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.sound;
using game.common.ngui;
using game.common.language;
using game.net;
using game.net.api;
using game.data;
using game.character;
using game.save;
using game.scene.loading;
using game.scene.main;
using game.dialog;

namespace game.scene.studio
{
	public class UiWeaponMakeScene : SceneBase<UiWeaponMakeScene>
	{
		/// <summary>
		/// One frame per material slot, indexed by Sozai. Each frame must contain the children
		/// found by name below: icon_sozai_l, ui_form_waku/num, and the plus and minus buttons.
		/// </summary>
		[SerializeField]
		private List<GameObject> sozaiWakuParentList_ = null;
				
		[SerializeField]
		private GameObject needCoinNumParent_ = null;
		
		[SerializeField]
		private GameObject createButtonParent_ = null;
		
		[SerializeField]
		private UILabel workspaceLabel_ = null;
		
		/// <summary>
		/// Each of these label arrays needs at least two entries, because onStart writes the same
		/// owned amount to indexes 0 and 1.
		/// </summary>
		[SerializeField]
		private UILabel[] hasKeyItemLabel_ = null;
		
		[SerializeField]
		private UILabel[] hasItem1Label_ = null;
		
		[SerializeField]
		private UILabel[] hasItem2Label_ = null;
		
		[SerializeField]
		private UILabel[] hasItem3Label_ = null;
		
		/// <summary>
		/// Slot indexes into selectSozaiIdList_, selectSozaiNumList_, materialIds and
		/// sozaiWakuParentList_, from Key at 0 to Magic at 3.
		/// </summary>
		private enum Sozai
		{
			Key,
			Mineral,
			Creature,
			Magic
		}
		
		/// <summary>
		/// Work list received from the list scenes and passed back to them. Its "ss" entry is an
		/// array of per-workbench dictionaries, which onMakeButtonPressed and the success handler
		/// index with listIndex_.
		/// </summary>
		private Dictionary<string, object> kGetList_ = null;
		/// <summary>
		/// Zero-based workbench index. The label shows it plus one, so 0 reads as No.1.
		/// </summary>
		private int listIndex_ = 0;
		
		/// <summary>
		/// Material id per slot; 0 means nothing is chosen.
		/// </summary>
		private int[] selectSozaiIdList_;
		/// <summary>
		/// Chosen count per slot. sozaiNumMove keeps it between 0 and the owned amount, and never
		/// above 99.
		/// </summary>
		private int[] selectSozaiNumList_;
		
		/// <summary>
		/// Holds the same four ids as selectSozaiIdList_, in the same slot order. It is used to
		/// look up and deduct owned amounts.
		/// </summary>
		private List<int> materialIds;
		
		public static readonly SceneName moniker = (SceneName)"ui_weapon_make";
		
		protected override bool isRequireResident { get { return false; } }
		
		protected override void onStart( Parcels parcels )
		{
			
			materialIds = new List<int>();
			
			// Defaults used when no parcels arrive: no Key material, and fixed ids 1, 3 and 2 for
			// the Mineral, Creature and Magic slots.
			int work_index = 0;
			int s1id = 0;
			int s1cnt = 0;
			
			int s2id = 1;
			int s2cnt = 0;
			int s3id = 3;
			int s3cnt = 0;
			
			int s4id = 2;
			int s4cnt = 0;
			
			
			if(parcels != null) {
				kGetList_ = parcels.get("list").obtain<Dictionary<string, object>>(kGetList_);
				work_index = parcels.get("listIndex").obtain<int>(work_index);
				s1id = parcels.get("sozai1id").obtain<int>(0);
				s1cnt = parcels.get("sozai1cnt").obtain<int>(0);
				
				// Only the counts are read for slots 2 to 4; their ids stay fixed, even though
				// createSozaiListParcels sends sozai2id to sozai4id.
				s2id = 1;
				s2cnt = parcels.get("sozai2cnt").obtain<int>(0);
				s3id = 3;
				s3cnt = parcels.get("sozai3cnt").obtain<int>(0);
				
				s4id = 2;
				s4cnt = parcels.get("sozai4cnt").obtain<int>(0);
			}
			
			materialIds.Add(s1id);
			materialIds.Add(s2id);
			materialIds.Add(s3id);
			materialIds.Add(s4id);
			
	
			// Owned amounts shown here come straight from MaterialItemData.amount. A material
			// missing from the list shows as 0.
			List<MaterialItemData> list = PlayerParam.instance().GetMaterials();
			
			// 所持素材数 ////////////////////////////////////////////////////////
			if(s1id > 0){ // なし 0 
				// Reached only when a Key material is selected. With id 0, these labels keep
				// whatever the prefab set.
				MaterialItemData item1 = list.Find(m => m.materialId == s1id);
				if(item1 != null) {
					hasKeyItemLabel_[0].text = item1.amount.ToString();
					hasKeyItemLabel_[1].text = item1.amount.ToString();
					
				}
				else {
					hasKeyItemLabel_[0].text = "0";
					hasKeyItemLabel_[1].text = "0";
				}
			}
			
			MaterialItemData param_item1 = list.Find(m => m.materialId == s2id);
			
			if(param_item1 != null) {
				hasItem1Label_[0].text = param_item1.amount.ToString();
				hasItem1Label_[1].text = param_item1.amount.ToString();
			}
			else {
				hasItem1Label_[0].text = "0";
				hasItem1Label_[1].text = "0";
			}
			
			MaterialItemData param_item2 = list.Find(m => m.materialId == s3id);
			
			if(param_item2 != null) {
				hasItem2Label_[0].text = param_item2.amount.ToString();
				hasItem2Label_[1].text = param_item2.amount.ToString();
			}
			else {
				hasItem2Label_[0].text = "0";
				hasItem2Label_[1].text = "0";
			}
			
			MaterialItemData param_item3 = list.Find(m => m.materialId == s4id);
			
			if(param_item3 != null) {
				hasItem3Label_[0].text = param_item3.amount.ToString();
				hasItem3Label_[1].text = param_item3.amount.ToString();
			}
			else {
				hasItem3Label_[0].text = "0";
				hasItem3Label_[1].text = "0";
			}
			
			// The arrays must be filled before the setup calls below, because all of those calls
			// read them.
			listIndex_ = work_index;
			selectSozaiIdList_ = new int[4];
			selectSozaiIdList_[(int)Sozai.Key] = s1id;
			selectSozaiIdList_[(int)Sozai.Mineral] = s2id;
			selectSozaiIdList_[(int)Sozai.Creature] = s3id;
			selectSozaiIdList_[(int)Sozai.Magic] = s4id;
			
			selectSozaiNumList_ = new int[4];
			// A slot with id 0 always starts at count 0, whatever count the parcel carried.
			selectSozaiNumList_[(int)Sozai.Key] = s1id != 0 ? s1cnt : 0;
			selectSozaiNumList_[(int)Sozai.Mineral] = s2id != 0 ? s2cnt : 0;
			selectSozaiNumList_[(int)Sozai.Creature] = s3id != 0 ? s3cnt : 0;
			selectSozaiNumList_[(int)Sozai.Magic] = s4id != 0 ? s4cnt : 0;
			
			workspaceLabel_.text = string.Format("作業台No.{0}", listIndex_ + 1);
			
			// 素材アイコン
			setupSozaiIcon((int)Sozai.Key);
			setupSozaiIcon((int)Sozai.Mineral);
			setupSozaiIcon((int)Sozai.Creature);
			setupSozaiIcon((int)Sozai.Magic);
			// 素材アイテムパラメーター枠
			setupSozaiParamWaku((int)Sozai.Key);
			setupSozaiParamWaku((int)Sozai.Mineral);
			setupSozaiParamWaku((int)Sozai.Creature);
			setupSozaiParamWaku((int)Sozai.Magic);
			// 必要コイン数
			setupNeedCoin();
			// 作成ボタンの有効化
			setupCreateButtonActive();
			/////////////////////////////////////////////////////////////////////////////
			
		}
		
		protected override void onUpdate() {	
		}
		
		protected override void onLeave() {
		}
		
		//////////////////////////////////////////////////////////////////////////
		// ボタンイベント
		public void onBackButtonPressed()
		{
			// Only the work list travels back; the chosen materials and counts are dropped.
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create("list", kGetList_));

			delivery(UiWeaponWorkListScene.moniker, parcels);
			changeScene(UiWeaponWorkListScene.moniker, false);
		}
		
		public void onMakeButtonPressed()
		{
			// The slot number sent to the server is the "s" value of the chosen workbench entry,
			// not listIndex_ itself.
			Dictionary<string, object>[] workList = (Dictionary<string, object>[])kGetList_["ss"];
			
			// An index past the end of the list does nothing: no sound plays and no request is
			// sent.
			if(listIndex_ < workList.Length)
			{
				this.playMetaSe("se_0129", true);
				this.playMetaSe("sse_0041", true);
				this.playMetaSe("sse_0030", true);
				this.connectSlotBoost((int)workList[(int)listIndex_]["s"]);
			}
			
		}
		
		public void onSozaiKeyButtonPressed()
		{
			// Opens the material picker for the Key slot and hands over the full current selection
			// together with the slot index.
			delivery(UiSozaiListScene.moniker, this.createSozaiListParcels((int)Sozai.Key));
			changeScene(UiSozaiListScene.moniker, false);
		}
		
		// 素材ミネラルは未使用
		public void onSozaiMineralButtonPressed() {}
		
		// 素材クリーチャは未使用
		public void onSozaiCreatureButtonPressed() {}
		
		// 素材マジックパウダーは未使用
		public void onSozaiMagicButtonPressed() {}
		
		/////
		public void onKeyUpButtonPressed()
		{
			// Every count button follows the same pattern: adjust the count, then redraw the coin
			// label. sozaiNumMove has already refreshed the frame and the create button.
			this.sozaiNumMove((int)Sozai.Key, 1);
			setupNeedCoin();
		}
		
		public void onKeyDownButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Key, -1);
			setupNeedCoin();
		}
		
		public void onKeyUp10ButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Key, 10);
			setupNeedCoin();
		}
		
		public void onKeyDown10ButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Key, -10);
			setupNeedCoin();
		}
		
		/////
		public void onMineralUpButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Mineral, 1);
			setupNeedCoin();
		}
		
		public void onMineralDownButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Mineral, -1);
			setupNeedCoin();
		}
		
		public void onMineralUp10ButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Mineral, 10);
			setupNeedCoin();
		}
		
		public void onMineralDown10ButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Mineral, -10);
			setupNeedCoin();
		}
		
		/////
		public void onCreatureUpButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Creature, 1);
			setupNeedCoin();
		}
		
		public void onCreatureDownButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Creature, -1);
			setupNeedCoin();
		}
		
		public void onCreatureUp10ButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Creature, 10);
			setupNeedCoin();
		}
		
		public void onCreatureDown10ButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Creature, -10);
			setupNeedCoin();
		}
		
		/////
		
		public void onMagicUpButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Magic, 1);
			setupNeedCoin();
		}
		
		public void onMagicDownButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Magic, -1);
			setupNeedCoin();
		}
		
		public void onMagicUp10ButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Magic, 10);
			setupNeedCoin();
		}
		
		public void onMagicDown10ButtonPressed()
		{
			this.sozaiNumMove((int)Sozai.Magic, -10);
			setupNeedCoin();
		}
		
		/////////////////
		
		private Parcels createSozaiListParcels(int index)
		{
			// Packs the work list, the workbench index, each slot's id and count, and the slot
			// being edited as iconIndex. The keys match those onStart reads.
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create("list", kGetList_));		
			parcels.add(Parcel.create("listIndex", listIndex_));
			
			parcels.add(Parcel.create("sozai1id", selectSozaiIdList_[(int)Sozai.Key]));
			parcels.add(Parcel.create("sozai1cnt", selectSozaiNumList_[(int)Sozai.Key]));
			
			parcels.add(Parcel.create("sozai2id", selectSozaiIdList_[(int)Sozai.Mineral]));
			parcels.add(Parcel.create("sozai2cnt", selectSozaiNumList_[(int)Sozai.Mineral]));
			
			parcels.add(Parcel.create("sozai3id", selectSozaiIdList_[(int)Sozai.Creature]));
			parcels.add(Parcel.create("sozai3cnt", selectSozaiNumList_[(int)Sozai.Creature]));
			
			parcels.add(Parcel.create("sozai4id", selectSozaiIdList_[(int)Sozai.Magic]));
			parcels.add(Parcel.create("sozai4cnt", selectSozaiNumList_[(int)Sozai.Magic]));
			parcels.add(Parcel.create("iconIndex", index));
			return parcels;
		}
		
		/////////////////////////////////////////////////////////
		// 素材関連
		/////////////////////////////////
		private Sprite loadIcon(int id)
		{
			// Id 0 shows the "no material" sprite from the studio atlas. Array.Find returns null
			// if no sprite has that name.
			if(id == 0)
			{
				Sprite[] sprites = Resources.LoadAll<Sprite>("textures/ui_studio/ui_studio");
				return Array.Find(sprites, sprite => sprite.name.Equals("icon_sozai_no"));
			}
			/////////////////////////////////
			//素材アイコンを表示
			string iName = string.Format("{0:0000}", id);
			Texture2D texture = null;
			// The decoded texture is cached in TextureHolder under its name, so each icon file is
			// read and decoded once and later calls reuse it.
			if(TextureHolder.instance().isContain("sozai_icon_" + iName) == false)
			{
				// LoadImage resizes and reformats the texture to match the decoded image, so the
				// 128x128 Alpha8 arguments only create the object.
				texture = new Texture2D(128, 128, TextureFormat.Alpha8, false, true);
				texture.LoadImage(ISingleton<ExternalResources>.instance().load("sozai_icon_" + iName));
				texture.name = "sozai_icon_" + iName;
				TextureHolder.instance().add("sozai_icon_" + iName, texture);
			}
			else
			{
				texture = TextureHolder.instance().find("sozai_icon_" + iName);
			}
			
			// A new Sprite is made on every call. It covers 128x128 pixels from the bottom-left
			// corner, with its pivot at that corner.
			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 128, 128), Vector2.zero);
			
			return sprite;
		}
		
		/// <summary>
		/// Sets the active state of obj and every descendant whose name matches the regex. The
		/// pattern is not anchored, so it can match anywhere in a name. The walk continues into
		/// children even after a parent has been deactivated.
		/// </summary>
		private void setActiveRecursive(GameObject obj, string name, bool flag)
		{
			if (System.Text.RegularExpressions.Regex.IsMatch(obj.name, name)){
				obj.SetActive(flag);
			}
			foreach (Transform t in obj.transform){
				setActiveRecursive(t.gameObject, name, flag);
			}
		}
		
		/// <summary>
		/// Uses the same walk as setActiveRecursive. It writes text to each matching object that
		/// has a UILabel and skips matching objects without one.
		/// </summary>
		private void setLabelRecursive(GameObject obj, string name, string text)
		{
			if (System.Text.RegularExpressions.Regex.IsMatch(obj.name, name)){
				UILabel label = obj.GetComponent<UILabel>();
				if(label != null)
				{
					label.text = text;
				}
			}
			foreach (Transform t in obj.transform){
				setLabelRecursive(t.gameObject, name, text);
			}
		}
		
		private void setupSozaiIcon(int index)
		{
			
			GameObject param_waku = sozaiWakuParentList_[index];
			int id = selectSozaiIdList_[index];
			
			GameObject icon = param_waku.transform.FindChild("icon_sozai_l").gameObject;
			UI2DSprite icon2DSprite = icon.GetComponent<UI2DSprite>();
			
			// With no material, the icon sprite is left as it is and only the count marks are
			// hidden. Otherwise the icon is loaded and the marks are shown.
			if(id == 0)
			{
				setActiveRecursive(icon, "txt_num_mark[0-9]+", false);
			}
			else
			{
				icon2DSprite.sprite2D = loadIcon(id);
				setActiveRecursive(icon, "txt_num_mark[0-9]+", true);
			}	
		}
		
		/// <summary>
		/// Redraws one slot's count frame: the count label and its colour, and whether the minus
		/// and plus buttons respond.
		/// </summary>
		private void setupSozaiParamWaku(int index)
		{
			GameObject param_waku = sozaiWakuParentList_[index];
			List<MaterialItemData> list = PlayerParam.instance().GetMaterials();
			MaterialItemData item = list.Find(o => o.materialId == selectSozaiIdList_[index]);
						
			GameObject ui_form_waku = param_waku.transform.FindChild("ui_form_waku").gameObject;
			GameObject num = ui_form_waku.transform.FindChild("num").gameObject;
			UILabel numLabel = num.GetComponent<UILabel>();
			numLabel.text = selectSozaiNumList_[index].ToString();
			int hasAmount = 0;
			if(item != null){
				// The plus limit uses GetMaterialAmount, while the colour test uses the list
				// entry's amount. If the material is not in the list, hasAmount stays 0 and plus
				// is disabled.
				hasAmount = PlayerParam.instance().GetMaterialAmount(item.materialId);
				// The label turns red when the owned amount exceeds the chosen count, for example
				// owning 5 with 3 chosen. An equal or lower amount uses the brown tone.
				if(item.amount > selectSozaiNumList_[index]){
					numLabel.color = Color.red;
				}else{
					numLabel.color = new Color(171.0f / 255.0f, 147.0f / 255.0f, 137.0f / 255.0f);
				}
			}

			// Capped at 99 to match the count limit in sozaiNumMove. For example, owning 150 lets
			// the count rise only to 99.
			if(hasAmount >= 99){
				hasAmount = 99;
			}
			
			// MINUS ボタンの有効化、色付け
			downButtonActive(param_waku, selectSozaiNumList_[index] > 0 && selectSozaiIdList_[index] != 0);
			
			// PLUS ボタンの有効化、色付け
			upButtonActive(param_waku, selectSozaiNumList_[index] < hasAmount && selectSozaiIdList_[index] != 0);
			
		}
		
		/// <summary>
		/// Enables or disables both plus buttons of a frame: the single-step ui_btn_plus, and
		/// btn_common_s_plus, whose plus10 label marks the step of ten.
		/// </summary>
		private void upButtonActive(GameObject obj, bool active)
		{
			GameObject uiBtnPlus = obj.transform.FindChild("ui_btn_plus").gameObject;
			GameObject btnCommonSPlus = obj.transform.FindChild("btn_common_s_plus").gameObject;
			GameObject plus10 = btnCommonSPlus.transform.FindChild("plus10").gameObject;
			Color bgColor = active ? new Color(171.0f/255.0f, 147.0f/255.0f, 137.0f/255.0f) : Color.gray;
			Color txtColor = active ? Color.white : Color.gray;
			
			UIButton uiBtnPlusButton = uiBtnPlus.GetComponent<UIButton>();
			UIButton btnCommonSPlusButton = btnCommonSPlus.GetComponent<UIButton>();
			
			// A zero tween duration makes the colours set below appear at once instead of fading.
			uiBtnPlusButton.duration = 0.0f;
			btnCommonSPlusButton.duration = 0.0f;
			
			BoxCollider uiBtnPlusBoxCollider = uiBtnPlus.GetComponent<BoxCollider>();
			UI2DSprite uiBtnPlusSpr = uiBtnPlus.GetComponent<UI2DSprite>();
			// Switching the collider off is what blocks taps; the colours only signal the state.
			uiBtnPlusBoxCollider.enabled = active;
			uiBtnPlusSpr.color = txtColor;
			
			BoxCollider btnCommonSPlusBoxCollider = btnCommonSPlus.GetComponent<BoxCollider>();
			UILabel plus10Label = plus10.GetComponent<UILabel>();
			UI2DSprite btnCommonSPlusSpr = btnCommonSPlus.GetComponent<UI2DSprite>();
			btnCommonSPlusBoxCollider.enabled = active;
			plus10Label.color = txtColor;
			btnCommonSPlusSpr.color = bgColor;
			
		}
		
		/// <summary>
		/// Mirror of upButtonActive for ui_btn_minus and btn_common_s_minus with its minus10 label.
		/// </summary>
		private void downButtonActive(GameObject obj, bool active)
		{
			GameObject uiBtnMinus = obj.transform.FindChild("ui_btn_minus").gameObject;
			GameObject btnCommonSMinus = obj.transform.FindChild("btn_common_s_minus").gameObject;
			GameObject minus10 = btnCommonSMinus.transform.FindChild("minus10").gameObject;
			Color bgColor = active ? new Color(171.0f/255.0f, 147.0f/255.0f, 137.0f/255.0f) : Color.gray;
			Color txtColor = active ? Color.white : Color.gray;
			
			UIButton uiBtnMinusButton = uiBtnMinus.GetComponent<UIButton>();
			UIButton btnCommonSMinusButton = btnCommonSMinus.GetComponent<UIButton>();
			
			uiBtnMinusButton.duration = 0.0f;
			btnCommonSMinusButton.duration = 0.0f;
			
			BoxCollider uiBtnMinusBoxCollider = uiBtnMinus.GetComponent<BoxCollider>();
			UI2DSprite uiBtnMinusSpr = uiBtnMinus.GetComponent<UI2DSprite>();
			uiBtnMinusBoxCollider.enabled = active;
			uiBtnMinusSpr.color = txtColor;
			
			BoxCollider btnCommonSMinusBoxCollider = btnCommonSMinus.GetComponent<BoxCollider>();
			UILabel minus10Label = minus10.GetComponent<UILabel>();
			UI2DSprite btnCommonSMinusSpr = btnCommonSMinus.GetComponent<UI2DSprite>();
			btnCommonSMinusBoxCollider.enabled = active;
			minus10Label.color = txtColor;
			btnCommonSMinusSpr.color = bgColor;
		}
		
		/// <summary>
		/// Sums buyCost × 10 over the slots in the loop, writes the total comma-formatted to the
		/// coin label, and returns it. The loop covers only index 0, the Key slot, and the chosen
		/// count does not enter the sum. For example, a Key material with buyCost 120 shows 1,200
		/// whether 1 or 99 are chosen.
		/// </summary>
		private int setupNeedCoin()
		{
			int needCoin = 0;
			Dictionary<int, MaterialData> data = MasterParam.instance().GetMaterialData();
			 
			for(int i = 0; i < 1; ++i)
			{
				int sozaiIndex = selectSozaiIdList_[i];
				if(sozaiIndex != 0)
				{
					needCoin += data[sozaiIndex].buyCost * 10;
				}
			}
			
			UILabel numLabel = needCoinNumParent_.GetComponent<UILabel>();
			numLabel.text = Number.makeCommaValue(needCoin);
			return needCoin;
		}
		
		/// <summary>
		/// Adds value (±1 or ±10) to a slot's count, clamps the result to 0–99, then lowers it to
		/// the owned amount. For example, 95 + 10 clamps to 99, and owning only 40 brings it down
		/// to 40. With nothing owned, the count ends at 0.
		/// </summary>
		private void sozaiNumMove(int index, int value)
		{
			selectSozaiNumList_[index] = Mathf.Clamp(selectSozaiNumList_[index] + value, 0, 99);
			int materialAmount = PlayerParam.instance().GetMaterialAmount(materialIds[index]);
			if(selectSozaiNumList_[index] >= materialAmount){
				selectSozaiNumList_[index] = materialAmount;
			}

			// The frame and the create button are redrawn here; the calling handler then refreshes
			// the coin label separately.
			setupSozaiParamWaku(index);
			setupCreateButtonActive();
		}
		
		/// <summary>
		/// Enables the create button only when all four slots have a material and a count above
		/// zero. It then disables the button again if money is below the cost. The money check also
		/// recolours the coin label: red with a black outline when money is short, white with an
		/// amber outline otherwise.
		/// </summary>
		private void setupCreateButtonActive()
		{
			UILabel numLabel = needCoinNumParent_.GetComponent<UILabel>();
			UIButton dlg = createButtonParent_.GetComponent<UIButton>();
			
			// 全条件を満たしていたら作成ボタン有効
			if(	selectSozaiIdList_[0] != 0 && selectSozaiNumList_[0] > 0 && 
				selectSozaiIdList_[1] != 0 && selectSozaiNumList_[1] > 0 && 
				selectSozaiIdList_[2] != 0 && selectSozaiNumList_[2] > 0 && 
				selectSozaiIdList_[3] != 0 && selectSozaiNumList_[3] > 0 )
			{
				dlg.isEnabled = true;
			}else{
				dlg.isEnabled = false;
			}
			
			// コインが足りないなら作成ボタン無効
			if(PlayerParam.instance().GetMoney() < setupNeedCoin())
			{
				dlg.isEnabled = false;
				numLabel.color = Color.red;
				numLabel.effectColor = Color.black;
			}else{
				numLabel.color = Color.white;
				numLabel.effectColor = new Color(225.0f / 255.0f, 162.0f / 255.0f, 0);
			}
		}
		
		/// <summary>
		/// Sends the build request for the given server slot and handles the reply. On status 200
		/// it reads "r", "wi" and "y" from Smithy's "build" result. "y" becomes the player's money,
		/// and the rest are stored locally before the scene returns to the work list.
		/// </summary>
		private void connectSlotBoost( int slot )
		{
			WebAPI www = new WebAPI();
			Smithy smithy = new Smithy(www);
			
			List<KeyValuePair<int, int>> list = new List<KeyValuePair<int, int>>();
			list.Add(new KeyValuePair<int, int>(selectSozaiIdList_[0],selectSozaiNumList_[0]));
			list.Add(new KeyValuePair<int, int>(selectSozaiIdList_[1],selectSozaiNumList_[1]));
			list.Add(new KeyValuePair<int, int>(selectSozaiIdList_[2],selectSozaiNumList_[2]));
			list.Add(new KeyValuePair<int, int>(selectSozaiIdList_[3],selectSozaiNumList_[3]));
			
			// The argument order here is Key id and Key count, then the Mineral, Magic and
			// Creature counts. addSmithy below receives the counts in Mineral, Creature, Magic
			// order.
			smithy.build( slot, selectSozaiIdList_[0], selectSozaiNumList_[0], selectSozaiNumList_[1],
                        selectSozaiNumList_[3], selectSozaiNumList_[2] );
			// The connecting overlay is removed first in both callbacks, before any dialog opens
			// or the scene changes.
			Loading.showConnecting();
			
			www.connect(Constant.Net.kAPIURL, null,						
				( code, result, raw ) =>
				{
					Loading.destroy();
					// Only status 200 counts as success. Any other code reaching this callback,
					// like the error callback, shows the connection error dialog and leaves all
					// local state unchanged.
					if( code == 200 )  // OK
					{
						Dictionary<string, object> response = smithy.result("build");
				
						long recovery_time = (long)response["r"];
						int success = (int)response["wi"];
        				long restMoney = (long)response["y"];
        				
        				// The server-reported remaining money replaces the local value, and the
        				// resident header is redrawn.
        				PlayerParam.instance().setMoney(restMoney);
						SceneBase<UiResidentScene>.instance().updateMoneyNum();
        				
        				// The cached entry stores time left as recovery_time minus the current
        				// server time, for example 5,000 − 4,400 = 600.
        				long current_time = ServerTime.current;
						
						// 作業台情報をざっくり更新
						SmithyCacheSaveData.instance().addSmithy(	slot, 
									selectSozaiIdList_[0], selectSozaiNumList_[0], 
									selectSozaiNumList_[1], selectSozaiNumList_[2], selectSozaiNumList_[3], 
									recovery_time - current_time, success );
						
						// 材料アイテムのアップデート
						int matId1 = materialIds[0];
						// Local amounts are lowered by the chosen counts rather than reloaded; for
						// example, owning 12 and using 5 leaves 7.
						int amount1 = PlayerParam.instance().GetMaterialAmount(matId1) - selectSozaiNumList_[0];
						PlayerParam.instance().updateMaterials(materialIds[0], amount1);
						
						int matId2 = materialIds[1];
						int amount2 = PlayerParam.instance().GetMaterialAmount(matId2) - selectSozaiNumList_[1];
						PlayerParam.instance().updateMaterials(materialIds[1], amount2);
						
						int matId3 = materialIds[2];
						int amount3 = PlayerParam.instance().GetMaterialAmount(matId3) - selectSozaiNumList_[2];
						PlayerParam.instance().updateMaterials(materialIds[2], amount3);
						
						int matId4 = materialIds[3];
						int amount4 = PlayerParam.instance().GetMaterialAmount(matId4) - selectSozaiNumList_[3];
						PlayerParam.instance().updateMaterials(materialIds[3], amount4);
						
						
						// The workbench entry gets the new "r" time and status "d", so the list
						// passed back already carries the new state.
						Dictionary<string, object>[] workList = (Dictionary<string, object>[])kGetList_["ss"];
						if(listIndex_ < workList.Length)
						{
							workList[listIndex_]["r"] = recovery_time;
							
							workList[listIndex_]["st"] = "d";
							
						}
						
						Parcels parcels = new Parcels();
						parcels.add(Parcel.create("list", kGetList_));
						delivery(UiWeaponWorkListScene.moniker, parcels);
						changeScene(UiWeaponWorkListScene.moniker, false);	
						
					}
					else
					{						
						connectErrorDialog();
					}
				},
				( code, error, result ) =>
				{													
					Debug.Log( "error:" + code );
					
					Loading.destroy();
					
					connectErrorDialog();
				}
			);
		}
	
		/// <summary>
		/// Shows the shared one-button connection error dialog. Its title, text and button label
		/// are set in the callback, once the dialog scene exists.
		/// </summary>
		private void connectErrorDialog()
		{
			openDialog(OneButtonDialog.moniker, () =>
			{
				var dialog = SceneBase<OneButtonDialog>.instance();
				dialog.setTitle(Language.text((int)Language.Key.dialogCommonTitle));
				dialog.setText(Language.text((int)Language.Key.dialogCommonConnectError));
				dialog.setOKButtonLabel(Language.text((int)Language.Key.dialogCommonOkButton));
			});
		}
		
	}
	
}
