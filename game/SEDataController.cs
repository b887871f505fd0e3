/*
 * Plays a sound effect named in a SEData. update looks the name up in the definitions given to
 * initDefine, takes the last '/'-separated part of its path as the file name, and passes it with
 * the defined volume to the play function given to init.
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
        /// アドベンチャー用の効果音データ管理コントローラー
        /// </summary>
        public class SEDataController : ControllerBase
        {
            /// <summary>
            /// タグ
            /// </summary>
            public const string kTag = "SE";
           
            /// <summary>
            /// 音声再生関数
            /// </summary>
            private Action<string, float> playFunc_;

            /// <summary>
            /// 効果音情報
            /// </summary>
            private Dictionary<string, DefineSEData.Param> defineSE_;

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
            public void init(Action<string, float> func)
            {
                playFunc_ = func;
                tag_ = kTag;
                reset();
            }

            /// <summary>
            /// 効果音情報初期化
            /// </summary>
            /// <param name="define">効果音情報</param>
            public void initDefine(Dictionary<string, DefineSEData.Param> define)
            {
                defineSE_ = define;
            }

            /// <summary>
            /// 更新
            /// </summary>
            /// <param name="data">データ</param>
            public void update(SEData data)
            {
                // Names missing from the definitions are ignored with no message. initDefine must
                // set the dictionary before the first update.
                if (defineSE_.ContainsKey(data.Name_))
                {
                    DefineSEData.Param se = defineSE_[data.Name_];

                    // Only the part after the last '/' is passed on. For example, the path
                    // se/system/ok plays ok, and a path with no '/' is passed whole.
                    string[] temp = se.path_.Split('/');
                    string fileName = temp[temp.Length - 1];

                    float volume = se.volume_;
                    
                    playFunc_(fileName, volume);
                }
            }

            /// <summary>
            /// 再初期化
            /// </summary>
            public override void reset()
            {
                // This controller runs no coroutines, so reset only clears the pause flag.
                IsCoroutineStop_ = false;
            }
        }

    }
}
