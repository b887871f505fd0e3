using UnityEngine;
using game.common;

namespace game.scene.studio
{
  // ---------------------------------------------------------------------------
  // 素材アイコン
  // ---------------------------------------------------------------------------
  public class UiSozaiIcon : MonoBehaviour
  {
    // アイコン画像
    [SerializeField] UI2DSprite icon_;
    // 所持数
    [SerializeField] UILabel num_;
    // ボタン
    [SerializeField] UIButton button_;

    // アイコン画像を作るシーン (setCallback で受け取る)
    private UiSozaiListScene owner_;

    // 素材ID
    private int kind_;
    // 所持数
    private int count_;
    // 表示最大数
    private int max_;

    // 並べ替え用のID
    public int id { get; set; }

    // 素材ID
    public int kind { get { return kind_; } }

    // ---------------------------------------------------------------------------
    // 素材ID・所持数を設定
    // ---------------------------------------------------------------------------
    public void setAttribute(int kind, int count, int max)
    {
      kind_  = kind;
      count_ = count;
      max_   = max;

      // 表示は最大数まで
      num_.text = Mathf.Min(count, max).ToString();

      // The sprite is made by the list scene, which frees its textures when it closes.
      if(owner_ != null)
        new ItemIconSetter().setup(owner_.createTexAndSprite, icon_, kind, (int)game.data.types.ItemType.kMaterial);
    }

    // ---------------------------------------------------------------------------
    // 他のアイコンの内容を写す
    // ---------------------------------------------------------------------------
    public void setAttribute(UiSozaiIcon icon)
    {
      id             = icon.id;
      kind_          = icon.kind_;
      count_         = icon.count_;
      max_           = icon.max_;
      num_.text      = Mathf.Min(count_, max_).ToString();
      icon_.sprite2D = icon.icon_.sprite2D;
    }

    // ---------------------------------------------------------------------------
    // 押された時のコールバック (このアイコンを引数に呼ぶ)
    // ---------------------------------------------------------------------------
    public void setCallback(UiSozaiListScene o, string method)
    {
      owner_ = o;

      EventDelegate ed = new EventDelegate(o, method);
      ed.parameters[0].obj = this;
      button_.onClick.Add(ed);
    }
  }
}
