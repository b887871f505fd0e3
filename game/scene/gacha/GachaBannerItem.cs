/*
 * Fills one gacha banner from the master gacha sets whose gatyaBaseId matches the given id. For
 * each match it reveals the single or repeat draw button, using the friend-point variant when
 * costId is 2. setupOneButton and setupRepeatButton then write that set's cost icon and count onto
 * the button, and setupHaveItem shows how much of the matching currency the player holds. After
 * the scan, setup hands each relevant UIButton, with this object's IconParam, to the caller's
 * callbacks so the caller can wire the clicks.
 */
using UnityEngine;
using System.Collections.Generic;
using game.data;
using game.save;

namespace game.scene.gacha {
	public class GachaBannerItem : MonoBehaviour {
		[SerializeField] private UI2DSprite bannerSprite_;
		[SerializeField] private GameObject detailButtonParent_;
		[SerializeField] private GameObject repeatGachaButtonParent_;
		[SerializeField] private GameObject repeatGachaFpButtonParent_;
		/// <summary>
		/// Index 0 is the item or ticket icon slot and index 1 is shown only for costId 1;
		/// setupRepeatButton indexes both, so two entries are required.
		/// </summary>
		[SerializeField] private List<GameObject> repeatItemSpriteParentList_;
		[SerializeField] private GameObject repeatItemNumParent_;
		[SerializeField] private GameObject repeatGachaNameParent_;
		[SerializeField] private GameObject oneGachaButtonParent_;
		[SerializeField] private GameObject oneGachaFpButtonParent_;
		/// <summary>
		/// Same layout as repeatItemSpriteParentList_, used by setupOneButton.
		/// </summary>
		[SerializeField] private List<GameObject> oneItemSpriteParentList_;
		[SerializeField] private GameObject oneItemNumParent_;
		[SerializeField] private GameObject oneGachaNameParent_;
		/// <summary>
		/// Slots 0 and 1 follow the same layout, and slot 2 holds the friend point display; costId
		/// 2 reads index 2, so that case needs three entries.
		/// </summary>
		[SerializeField] private List<GameObject> haveItemSpriteParentList_;
		[SerializeField] private GameObject haveItemNumParent_;
		/// <summary>
		/// Index 0 is drawn for costId 7 and index 1 for costId 8.
		/// </summary>
		[SerializeField] private List<Sprite> ticketSprites_;

		private System.Action<UIButton, IconParam> detailButtonCallback_;
		private System.Action<UIButton, IconParam> oneDrawButtonCallback_;
		private System.Action<UIButton, IconParam> repeatDrawButtonCallback_;

		/// <summary>
		/// バナーの表示とボタンのコールバックを設定する
		/// </summary>
		public void setup(int gachaBaseId, Sprite sprite, System.Action<UIButton, IconParam> detailCallbackFunc, System.Action<UIButton, IconParam> oneDrawCallbackFunc, System.Action<UIButton, IconParam> repeatDrawCallbackFunc)
		{
			bannerSprite_.sprite2D = sprite;
			Dictionary<int, GachaSetData> gachaSets = MasterParam.instance().GetMasterGechaSet();
			// Only the normal buttons are hidden here, and each stays hidden unless a matching set
			// reveals it.
			repeatGachaButtonParent_.SetActive(false);
			oneGachaButtonParent_.SetActive(false);

			// Ends as the costId of the last matching set; if no set matches it stays 1, so the
			// normal callbacks still run with the buttons hidden.
			int costId = 1;
			foreach (KeyValuePair<int, GachaSetData> pair in gachaSets)
			{
				if (pair.Value.gatyaBaseId == gachaBaseId)
				{
					int repeat = pair.Value.repeat;
					costId = pair.Value.costId;
					if (costId != 1)
					{
						// Any matching set that does not cost 1 turns off the detail button's
						// UIButton component.
						detailButtonParent_.GetComponent<UIButton>().enabled = false;
					}

					if (costId != 2)
					{
						// A repeat of 1 selects the single draw button; any other value selects
						// the repeat button.
						if (repeat == 1)
						{
							oneGachaButtonParent_.SetActive(true);
							setupOneButton(pair.Value);
						}
						else
						{
							repeatGachaButtonParent_.SetActive(true);
							setupRepeatButton(pair.Value);
						}
					}
					else if (repeat == 1)
					{
						oneGachaFpButtonParent_.SetActive(true);
						setupOneButton(pair.Value);
					}
					else
					{
						repeatGachaFpButtonParent_.SetActive(true);
						setupRepeatButton(pair.Value);
					}

					setupHaveItem(pair.Value);
				}
			}

			IconParam iconParam = GetComponent<IconParam>();
			// For friend point gachas the detail callback is not called, and the draw callbacks
			// receive the fp buttons instead.
			if (costId == 2)
			{
				UIButton oneFpButton = oneGachaFpButtonParent_.GetComponent<UIButton>();
				oneDrawCallbackFunc(oneFpButton, iconParam);
				UIButton repeatFpButton = repeatGachaFpButtonParent_.GetComponent<UIButton>();
				repeatDrawCallbackFunc(repeatFpButton, iconParam);
			}
			else
			{
				UIButton detailButton = detailButtonParent_.GetComponent<UIButton>();
				detailCallbackFunc(detailButton, iconParam);
				UIButton oneButton = oneGachaButtonParent_.GetComponent<UIButton>();
				oneDrawCallbackFunc(oneButton, iconParam);
				UIButton repeatButton = repeatGachaButtonParent_.GetComponent<UIButton>();
				repeatDrawCallbackFunc(repeatButton, iconParam);
			}
		}

		/// <summary>
		/// 連続召喚ボタンの表示を設定する
		/// </summary>
		public void setupRepeatButton(GachaSetData set)
		{
			repeatItemSpriteParentList_[0].SetActive(false);
			repeatItemSpriteParentList_[1].SetActive(false);
			// Example: costId 8 with ticketCount 10 shows slot 0 with ticketSprites_[1] and the
			// count label reads 10; costId 2 instead writes the count onto the fp button's own
			// btn_txt/num label.
			if (set.costId == 1)
			{
				repeatItemSpriteParentList_[1].SetActive(true);
			}
			else if (set.costId == 2)
			{
				UILabel numLabel = repeatGachaFpButtonParent_.transform.FindChild("btn_txt").FindChild("num").GetComponent<UILabel>();
				numLabel.text = set.ticketCount.ToString();
			}
			else
			{
				repeatItemSpriteParentList_[0].SetActive(true);
			}

			if (set.costId != 2)
			{
				// Cost ids other than 7 and 8 keep whatever sprite slot 0 already has.
				if (set.costId == 7)
				{
					repeatItemSpriteParentList_[0].GetComponent<UI2DSprite>().sprite2D = ticketSprites_[0];
				}
				else if (set.costId == 8)
				{
					repeatItemSpriteParentList_[0].GetComponent<UI2DSprite>().sprite2D = ticketSprites_[1];
				}
				UILabel itemNumLabel = repeatItemNumParent_.GetComponent<UILabel>();
				itemNumLabel.text = set.ticketCount.ToString();
			}
		}

		/// <summary>
		/// 単発召喚ボタンの表示を設定する
		/// </summary>
		public void setupOneButton(GachaSetData set)
		{
			oneItemSpriteParentList_[0].SetActive(false);
			oneItemSpriteParentList_[1].SetActive(false);
			// Same cost rules as setupRepeatButton, applied to the single draw button's slots and
			// labels.
			if (set.costId == 1)
			{
				oneItemSpriteParentList_[1].SetActive(true);
			}
			else if (set.costId == 2)
			{
				UILabel numLabel = oneGachaFpButtonParent_.transform.FindChild("btn_txt").FindChild("num").GetComponent<UILabel>();
				numLabel.text = set.ticketCount.ToString();
			}
			else
			{
				oneItemSpriteParentList_[0].SetActive(true);
			}

			if (set.costId != 2)
			{
				if (set.costId == 7)
				{
					oneItemSpriteParentList_[0].GetComponent<UI2DSprite>().sprite2D = ticketSprites_[0];
				}
				else if (set.costId == 8)
				{
					oneItemSpriteParentList_[0].GetComponent<UI2DSprite>().sprite2D = ticketSprites_[1];
				}
				UILabel itemNumLabel = oneItemNumParent_.GetComponent<UILabel>();
				itemNumLabel.text = set.ticketCount.ToString();
			}
		}

		/// <summary>
		/// 所持している召喚用アイテムの表示を設定する
		/// </summary>
		private void setupHaveItem(GachaSetData set)
		{
			haveItemSpriteParentList_[0].SetActive(false);
			haveItemSpriteParentList_[1].SetActive(false);
			UILabel haveItemNumLabel = haveItemNumParent_.GetComponent<UILabel>();
			if (set.costId == 1)
			{
				haveItemSpriteParentList_[1].SetActive(true);
				UILabel crystalLabel = haveItemSpriteParentList_[1].transform.FindChild("num").GetComponent<UILabel>();
				// Paid and free crystals are shown as one total, e.g. 100 and 50 give 150.
				crystalLabel.text = (game.common.ISingleton<SaveData>.instance().crystal + game.common.ISingleton<SaveData>.instance().freeCrystal).ToString();
			}
			else if (set.costId == 2)
			{
				haveItemSpriteParentList_[2].SetActive(true);
				haveItemSpriteParentList_[2].transform.FindChild("num_fp").GetComponent<UILabel>().text = PlayerParam.instance().GetFreindPoint().ToString();
			}
			else
			{
				if (set.costId == 7)
				{
					haveItemSpriteParentList_[0].GetComponent<UI2DSprite>().sprite2D = ticketSprites_[0];
				}
				else if (set.costId == 8)
				{
					haveItemSpriteParentList_[0].GetComponent<UI2DSprite>().sprite2D = ticketSprites_[1];
				}
				haveItemSpriteParentList_[0].SetActive(true);
				UILabel itemLabel = haveItemSpriteParentList_[0].transform.FindChild("num").GetComponent<UILabel>();
				// Shows how many of the item whose id equals costId the player holds.
				itemLabel.text = PlayerParam.instance().GetItemAmount(set.costId).ToString();
			}
		}
	}
}
