/*
 * Runs the battle-clear result: it reports the clear to the server, applies the server's response
 * to player and save data, then plays the result window. onStart snapshots the player level, the
 * unit levels and several caps before beginConnect sends the request, so the animation can step
 * from the old values to the new ones. On success, wait() chains the camera moves, the window
 * fade-in, the drop box reveal (getItemWait), the experience bars (expWait) and the coin counters
 * (moneyAnimate). resultAnimateEnd then sets everything to its final value and the back button is
 * enabled. A touch sets isForceAnimateEnd, which makes the reveal, experience and coin loops
 * return early so resultAnimateEnd applies the end state at once; a failed call shows a dialog
 * whose OK reruns beginConnect.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace game.scene.battle2.state
{
    /// <summary>
    /// A state driven by the Battle passed to the constructor. All coroutines here are started on
    /// system rather than on this object, so windowOut, started from onExit, keeps running after
    /// onExit returns.
    /// </summary>
    public class ClearResult : State
    {
        /// <summary>
        /// Horizontal step in local units between neighbouring drop boxes. getItemWait slides the
        /// box row left by this much per scroll step and moves the selection frame right by this
        /// much per frame step.
        /// </summary>
        private const float BoxOffset = 93f;
        /// <summary>
        /// Total coins sent to the server and shown in the main counter: the quest's base money
        /// plus the battle's drop money, set in beginConnect.
        /// </summary>
        private int money_;

        /// <summary>
        /// Base money from the quest master row alone; the drop share is read from
        /// system.getDropMoney() each time it is displayed.
        /// </summary>
        private int questMoney_;

        /// <summary>
        /// Player experience taken from the quest master row and sent with the clear request; the
        /// gain shown in the animation comes from getPlayerExp_ instead.
        /// </summary>
        private int experience_;

        /// <summary>
        /// Set by onTouch to skip the result animation. The reveal, experience and coin loops check
        /// it and return, after which wait() continues to resultAnimateEnd; dropOpen clears it when
        /// a unit drop is reached.
        /// </summary>
        private bool isForceAnimateEnd;

        /// <summary>
        /// Gauge for the player's level bar, created in initializeWindow and stepped every frame by
        /// onUpdate.
        /// </summary>
        private game.common.Gauge expGauge_;

        /// <summary>
        /// One gauge per unit slot, at the same indexes as oldUnitLevels_, unitLvLabels_ and
        /// unitExpLabels_.
        /// </summary>
        private List<game.common.Gauge> unitLvGages_;

        /// <summary>
        /// Looping clear-text effect created in playClearEffect; onExit destroys it if it exists.
        /// </summary>
        private SsSprite loopEffect_;

        /// <summary>
        /// Unit levels captured in onStart before the response updates them. addExp advances these
        /// objects chunk by chunk, so during the animation they hold the level being displayed
        /// rather than the starting one.
        /// </summary>
        private List<game.common.Level> oldUnitLevels_;

        /// <summary>
        /// Player level captured in onStart; onConnectionSuccessed compares against it to detect a
        /// rank-up, and addExp advances it during the animation.
        /// </summary>
        private game.common.Level oldPlayerLevel_;

        /// <summary>
        /// Player rank label, written by setExp and addExp.
        /// </summary>
        private UILabel playerLvLabel_;

        /// <summary>
        /// Player label for the experience still needed to the next level.
        /// </summary>
        private UILabel playerExpLabel_;

        /// <summary>
        /// Per-unit level labels; each has a child Lv_num label that setExp and addExp keep at the
        /// same text.
        /// </summary>
        private List<UILabel> unitLvLabels_;

        /// <summary>
        /// Per-unit labels for the experience still needed to the next level.
        /// </summary>
        private List<UILabel> unitExpLabels_;

        /// <summary>
        /// Label under the box row showing the text of the box being opened; hidden outside
        /// getItemWait.
        /// </summary>
        private UILabel getItemNameLabel_;

        /// <summary>
        /// Main coin counter showing money_.
        /// </summary>
        private UILabel getCoinLavel_;

        /// <summary>
        /// Counter showing questMoney_.
        /// </summary>
        private UILabel questCoinLavel_;

        /// <summary>
        /// Counter showing the drop money.
        /// </summary>
        private UILabel dropCoinLavel_;

        /// <summary>
        /// Frame marking the box being opened; getItemWait moves it right by BoxOffset per step.
        /// </summary>
        private GameObject getItemSelectWaku_;

        /// <summary>
        /// Boxes created by the set*Box builders in creation order; getItemNames_ holds their texts
        /// at the same indexes.
        /// </summary>
        private List<GameObject> getItemBoxs_;

        /// <summary>
        /// Unit icon objects, one per unit slot, used as parents for the unit level-up effect.
        /// </summary>
        private List<GameObject> dollIcons_;

        private List<string> getItemNames_;

        /// <summary>
        /// The drop container in the scroll view; getItemWait moves it to bring boxes beyond the
        /// first five into view.
        /// </summary>
        private GameObject getItemParent_;

        /// <summary>
        /// Kept disabled while boxes are revealed; resultAnimateEnd enables it.
        /// </summary>
        private UIScrollView scrollView_;

        private GameObject backBtn_;

        /// <summary>
        /// Player experience gained: the new total from the response minus the total snapshotted in
        /// onStart. playerLvAnimate spends it.
        /// </summary>
        private long getPlayerExp_;

        /// <summary>
        /// True while dropOpen waits on a unit window; onTouch ignores touches then, so closing the
        /// window does not also skip the animation.
        /// </summary>
        private bool isOpenDialog_;

        /// <summary>
        /// Units received in the clear response, keyed by their master data id_. dropOpen looks a
        /// unit drop up here by its DropBoxItem id.
        /// </summary>
        private Dictionary<int, game.character.Kajitama> getKajitamas;

        /// <summary>
        /// Units whose extend window has already been shown, so a later box for the same unit opens
        /// nothing.
        /// </summary>
        private List<game.character.Kajitama> extendKajitamas_;

        /// <summary>
        /// Caps read in onStart before the response replaces them through setMaxAP and
        /// setResultHaveMaxParam.
        /// </summary>
        private int oldApMax_;

        private int oldUnitMax_;

        private int oldWeaponMax_;

        private int oldFrinedMax_;

        /// <summary>
        /// Set in wait() once the window has faded in; until then onTouch cannot request a skip.
        /// </summary>
        private bool isInitializeDialog_;

        /// <summary>
        /// Reward set ids from the response key rs. The field stays null when the key is absent,
        /// and wait() then shows no reward dialogs.
        /// </summary>
        private int[] getQuestRewards;

        public ClearResult(Battle system) : base(system)
        {

        }

        /// <summary>
        /// Hides battle-only UI, snapshots the player and unit levels and the caps the response
        /// will overwrite, and hooks touch input. Only then does it start the server call, so every
        /// snapshot predates the update.
        /// </summary>
        protected override void onStart()
        {
            GameObject hpObject = system.inspector.bossHpObject;
            hpObject.SetActive(false);
            getKajitamas = new Dictionary<int, game.character.Kajitama>();
            extendKajitamas_ = new List<game.character.Kajitama>();
            system.setSppedBtnActive(false);
            system.inspector.mainIconRoot.SetActive(false);


            oldUnitLevels_ = new List<game.common.Level>();
            // Snapshot of the player level; setExp(-1, true) and the player animation start from
            // it.
            oldPlayerLevel_ = new game.common.Level(game.data.PlayerParam.instance().level);
            dollIcons_ = new List<GameObject>();
            unitLvGages_ = new List<game.common.Gauge>();
            unitLvLabels_ = new List<UILabel>();
            unitExpLabels_ = new List<UILabel>();
            getItemBoxs_ = new List<GameObject>();
            getItemNames_ = new List<string>();

            // Covers every player character except the last entry. initializeWindow,
            // resultAnimateEnd and expWait use the same bound, which keeps indexes aligned with
            // oldUnitLevels_ and the unit gauge and label lists.
            for (int cnt = 0; cnt < system.getPlayerCharacters.Count - 1; cnt++) {
                game.character.Kajitama kajitama = system.getPlayerCharacters[cnt].character.toKajitama();
                game.common.Level level = new game.common.Level(kajitama.level);
                oldUnitLevels_.Add(level);
            }
            // Every character sprite, the last entry included, is reset to normal playback speed
            // before the win motions play.
            foreach (CharacterObject obj in system.getPlayerCharacters) {
                obj.sprite.Speed = 1f;
            }
            // The matching removals are in onExit; onUp is an empty handler.
            touch.onTouch += onTouch;
            touch.onUp += onUp;
            // These values are read before beginConnect, so they reflect the caps before the
            // clear.
            oldApMax_ = game.data.PlayerParam.instance().maxAP;
            oldUnitMax_ = game.data.PlayerParam.instance().getHaveMaxDoll();
            oldFrinedMax_ = game.data.PlayerParam.instance().getHaveMaxWeapon();
            oldWeaponMax_ = game.data.PlayerParam.instance().getHaveMaxWeapon();
            beginConnect();
        }

        /// <summary>
        /// Detaches input, destroys the looping effect if present and starts the window fade-out on
        /// system.
        /// </summary>
        protected override void onExit()
        {

            touch.onTouch -= onTouch;
            touch.onUp -= onUp;
            if (loopEffect_ != null) {
                system.DestoryObject(loopEffect_.gameObject);
            }
            system.StartCoroutine(windowOut());

        }


        private void onTouch(lib.input.Finger finger, int no)
        {
            // A touch requests a skip only after the window is up and while no unit window is
            // open.
            if (isInitializeDialog_ && !isOpenDialog_) {
                isForceAnimateEnd = true;
            }
        }

        private void onUp(lib.input.Finger finger, int no)
        {

        }

        /// <summary>
        /// Writes the given value into the exp_num1 label under resultExp/exp_slash; each FindChild
        /// step expects the named child to exist.
        /// </summary>
        private void setExperienceText(int add)
        {
            UILabel addExpLabel = system.inspector.resultExp.transform.FindChild("exp_slash").FindChild("exp_num1")
                .GetComponent<UILabel>();
            addExpLabel.text = add.ToString();
        }


        /// <summary>
        /// Builds and sends the clear request. It decides whether this clear ends an adventure,
        /// loads money and experience from the master list matching system.questType, packs enemy
        /// and part drops as reward entries, and hands the outcome to onConnectionSuccessed or
        /// onConnectionFailed. reconnect calls it again after an error, so all of these values are
        /// recomputed on each attempt.
        /// </summary>
        private void beginConnect()
        {
            // The connecting overlay stays up until onConnectionSuccessed or notifyError destroys
            // it.
            game.scene.loading.Loading.showConnecting();
            var api = new game.net.WebAPI();
            var request = new game.net.api.Quest(api);
            int questId = game.data.PlayerParam.instance().activeQuest;
            game.data.types.QuestStatus progress = game.common.ISingleton<game.save.QuestProgress>.instance()
                .getProgress(questId);
            // For questType 0 the adventure ends on a first clear of a quest whose id is a
            // multiple of 5, for example quest 15 not yet cleared. For questType 3 any first clear
            // ends it. Progress is read here, before onConnectionSuccessed marks the quest
            // cleared.
            if (system.questType == 0) {
                if (progress != game.data.types.QuestStatus.kCleared &&
                    questId % 5 == 0) {
                    system.isAdventureEnd = true;
                }
            } else if (system.questType == 3) {
                if (progress != game.data.types.QuestStatus.kCleared) {
                    system.isAdventureEnd = true;
                }
            }
            // Each quest type reads its own master list; a type other than 0, 1 or 3 leaves
            // money_, questMoney_ and experience_ at their previous values.
            if (system.questType == 0) {
                var questData = game.data.MasterParam.instance().GetMasterQuestList()[questId];
                // The drop money is cast to int before adding, for example base money 500 and drop
                // money 120 give money_ 620.
                money_ = questData.money + (int)system.getDropMoney();
                questMoney_ = questData.money;
                experience_ = questData.experience;
            } else if (system.questType == 1) {
                var eventQuestData = game.data.MasterParam.instance().GetMasterEventQuestList()[questId];
                money_ = eventQuestData.money + (int)system.getDropMoney();
                questMoney_ = eventQuestData.money;
                experience_ = eventQuestData.experience;
            } else if (system.questType == 3) {
                var subEventQuestData = game.data.MasterParam.instance().GetSubMasterQuestList()[questId];
                money_ = subEventQuestData.money + (int)system.getDropMoney();
                questMoney_ = subEventQuestData.money;
                experience_ = subEventQuestData.experience;
            }
            // Unit experience is one total for the battle; the animation later gives the same
            // amount to every unit.
            int unitExp = system.totalUnitExp;
            var getItemRewards = new List<Dictionary<string, object>>();
            var getParts = new List<Dictionary<string, object>>();
            var playerIds = new List<long>();
            // The only id sent in playerIds is the active party id.
            var partyId = game.data.PlayerParam.instance().GetUsePartyID();
            playerIds.Add(partyId);
            // Enemy rewards hold a numeric type that is cast to ItemType; part drops already hold
            // an ItemType. Quest.rewardOf turns each into a dictionary in list order.
            foreach (game.data.QuestEnemyRewardData item in system.enemyRewards) {
                var type = (game.data.types.ItemType)item.type;
                int id = item.itemId;
                int amount = item.amount;
                var param = game.net.api.Quest.rewardOf(type, id, amount);
                getItemRewards.Add(param);
            }
            foreach (game.data.EnemysPartsData.DropItem item in system.enemyPartsReward) {
                var type = item.type;
                int id = item.id;
                int amount = item.amount;
                var param = game.net.api.Quest.rewardOf(type, id, amount);
                getParts.Add(param);
            }
            Debug.Log("questId:" + questId);
            Debug.Log("system.nonce:" + system.nonce);

            // Arguments are positional; the two zeros and the empty int array are sent as
            // constants.
            request.clear(
                questId,
                experience_,
                unitExp,
                money_,
                playerIds.ToArray(),
                getItemRewards,
                getParts,
                0,
                0,
                new int[] {},
                system.questEnemyIds.ToArray(),
                system.questEnemyRewardSetIds.ToArray(),
                system.questEnemyPartsDropIds.ToArray(),
                system.nonce
            );
            // The outcome arrives through the two callbacks: onConnectionSuccessed for a response,
            // onConnectionFailed otherwise.
            api.connect(
                Constant.Net.kAPIURL,
                null,
                onConnectionSuccessed,
                onConnectionFailed
            );
        }

        /// <summary>
        /// Applies the clear response. Only code 200 is accepted; any other code goes to
        /// notifyError. On success it clears the cached battle, then updates the caps, inventories,
        /// units, summons, level and money, marks the quest cleared, saves, and starts wait().
        /// Values are read with indexers and direct casts, so each required key must be present
        /// with the expected boxed type or the call throws.
        /// </summary>
        private void onConnectionSuccessed(int code, Dictionary<string, object> result, byte[] raw)
        {
            if (code == 200) {
                // The battle cache is cleared and saved before any response field is read.
                game.common.ISingleton<game.save.QuestBattleCache>.instance().clearData();
                game.common.ISingleton<game.save.QuestBattleCache>.instance().save();
                result = game.net.WebAPI.apiOf(result, "Quest", "clear");
                // rs is optional.
                if (result.ContainsKey("rs")) {
                    getQuestRewards = (int[])result["rs"];
                    foreach (int item in getQuestRewards) {
                        Debug.Log("qr:" + item);
                    }
                } 
                long experience = (long)result["e"];
                long money = (long)result["m"];
                // fc is optional; when present it overwrites the free crystal count in SaveData.
                if (result.ContainsKey("fc")) {
                    int crystal = (int)result["fc"];
                    game.common.ISingleton<game.save.SaveData>.instance().freeCrystal = crystal;
                }

                // ap, mmu, mmw and mmf replace the caps captured in onStart.
                int ap = (int)result["ap"];
                game.data.PlayerParam.instance().setMaxAP(ap);
                var newMaxDoll = (int)result["mmu"];
                var newMaxWeapon = (int)result["mmw"];
                var newMaxFriend = (int)result["mmf"];
                game.data.PlayerParam.instance().setResultHaveMaxParam(newMaxDoll, newMaxWeapon, newMaxFriend);

                // rsw, rsu, rss and us are enumerated directly below, so the response must carry
                // them as dictionary arrays; an empty array simply adds nothing.
                var rsm = result["rsm"] as Dictionary<string, object>[];
                game.data.PlayerParam.instance().updateMaterials(rsm);
                var rsi = result["rsi"] as Dictionary<string, object>[];
                game.data.PlayerParam.instance().updatItems(rsi);

                var rsp = result["rsp"] as Dictionary<string, object>[];
                game.data.PlayerParam.instance().updatePresentItems(rsp);
                var rsw = result["rsw"] as Dictionary<string, object>[];
                foreach (var item in rsw) {
                    var playerWeaponId = (long)item["id"];
                    var weaponId = (int)item["wid"];
                    game.data.PlayerParam.instance().addWeapon(playerWeaponId, weaponId);
                }
                var rsu = result["rsu"] as Dictionary<string, object>[];
                foreach (var item in rsu) {
                    var playerUnitId = (long)item["id"];
                    var unitId = (int)item["sid"];
                    // A player unit id of 0 marks a unit the player already owns: its extend value
                    // from e is stored on the existing Kajitama. Any other id adds a new unit with
                    // a fresh Kajitama. Either way the entry replaces an earlier one with the same
                    // master id_, so getKajitamas keeps the last unit seen per id.
                    if (playerUnitId == 0) {
                        int getExtend = (int)item["e"];
                        var kajitama = game.data.PlayerParam.instance().getUnitKajitama(unitId);
                        kajitama.extend = getExtend;
                        if (!getKajitamas.ContainsKey(kajitama.data.id_)) {
                            getKajitamas.Add(kajitama.data.id_, kajitama);
                        } else {
                            getKajitamas[kajitama.data.id_] = kajitama;
                        }
                    } else {
                        game.data.PlayerParam.instance().addUnit(playerUnitId, unitId);
                        var kajitama = new game.character.Kajitama(unitId);
                        if (!getKajitamas.ContainsKey(kajitama.data.id_)) {
                            getKajitamas.Add(kajitama.data.id_, kajitama);
                        } else {
                            getKajitamas[kajitama.data.id_] = kajitama;
                        }
                    }
                }
                var rss = result["rss"] as Dictionary<string, object>[];
                foreach (var item in rss) {
                    var playerSummonId = (long)item["i"];
                    var summonId = (int)item["bi"];
                    game.data.PlayerParam.instance().addSummonBeast(playerSummonId, summonId);
                }

                // setExperience replaces the player's total; a higher level than the snapshot
                // means a rank-up, which clears the AP timer.
                game.data.PlayerParam.instance().level.setExperience(experience);
                if (oldPlayerLevel_.level < game.data.PlayerParam.instance().level.level) {
                    game.data.PlayerParam.instance().clearAPTime();
                }
                game.data.PlayerParam.instance().setMoney((int)money);

                // us gives each party unit's new total experience by player unit id.
                var us = result["us"] as Dictionary<string, object>[];
                foreach (var item in us) {
                    long playerUnitId = (long)item["id"];
                    long unitExperience = (long)item["ue"];
                    var kajita = game.data.PlayerParam.instance().getKajitama(playerUnitId);
                    kajita.level.setExperience(unitExperience);
                }
                // The gain shown in the animation, for example an old total of 1200 and a new
                // total of 1450 give 250.
                getPlayerExp_ = game.data.PlayerParam.instance().level.totalExperience - oldPlayerLevel_.totalExperience;
                game.scene.loading.Loading.destroy();
                // Marked cleared only after a successful response, so a retry through beginConnect
                // still sees the earlier status.
                game.common.ISingleton<game.save.QuestProgress>.instance()
                    .setProgress(game.data.PlayerParam.instance().activeQuest,
                        game.data.types.QuestStatus.kCleared);
                // The same level comparison also flags the rank-up for the battle system.
                if (oldPlayerLevel_.level < game.data.PlayerParam.instance().level.level) {
                    system.isRankup = true;
                }
                // Only questType 0 records the boss and background in MainMenuProgressCache.
                if (system.questType == 0) {
                    var saveData = game.common.ISingleton<game.save.MainMenuProgressCache>.instance();
                    saveData.setProgress(system.questBossID, system.bgId);
                    saveData.save();
                }
                game.common.ISingleton<game.save.SaveData>.instance().save();
                // The result sequence starts only after all the saves above.
                system.StartCoroutine(wait());
            } else {
                notifyError();
            }
        }

        /// <summary>
        /// A transport failure and a non-200 code end in the same retry dialog.
        /// </summary>
        private void onConnectionFailed(int code, string error, Dictionary<string, object> result)
        {
            Debug.Log("code:" + code);
            notifyError();
        }

        /// <summary>
        /// Removes the connecting overlay and shows a one-button dialog at depth 1 whose OK starts
        /// reconnect.
        /// </summary>
        private void notifyError()
        {
            game.scene.loading.Loading.destroy();
            system.openDialog(game.dialog.OneButtonDialogS.moniker, () => {
                var dialog = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
                dialog.setDepth(1);
                dialog.setTitle(game.common.language.Language.text(7));
                dialog.setText(game.common.language.Language.text(8));
                dialog.setOKButtonLabel(game.common.language.Language.text(2));
                dialog.onOK += (button) =>
                {
                    system.StartCoroutine(reconnect());
                };
            });
        }

        /// <summary>
        /// Waits half a second, then rebuilds and resends the whole request through beginConnect.
        /// </summary>
        private IEnumerator reconnect()
        {
            yield return new WaitForSeconds(0.5f);
            beginConnect();
        }

        /// <summary>
        /// Steps the player gauge, once initializeWindow has created it, and every unit gauge each
        /// frame; the unit list is empty until then.
        /// </summary>
        protected override void onUpdate()
        {
            if (expGauge_ != null) {
                expGauge_.update();
            }
            foreach (var lvLabel in unitLvGages_) {
                lvLabel.update();
            }
        }

        /// <summary>
        /// Polls each frame until the current animation name contains wait, then switches the
        /// character to its unit's win motion and plays it once.
        /// </summary>
        private IEnumerator winMotion(CharacterObject player)
        {
            while (player.sprite.Animation.name.IndexOf("wait") < 0) {
                yield return new WaitForEndOfFrame();
            }
            system.switchAnimation(player, player.character.toKajitama().getWinMotion());
            player.sprite.PlayCount = 1;
        }

        /// <summary>
        /// Main result sequence, started by onConnectionSuccessed. The camera steps and pans first,
        /// win motions start in parallel, and the window is built while hidden and shown one frame
        /// and one second later. The drop reveal, experience and coin animations then run one after
        /// another. After resultAnimateEnd sets the final values, the back button is restored and
        /// any quest reward texts are shown one dialog at a time.
        /// </summary>
        private IEnumerator wait()
        {
            system.stopBgm(system.activeBGMPort);
            system.onMe("me_0003.akb");
            yield return system.StartCoroutine(system.stepToImpl());
            yield return system.StartCoroutine(system.panLeft());
            foreach (var player in system.getPlayerCharacters) {
                system.StartCoroutine(winMotion(player));
            }
            // initializeWindow creates the boxes, gauges and labels that the animations below use.
            initializeWindow();
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(1f);
            system.inspector.battleResultWindow.SetActive(true);
            yield return system.StartCoroutine(windowIn());
            playClearEffect();
            // From here on onTouch may request a skip.
            isInitializeDialog_ = true;
            yield return new WaitForSeconds(0.2f);
            // Each of these three returns early when isForceAnimateEnd is set; resultAnimateEnd
            // then applies the end state from whatever point was reached.
            yield return system.StartCoroutine(getItemWait());
            yield return system.StartCoroutine(expWait());
            yield return system.StartCoroutine(moneyAnimate());
            resultAnimateEnd();
            // Undoes the disabled, half-dark state initializeWindow gave the back button.
            var backBox = backBtn_.GetComponent<BoxCollider>();
            backBox.enabled = true;
            var backSpt = backBtn_.GetComponent<UI2DSprite>();
            backSpt.color = new Color(1f, 1f, 1f, 1f);
            var backUIBtn = backBtn_.GetComponent<UIButton>();
            backUIBtn.enabled = true;
            
            // For each reward set id from the response, the text comes from the matching entry of
            // the same master list beginConnect used. If several entries share the id the last one
            // wins, and an id with no text shows no dialog.
            if (getQuestRewards != null) {
                foreach (var rewardId in getQuestRewards) {
                    string rewardText = string.Empty;
                    int questId = game.data.PlayerParam.instance().activeQuest;
                    if (system.questType == 0) {
                        var rewardSets = game.data.MasterParam.instance().GetMasterQuestList()[questId].rewardSets;
                        foreach (var sets in rewardSets) {
                            if (sets.id == rewardId) {
                                rewardText = sets.text;
                            }
                        }
                    } else if (system.questType == 1) {
                        var rewardSets = game.data.MasterParam.instance().GetMasterEventQuestList()[questId].rewardSets;
                        foreach (var sets in rewardSets) {
                            if (sets.id == rewardId) {
                                rewardText = sets.text;
                            }
                        }
                    } else if (system.questType == 3) {
                        var rewardSets = game.data.MasterParam.instance().GetSubMasterQuestList()[questId].rewardSets;
                        foreach (var sets in rewardSets) {
                            if (sets.id == rewardId) {
                                rewardText = sets.text;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(rewardText)) {
                        bool dialogEnd = false;
                        system.openDialog(game.dialog.OneButtonDialogS.moniker, () =>
                        {
                            var dialog = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
                            dialog.setDepth(1);
                            dialog.setTitle(game.common.language.Language.text(3));
                            dialog.setText(rewardText);
                            dialog.setOKButtonLabel(game.common.language.Language.text(2));
                            dialog.onOK += (button) => { dialogEnd = true; };
                        });
                        // Waits for OK before the next reward id, so reward dialogs open one at a
                        // time.
                        while (!dialogEnd) {
                            yield return new WaitForEndOfFrame();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Builds one material drop box from the shared template. Rarity 5 uses boxSprites[0] and
        /// rarity 4 boxSprites[1], both flagged rare so openBox plays the rare effect; other
        /// rarities use boxSprites[2]. The icon texture is cached in TextureHolder by name, so a
        /// repeated material loads it once. The text is the prefix, the name and the amount, stored
        /// in getItemNames_ at the same index as the box.
        /// </summary>
        private void setMaterialBox(int id, int boxCount, GameObject baseBox, Transform boxParent, string getText,
            int amount)
        {
            Texture2D tex2d = null;
            int rare = game.data.MasterParam.instance().GetMaterialData()[id].rare;
            // Reset first because the same template object is passed for every drop and would
            // otherwise keep the previous drop's flag.
            baseBox.GetComponent<DropBoxItem>().rare = 0;
            if (rare == 5) {
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[0];
                baseBox.GetComponent<DropBoxItem>().rare = 1;
            } else if (rare == 4) {
                baseBox.GetComponent<DropBoxItem>().rare = 1;
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[1];
            } else {
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[2];
            }
            // Zero-padded to four digits, for example id 12 gives sozai_icon_0012.
            string path = string.Format("{0:0000}", id);
            if (!game.common.TextureHolder.instance().isContain("sozai_icon_" + path)) {
                tex2d = system.createSceneTexture2d(128, "sozai_icon_" + path, "sozai_icon_" + path);
                game.common.TextureHolder.instance().add("sozai_icon_" + path, tex2d);
            } else {
                tex2d = game.common.TextureHolder.instance().find("sozai_icon_" + path);
            }
            // Each created sprite uses the 128 by 128 region at the texture's origin.
            var sprite = system.createSprite(tex2d, new Rect(0f, 0f, 128, 128), Vector2.zero, 100f);
            string name = game.data.MasterParam.instance().GetMaterialData()[id].name;
            string text = getText + name + " " + amount.ToString() + "個";
            getItemNames_.Add(text);
            // boxCount is the running dropCount from initializeWindow.
            GameObject box = system.CreateResultBox(baseBox, boxParent.transform, sprite, boxCount, 1, text);
            getItemBoxs_.Add(box);
        }

        /// <summary>
        /// Present boxes are always flagged rare and use boxSprites[1]. The icon name pads the id
        /// to two digits, for example id 3 gives present_icon_03, and is cached like material
        /// icons; the text includes the amount.
        /// </summary>
        private void setPresentBox(int id, int boxCount, GameObject baseBox, Transform boxParent, string getText, int amount)
        {
            Texture2D tex2d = null;
            baseBox.GetComponent<DropBoxItem>().rare = 1;
            baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[1];
            string path = string.Format("{0:00}", id);
            if (!game.common.TextureHolder.instance().isContain("present_icon_" + path)) {
                tex2d = system.createSceneTexture2d(128, "present_icon_" + path, "present_icon_" + path);
                game.common.TextureHolder.instance().add("present_icon_" + path, tex2d);
            } else {
                tex2d = game.common.TextureHolder.instance().find("present_icon_" + path);
            }
            var sprite = system.createSprite(tex2d, new Rect(0f, 0f, 128, 128), Vector2.zero, 100f);
            Debug.Log("presentId:" + id);
            string name = game.data.MasterParam.instance().GetMasterPresentItemData()[id].name;
            string text = getText + name + " " + amount.ToString() + "個";
            getItemNames_.Add(text);
            GameObject box = system.CreateResultBox(baseBox, boxParent.transform, sprite, boxCount, 1, text);
            getItemBoxs_.Add(box);

        }

        /// <summary>
        /// Item boxes are always flagged rare and use boxSprites[1]. The icon is chosen by id: 2
        /// and 3 or 4 use the two bp icons, 7 and 8 the two ticket icons. The text is the prefix
        /// plus the item name, with no amount.
        /// </summary>
        private void setItemBox(int id, int boxCount, GameObject baseBox, Transform boxParent, string getText)
        {
            baseBox.GetComponent<DropBoxItem>().rare = 1;
            baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[1];

            string path = string.Empty;
            if (id == 1) {
                path = string.Empty;
            } else if (id == 2) {
                path = "icon_bp_1p";
            } else if (id == 3 || id == 4) {
                path = "icon_bp_5p";
            } else if (id == 7) {
                path = "icon_ticket_01";
            } else if (id == 8) {
                path = "icon_ticket_02";
            }

            // Cached in TextureHolder under the chosen icon name.
            Texture2D tex2d = null;
            if (!game.common.TextureHolder.instance().isContain(path)) {
                tex2d = system.createSceneTexture2d(128, path, path);
                game.common.TextureHolder.instance().add(path, tex2d);
            } else {
                tex2d = game.common.TextureHolder.instance().find(path);
            }
            var sprite = system.createSprite(tex2d, new Rect(0f, 0f, 128, 128), Vector2.zero, 100f);
            string name = game.data.MasterParam.instance().GetItemData()[id].name;
            string text = getText + name;
            getItemNames_.Add(text);
            GameObject box = system.CreateResultBox(baseBox, boxParent.transform, sprite, boxCount, 1, text);
            getItemBoxs_.Add(box);
        }

        /// <summary>
        /// Weapon rarity picks the box sprite the same way as for materials. The texture name pads
        /// the id to five digits, for example id 301 gives weapon_00301, and is created on each
        /// call without the cache. The sprite is cut from the 128 by 128 region at (1, 383).
        /// </summary>
        private void setWeaponBox(int id, int boxCount, GameObject baseBox, Transform boxParent, string getText)
        {
            baseBox.GetComponent<DropBoxItem>().rare = 0;
            int rare = game.data.MasterParam.instance().GetMasterWeaponData()[id].rare_;
            if (rare == 5) {
                baseBox.GetComponent<DropBoxItem>().rare = 1;
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[0];
            } else if (rare == 4) {
                baseBox.GetComponent<DropBoxItem>().rare = 1;
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[1];
            } else {
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[2];
            }
            string path = string.Format("{0:00000}", id);
            var tex2d = system.createSceneTexture2d(128, "weapon_" + path, "weapon_" + path);
            var sprite = system.createSprite(tex2d, new Rect(1f, 383, 128, 128), Vector2.zero, 100f);
            string name = game.data.MasterParam.instance().GetMasterWeaponData()[id].name_;
            string text = getText + name;
            getItemNames_.Add(text);
            GameObject box = system.CreateResultBox(baseBox, boxParent.transform, sprite, boxCount, 1, text);
            getItemBoxs_.Add(box);
        }

        /// <summary>
        /// Summon boxes are always flagged rare with boxSprites[1]. The icon comes from the first
        /// targetElementType entry of the summon's master data, padded to four digits, rather than
        /// from the summon id.
        /// </summary>
        private void setSummonBox(int id, int boxCount, GameObject baseBox, Transform boxParent, string getText)
        {
            baseBox.GetComponent<DropBoxItem>().rare = 1;
            baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[1];
            int masterId = game.data.MasterParam.instance().GetMasterSummonData()[id]
                .targetElementType[0];
            string path = string.Format("{0:0000}", masterId);
            var tex2d = system.createSceneTexture2d(128, "summon_" + path, "summon_" + path);
            var sprite = system.createSprite(tex2d, new Rect(0f, 0f, 128, 128), Vector2.zero, 100f);
            string name = game.data.MasterParam.instance().GetMasterSummonData()[id].name;
            string text = getText + name;
            getItemNames_.Add(text);
            GameObject box = system.CreateResultBox(baseBox, boxParent.transform, sprite, boxCount, 1, text);
            getItemBoxs_.Add(box);
        }

        /// <summary>
        /// Unit rarity picks the box sprite as for weapons. The icon name is doll_ plus the
        /// four-digit id plus _icon, created on each call.
        /// </summary>
        private void setUnitBox(int id, int boxCount, GameObject baseBox, Transform boxParent, string getText)
        {
            baseBox.GetComponent<DropBoxItem>().rare = 0;
            int rare = game.data.MasterParam.instance().GetMasterDollData()[id].rare_;
            if (rare == 5) {
                baseBox.GetComponent<DropBoxItem>().rare = 1;
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[0];
            } else if (rare == 4) {
                baseBox.GetComponent<DropBoxItem>().rare = 1;
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[1];
            } else {
                baseBox.GetComponent<UI2DSprite>().sprite2D = system.inspector.boxSprites[2];
            }


            string path = string.Format("{0:0000}", id);
            var tex2d = system.createSceneTexture2d(128, "doll_" + path + "_icon", "doll_" + path + "_icon");
            var sprite = system.createSprite(tex2d, new Rect(0f, 0f, 128, 128), Vector2.zero, 100f);
            string name = game.data.MasterParam.instance().GetMasterDollData()[id].name_;
            string text = getText + name;
            getItemNames_.Add(text);
            GameObject box = system.CreateResultBox(baseBox, boxParent.transform, sprite, boxCount, 1, text);
            getItemBoxs_.Add(box);
        }

        /// <summary>
        /// Builds the hidden result window. It locks the scroll view, creates one box per
        /// recognised drop, shows the none text if no box was made, and creates the player and unit
        /// gauges showing the old values. It also zeroes the coin counters and greys out the back
        /// button. It must run before getItemWait, expWait and moneyAnimate, which read the lists
        /// and labels it fills.
        /// </summary>
        private void initializeWindow()
        {
            Transform window = system.inspector.battleResultWindow.transform.FindChild("LeftTop");
            scrollView_ = window.FindChild("scroll").FindChild("ScrollView").GetComponent<UIScrollView>();

                // Stays disabled until resultAnimateEnd.
                scrollView_.enabled = false;

            Transform drops = scrollView_.transform.FindChild("drop");
            GameObject itemDropBoxBase = drops.FindChild("box").gameObject;
            getItemParent_ = drops.gameObject;

            // Hidden first and shown again only if no box is created.
            window.FindChild("none_txt").gameObject.SetActive(false);

            getItemNameLabel_ = window.FindChild("ui_white_100").FindChild("ui_white_100").FindChild("txt")
                .GetComponent<UILabel>();
            getItemNameLabel_.enabled = false;
            getItemSelectWaku_ = window.FindChild("select_waku").gameObject;

            int dropCount = 0;
            // The template gets a DropBoxItem once. Its type and id are overwritten before each
            // builder call, and openBox later reads DropBoxItem back from each created box.
            itemDropBoxBase.AddComponent<DropBoxItem>();
            // Enemy reward types map to builders: 1 material, 5 weapon, 7 summon, 6 unit, 4
            // present, 3 item. Any other type creates no box and does not advance dropCount, so
            // box indexes stay consecutive.
            foreach (game.data.QuestEnemyRewardData item in system.enemyRewards) {
                itemDropBoxBase.GetComponent<DropBoxItem>().type = item.type;
                itemDropBoxBase.GetComponent<DropBoxItem>().id = item.itemId;
                string yokokuText = "討伐報酬:";
                if (item.type == 1) {
                    int id = item.itemId;
                    setMaterialBox(id, dropCount, itemDropBoxBase, drops, yokokuText, item.amount);
                    dropCount++;
                } else if (item.type == 5) {
                    int id = item.itemId;
                    setWeaponBox(id, dropCount, itemDropBoxBase, drops, yokokuText);
                    dropCount++;
                } else if (item.type == 7) {
                    int id = item.itemId;
                    setSummonBox(id, dropCount, itemDropBoxBase, drops, yokokuText);
                    dropCount++;
                } else if (item.type == 6) {
                    int id = item.itemId;
                    setUnitBox(id, dropCount, itemDropBoxBase, drops, yokokuText);
                    dropCount++;
                } else if (item.type == 4) {
                    int id = item.itemId;
                    setPresentBox(id, dropCount, itemDropBoxBase, drops, yokokuText, item.amount);
                    dropCount++;
                } else if (item.type == 3) {
                    int id = item.itemId;
                    setItemBox(id, dropCount, itemDropBoxBase, drops, yokokuText);
                    dropCount++;
                }
            }
            // Part rewards are matched by ItemType values, and the template's type is set to 1 for
            // every one of them, so dropOpen's type 6 check never matches a part drop.
            foreach (game.data.EnemysPartsData.DropItem item in system.enemyPartsReward) {
                itemDropBoxBase.GetComponent<DropBoxItem>().type = 1;
                itemDropBoxBase.GetComponent<DropBoxItem>().id = item.id;
                string butaiText = "標的破壊報酬:";
                if (item.type == game.data.types.ItemType.kMaterial) {
                    int id = item.id;
                    setMaterialBox(id, dropCount, itemDropBoxBase, drops, butaiText, item.amount);
                    dropCount++;
                } else if (item.type == game.data.types.ItemType.kWeapon) {
                    int id = item.id;
                    setWeaponBox(id, dropCount, itemDropBoxBase, drops, butaiText);
                    dropCount++;
                } else if (item.type == game.data.types.ItemType.kSummon) {
                    int id = item.id;
                    setSummonBox(id, dropCount, itemDropBoxBase, drops, butaiText);
                    dropCount++;
                } else if (item.type == game.data.types.ItemType.kUnit) {
                    int id = item.id;
                    setUnitBox(id, dropCount, itemDropBoxBase, drops, butaiText);
                    dropCount++;
                } else if (item.type == game.data.types.ItemType.kPresent) {
                    int id = item.id;
                    setPresentBox(id, dropCount, itemDropBoxBase, drops, butaiText, item.amount);
                    dropCount++;
                } else if (item.type == game.data.types.ItemType.kItem) {
                    int id = item.id;
                    setItemBox(id, dropCount, itemDropBoxBase, drops, butaiText);
                    dropCount++;
                }
            }
            if (dropCount <= 0) {
                window.FindChild("none_txt").gameObject.SetActive(true);
            }

            Transform exp = window.FindChild("ui_header_barline_sl");
            playerLvLabel_ = exp.FindChild("rank_num").GetComponent<UILabel>();
            playerExpLabel_ = exp.FindChild("exp_num").GetComponent<UILabel>();
            UI2DSprite bar = window.FindChild("ui_b_hp_boss").GetComponent<UI2DSprite>();
            // The player gauge spans the full width of the bar sprite; setExp and addExp set its
            // rate.
            expGauge_ = new game.common.Gauge(bar, bar.width, 3f, 6f, false, false);

            Transform dolls = window.FindChild("doll");
            // All five doll slots, named 1 to 5, are hidden; the loop below shows the slot at
            // index plus one for each unit.
            for (int cnt = 0; cnt < 5; cnt++) {
                Transform doll = dolls.FindChild((cnt + 1).ToString());
                doll.gameObject.SetActive(false);
            }
            for (int cnt = 0; cnt < system.getPlayerCharacters.Count - 1; cnt++) {
                game.character.Kajitama kajitama = system.getPlayerCharacters[cnt].character.toKajitama();
                int weaponCategory = (int)kajitama.weapon.weaponCategory;
                Transform doll = dolls.FindChild((cnt + 1).ToString());
                doll.gameObject.SetActive(true);
                UI2DSprite iocn = doll.FindChild("doll_icon").GetComponent<UI2DSprite>();
                dollIcons_.Add(iocn.gameObject);
                iocn.sprite2D = kajitama.iconSprite;
                UI2DSprite zanko = iocn.transform.FindChild("d_icon_zan_sr").GetComponent<UI2DSprite>();
                // Index into rareritySprites with six entries per weapon category, offset by
                // rarity minus one. For example category 2 and rarity 3 give 2 * 6 + 3 - 1 = 14.
                int zankoIndex = weaponCategory * 6 + kajitama.data.rare_ - 1;
                zanko.sprite2D = system.inspector.rareritySprites[zankoIndex];
                // The labels start from the snapshotted level, not the live one.
                game.common.Level level = oldUnitLevels_[cnt];
                UILabel levelLabel = zanko.transform.FindChild("Lv_num").GetComponent<UILabel>();
                levelLabel.text = level.level.ToString();
                levelLabel.transform.FindChild("Lv_num").GetComponent<UILabel>().text = level.level.ToString();

                UI2DSprite uniBar = doll.FindChild("ui_b_hp_boss").GetComponent<UI2DSprite>();
                UILabel unitExp = doll.FindChild("exp_num").GetComponent<UILabel>();
                // Each unit gauge is built the same way as the player gauge, over its own bar.
                game.common.Gauge uniGauge = new game.common.Gauge(uniBar, uniBar.width, 3f, 6f, false, false);
                unitLvLabels_.Add(levelLabel);
                unitLvGages_.Add(uniGauge);
                unitExpLabels_.Add(unitExp);
            }

            // Index -1 selects the player's gauge and labels, 0 and up a unit; true shows the
            // snapshot values so the animation starts from them.
            setExp(-1, true);
            for (int cnt = 0; cnt < system.getPlayerCharacters.Count - 1; cnt++) {
                setExp(cnt, true);
            }

            // All three coin counters start at 0; moneyAnimate counts them up.
            getCoinLavel_ = window.FindChild("coin_line").FindChild("coin_num").GetComponent<UILabel>();
            game.common.ngui.SystemFontNumber rupee = getCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            rupee.setValueImmidiate(0L);
            questCoinLavel_ = window.FindChild("coin_line").FindChild("coin_clear_num").GetComponent<UILabel>();
            game.common.ngui.SystemFontNumber questRupee =
                questCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            questRupee.setValueImmidiate(0L);
            dropCoinLavel_ = window.FindChild("coin_line").FindChild("coin_kakutoku_num").GetComponent<UILabel>();
            game.common.ngui.SystemFontNumber dropRupee =
                dropCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            dropRupee.setValueImmidiate(0L);

            // The back button starts disabled and greyed at half brightness; wait() restores it
            // after resultAnimateEnd.
            backBtn_ = window.FindChild("btn_back").gameObject;
            backBtn_.GetComponent<BoxCollider>().enabled = false;
            backBtn_.GetComponent<UIButton>().enabled = false;
            backBtn_.GetComponent<UI2DSprite>().color = new UnityEngine.Color(.5f, .5f, .5f, 1f);
        }

        /// <summary>
        /// Reveals the box at index by hiding its closed sprite and showing its item child. With
        /// isEffect it also plays the open sound, the normal or rare effect chosen by
        /// DropBoxItem.rare, and the pop-in scale animation. It returns the box's DropBoxItem so
        /// getItemWait can pass it to dropOpen. resultAnimateEnd calls it without effects on every
        /// box, which only repeats the same visibility settings for boxes already open.
        /// </summary>
        private DropBoxItem openBox(int index, bool isEffect)
        {
            GameObject getBox = getItemBoxs_[index];
            getBox.GetComponent<UI2DSprite>().enabled = false;
            UI2DSprite item = getBox.transform.FindChild("item").GetComponent<UI2DSprite>();
            item.gameObject.SetActive(true);
            item.enabled = true;
            if (isEffect) {
                
                system.onSe("sse_0037.akb");
                string effect = "effect_result_item_get_normal_ssa";
                if (getBox.GetComponent<DropBoxItem>().rare == 1) {
                    effect = "effect_result_item_get_rare_ssa";
                }
                SsSprite sprite = system.playUiEffect(effect, item.transform, new Vector3(0f, 0f, 0f));
                sprite.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                system.StartCoroutine(openBoxAnimate(item.gameObject));
            }
            return getBox.GetComponent<DropBoxItem>();
        }

        /// <summary>
        /// After 0.1 s, grows the item from 0.5 to 1.3 over 0.3 s, then settles it from 1.3 to 1
        /// over 0.15 s. Each phase blends start and end scale by the eased value from
        /// game.util.Easing and then sets the end scale, so the final size does not depend on frame
        /// timing.
        /// </summary>
        private IEnumerator openBoxAnimate(GameObject item)
        {
            yield return new WaitForSeconds(0.1f);
            float kTime = 0.3f;
            float time = kTime;
            Vector3 startScale = new Vector3(.5f, .5f, 1f);
            Vector3 endScale = new Vector3(1.3f, 1.3f, 1f);
            item.transform.localScale = startScale;
            while (time > 0f) {
                float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
                item.transform.localScale = endScale * t + startScale * (1f - t);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            item.transform.localScale = endScale;
            kTime = 0.15f;
            time = kTime;
            startScale = new Vector3(1.3f, 1.3f, 1f);
            endScale = new Vector3(1f, 1f, 1f);
            item.transform.localScale = startScale;
            while (time > 0f) {
                float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
                item.transform.localScale = endScale * t + startScale * (1f - t);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            item.transform.localScale = endScale;
        }

        /// <summary>
        /// Makes the item in a box clickable by enabling its collider and button; resultAnimateEnd
        /// calls it for every box once the reveal is done.
        /// </summary>
        private void boxColiderActive(int index)
        {
            GameObject getBox = getItemBoxs_[index];
            UI2DSprite item = getBox.transform.FindChild("item").GetComponent<UI2DSprite>();
            item.GetComponent<BoxCollider>().enabled = true;
            item.GetComponent<UIButton>().enabled = true;
        }

        /// <summary>
        /// Fades the result panel and the top fade overlay in over 0.3 s; the overlay rises only to
        /// half alpha (fadeMax). Both are set to their final values after the loop.
        /// </summary>
        private IEnumerator windowIn()
        {
            UIPanel panel = system.inspector.battleResultWindow.GetComponent<UIPanel>();
            panel.gameObject.SetActive(true);
            UI2DSprite fade = system.inspector.battleFadeTop;
            fade.enabled = true;
            float kTime = 0.3f;
            float time = kTime;
            float fadeMax = 0.5f;
            panel.alpha = 0f;
            float max = 1f;
            fade.alpha = 0f;
            while (time > 0f) {
                float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
                panel.alpha = max * t;
                fade.alpha = fadeMax * t;
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            panel.alpha = 1f;
            fade.alpha = fadeMax;
        }

        /// <summary>
        /// Reverses windowIn, started from onExit, then disables the overlay and deactivates the
        /// panel.
        /// </summary>
        private IEnumerator windowOut()
        {
            UIPanel panel = system.inspector.battleResultWindow.GetComponent<UIPanel>();
            UI2DSprite fade = system.inspector.battleFadeTop;
            float kTime = 0.3f;
            float time = kTime;
            float fadeMax = 0.5f;
            panel.alpha = 1f;
            fade.alpha = fadeMax;
            while (time > 0f) {
                float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
                panel.alpha = (1f - t);
                fade.alpha = fadeMax * (1f - t);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            panel.alpha = 0f;
            fade.alpha = 0f;
            fade.enabled = false;
            panel.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Plays the one-shot clear text effect and a second effect with PlayCount 0 at the same
        /// position; only the second is stored, so onExit can destroy it.
        /// </summary>
        private void playClearEffect()
        {
            GameObject window = system.inspector.battleResultWindow;
            SsSprite sprite = system.playUiEffect("effect_result_clear_txt_eff1_ssa", window.transform,
                new Vector3(30f, 290f));
            SsSprite loop = system.playUiEffect("effect_result_clear_txt_eff2_loop_ssa", window.transform,
                new Vector3(30f, 290f));
            loop.PlayCount = 0;
            loopEffect_ = loop;
        }

        /// <summary>
        /// Only boxes with DropBoxItem type 6 do anything. The unit is looked up in getKajitamas by
        /// the box id, which must be a key there. A unit with extend 0 gets the detail window; any
        /// other extend value gets the extend window once, tracked by extendKajitamas_, and a
        /// repeat gets nothing. The coroutine waits until the window's back callback fires, keeping
        /// isOpenDialog_ true so touches cannot skip meanwhile.
        /// </summary>
        private IEnumerator dropOpen(DropBoxItem drop)
        {
            if (drop.type == 6) {
                // Cleared here so a touch made before this point does not carry over past the
                // window.
                isForceAnimateEnd = false;
                isOpenDialog_ = true;
                var isResultEnd = false;
                game.character.Kajitama kajitama = getKajitamas[drop.id];
                if (kajitama.extend == 0) {
                    system.openDialog(game.scene.doll.UiDollDetailWindow.moniker, () =>
                    {
                        var obj = GameObject.Find(game.scene.doll.UiDollDetailWindow.moniker.name);
                        var window = obj.GetComponent<game.scene.doll.UiDollDetailWindow>();
                        window.play(kajitama);
                        window.setCallbackBack(() =>
                        {
                            // On back the window's panel depth is set to 1, then the wait below is
                            // released.
                            window.ngui.GetComponent<UIPanel>().depth = 1;
                            isResultEnd = true;
                        });
                    });
                } else if (!extendKajitamas_.Contains(kajitama)) {
                    //解放ダイアログ
                    system.openDialog(game.scene.doll.UiDollExtendWindow.moniker, () =>
                    {
                        var obj = GameObject.Find(game.scene.doll.UiDollExtendWindow.moniker.name);
                        var window = obj.GetComponent<game.scene.doll.UiDollExtendWindow>();

                        window.play(kajitama, 1);
                        // Recorded when the window opens, so later boxes of the same unit skip it.
                        extendKajitamas_.Add(kajitama);
                        window.setCallbackBack(() =>
                        {
                            window.ngui.GetComponent<UIPanel>().depth = 1;
                            isResultEnd = true;
                        });
                    });
                } else {
                    isResultEnd = true;
                }
                while (!isResultEnd) {
                    yield return new WaitForEndOfFrame();
                }
                isOpenDialog_ = false;
            }
        }

        /// <summary>
        /// Reveals the drop boxes one at a time, opening box 0 at once. With more than five boxes
        /// the row first scrolls left by BoxOffset per step, opening the box that slides under the
        /// frame, until the last five are in view; then the frame steps right up to four times.
        /// Example with 8 boxes: box 0, scrolling opens 1 to 3, frame steps open 4 to 7. With 3
        /// boxes there is no scroll and the frame opens 1 and 2. Finally a scrolled row slides back
        /// to its start.
        /// </summary>
        private IEnumerator getItemWait()
        {
            int itemMax = getItemBoxs_.Count;
            if (itemMax <= 0) {
                getItemSelectWaku_.gameObject.SetActive(false);
                yield break;
            }
            if (itemMax > 0) {
                foreach (var box in getItemBoxs_) {
                    box.SetActive(true);
                }
                getItemSelectWaku_.gameObject.SetActive(true);
                int selectIndex = 0;
                DropBoxItem drop = openBox(selectIndex, true);
                getItemNameLabel_.enabled = true;
                getItemNameLabel_.text = getItemNames_[selectIndex];
                yield return new WaitForSeconds(0.3f);
                yield return system.StartCoroutine(dropOpen(drop));
                // scrollMax is the number of scroll steps, for example 7 boxes need 2.
                if (itemMax > 5) {
                    int scrollMax = itemMax - 5;
                    int scrollCount = 0;
                    while (scrollMax > 0) {
                        if (isForceAnimateEnd) {
                            yield break;
                        }
                        float kTime = 0.2f;
                        float time = kTime;
                        Quaternion position = getItemParent_.transform.localRotation;
                        while (time > 0f) {
                            float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
                            // x is the completed steps plus the eased fraction of the current one,
                            // for example step 2 at t 0.5 gives -93 * 2 - 46.5 = -232.5.
                            getItemParent_.transform.localPosition =
                                new Vector3((-BoxOffset) * scrollCount - (BoxOffset * t), position.y, position.z);
                            yield return new WaitForEndOfFrame();
                            time -= Time.deltaTime;
                        }
                        scrollCount++;
                        // Set exactly after the loop so steps do not drift with frame timing.
                        getItemParent_.transform.localPosition = new Vector3((-BoxOffset) * scrollCount, position.y,
                            position.z);
                        selectIndex++;
                        drop = openBox(selectIndex, true);
                        getItemNameLabel_.enabled = true;
                        getItemNameLabel_.text = getItemNames_[selectIndex];
                        yield return new WaitForSeconds(0.3f);
                        yield return system.StartCoroutine(dropOpen(drop));
                        scrollMax--;
                    }
                }
                if (itemMax > 1) {
                    // Four frame moves reach the last of five visible slots; fewer boxes need
                    // itemMax - 1 moves, for example 3 boxes need 2.
                    int selectCount = 4;
                    if (itemMax < 5) {
                        selectCount = itemMax - 1;
                    }
                    while (selectCount > 0) {
                        if (isForceAnimateEnd) {
                            yield break;
                        }
                        float kTime = 0.3f;
                        float time = kTime;
                        Vector3 position = getItemSelectWaku_.transform.localPosition;
                        while (time > 0f) {
                            float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
                            getItemSelectWaku_.transform.localPosition =
                                new Vector3((position.x + (BoxOffset * t)), position.y, position.z);
                            yield return new WaitForEndOfFrame();
                            time -= Time.deltaTime;
                        }
                        getItemSelectWaku_.transform.localPosition =
                            new Vector3((position.x + (BoxOffset)), position.y, position.z);
                        selectIndex++;
                        drop = openBox(selectIndex, true);
                        getItemNameLabel_.enabled = true;
                        getItemNameLabel_.text = getItemNames_[selectIndex];
                        yield return new WaitForSeconds(0.3f);
                        yield return system.StartCoroutine(dropOpen(drop));
                        selectCount--;
                    }
                }
                getItemSelectWaku_.SetActive(false);
                getItemNameLabel_.enabled = false;
                // Slides the row from its scrolled x back to 0 over 0.4 s, for example from -279
                // after three scroll steps.
                if (itemMax > 5) {
                    float kTime = 0.4f;
                    float time = kTime;
                    float startX = getItemParent_.transform.localPosition.x;
                    while (time > 0f) {
                        if (isForceAnimateEnd) {
                            yield break;
                        }
                        float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
                        getItemParent_.transform.localPosition = new Vector3(startX - startX * t, 0f, 0f);
                        yield return new WaitForEndOfFrame();
                        time -= Time.deltaTime;
                    }
                    getItemParent_.transform.localPosition = new Vector3(0f, 0f, 0f);
                }
            }
        }

        /// <summary>
        /// Applies the finished state whether the animations completed or were skipped. Every box
        /// is opened without effects, the frame and name are hidden, the row is reset, and all
        /// gauges and labels are set from the live levels. The coin counters get their final
        /// values, then the scroll view and the box colliders are enabled.
        /// </summary>
        private void resultAnimateEnd()
        {
            int itemMax = getItemBoxs_.Count;
            for (int cnt = 0; cnt < itemMax; cnt++) {
                openBox(cnt, false);
            }
            getItemSelectWaku_.SetActive(false);
            getItemNameLabel_.enabled = false;
            getItemParent_.transform.localPosition = new Vector3(0f, 0f, 0f);
            setExp(-1, false);
            for (int cnt = 0; cnt < system.getPlayerCharacters.Count - 1; cnt++) {
                setExp(cnt, false);
            }
            game.common.ngui.SystemFontNumber rupee = getCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            rupee.setValueImmidiate(money_);
            game.common.ngui.SystemFontNumber questRupee = questCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            questRupee.setValueImmidiate(questMoney_);
            game.common.ngui.SystemFontNumber dropRupee = dropCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            dropRupee.setValueImmidiate(system.getDropMoney());

            system.onSe("sse_0031.akb");
            scrollView_.enabled = true;
            for (int cnt = 0; cnt < getItemBoxs_.Count; cnt++) {
                boxColiderActive(cnt);
            }
        }

        /// <summary>
        /// Returns how much the snapshot level still needs for the next level, for the player with
        /// index -1 or a unit otherwise. Example: if calculateLevelToExperience gives 100 for the
        /// current level and 250 for the next, a total of 160 gives maxExp 150 minus nowExp 60, so
        /// 90. The float result is truncated to int.
        /// </summary>
        private int nextExp(int index)
        {
            game.common.Level playerLevel = oldPlayerLevel_;
            if (index >= 0) {
                playerLevel = oldUnitLevels_[index];
            }
            int level = playerLevel.level;
            long totalExp = playerLevel.totalExperience;
            long pre = playerLevel.calculateLevelToExperience(level);
            float nowExp = totalExp - pre;
            long max = playerLevel.calculateLevelToExperience(level + 1);
            float maxExp = max - pre;
            float needExp = maxExp - nowExp;
            return (int)needExp;
        }

        /// <summary>
        /// Sets a gauge and its labels instantly. isOld chooses the snapshot or the live level:
        /// PlayerParam's level for the player, the character's Kajitama level for a unit. The rate
        /// is the share of the current level's span already earned, for example 60 of 150 gives
        /// 0.4.
        /// </summary>
        private void setExp(int index, bool isOld)
        {
            game.common.Level playerLevel = oldPlayerLevel_;
            if (!isOld) {
                playerLevel = game.data.PlayerParam.instance().level;
            }
            game.common.Gauge selectGauge = expGauge_;
            UILabel selectExpLabel = playerExpLabel_;
            UILabel selectLvLabel = playerLvLabel_;
            if (index >= 0) {
                playerLevel = oldUnitLevels_[index];
                if (!isOld) {
                    game.character.Kajitama kajitama = system.getPlayerCharacters[index].character.toKajitama();
                    playerLevel = kajitama.level;
                }
                selectGauge = unitLvGages_[index];
                selectExpLabel = unitExpLabels_[index];
                selectLvLabel = unitLvLabels_[index];
            }
            int level = playerLevel.level;
            long pre = playerLevel.calculateLevelToExperience(level);
            long totalExp = playerLevel.totalExperience;
            float nowExp = totalExp - pre;
            long max = playerLevel.calculateLevelToExperience(level + 1);
            float maxExp = max - pre;
            float rate = nowExp / maxExp;
            selectGauge.setRateInstantly(rate);
            selectLvLabel.text = playerLevel.level.ToString();
            if (index >= 0) {
                selectLvLabel.transform.FindChild("Lv_num").GetComponent<UILabel>().text = playerLevel.level.ToString();
            }
            // At or above the level's max the label shows a dash instead of the remaining amount.
            if (playerLevel.level >= playerLevel.max) {
                selectExpLabel.text = "-";
            } else {
                selectExpLabel.text = "あと" + (maxExp - nowExp).ToString();
            }
        }

        /// <summary>
        /// Adds one chunk of experience to the snapshot level and animates the gauge to the new
        /// rate. The remaining label is set from nextExp before the add. A gauge left full by the
        /// previous chunk is first reset to empty, so a level-up shows as fill, reset, fill.
        /// </summary>
        private void addExp(int index, int addExp)
        {
            int need = nextExp(index);

            game.common.Level playerLevel = oldPlayerLevel_;
            game.common.Gauge selectGauge = expGauge_;
            UILabel selectExpLabel = playerExpLabel_;
            UILabel selectLvLabel = playerLvLabel_;
            if (index >= 0) {
                playerLevel = oldUnitLevels_[index];
                selectGauge = unitLvGages_[index];
                selectExpLabel = unitExpLabels_[index];
                selectLvLabel = unitLvLabels_[index];
            }
            if (selectGauge.rate == 1f) {
                selectGauge.setRateInstantly(0f);
            }
            selectLvLabel.text = playerLevel.level.ToString();
            if (index >= 0) {
                selectLvLabel.transform.FindChild("Lv_num").GetComponent<UILabel>().text = playerLevel.level.ToString();
            }
            selectExpLabel.text = "あと" + need.ToString();
            playerLevel.add(addExp);
            long pre = playerLevel.calculateLevelToExperience(playerLevel.level);
            long totalExp = playerLevel.totalExperience;
            float nowExp = totalExp - pre;
            long max = playerLevel.calculateLevelToExperience(playerLevel.level + 1);
            float maxExp = max - pre;

            float rate = nowExp / maxExp;
            // A rate of exactly 0 means the chunk ended on a level boundary; it and a maxed level
            // are shown as full. Example: need 90, add 90: the level rises, nowExp is 0, so the
            // gauge fills, and the next call resets it.
            if (rate == 0f || playerLevel.level >= playerLevel.max) {
                rate = 1f;
            }
            selectGauge.setRate(rate);
        }

        /// <summary>
        /// Writes the remaining amount, or a dash when the snapshot level is at or above its max;
        /// the level animations call it every frame while counting down.
        /// </summary>
        private void updateExpLavel(int index, int value)
        {
            UILabel label = playerExpLabel_;
            game.common.Level playerLevel = oldPlayerLevel_;
            if (index >= 0) {
                label = unitExpLabels_[index];
                playerLevel = oldUnitLevels_[index];
            }
            if (playerLevel.level >= playerLevel.max) {
                label.text = "-";
            } else {
                label.text = "あと" + value.ToString();
            }
        }

        /// <summary>
        /// Spends getPlayerExp_ one level at a time. Each pass takes at most what the snapshot
        /// level still needs, passes it to addExp, and counts the label from need down to need
        /// minus the chunk over 0.8 s. When the snapshot level changed it plays the level-up sounds
        /// and effect. Example: 200 gained with 90 needed gives a 90 chunk with a level-up, then up
        /// to 110 more. Its isAnimates entry is added at the start and removed on a normal end or
        /// at max level; a skip returns without removing it.
        /// </summary>
        private IEnumerator playerLvAnimate(List<bool> isAnimates)
        {
            long getExp = getPlayerExp_;
            isAnimates.Add(true);
            while (getExp > 0L) {
                if (isForceAnimateEnd) {
                    yield break;
                }
                long exp = getExp;
                int startLevel = oldPlayerLevel_.level;
                long pre = oldPlayerLevel_.calculateLevelToExperience(startLevel);
                long before = oldPlayerLevel_.totalExperience;
                float nowExp = before - pre;
                long next = oldPlayerLevel_.calculateLevelToExperience(startLevel + 1);
                float maxExp = next - pre;
                

                // A maxed level stops the loop even if experience remains.
                if (startLevel >= oldPlayerLevel_.max) {
                    isAnimates.RemoveAt(0);
                    yield break;
                }

                float need = maxExp - nowExp;
                // The chunk is the smaller of the remaining gain and the need.
                if (need < exp) {
                    exp = (long)need;
                }

                float startExp = need;
                float endExp = need - exp;
                addExp(-1, (int)exp);
                float time = 0.8f;
                while (time > 0f) {
                    if (isForceAnimateEnd) {
                        yield break;
                    }
                    // t runs linearly from 0 to 1 over 0.8 s; with need 90 and a chunk of 90 the
                    // label shows 45 halfway.
                    float t = 1.0f - (time / 0.8f);
                    float value = startExp * (1f - t) + endExp * t;
                    updateExpLavel(-1, (int)value);
                    time -= Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                updateExpLavel(-1, (int)endExp);
                getExp -= exp;
                if (startLevel != oldPlayerLevel_.level) {
                    updateExpLavel(-1, 0);
                    system.onSe("sse_0024.akb");
                    system.onSe("sse_0025.akb");
                    system.onSe("se_0050.akb"); //レベルアップ
                    Transform LeftTop = system.inspector.battleResultWindow.transform.FindChild("LeftTop");
                    SsSprite effect = system.playUiEffect("effect_result_rankup_ssa", LeftTop.transform, new Vector3(0f, 0f, 0f));
                    effect.transform.localPosition = new Vector3(340f, -460f, 0f);
                    // At max level the live values replace the snapshot so the labels settle
                    // there.
                    if (oldPlayerLevel_.level >= oldPlayerLevel_.max) {
                        setExp(-1, false);
                    }
                    yield return new WaitForSeconds(0.2f);
                }
            }
            isAnimates.RemoveAt(0);
        }

        /// <summary>
        /// Same stepping as playerLvAnimate for the unit at index, but every unit spends the same
        /// system.totalUnitExp. There is an extra 0.2 s pause after each chunk, plus 0.3 s after a
        /// level-up, whose effect plays on the unit's icon.
        /// </summary>
        private IEnumerator unitLvAnimate(int index, List<bool> isAnimates)
        {
            game.character.Kajitama kajitama = system.getPlayerCharacters[index].character.toKajitama();
            long getExp = system.totalUnitExp;
            isAnimates.Add(true);
            while (getExp > 0L) {
                if (isForceAnimateEnd) {
                    yield break;
                }
                long exp = getExp;
                game.common.Level level = oldUnitLevels_[index];
                int startLevel = level.level;
                int nowLevel = level.level;
                long pre = level.calculateLevelToExperience(nowLevel);
                long now = level.totalExperience;
                if (nowLevel >= level.max) {
                    isAnimates.RemoveAt(0);
                    yield break;
                }
                float nowExp = now - pre;
                long next = level.calculateLevelToExperience(nowLevel + 1);
                float maxExp = next - pre;

                float need = maxExp - nowExp;
                // The chunk is the smaller of the remaining gain and the need.
                if (need < exp) {
                    exp = (long)need;
                }

                float startExp = need;
                float endExp = need - exp;
                // 経験値をつける

                addExp(index, (int)exp);
                float time = 0.8f;
                while (time > 0f) {
                    if (isForceAnimateEnd) {
                        yield break;
                    }
                    float t = 1.0f - (time / 0.8f);
                    float value = startExp * (1f - t) + endExp * t;
                    updateExpLavel(index, (int)value);
                    time -= Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                updateExpLavel(index, (int)endExp);

                getExp -= exp;
                // A change in the snapshot level means this chunk completed a level.
                if (startLevel != oldUnitLevels_[index].level) {
                    updateExpLavel(index, 0);

                    system.onSe("sse_0024.akb");
                    system.onSe("sse_0025.akb");
                    system.onSe("se_0050.akb"); //レベルアップ
                    GameObject icon = dollIcons_[index];
                    SsSprite sprite = system.playUiEffect("effect_result_doll_lvup_ssa", icon.transform,
                        new Vector3(55f, -70f, 0f));
                    sprite.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
                    if (oldUnitLevels_[index].level >= oldUnitLevels_[index].max) {
                        setExp(index, false);
                    }
                    yield return new WaitForSeconds(0.3f);
                }
                yield return new WaitForSeconds(0.2f);
            }
            isAnimates.RemoveAt(0);
        }

        /// <summary>
        /// Starts the player and all unit animations in parallel and uses isAnimates as a counter:
        /// each adds one entry on start and removes one on a normal finish, so an empty list means
        /// all have ended. Then every gauge is set from its live level; on a skip this is left to
        /// resultAnimateEnd.
        /// </summary>
        private IEnumerator expWait()
        {
            var isAnimates = new List<bool>();
            system.StartCoroutine(playerLvAnimate(isAnimates));
            for (int cnt = 0; cnt < (system.getPlayerCharacters.Count - 1); cnt++) {

                system.StartCoroutine(unitLvAnimate(cnt, isAnimates));
            }

            while (isAnimates.Count > 0) {
                if (isForceAnimateEnd) {
                    yield break;
                }
                yield return new WaitForEndOfFrame();
            }
            setExp(-1, false);
            for (int cnt = 0; cnt < system.getPlayerCharacters.Count - 1; cnt++) {
                setExp(cnt, false);
            }
        }

        /// <summary>
        /// Starts the three coin counters from 0 toward money_, questMoney_ and the drop money, and
        /// waits until every counter reports its target. It then stops them and writes the exact
        /// values. On a skip it returns early and resultAnimateEnd writes the final values instead.
        /// </summary>
        private IEnumerator moneyAnimate()
        {


            game.common.ngui.SystemFontNumber moneyText =
                getCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            game.common.ngui.SystemFontNumber questMoneyText =
                questCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            game.common.ngui.SystemFontNumber dropMoneyText =
                dropCoinLavel_.GetComponent<game.common.ngui.SystemFontNumber>();
            moneyText.setValue(0L, money_);
            moneyText.start();
            questMoneyText.setValue(0L, questMoney_);
            questMoneyText.start();
            dropMoneyText.setValue(0L, system.getDropMoney());
            dropMoneyText.start();
            // The loop ends only on exact equality with all three targets; getDropMoney is read
            // again on each check.
            while (moneyText.value != money_ || questMoneyText.value != questMoney_ || dropMoneyText.value != system.getDropMoney()) {
                if (isForceAnimateEnd) {
                    yield break;
                }
                yield return new WaitForEndOfFrame();
            }
            moneyText.stop();
            moneyText.setValueImmidiate(money_);
            questMoneyText.stop();
            questMoneyText.setValueImmidiate(questMoney_);
            dropMoneyText.stop();
            dropMoneyText.setValueImmidiate(system.getDropMoney());
        }
    }
}
