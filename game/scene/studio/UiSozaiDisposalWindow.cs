using UnityEngine;
using System.Collections.Generic;
using game.data;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.signal;
using game.net;
using game.scene.loading;
using game.scene.main;

namespace game.scene.studio
{
  // ---------------------------------------------------------------------------
  // 素材売却ダイアログ
  // ---------------------------------------------------------------------------
  public class UiSozaiDisposalWindow: SceneBase<UiSozaiDisposalWindow>
  {
    public static readonly SceneName moniker = "ui_sozai_disposal_win";

    protected override bool isRequireResident { get { return false; } }

    // 素材アイコン
    [SerializeField] UiSozaiIcon icon_;
    // 素材名
    [SerializeField] UILabel sozaiName_;
    // 所持数
    [SerializeField] UILabel haveNum_;
    // 売却数
    [SerializeField] UILabel sellNum_;
    // 売却額
    [SerializeField] UILabel sellPrice_;

    // 素材ID
    private int materialId_;
    // 所持数
    private int have_;
    // 売却数
    private int num_;
    // 1個の売却額
    private int sellCost_;

    private bool isConnecting_ = false;

    private System.Action callbackBack_;

    // ---------------------------------------------------------------------------
    // 開始時イベント: "sozai" のアイコンの素材を1個売る状態で開く
    // ---------------------------------------------------------------------------
    protected override void onStart(Parcels parcels)
    {
      UiSozaiIcon sozai = parcels.get("sozai").obtain<UiSozaiIcon>(null);

      materialId_ = sozai.kind;
      have_       = PlayerParam.instance().GetMaterialAmount(materialId_);

      MaterialData data = MasterParam.instance().GetMaterialData()[materialId_];
      sellCost_ = data.sellCost;

      icon_.setAttribute(sozai);
      sozaiName_.text = data.name;
      haveNum_.text   = have_.ToString();

      setNum(1);

      new DialogDepthSetter().setup(ngui);
      createButtonGuarderToBack();
      createBlackFade();
    }

    protected override void onUpdate()
    {
    }

    protected override void onLeave()
    {
    }

    public void setCallbackBack(System.Action callback)
    {
      callbackBack_ = callback;
    }

    // ---------------------------------------------------------------------------
    // 売却数の増減 (1～所持数)
    // ---------------------------------------------------------------------------
    public void onUpButtonPressed()     { setNum(num_ + 1); }
    public void onDownButtonPressed()   { setNum(num_ - 1); }
    public void onUp10ButtonPressed()   { setNum(num_ + 10); }
    public void onDown10ButtonPressed() { setNum(num_ - 10); }

    // ---------------------------------------------------------------------------
    // 売却ボタン
    // ---------------------------------------------------------------------------
    public void onOKButtonPressed()
    {
      if(isConnecting_) return;
      isConnecting_ = true;

      playMetaSeYes();
      Loading.showConnecting();

      WebAPI webAPI = new WebAPI();
      game.net.api.Material material = new game.net.api.Material(webAPI);
      // The coin total is computed here and sent with the count, as weapon and doll sales do.
      material.buy(materialId_, num_, num_ * sellCost_);
      webAPI.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) => {
        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
          Loading.destroy();
          isConnecting_ = false;

          // コインと所持数を更新
          PlayerParam.instance().setMoney((long)material.result("buy")["m"]);
          PlayerParam.instance().updateMaterials(materialId_, have_ - num_);
          UiResidentScene resident = SceneBase<UiResidentScene>.instance();
          if(resident != null)
            resident.updateMoneyNum();

          back();
        }));
      }, (int code, string error, Dictionary<string, object> result) => {
        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
          Loading.destroy();
          isConnecting_ = false;
          openConnectErrorDialog(Language.text(8), null);
        }));
      });
    }

    // ---------------------------------------------------------------------------
    // 戻るボタン
    // ---------------------------------------------------------------------------
    public void onBackButtonPressed()
    {
      if(isConnecting_) return;
      back();
    }

    // ---------------------------------------------------------------------------
    // The callback runs before the window is destroyed, as in the other windows.
    // ---------------------------------------------------------------------------
    private void back()
    {
      if(callbackBack_ != null)
        callbackBack_();

      removeDestroySceneObject();
      destroySceneObject();
    }

    // ---------------------------------------------------------------------------
    // 売却数と売却額を表示
    // ---------------------------------------------------------------------------
    private void setNum(int num)
    {
      num_ = Mathf.Clamp(num, 1, Mathf.Max(have_, 1));

      sellNum_.text   = num_.ToString();
      sellPrice_.text = (num_ * sellCost_).ToString();
    }
  }
}
