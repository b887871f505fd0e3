/*
 * Tracks the small SpriteStudio characters of an adventure scene by name. update creates a
 * character through the factory the first time its name appears, then applies one change from a
 * MiniCharaData: a side, a depth priority, or showing or hiding it. Side and priority are stored
 * on each entry, and updateMiniCharaTransform combines them into position, rotation and a scale
 * relative to the sprite's scale when it was added. A shader given through updateMiniCharaShader
 * is applied to every entry, and again whenever one is added.
 */
using System;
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
        /// アドベンチャー用のミニキャラ管理コントローラー
        /// </summary>
        public class MiniCharaController : ControllerBase
        {
            /// <summary>
            /// Record for one name: the sprite, its local scale when added (the base that every
            /// priority scale multiplies), and the last side and priority set. Side and priority
            /// both start at Center.
            /// </summary>
            public class MiniChara
            {
                /// <summary>
                /// ミニキャラ
                /// </summary>
                public SsSprite sprite_; // SpriteStudio

                /// <summary>
                /// 初期スケール
                /// </summary>
                public Vector3 baseScale_; // 初期スケール

                /// <summary>
                /// 配置位置
                /// </summary>
                public MiniCharaData.MiniCharaPositionCategory posCategory_; // 配置位置

                /// <summary>
                /// 配置優先度
                /// </summary>
                public MiniCharaData.MiniCharaPrioCategory prioCategory_; // 配置優先度
            }

            /// <summary>
            /// タグ
            /// </summary>
            public const string kTag = "MiniChara";

            /// <summary>
            /// ミニキャラ親オブジェクト
            /// </summary>
            private GameObject parent_;

            /// <summary>
            /// ミニキャラリスト
            /// </summary>
            private Dictionary<string, MiniChara> miniCharaList_;

            /// <summary>
            /// 取得したシェーダー
            /// </summary>
            private Shader shader_;

            /// <summary>
            /// SpriteStudio作成関数
            /// </summary>
            private Func<string, MiniCharaController, SsSprite> createSpriteStudioFunc_;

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
            /// <param name="func">SpriteStudio作成関数</param>
            public void init(GameObject parent, Func<string, MiniCharaController, SsSprite> func)
            {
                // init finds the SSParent child, which getParent returns, and starts with no
                // characters. It does not call reset.
                parent_ = parent.transform.FindChild("SSParent").gameObject;
                miniCharaList_ = new Dictionary<string, MiniChara>();
                createSpriteStudioFunc_ = func;
                shader_ = null;
                tag_ = kTag;
            }

            /// <summary>
            /// 更新
            /// </summary>
            /// <param name="data">ミニキャラデータ</param>
            public void update(MiniCharaData data)
            {
                // A new name is created only when a factory was given, and new entries start
                // inactive, so a QuickIn switch is needed to show them. Without a factory, the
                // name must already have been added through addMiniChara before a side or priority
                // change.
                if (createSpriteStudioFunc_ != null && !miniCharaList_.ContainsKey(data.Name_))
                {
                    SsSprite charaSprite = createSpriteStudioFunc_(data.Name_, this);
                    addMiniChara(data.Name_, charaSprite);
                }

                // Only one of side, priority and switch is applied per call, in that order.
                if (data.Position_ != MiniCharaData.MiniCharaPositionCategory._NONE_)
                {
                    updateMiniCharaPosition(data);
                }
                else if (data.Prio_ != MiniCharaData.MiniCharaPrioCategory._NONE_)
                {
                    updateMiniCharaPrio(data);
                }
                else if (data.Switch_ != MiniCharaData.MiniCharaSwitchCategory._NONE_)
                {
                    updateMiniCharaSwitch(data);
                }
            }

            /// <summary>
            /// 再初期化
            /// </summary>
            public override void reset()
            {
                // Destroys every character sprite and empties the table.
                deleteMiniChara();
                IsCoroutineStop_ = false;
            }

            /// <summary>
            /// 親オブジェクト取得
            /// </summary>
            public GameObject getParent()
            {
                return parent_;
            }

            /// <summary>
            /// キャラシェーダー更新
            /// </summary>
            /// <param name="shader">シェーダー</param>
            public void updateMiniCharaShader(Shader shader)
            {
                shader_ = shader;
                updateMiniCharaShader();
            }

            /// <summary>
            /// ミニキャラ取得
            /// </summary>
            /// <param name="name">ミニキャラ名</param>
            /// <returns>ミニキャラ</returns>
            public MiniChara getMiniChara(string name)
            {
                // Returns null for an unknown name instead of throwing.
                if (miniCharaList_.ContainsKey(name))
                {
                    return miniCharaList_[name];
                }
                return null;
            }

            /// <summary>
            /// ミニキャラ追加
            /// </summary>
            /// <param name="name">ミニキャラ名</param>
            /// <param name="sprite">ミニキャラSpriteStudio</param>
            public void addMiniChara(string name, SsSprite sprite)
            {
                // The sprite is hidden and its current local scale recorded as the base.
                // Dictionary.Add throws on a duplicate name, so the same name cannot be added
                // twice.
                MiniChara miniChara = new MiniChara();
                sprite.gameObject.SetActive(false);
                miniChara.sprite_ = sprite;
                miniChara.baseScale_ = sprite.transform.localScale;
                miniChara.posCategory_ = MiniCharaData.MiniCharaPositionCategory.Center;
                miniChara.prioCategory_ = MiniCharaData.MiniCharaPrioCategory.Center;

                miniCharaList_.Add(name, miniChara);

                // The stored shader, if any, is reapplied to every entry, including the new one.
                updateMiniCharaShader();
            }

            /// <summary>
            /// ミニキャラ削除
            /// </summary>
            private void deleteMiniChara()
            {
                foreach (String name in miniCharaList_.Keys)
                {
                    // Unity defers Destroy to the end of the frame, while the table is emptied at
                    // once.
                    GameObject.Destroy(miniCharaList_[name].sprite_.gameObject);
                }
                miniCharaList_.Clear();
            }

            /// <summary>
            /// ミニキャラ位置更新
            /// </summary>
            /// <param name="data">ミニキャラデータ</param>
            private void updateMiniCharaPosition(MiniCharaData data)
            {
                // The side is stored, then the transform is recomputed from both stored values, so
                // a later priority change keeps this side.
                miniCharaList_[data.Name_].posCategory_ = data.Position_;
                updateMiniCharaTransform(data.Name_);
            }

            /// <summary>
            /// ミニキャラ優先度更新
            /// </summary>
            /// <param name="data">ミニキャラデータ</param>
            private void updateMiniCharaPrio(MiniCharaData data)
            {
                miniCharaList_[data.Name_].prioCategory_ = data.Prio_;
                updateMiniCharaTransform(data.Name_);
            }

            /// <summary>
            /// ミニキャラ位置・大きさ更新
            /// </summary>
            /// <param name="charaName">ミニキャラ名</param>
            private void updateMiniCharaTransform(string charaName)
            {
                // x comes from the side and is then shifted by the priority. y, z and scale come
                // from the priority alone.
                MiniChara miniChara = miniCharaList_[charaName];

                Vector3 newPos = miniChara.sprite_.transform.localPosition;
                Vector3 newSca = miniChara.sprite_.transform.localScale;

                // Right sits at x 520, rotated 180 about z. Left sits at x 120, rotated 180 about
                // y and z. Center sits at x 320 and keeps whatever rotation it had.
                switch (miniChara.posCategory_)
                {
                    case MiniCharaData.MiniCharaPositionCategory.Right:
                        newPos.x = 520f;
                        miniChara.sprite_.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
                        break;
                    case MiniCharaData.MiniCharaPositionCategory.Left:
                        newPos.x = 120f;
                        miniChara.sprite_.transform.localRotation = Quaternion.Euler(0f, 180f, 180f);
                        break;
                    case MiniCharaData.MiniCharaPositionCategory.Center:
                        newPos.x = 320f;
                        break;
                    default:
                        break;
                }

                // Back: y 620, z -10, 0.76 of base scale, sides moved 70 toward x 320. Front: y
                // 740, z -50, 0.84, sides moved 70 away. Center: y 680, z -30, 0.8. For example,
                // Right with Back gives x 450, Right with Front gives x 590, and Left with Front
                // gives x 50.
                switch (miniChara.prioCategory_)
                {
                    case MiniCharaData.MiniCharaPrioCategory.Back:
                        newPos.y = 620f;
                        newPos.z = -10f;
                        if (miniChara.posCategory_ == MiniCharaData.MiniCharaPositionCategory.Right)
                        {
                            newPos.x -= 70f;
                        }
                        else if (miniChara.posCategory_ == MiniCharaData.MiniCharaPositionCategory.Left)
                        {
                            newPos.x += 70f;
                        }
                        newSca = miniChara.baseScale_ * 0.76f;
                        break;
                    case MiniCharaData.MiniCharaPrioCategory.Front:
                        newPos.y = 740f;
                        newPos.z = -50f;
                        if (miniChara.posCategory_ == MiniCharaData.MiniCharaPositionCategory.Right)
                        {
                            newPos.x += 70f;
                        }
                        else if (miniChara.posCategory_ == MiniCharaData.MiniCharaPositionCategory.Left)
                        {
                            newPos.x -= 70f;
                        }
                        newSca = miniChara.baseScale_ * 0.84f;
                        break;
                    case MiniCharaData.MiniCharaPrioCategory.Center:
                        newPos.y = 680f;
                        newPos.z = -30f;
                        newSca = miniChara.baseScale_ * 0.8f;
                        break;
                    default:
                        break;
                }

                miniChara.sprite_.transform.localPosition = newPos;
                miniChara.sprite_.transform.localScale = newSca;
            }

            /// <summary>
            /// ミニキャラ出入り更新
            /// </summary>
            /// <param name="data">ミニキャラデータ</param>
            private void updateMiniCharaSwitch(MiniCharaData data)
            {
                // Unknown names are ignored, and only QuickIn and QuickOut have an effect,
                // switching the object on or off at once.
                if (miniCharaList_.ContainsKey(data.Name_))
                {
                    GameObject charaObj = miniCharaList_[data.Name_].sprite_.gameObject;
                    if (data.Switch_ == MiniCharaData.MiniCharaSwitchCategory.QuickIn)
                    {
                        charaObj.SetActive(true);
                    }
                    else if (data.Switch_ == MiniCharaData.MiniCharaSwitchCategory.QuickOut)
                    {
                        charaObj.SetActive(false);
                    }
                }
            }

            /// <summary>
            /// ミニキャラシェーダー更新
            /// </summary>
            private void updateMiniCharaShader()
            {
                // Nothing happens until a shader is set. A sprite with no material array, or null
                // entries in it, is skipped.
                if(shader_ != null)
                {
                    foreach (String name in miniCharaList_.Keys)
                    {
                        MiniChara miniChara = miniCharaList_[name];
                        if(miniChara.sprite_._materials != null){
                            foreach (Material m in miniChara.sprite_._materials)
                            {
                                if(m != null){
                                    m.shader = shader_;
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
