/*
 * Changes the texture region a UI2DSprite draws by building a new Sprite over the same texture.
 */
using UnityEngine;

namespace game.common.ngui
{
    /// <summary>
    /// UI2DSprite の拡張
    /// </summary>
    public static class UI2DSpriteExtension
    {
        /// <summary>
        /// 描画するテクスチャ領域を差し替える
        /// </summary>
        public static void setTextureRegion(this UI2DSprite sprite, Rect region)
        {
            var current = sprite.sprite2D;
            // A sprite without sprite2D is left as it is.
            if(current == null)
                return;
            // The new pivot is the bottom-left corner.
            sprite.sprite2D = Sprite.Create(current.texture, region, Vector2.zero);
        }
    }
}
