/*
 * Fills one party panel: five doll slots with icon, HP and attack, the party's total HP and
 * attack, the leader's passive text, and the equipped summon beast. setup matches the party's doll
 * ids against the player's owned dolls. For each slot it attaches a DollIconParam and click
 * callback to the empty-slot object, and when a doll exists it draws it on the icon object via
 * DollIconSetter. The summon section does the same with SummonBeastIconParam and
 * SummonBeastIconSetter. Each of the three slot lists must hold at least five entries.
 */
using System.Collections.Generic;
using game.data;
using game.character;
using UnityEngine;

namespace game.scene.doll
{
    /// <summary>
    /// ドールのパーティアイコンのゲームオブジェクトに付けるスクリプト
    /// </summary>
    public class DollPartyItem : MonoBehaviour
    {
        [SerializeField]
        List<GameObject> iconParentList_;

        [SerializeField]
        List<GameObject> iconNoneParentList_;

        [SerializeField]
        List<GameObject> dollStatusParentList_;

        [SerializeField]
        GameObject totalHPParent_;

        [SerializeField]
        GameObject totalAttackParent_;

        [SerializeField]
        GameObject leaderSkillParent_;

        [SerializeField]
        GameObject summonBeastIconParent_;

        [SerializeField]
        GameObject summonBeastNoneIconParent_;

        [SerializeField]
        GameObject summonBeastNameParent_;

        [SerializeField]
        GameObject summonBeastCostParent_;

        [SerializeField]
        GameObject summonBeastInfoParent_;

        /// <summary>
        /// The party last passed to setup; its id is used for the totals and the summon beast
        /// entry.
        /// </summary>
        PlayerPartyData party_;

        /// <summary>
        /// パーティの情報をセットする
        /// </summary>
        public void setup(game.data.PlayerPartyData party,
                        System.Func<int, string, Rect, Sprite> createSpriteFunc,
                        System.Action<UIButton, DollIconParam> setDollIconCallbackFunc,
                        System.Action<GameObject> dollIconButtonHoldFunc,
                        System.Action<UIButton, SummonBeastIconParam> setSummonBeastCallbackFunc)
        {
            this.party_ = party;

            // キャラクター用
            DollIconSetter charDollSetter = new DollIconSetter();
            List<Kajitama> dolls = new List<Kajitama>();
            // An id with no matching owned doll gives null from Find, so that slot becomes null
            // and is drawn in the empty state below.
            foreach (long partyId in this.party_.getDollIDs())
            {
                Kajitama wKajitama = PlayerParam.instance().GetDolls().Find(
                    delegate(Kajitama playerDoll)
                    {
                        return (playerDoll.id == partyId);
                    }
                );
                dolls.Add(wKajitama);
            }

            // パーティの5種のドール用
            for (int i = 0; i < 5; ++i)
            {
                GameObject dollIcons = this.iconParentList_[i];
                GameObject dollIconNone = this.iconNoneParentList_[i];
                GameObject dollDescription = this.dollStatusParentList_[i];

                // The param lives on the empty-slot object, which also carries the button. An
                // existing param is reused with its fields overwritten, and id_ is the slot index.
                DollIconParam wParam = dollIconNone.GetComponent<DollIconParam>();
                if (wParam == null)
                {
                    wParam = dollIconNone.AddComponent<DollIconParam>();
                }
                wParam.id_ = i;
                wParam.doll_ = dolls[i];
                wParam.isEquip_ = false;
                wParam.isCheck_ = false;

                UIButton wIconButton = dollIconNone.GetComponent<UIButton>();
                // Old click handlers are removed first, so each setup starts the button from an
                // empty handler list before the callback runs.
                wIconButton.onClick.Clear();
                setDollIconCallbackFunc(wIconButton, wParam);

                // ドールのデータがあれば
                if (dolls[i] != null)
                {
                    dollIcons.SetActive(true);

                    // isNewCheck false keeps NEW hidden and leaves the save flags untouched, and
                    // isIconSet false forces the portrait and badge to be redrawn every time.
                    // Depth 40 is applied after setup.
                    charDollSetter.setup(dollIcons, wParam, false, false);
                    charDollSetter.setupDepth(dollIcons, 40);
                    // The hold handler goes on the empty-slot object, the same one that has the
                    // click button.
                    charDollSetter.setupHoldButton(dollIconNone, dollIconButtonHoldFunc);

                    // The path is hp/ui_header_barline_sm/hp_num, and the attack row below uses
                    // the same child names under atk, including hp_num.
                    GameObject hpIconNum = dollDescription.transform.FindChild("hp").gameObject;
                    GameObject hpBarLine = hpIconNum.transform.FindChild("ui_header_barline_sm").gameObject;
                    GameObject hpNum = hpBarLine.transform.FindChild("hp_num").gameObject;
                    hpNum.SetActive(true);
                    UILabel hpLabel = hpNum.GetComponent<UILabel>();
                    hpLabel.text = dolls[i].maxHP.ToString();

                    GameObject hpNumNone = hpBarLine.transform.FindChild("hp_num_none").gameObject;
                    hpNumNone.SetActive(false);

                    GameObject attackIconNum = dollDescription.transform.FindChild("atk").gameObject;
                    GameObject attackBarLine = attackIconNum.transform.FindChild("ui_header_barline_sm").gameObject;
                    GameObject attackNum = attackBarLine.transform.FindChild("hp_num").gameObject;
                    attackNum.SetActive(true);
                    UILabel attackLabel = attackNum.GetComponent<UILabel>();
                    attackLabel.text = dolls[i].attack.ToString();

                    GameObject attackNumNone = attackBarLine.transform.FindChild("hp_num_none").gameObject;
                    attackNumNone.SetActive(false);
                }
                else
                {
                    // The empty state swaps the number label for its hp_num_none counterpart in
                    // both rows.
                    dollIcons.SetActive(false);

                    GameObject hpIconNum = dollDescription.transform.FindChild("hp").gameObject;
                    GameObject hpBarLine = hpIconNum.transform.FindChild("ui_header_barline_sm").gameObject;
                    GameObject hpNum = hpBarLine.transform.FindChild("hp_num").gameObject;
                    hpNum.SetActive(false);

                    GameObject hpNumNone = hpBarLine.transform.FindChild("hp_num_none").gameObject;
                    hpNumNone.SetActive(true);

                    GameObject attackIconNum = dollDescription.transform.FindChild("atk").gameObject;
                    GameObject attackBarLine = attackIconNum.transform.FindChild("ui_header_barline_sm").gameObject;
                    GameObject attackNum = attackBarLine.transform.FindChild("hp_num").gameObject;
                    attackNum.SetActive(false);

                    GameObject attackNumNone = attackBarLine.transform.FindChild("hp_num_none").gameObject;
                    attackNumNone.SetActive(true);
                }
            }

            // 総HP
            int totalHp = (int)PlayerParam.instance().getPartyHP(this.party_.id_, false);
            UILabel totalHPLabel = this.totalHPParent_.GetComponent<UILabel>(); ;
            totalHPLabel.text = totalHp.ToString();

            // 攻撃力
            int attack = (int)PlayerParam.instance().getPartyAttack(this.party_.id_, false);
            UILabel attackLabel_ = this.totalAttackParent_.GetComponent<UILabel>();
            attackLabel_.text = attack.ToString();

            // パーティのパッシブ効果
            {
                UILabel passiveSkillLabel = this.leaderSkillParent_.GetComponent<UILabel>();
                // Slot 0 is treated as the leader; an empty slot 0 shows -.
                Kajitama leaderDoll = dolls[0];
                passiveSkillLabel.text = (leaderDoll != null ? leaderDoll.passiveSkill.text : "-");
            }

            // 召喚獣
            {
                // 召喚獣の設定
                long summonBeastId = this.party_.summonBeast_;
                SummonBeastData summonBeast = PlayerParam.instance().getSummonBeast(summonBeastId);

                // A SummonBeastIconParam is added to the empty-summon object on this call.
                // summonBeast_ is null when getSummonBeast finds nothing for the id.
                SummonBeastIconParam summonBeastParam = this.summonBeastNoneIconParent_.AddComponent<SummonBeastIconParam>();
                summonBeastParam.id_ = this.party_.id_;
                summonBeastParam.summonBeast_ = summonBeast;

                UIButton wIconButton = this.summonBeastNoneIconParent_.GetComponent<UIButton>();
                wIconButton.onClick.Clear();
                setSummonBeastCallbackFunc(wIconButton, summonBeastParam);

                // 召喚獣のデータがあれば
                if (summonBeast != null)
                {
                    // The indexer throws if beastId is missing from the summon master data.
                    SummonData baseData = MasterParam.instance().GetMasterSummonData()[summonBeast.beastId];
                    
                    // 召喚獣の名前
                    UILabel nameLabel = this.summonBeastNameParent_.GetComponent<UILabel>();
                    nameLabel.text = baseData.name;

                    // 召喚獣のコスト
                    UILabel costLabel = this.summonBeastCostParent_.GetComponent<UILabel>(); ;
                    costLabel.text = baseData.conditionCost.ToString();

                    // 召喚獣の説明の可視化
                    this.summonBeastInfoParent_.SetActive(true);
                    UILabel infoLabel = this.summonBeastInfoParent_.GetComponent<UILabel>();
                    infoLabel.text = baseData.text;

                    SummonBeastIconSetter summonIconSetter = new SummonBeastIconSetter();
                    this.summonBeastIconParent_.SetActive(true);
                    // setup ends by enabling input, so setupActive false must come after it. The
                    // visible icon then takes no input, leaving clicks to the button on
                    // summonBeastNoneIconParent_ registered above. Depth 46 is likewise set after
                    // setup.
                    summonIconSetter.setup(createSpriteFunc, this.summonBeastIconParent_, summonBeastParam);
                    summonIconSetter.setupDepth(this.summonBeastIconParent_, 46);
                    summonIconSetter.setupActive(this.summonBeastIconParent_, false);
                }
                else
                {
                    UILabel nameLabel = this.summonBeastNameParent_.GetComponent<UILabel>();
                    // With no beast equipped, placeholder name and cost texts are shown, and the
                    // description and icon are hidden.
                    nameLabel.text = "装備無し";

                    UILabel costLabel = this.summonBeastCostParent_.GetComponent<UILabel>(); ;
                    costLabel.text = "ー";

                    this.summonBeastInfoParent_.SetActive(false);

                    this.summonBeastIconParent_.SetActive(false);
                }
            }
        }
    }
}
