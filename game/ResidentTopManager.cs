/*
 * Fills the resident header with the save name, player level, money and experience within the
 * current level, and sets the gauge to the fraction of that level completed. init must run first,
 * because update writes to the gauge that init creates.
 */
using UnityEngine;
using System.Collections.Generic;
using game.common;
using game.common.ngui;
using game.data;
using game.save;

namespace game {
	public class ResidentTopManager : MonoBehaviour {
		[SerializeField]
		List<UIButton> residentButton_;
		
		[SerializeField]
		List<SystemFontNumber> residentNumber_;
		
		[SerializeField]
		List<UILabel> residentLabelObj_;

		[SerializeField]
		GameObject residentGaugeObj_;
		
		private Gauge expGauge_;
		
		public void init()
		{
			expGauge_ = new Gauge(residentGaugeObj_.GetComponent<UI2DSprite>(), 206, 10f, 10f, false, false);			
			update();
		}
		
		public void update()
		{
			foreach (UIButton button in residentButton_) {
				button.duration = 0;
			}
			// The first button is disabled again on every refresh.
			residentButton_[0].isEnabled = false;
			
			residentLabelObj_[0].text = ISingleton<game.save.SaveData>.instance().name;
			residentLabelObj_[1].text = PlayerParam.instance().level.level.ToString();
			
			residentNumber_[0].setValueImmidiate(0L);
			residentNumber_[1].setValueImmidiate(PlayerParam.instance().GetMoney());
			
			// caluculate percent from current player level
			int playerLevel = PlayerParam.instance().level.level;
			// Experience is measured within the current level. For example, if 500 total is needed
			// for this level, 1000 for the next, and 650 is earned, the numbers show 150 of 500
			// and the gauge rate is 0.3.
			long needNextLevelTotal = PlayerParam.instance().level.calculateLevelToExperience(playerLevel); //このレベルに必要なトータル経験値
			long currentTotal = PlayerParam.instance().level.totalExperience;
			float expPercent = currentTotal - needNextLevelTotal;
			
			residentNumber_[2].setValueImmidiate((long)expPercent);
			long currentLevelPercent = PlayerParam.instance().level.calculateLevelToExperience(playerLevel + 1);
			float divideLevel = (float)(currentLevelPercent - needNextLevelTotal);
			
			residentNumber_[3].setValueImmidiate((long)divideLevel);
			
			updatePlayerResidentExpGauge(expPercent / divideLevel);
		}
		
		private void updatePlayerResidentExpGauge(float par)
		{
			expGauge_.setRateInstantly(par);
		}
	}
}
