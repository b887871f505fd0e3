/*
 * Drives one standing character in an adventure scene. init builds a hidden standing-character
 * instance under the standingChara child. update applies one instant change from a CharaData:
 * position, face or emotion balloon. updateCoroutine runs one timed change, a shake or a fade in
 * or out, which the caller runs on a MonoBehaviour. The character texture is cut from the standing
 * texture listed in the definitions given to initDefine, so initDefine must run before the first
 * name change. Shaders given to updateCharaShader are kept and reapplied to the standing sprites
 * and the emotion, and IsCoroutineStop_ pauses both animations frame by frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.scene.adventure;
using game.common;
using game.common.scene;
using game.util;

namespace game
{
    namespace scriptEngine
    {
        /// <summary>
        /// アドベンチャー用のキャラクター管理コントローラー
        /// </summary>
        public class CharaDataController : ControllerBase
        {
            /// <summary>
            /// タグ
            /// </summary>
            public const string kTag = "Chara";

            /// <summary>
            /// キャラ情報
            /// </summary>
            private Dictionary<string, DefineCharaData.Param> defineChara_;

            /// <summary>
            /// 立ち絵プレハブ
            /// </summary>
            private GameObject standingCharaPrefab_;

            /// <summary>
            /// 立ち絵親オブジェクト
            /// </summary>
            private GameObject parent_;

            /// <summary>
            /// SpriteStudio親オブジェクト
            /// </summary>
            private GameObject parentSS_;

            /// <summary>
            /// 立ち絵
            /// </summary>
            private GameObject standingCharaObj_;

            /// <summary>
            /// エモーション
            /// </summary>
            private GameObject emotionObj_;

            /// <summary>
            /// 取得したシェーダー(立ち絵)
            /// </summary>
            private Shader shader_;

            /// <summary>
            /// 取得したシェーダー(エモーション)
            /// </summary>
            private Shader SSShader_;

            /// <summary>
            /// 表情
            /// </summary>
            private CharaData.CharaFaceCategory charaFace_;

            /// <summary>
            /// SpriteStudio作成関数
            /// </summary>
            private Func<CharaData.CharaEmotionCategory, CharaDataController, SsSprite> createSpriteStudioFunc_;

            /// <summary>
            /// Sprite作成関数(立ち絵差し替え用)
            /// </summary>
            private Func<int, string, Rect, Sprite> createSpriteFunc_;

            /// <summary>
            /// 更新
            /// </summary>
            void Start() { }

            /// <summary>
            /// 更新
            /// </summary>
            void Update() { }

            /// <summary>
            /// 初期化
            /// </summary>
            /// <param name="parent">親オブジェクト</param>
            /// <param name="parentSS">SpriteStudio親オブジェクト</param>
            /// <param name="func">SpriteStudio作成関数</param>
            /// <param name="createSpriteFunc">Sprite作成関数(立ち絵差し替え用)</param>
            /// <param name="standingCharaPrefab">立ち絵プレハブ</param>
            public void init(GameObject parent, GameObject parentSS, Func<CharaData.CharaEmotionCategory, CharaDataController, SsSprite> func, Func<int, string, Rect, Sprite> createSpriteFunc, GameObject standingCharaPrefab)
            {
                // FindChild returns null when no child has that name, so init throws on the
                // .gameObject access if either parent lacks its standingChara or SSParent child.
                parent_ = parent.transform.FindChild("standingChara").gameObject;
                parentSS_ = parentSS.transform.FindChild("SSParent").gameObject;
                standingCharaPrefab_ = standingCharaPrefab;
                createSpriteStudioFunc_ = func;
                createSpriteFunc_ = createSpriteFunc;
                // Both shaders start unset, so updateCharaShader() changes nothing until
                // updateCharaShader(shader, SSShader) supplies them.
                shader_ = null;
                SSShader_ = null;
                tag_ = kTag;
                // reset must come before newChara. On a repeated init, reset destroys the previous
                // standing and emotion objects, and newChara then creates a fresh standing
                // instance, so after init the controller holds one standing instance and no
                // emotion.
                reset();
                newChara();
            }

            /// <summary>
            /// キャラ情報初期化
            /// </summary>
            /// <param name="define">キャラ情報</param>
            public void initDefine(Dictionary<string, DefineCharaData.Param> define)
            {
                // The dictionary is kept by reference and keyed by character name. changeChara
                // looks names up in it, so it must be set before the first name change.
                defineChara_ = define;
            }

            /// <summary>
            /// 更新
            /// </summary>
            /// <param name="data">キャラデータ</param>
            public void update(CharaData data)
            {
                // The instance starts with the name _NONE_, so the first CharaData with any other
                // name triggers changeChara. After that, the GameObject name is the record of
                // which character is loaded.
                if (standingCharaObj_.name != data.Name_)
                {
                    changeChara(data.Name_);
                }

                // Only one of position, face and emotion is applied per call, in that priority.
                // For example, data with both Position_ Right and Face_ FaceB moves the character
                // and ignores the face.
                if (data.Position_ != CharaData.CharaPositionCategory._NONE_)
                {
                    updateCharaPosition(data);
                }
                else if (data.Face_ != CharaData.CharaFaceCategory._NONE_)
                {
                    // If the name also changed above, changeChara runs twice in this call. The
                    // first run uses the current face region, which is FaceA after any earlier
                    // changeChara. The second run uses the requested face.
                    updateCharaFace(data);
                }
                else if (data.Emotion_ != CharaData.CharaEmotionCategory._NONE_)
                {
                    updateCharaEmotion(data);
                }
            }

            /// <summary>
            /// 更新(コルーチン)
            /// </summary>
            /// <param name="data">キャラデータ</param>
            /// <param name="mono">mono</param>
            /// <param name="onDone">終了コールバック</param>
            /// <returns></returns>
            public IEnumerator updateCoroutine(CharaData data, MonoBehaviour mono, Action onDone=null)
            {
                // A changed name swaps the sprite here, as in update, before any animation starts.
                if (standingCharaObj_.name != data.Name_)
                {
                    changeChara(data.Name_);
                }

                // Move takes priority over switch. Starting the inner routine on mono and yielding
                // it makes this coroutine wait until the shake or fade has ended.
                if (data.Move_ != CharaData.CharaMoveCategory._NONE_)
                {
                    yield return mono.StartCoroutine(updateCharaMove(data));
                }
                else if (data.Switch_ != CharaData.CharaSwitchCategory._NONE_)
                {
                    yield return mono.StartCoroutine(updateCharaSwitch(data));
                }

                // onDone fires after the chosen animation completes, or straight away when both
                // Move_ and Switch_ are _NONE_.
                if (onDone != null)
                {
                    onDone();
                }
            }

            /// <summary>
            /// キャラチェンジ
            /// </summary>
            /// <param name="name">キャラクター名</param>
            public void changeChara(string name)
            {
                // The GameObject is renamed even when the name has no definition. In that case the
                // previous sprite stays in place and only the face choice is reset.
                standingCharaObj_.name = name;
                // The texture goes onto the adv_char_001 child, while position and fade act on the
                // root object and its own UI2DSprite.
                GameObject changeObj = standingCharaObj_.transform.FindChild("adv_char_001").gameObject;
                UI2DSprite changeSprite = changeObj.GetComponent<UI2DSprite>();
                if (defineChara_.ContainsKey(name))
                {
                    // Face variants sit side by side in the standing texture as 120x508 regions,
                    // 122 pixels apart: FaceA at x 1, FaceB at x 123 and FaceC at x 245. Any other
                    // face value keeps the FaceA region.
                    Rect texRect = new Rect(1f, 3f, 120f, 508f);
                    switch(charaFace_)
                    {
                        case CharaData.CharaFaceCategory.FaceA:
                            break;
                        case CharaData.CharaFaceCategory.FaceB:
                            texRect = new Rect(123f, 3f, 120f, 508f);
                            break;
                        case CharaData.CharaFaceCategory.FaceC:
                            texRect = new Rect(245f, 3f, 120f, 508f);
                            break;
                    }

                    string texName = defineChara_[name].standingTexPath_;
                    string path = "textures/ui_adv/char/"  + texName;
                    // The sprite is built from standingTexPath_ under textures/ui_adv/char/, with
                    // 512 as the factory's first argument. For example, FaceB cuts x 123 to 243
                    // and y 3 to 511.
                    Sprite charaSprite = createSpriteFunc_(512, path, texRect);
                    changeSprite.sprite2D = charaSprite;

                    // Each created sprite is registered with the SpriteDestroyer singleton under
                    // the name of the current AdventureScene moniker.
                    string nameHash = AdventureScene.moniker.name;
                    ISingleton<SpriteDestroyer>.instance().register(nameHash, charaSprite);
                }

                // The face choice lasts for one reload only. It returns to FaceA after every
                // changeChara, so a later name change shows FaceA unless updateCharaFace sets
                // another face first.
                charaFace_ = CharaData.CharaFaceCategory.FaceA;
            }

            /// <summary>
            /// 再初期化
            /// </summary>
            public override void reset()
            {
                // reset destroys the standing and emotion objects without recreating them. After
                // reset alone, standingCharaObj_ is null, and update and updateCoroutine read it,
                // so only init, which follows reset with newChara, leaves the controller ready for
                // use.
                if (standingCharaObj_ != null)
                {
                    deleteChara();
                }

                if (emotionObj_ != null)
                {
                    deleteEmotion();
                }

                // Clearing the pause flag lets animations started afterwards run.
                IsCoroutineStop_ = false;
            }

            /// <summary>
            /// キャラシェーダー更新
            /// </summary>
            /// <param name="shader">シェーダー</param>
            /// <param name="SSShader">SpriteStudioシェーダー</param>
            public void updateCharaShader(Shader shader, Shader SSShader)
            {
                // Both shaders are kept in fields so updateCharaShader() can apply them again
                // later. A null in either one skips its half of the update.
                shader_ = shader;
                SSShader_ = SSShader;
                updateCharaShader();
            }

            /// <summary>
            /// キャラ作成
            /// </summary>
            private void newChara()
            {
                // The standing instance spawns at local (212, -187, 0) under standingChara, the
                // same spot as the Center position, and takes the parent's layer.
                standingCharaObj_ = GameObject.Instantiate(standingCharaPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
                standingCharaObj_.layer = parent_.layer;
                standingCharaObj_.transform.parent = parent_.transform;
                standingCharaObj_.transform.localPosition = new Vector3(212f, -187f, 0f);
                standingCharaObj_.transform.localScale = Vector3.one;
                standingCharaObj_.name = "_NONE_";

                UI2DSprite charaSprite = standingCharaObj_.GetComponent<UI2DSprite>();
                // The root sprite starts fully transparent. Within this controller only
                // updateCharaSwitch raises its alpha, so a FadeIn or QuickIn is what makes the
                // character visible.
                charaSprite.alpha = 0f;
            }

            /// <summary>
            /// キャラ削除
            /// </summary>
            private void deleteChara()
            {
                // Unity defers Destroy to the end of the frame, so the field is nulled at once for
                // the null checks in reset.
                GameObject.Destroy(standingCharaObj_);
                standingCharaObj_ = null;
            }

            /// <summary>
            /// エモーション削除
            /// </summary>
            private void deleteEmotion()
            {
                GameObject.Destroy(emotionObj_);
                emotionObj_ = null;
            }

            /// <summary>
            /// キャラ位置更新
            /// </summary>
            /// <param name="data">キャラデータ</param>
            private void updateCharaPosition(CharaData data)
            {
                // All positions share y -187 and differ only in x: Left 112, Center 212, Right
                // 312, each 100 units from the spawn point. Any other category leaves pos at
                // Vector3.zero, the parent's origin.
                Vector3 pos = Vector3.zero;
                switch (data.Position_)
                {
                    case CharaData.CharaPositionCategory.Right:
                        pos = new Vector3(312f, -187f, 0f);
                        break;
                    case CharaData.CharaPositionCategory.Left:
                        pos = new Vector3(112f, -187f, 0f);
                        break;
                    case CharaData.CharaPositionCategory.Center:
                        pos = new Vector3(212f, -187f, 0f);
                        break;
                    default:
                        break;
                }

                standingCharaObj_.transform.localPosition = pos;
            }

            /// <summary>
            /// キャラ表情更新
            /// </summary>
            /// <param name="data">キャラデータ</param>
            private void updateCharaFace(CharaData data)
            {
                // The face is stored first because changeChara reads charaFace_ to pick the
                // texture region. Calling it with the unchanged name reloads the sprite with that
                // region.
                charaFace_ = data.Face_;
                changeChara(data.Name_);
            }

            /// <summary>
            /// キャラエモーション更新
            /// </summary>
            /// <param name="data">キャラデータ</param>
            private void updateCharaEmotion(CharaData data)
            {
                // Only one emotion exists at a time. The old one is destroyed first, so Clear just
                // removes it and creates nothing.
                if (emotionObj_ != null)
                {
                    deleteEmotion();
                }
                
                if (data.Emotion_ != CharaData.CharaEmotionCategory.Clear)
                {
                    // The factory is given this controller, whose getParent returns the SSParent
                    // object. The returned emotion is then placed at local (224, 300, -10).
                    SsSprite emotionSprite = createSpriteStudioFunc_(data.Emotion_, this);
                    emotionSprite.transform.localPosition = new Vector3(224f, 300f, -10f);
                    emotionObj_ = emotionSprite.gameObject;
                }
            }

            /// <summary>
            /// キャラ動き更新
            /// </summary>
            /// <param name="data">キャラデータ</param>
            /// <returns>コルーチン</returns>
            private IEnumerator updateCharaMove(CharaData data)
            {
                // There are count repetitions, each lasting time seconds and ending with the
                // character snapped back to pos, where it stood when the shake began. A count of 0
                // or less does nothing.
                int count = data.MoveCount_;
                int length = data.MoveLength_;
                float time = data.MoveTime_;
                Vector3 pos = standingCharaObj_.transform.localPosition;

                while (count > 0)
                {

                    // The pause flag is checked only between repetitions. While it is set, the
                    // loop idles one frame at a time without using up a repetition, and a
                    // repetition already under way runs to its end.
                    if (IsCoroutineStop_)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        float nowTime = time;
                        Vector3 move = pos;
                        while (nowTime > 0f)
                        {
                            float param = 0f;
                            switch (data.Move_)
                            {
                                case CharaData.CharaMoveCategory.X:
                                    // X and Y trace one full sine cycle per repetition, as param
                                    // grows from 0 to 2π while nowTime runs down. For example,
                                    // with time 0.4 and 0.1 s elapsed, param is π/2 and the offset
                                    // is +length; at 0.3 s elapsed it is -length.
                                    param = ((time - nowTime) / time) * 360f * Mathf.Deg2Rad;
                                    move.x = pos.x + Mathf.Sin(param) * length;
                                    break;
                                case CharaData.CharaMoveCategory.Y:
                                    param = ((time - nowTime) / time) * 360f * Mathf.Deg2Rad;
                                    move.y = pos.y + Mathf.Sin(param) * length;
                                    break;
                                case CharaData.CharaMoveCategory.Mix:
                                    // Random.Range with int arguments excludes the upper bound, so
                                    // each axis offset is an integer from -length to length-1. For
                                    // example, length 5 gives -5 to 4, redrawn every frame.
                                    int randx = UnityEngine.Random.Range(0, length * 2) - length;
                                    int randy = UnityEngine.Random.Range(0, length * 2) - length;
                                    move.x = pos.x + randx;
                                    move.y = pos.y + randy;
                                    break;
                            }

                            standingCharaObj_.transform.localPosition = move;

                            // Elapsed time follows the frame's deltaTime, so the last frame of a
                            // repetition may pass the end of the cycle. The snap back to pos after
                            // the loop removes any leftover offset.
                            nowTime -= Time.deltaTime;
                            yield return new WaitForEndOfFrame();
                        }

                        count--;
                        // Restoring pos after each repetition keeps repeated shakes from drifting
                        // the character away from its spot.
                        standingCharaObj_.transform.localPosition = pos;
                    }
                }
            }

            /// <summary>
            /// キャラ出入り更新
            /// </summary>
            /// <param name="data">キャラデータ</param>
            /// <returns>コルーチン</returns>
            private IEnumerator updateCharaSwitch(CharaData data)
            {
                // Quick variants zero the duration, so the easing loop is skipped and only the
                // final alpha assignment takes effect. A SwitchTime of 0 or less does the same for
                // the fade variants.
                float nowTime = data.SwitchTime;
                if (data.Switch_ == CharaData.CharaSwitchCategory.QuickIn ||
                    data.Switch_ == CharaData.CharaSwitchCategory.QuickOut)
                {
                    nowTime = 0f;
                }

                UI2DSprite charaSprite = standingCharaObj_.GetComponent<UI2DSprite>();
                // The start alpha is forced first, so a fade begins fully hidden (in) or fully
                // shown (out) whatever the current alpha.
                if (data.Switch_ == CharaData.CharaSwitchCategory.FadeIn ||
                    data.Switch_ == CharaData.CharaSwitchCategory.QuickIn)
                {
                    charaSprite.alpha = 0f;
                }
                else if (data.Switch_ == CharaData.CharaSwitchCategory.FadeOut ||
                    data.Switch_ == CharaData.CharaSwitchCategory.QuickOut)
                {
                    charaSprite.alpha = 1f;
                }
            
                while(nowTime > 0f)
                {
                    if (IsCoroutineStop_)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        // t comes from nowTime and SwitchTime through Easing.time and Easing.ease.
                        // Mathf.Max keeps it at least float.Epsilon, so it never reaches zero or
                        // below.
                        float easingTime = Easing.time(nowTime, data.SwitchTime);
                        float t = Mathf.Max(float.Epsilon, Easing.ease(easingTime));

                        if (data.Switch_ == CharaData.CharaSwitchCategory.FadeIn ||
                            data.Switch_ == CharaData.CharaSwitchCategory.QuickIn)
                        {
                            // Fading in sets alpha to t and fading out sets it to 1 - t, so both
                            // follow the same eased curve in opposite directions.
                            charaSprite.alpha = t;
                        }
                        else if (data.Switch_ == CharaData.CharaSwitchCategory.FadeOut ||
                            data.Switch_ == CharaData.CharaSwitchCategory.QuickOut)
                        {
                            charaSprite.alpha = 1f - t;
                        }

                        yield return new WaitForEndOfFrame();
                        nowTime -= Time.deltaTime;
                    }
                }

                // After the loop, alpha is set exactly to 1 or 0, so the result does not depend on
                // how far the last eased frame got.
                if (data.Switch_ == CharaData.CharaSwitchCategory.FadeIn ||
                    data.Switch_ == CharaData.CharaSwitchCategory.QuickIn)
                {
                    charaSprite.alpha = 1f;
                }
                else if (data.Switch_ == CharaData.CharaSwitchCategory.FadeOut ||
                    data.Switch_ == CharaData.CharaSwitchCategory.QuickOut)
                {
                    charaSprite.alpha = 0f;
                }
            }

            /// <summary>
            /// キャラシェーダー更新
            /// </summary>
            public void updateCharaShader()
            {
                // The standing shader goes onto both the root UI2DSprite, which carries the fade
                // alpha, and the adv_char_001 child, which carries the character texture.
                if(shader_ != null)
                {
                    UI2DSprite adv_charSprite = standingCharaObj_.GetComponent<UI2DSprite>();
                    adv_charSprite.shader = shader_;

                    GameObject charSubObj = standingCharaObj_.transform.FindChild("adv_char_001").gameObject;
                    UI2DSprite charSubSprite = charSubObj.GetComponent<UI2DSprite>();
                    charSubSprite.shader = shader_;
                }

                // The emotion's SpriteStudio materials get SSShader_, skipping null entries. With
                // no emotion shown this does nothing, and an emotion created later by
                // updateCharaEmotion keeps its own shader until this runs again.
                if(SSShader_ != null && emotionObj_ != null)
                {
                    SsSprite charaSpriteSpriteStudio = emotionObj_.GetComponent<SsSprite>();
                    foreach (Material m in charaSpriteSpriteStudio._materials)
                    {
                        if(m != null){
                            m.shader = SSShader_;
                        }
                    }
                }
            }

            /// <summary>
            /// 親オブジェクト取得
            /// </summary>
            public GameObject getParent()
            {
                // Returns the SSParent object found in init, not the standingChara parent.
                return parentSS_;
            }
        }

    }
}
