/*
 * Holds one textured quad (position relative to an optional parent sprite, offset, size, pivot, UV
 * rectangle, color, priority and an optional 2D affine) and turns it into draw commands for a
 * SpriteBatch. apply() builds a list of a texture command plus a four-vertex, two-triangle polygon
 * and keeps it in commandCache_ until clearCache() drops it; the set… methods such as setLeftTop,
 * setSize, setColor and setUV clear the cache, while plain property setters, setOffset, show and
 * hide do not. Vertex positions come from walking the parent chain, summing each ancestor's
 * left/top and, when parent affines are enabled, applying ancestor affines from the root down
 * before this sprite's own. The nested VertexUpdater writes a freshly built polygon into a batch's
 * vertex, color and UV arrays.
 */
using System;
using UnityEngine;

using lib.math;
namespace lib.sprite {

public class Sprite : ScriptableObject {
  /// <summary>
  /// Private so instances come through create() and ScriptableObject.CreateInstance; the color
  /// starts as opaque white so the texture shows untinted.
  /// </summary>
  private Sprite() {
    diffuse_ = new Color32(255, 255, 255, 255);
  }

  public static Sprite create() {
    return CreateInstance<Sprite>();
  }

  internal void setParentBatch(SpriteBatch batch) {
    parentBatch_ = batch;
  }

  //画像ロード時に例外を発生できないおかしな仕様があるため
  internal void checkParent(SpriteBatch batch) {
    // Throws whenever the asking batch differs from the one recorded by setParentBatch, including
    // when none was recorded yet.
    if (parentBatch_ != batch) {
      throw new InvalidOperationException("スプライトが多重登録:"
                                          + this.name + "/" + this.name_);
    }
  }

  //パラメータ関係のコピー
  public Sprite copyFrom(Sprite other) {
    // affine_, isEffectiveParentAffine_, isUpdate_, extra_ and the batch link are not copied, and
    // parent_ is the same reference, so the copy sits under the same parent.
    x_ = other.x_;
    y_ = other.y_;
    z_ = other.z_;
    offsetX_ = other.offsetX_;
    offsetY_ = other.offsetY_;
    width_ = other.width_;
    height_ = other.height_;
    s_ = other.s_;
    t_ = other.t_;
    u_ = other.u_;
    v_ = other.v_;
    diffuse_ = other.diffuse_;
    texture_ = other.texture_;
    uvset_ = other.uvset_;
    isVisible_ = other.isVisible_;
    centerX_ = other.centerX_;
    centerY_ = other.centerY_;
    parent_ = other.parent_;
    // Goes through the name setter, so the ScriptableObject name is updated as well.
    name = other.name_;

    clearCache();
    return this;
  }


  //パラメータ関係のコピー
  //上のcopyFromを逆にしただけ。パラメータはクラスのインスタンスごとに持つ。
  public Sprite copyTo(Sprite other) {
    // Returns other, so chained calls continue on the target, not on this sprite.
    return other.copyFrom(this);
  }

  /*----- SpriteBatchが提供するリンクに関して -----*/
  internal void linkBatch(SpriteBatch.Link link) {
    spriteLink_ = link;
  }

  internal SpriteBatch.Link getLink() {
    return spriteLink_;
  }

  internal bool isUpdate() {
    // True if this sprite or any ancestor had update() called since its own vertices were last
    // built; makeVertexCommand resets only this sprite's flag.
    return isUpdate_ || ((parent_ != null) ? parent_.isUpdate() : false);
  }

  public bool isVisible() {
    return isVisible_;
  }

  /*----- 頂点を直接操る -----*/

  internal VertexUpdater makeUpdater() {
    // The polygon is built right away, which also resets isUpdate_.
    return new VertexUpdater(this);
  }

  /*----- 渡来のパラメータ関係(描画の時か、アニメ時に変化) -----*/

  //隠ぺい型インターフェイス
  public Sprite parent {
    set {
      parent_ = value;
    }
  }

  public string name {
    get {
      return name_;
    }
    set {
      // 親子関係作るのMoveToとかつかうとScriptableObjectのname使い回しに
      // つながっていた。なのでname=する時にScriptableObjectのnameを更新して
      // やることにした。どちらも名前の使い回しという事にして使い分けると
      // 衝突しにくくなるかな。
      base.name = name_ = value;
    }
  }

  public void show() {
    isVisible_ = true;
  }

  public void hide() {
    isVisible_ = false;
  }

  public void enableEffectiveParentAffine() {
    isEffectiveParentAffine_ = true;
  }

  public void disableEffectiveParentAffine() {
    isEffectiveParentAffine_ = false;
  }

  public void setExtra(System.Object extra) {
    // Held weakly, so the extra object can be collected once nothing else refers to it.
    extra_ = new System.WeakReference(extra);
  }

  public T getExtra<T>() {
    // Gives default(T) when nothing was set or the object was collected; a live target of another
    // type makes the cast throw InvalidCastException.
    System.Object target = extra_ == null ? null : extra_.Target;
    return target == null ? default(T) : (T)target;
  }

  /*-----
    単一スプライトのパラメータ関係(アニメなどで変化)
  ----- */

  public void setLeftTop(float x, float y) {
    // Stores the difference from the base position; with x_ = 10, setLeftTop(30, 5) gives offsetX_
    // = 20 and left = 30.
    offsetX_ = x - x_;
    offsetY_ = y - y_;
    clearCache();
  }

  /// <summary>
  /// Unlike setLeftTop this leaves commandCache_ alone, so apply() keeps returning the old command
  /// until clearCache() is called.
  /// </summary>
  public void setOffset(float left, float top) {
    offsetX_ = left;
    offsetY_ = top;
  }

  public float offsetX {
    get {
      return offsetX_;
    }
    set {
      offsetX_ = value;
    }
  }

  public float offsetY {
    get {
      return offsetY_;
    }
    set {
      offsetY_ = value;
    }
  }

  public float left {
    get {
      // Base position plus offset, both measured from the parent's left/top.
      return x_ + offsetX_;
    }
    set {
      offsetX_ = value - x_;
    }
  }

  public float top {
    get {
      return y_ + offsetY_;
    }
    set {
      offsetY_ = value - y_;
    }
  }

  //ルートからの絶対座標を得る
  public Vector2 absolute {
    get {
      Vector2 abs = new Vector2(left, top);
      // Adds each ancestor's left/top up to the root, the same total calculateCoord reaches
      // recursively.
      for (Sprite p = parent_; p != null; p = p.parent_) {
        abs.x += p.left;
        abs.y += p.top;
      }
      return abs;
    }
  }

  public void setPriority(float z) {
    z_ = z;
    clearCache();
  }

  public float priority {
    get {
      return z_;
    }
  }

  public void setSize(float width, float height) {
    width_ = width;
    height_ = height;
    // The pivot is reset to the middle, so setSize(64, 32) gives center (32, 16); set
    // centerX/centerY after this to move it.
    centerX_ = width * 0.5f;
    centerY_ = height * 0.5f;
    clearCache();
  }

  public void setSizeAtTexture() {
    // Needs texture_ set; uses the whole texture's pixel size.
    setSize(texture_.width, texture_.height);
  }

  public void setSizeAtTextureRegion() {
    // Size from the UV span: s_ = 0.25 and u_ = 0.75 on a 256-wide texture give width 128.
    float uRegion = u_ - s_;
    float vRegion = v_ - t_;
    setSize(uRegion * texture_.width, vRegion * texture_.height);
  }

  public float width {
    get {
      return width_;
    }
    set {
      width_ = value;
    }
  }

  public float height {
    get {
      return height_;
    }
    set {
      height_ = value;
    }
  }

  public void setColor(ref Color32 diffuse) {
    // Components are copied into diffuse_, so later changes to the caller's variable do not reach
    // the sprite.
    diffuse_.a = diffuse.a;
    diffuse_.r = diffuse.r;
    diffuse_.g = diffuse.g;
    diffuse_.b = diffuse.b;
    clearCache();
  }

  public void setColor(Color32 diffuse) {
    setColor(ref diffuse);
  }

  public Color32 color {
    get {
      return diffuse_;
    }
  }

  public void setColor(byte r, byte g, byte b, byte a) {
    diffuse_.r = r;
    diffuse_.g = g;
    diffuse_.b = b;
    diffuse_.a = a;
    clearCache();
  }

  public void setColor(byte r, byte g, byte b) {
    setColor(r, g, b, 255);
  }

  public void setAlpha(byte a) {
    diffuse_.a = a;
    clearCache();
  }

  public byte alpha {
    set {
      setAlpha(value);
    }
    get {
      return diffuse_.a;
    }
  }

  public void setTexture(Texture texture) {
    texture_ = texture;
    clearCache();
  }

  public Texture texture {
    get {
      return texture_;
    }
  }

  public void setUV(float s, float t, float u, float v) {
    s_ = s;
    t_ = t;
    u_ = u;
    v_ = v;
    clearCache();
  }

  public void setUV(Vector4 uv) {
    setUV(uv.x, uv.y, uv.z, uv.w);
  }

  //解析用。直にUVを指定する場合に短形描画仕様につきUの値に注意
  public UVSet getUVSet() {
    // setUV and setTextureRegion do not update uvset_, so it can differ from the UV that is drawn.
    return uvset_;
  }

  public void setTextureRegion(int x, int y, int w, int h) {
    if (texture_ != null) {
      // Pixel rectangle to normalized UV: on a 256×128 texture, (64, 32, 32, 64) gives s = 0.25, t
      // = 0.25, u = 0.375, v = 0.75; without a texture nothing changes.
      float texWidth = 1.0f / texture_.width;
      float texHeight = 1.0f / texture_.height;
      s_ = texWidth * x;
      t_ = texHeight * y;
      u_ = texWidth * (x + w);
      v_ = texHeight * (y + h);
      clearCache();
    }
  }

  public Vector4 uv {
    get {
      return new Vector4(s_, t_, u_, v_);
    }
  }

  public void setAffine(Affine2D affine) {
    affine_ = affine;
    clearCache();
  }

  public Affine2D affine {
    get {
      return affine_;
    }
  }

  /// <summary>
  /// Same value as priority.
  /// </summary>
  public float z() {
    return z_;
  }

  public float centerX {
    set {
      centerX_ = value;
    }
    get {
      return centerX_;
    }
  }

  public float centerY {
    set {
      centerY_ = value;
    }
    get {
      return centerY_;
    }
  }

  /*-----
    描画コマンドにして返す。親が変更になっていない限りはキャッシュ済のコマンドを返す
  ----- */
  internal SpriteBatch.Command apply() {
    if (commandCache_ == null) {
      // Capacity two: the texture command first, then the vertices.
      var command = new SpriteBatch.Command.List(2);
      command.add(new SpriteBatch.Command.Texture(texture_));
      command.add(makeVertexCommand());

      commandCache_ = command;
    }

    return commandCache_;
  }

  //とにかく頂点なので、ポリゴンクラスで渡しておく。
  private SpriteBatch.Command.Polygon makeVertexCommand() {
    isUpdate_ = false;

    SpriteBatch.Command.Polygon command = new SpriteBatch.Command.Polygon(4);

    if (isVisible_) {
      //あえてキャッシュせずに計算する
      float x, y;
      // Absolute top-left of this sprite, summed from the root down.
      calculateCoord(out x, out y);

      Vector2[] result = null;
      //親子の反映、単独の反映の順番。
      //後から単独で回転させているように見えるが、実際は逆に回転してから親子取得とみなせる
      if (isEffectiveParentAffine_) {
        // Corners relative to the pivot, in order top-left, top-right, bottom-left, bottom-right,
        // so affines act around the center.
        result = new Vector2[] {
                   new Vector2(-centerX_, -centerY_),
                   new Vector2(-centerX_ + width_, -centerY_),
                   new Vector2(-centerX_, -centerY_ + height),
                   new Vector2(-centerX_ + width, -centerY_ + height),
                 };
        // Applies the ancestors' affines, then this sprite's own.
        calculateAffine(result);

        for (int i = 0; i < result.Length; ++i) {
          // Adding centerX_ + x moves pivot-relative corners back to absolute space; with no
          // affine, corner 0 lands at (x, y).
          result[i].x += centerX_ + x;
          result[i].y += centerY_ + y;
        }
      } else if (affine_ != null) {
        // Used only when parent affines are off; the result is read at indices 0 to 3 in the same
        // corner order as above.
        result = affine_.transform(x, y, width_, height_,
                                   centerX_, centerY_);
      }

      //Yの符号を反転する
      if (result != null) {
        // Y is negated so downward-growing sprite coordinates become upward-growing; s/u pair with
        // left/right and t/v with top/bottom.
        command
        .add(new SpriteBatch.Command.Vertex(result[0].x, -result[0].y, z_, ref diffuse_, s_, t_))
        .add(new SpriteBatch.Command.Vertex(result[1].x, -result[1].y, z_, ref diffuse_, u_, t_))
        .add(new SpriteBatch.Command.Vertex(result[2].x, -result[2].y, z_, ref diffuse_, s_, v_))
        .add(new SpriteBatch.Command.Vertex(result[3].x, -result[3].y, z_, ref diffuse_, u_, v_));
      } else {
        command
        .add(new SpriteBatch.Command.Vertex(x, -y, z_, ref diffuse_, s_, t_))
        .add(new SpriteBatch.Command.Vertex(x + width_, -y, z_, ref diffuse_, u_, t_))
        .add(new SpriteBatch.Command.Vertex(x, -(y + height_), z_, ref diffuse_, s_, v_))
        .add(new SpriteBatch.Command.Vertex(x + width_, -(y + height_), z_, ref diffuse_, u_, v_));
      }
    } else {
      // Hidden sprites still emit four vertices, collapsed to the origin, so the vertex count
      // stays fixed while nothing is drawn.
      command
      .add(new SpriteBatch.Command.Vertex(0f, 0f, z_, ref diffuse_, s_, t_))
      .add(new SpriteBatch.Command.Vertex(0f, 0f, z_, ref diffuse_, u_, t_))
      .add(new SpriteBatch.Command.Vertex(0f, 0f, z_, ref diffuse_, s_, v_))
      .add(new SpriteBatch.Command.Vertex(0f, 0f, z_, ref diffuse_, u_, v_));
    }
    // Triangles (0,1,2) and (1,3,2) share the 1–2 diagonal and cover the quad.
    return command.triangle(0, 1, 2).triangle(1, 3, 2);
  }

  protected void calculateCoord(out float x, out float y) {
    // Recursion reaches the root first, then each level adds its own left/top on the way back.
    x = 0f;
    y = 0f;
    if (parent_ != null) {
      parent_.calculateCoord(out x, out y);
    }
    x += left;
    y += top;
  }

  protected void calculateAffine(Vector2[] coords) {
    if (parent_ != null) {
      // Moves corners from this pivot's frame to the parent pivot's frame: left = 10, centerX = 8
      // and parent centerX = 20 give offsetX = -2, so corner -8 becomes -10.
      float offsetX = this.left + this.centerX - parent_.centerX;
      float offsetY = this.top + this.centerY - parent_.centerY;
      //親の中心を原点とした座標を自分の中心を原点とした座標系の位置づけにする
      //ただ原点移動させているだけ。移動したらゼロから計算しなおすのが面倒なだけ
      for (int i = 0; i < coords.Length; ++i) {
        coords[i].x += offsetX;
        coords[i].y += offsetY;
      }

      // The recursion applies the root's affine first, then each descendant's down to the parent.
      parent_.calculateAffine(coords);

      //親の座標計算が終わったら戻す。
      //この場所は親の中心を原点とした座標系
      for (int i = 0; i < coords.Length; ++i) {
        // Undoes the shift so this sprite's affine below works around its own pivot.
        coords[i].x -= offsetX;
        coords[i].y -= offsetY;
      }
    }
    //ここは自分の中心から見た自分の座標系になっているので、続けて計算しても以下略
    if (affine_ != null) {
      affine_.transform(coords);
    }
  }


  public void update() {
    // Stays set until this sprite's vertices are next built.
    isUpdate_ = true;
  }

  public void clearCache() {
    // The next apply() rebuilds both the texture and vertex commands.
    commandCache_ = null;
  }

  public Sprite clone() {
    return create().copyFrom(this);
  }

  public override string ToString() {
    return "rect=" + left + ", " + top + " - " + width_ + ", " + height_
           + "\nuv = " + s_ + ", " + t_ + " - " + u_ + ", " + v_
           + "\ncolor=" + diffuse_.ToString();
  }

  internal class VertexUpdater : lib.sprite.VertexUpdater {
    private SpriteBatch.Command.Polygon command_;
    internal VertexUpdater(Sprite sprite) {
      // Built once, so later changes to the sprite are not seen by this updater.
      command_ = sprite.makeVertexCommand();
    }

    public void point(Vector3[] vertices, SpriteBatch.Link link) {
      command_.updatePoint(vertices, link);
    }

    public void color(Color32[] colors, SpriteBatch.Link link) {
      command_.updateColor(colors, link);
    }

    public void uv(Vector2[] uvs, SpriteBatch.Link link) {
      command_.updateUv(uvs, link);
    }

    public void invisible(Vector3[] vertices, float z, SpriteBatch.Link link) {
      // Writes four consecutive vertices from link.top to the origin; z is stored as link.far - z,
      // so far 100 and z 3 give 97.
      int v = link.top;
      z = link.far - z;
      for (int i=0; i < 4; ++i, ++v) {
        vertices[v].x = 0f;
        vertices[v].y = 0f;
        vertices[v].z = z;
      }
    }
  }

  [SerializeField]
  private bool isVisible_ = true;
  [SerializeField]
  private string name_ = "";
  [SerializeField]
  internal Sprite parent_;
  [SerializeField]
  internal float x_;
  [SerializeField]
  internal float y_;
  [SerializeField]
  private float z_;
  /// <summary>
  /// Not serialized, so offsets start at zero when the asset is loaded.
  /// </summary>
  private float offsetX_;
  private float offsetY_;
  [SerializeField]
  private float width_;
  [SerializeField]
  private float height_;
  [SerializeField, Range(0f, 1f)]
  private float s_;
  [SerializeField, Range(0f, 1f)]
  private float t_;
  [SerializeField, Range(0f, 1f)]
  private float u_ = 1f;
  [SerializeField, Range(0f, 1f)]
  private float v_ = 1f;
  [SerializeField]
  private float centerX_;
  [SerializeField]
  private float centerY_;

  //TransformのMatrixを2Dにしたものと考えると良い
  protected Affine2D affine_;

  [SerializeField]
  private Color32 diffuse_;

  [SerializeField]
  private Texture texture_;
  //アプリ実行中に変更されなければ、これとprefabになっているものを使いまわす
  protected SpriteBatch.Command commandCache_;
  //アニメなどで頻繁に更新されていれば、何回も呼び出さない
  [SerializeField]
  private bool isUpdate_;

  /// <summary>
  /// Set by setParentBatch and compared in checkParent.
  /// </summary>
  private SpriteBatch parentBatch_;

  //描画コマンドを反映させると、インデックスとかが変わるので、1フレームの間しか無効
  private SpriteBatch.Link spriteLink_;

  //拡張データを追加
  private System.WeakReference extra_;

  //テクスチャの単位でなく、ピクセルの単位でUVを指定して、楽する
  [SerializeField]
  private UVSet uvset_;

  //後から再計算しなくていいので、クラスに持っておく。
  private bool isEffectiveParentAffine_;
}
}//end of namespace lib.sprite
