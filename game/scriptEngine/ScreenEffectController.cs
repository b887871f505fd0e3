/*
 * Applies a screen-wide colour effect. It picks shaders by index from the list given to init and
 * pushes them to the background, character and mini-character controllers in a single call.
 * Monochrome, sepia and clear each map to fixed indices. reset clears only the stored effect and
 * the pause flag.
 */
using System.Collections.Generic;
using UnityEngine;

using game.util;

namespace game.scriptEngine
{
	public class ScreenEffectController : ControllerBase
	{
		public const string kTag = "ScreenEffect";
		
		private List<Shader> shaderList_;
		private ScreenEffectData.ScreenEffectCategory screenEffect_;

		/*****************************************************************/
		// MonoBehaviour
		/*****************************************************************/
		private void Start () {}
		private void Update() {}
		/*****************************************************************/
		
		public void init (List<Shader> shaderList)
		{
			// パラメータ
			shaderList_ = shaderList;

			// Debug用
			tag_ = kTag;

			// 各変数初期化
			reset();
		}

		public void updateScreenEffect (ScreenEffectData data, BgDataController bgDataController, CharaDataController charaDataController, MiniCharaController miniCharaDataController)
		{
			screenEffect_ = data.ScreenEffect_;
			int shaderIndex = 0;
			int backDropIndex = 0;

			// A category that matches no case, including _NONE_, leaves both indices at 0 and so
			// applies the same shaders as Monochrome.
			switch (screenEffect_) {
				// モノクロ
			case ScreenEffectData.ScreenEffectCategory.Monochrome:
				shaderIndex = 0;
				backDropIndex = 0;
				break;
				// セピア
			case ScreenEffectData.ScreenEffectCategory.Sepia:
				shaderIndex = 1;
				backDropIndex = 1;
				break;
				// クリア
			case ScreenEffectData.ScreenEffectCategory.Clear:
				shaderIndex = 2;
				// This case reads index 3 for the backdrop shader, so shaderList_ needs at least
				// four entries or the lookup below throws ArgumentOutOfRangeException.
				backDropIndex = 3;
				break;
			}

			// シェーダー更新
			Shader spriteShader = shaderList_[shaderIndex];
			// The background receives only the sprite shader, characters receive both shaders, and
			// mini characters receive only the backdrop shader.
			Shader backDropShader = shaderList_[backDropIndex];

			// 背景
			bgDataController.updateBgSpriteShader(spriteShader);
			// キャラクタ
			charaDataController.updateCharaShader(spriteShader, backDropShader);
			// ミニキャラクタ
			miniCharaDataController.updateMiniCharaShader(backDropShader);
		}

		public override void reset()
		{
			screenEffect_ = ScreenEffectData.ScreenEffectCategory._NONE_;

			IsCoroutineStop_ = false;
		}
	}
}
