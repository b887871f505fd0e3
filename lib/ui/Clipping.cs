/*
 * Builds a clipping mask for a Renderer2D object. On Start it creates a child SpriteBatch tagged
 * Clipping, using the shader found as Sprite/SpriteShaderWithWriteStencil. The batch holds one
 * sprite with alpha 0, placed at left_, top_ and sized width_ by height_. update copies the
 * current fields onto that sprite and refreshes it, so later edits to the public fields take
 * effect only through update.
 */
using System;
using UnityEngine;
using lib.sprite;
using lib.tween;
using lib.input;
using lib.system;

namespace lib.ui
{
	[RequireComponent(typeof(Renderer2D))]
	public class Clipping : MonoBehaviour
	{
		private lib.sprite.Sprite	filler_	= null;

		public	float	left_			= 0.0f;
		public	float	top_			= 0.0f;
		public	float	width_			= 1.0f;
		public	float	height_			= 1.0f;

		public float left		{ get { return left_; } }
		public float top		{ get { return top_; } }
		public float width		{ get { return width_; } }
		public float height		{ get { return height_; } }

		private void Start()
		{
			GameObject		clipping	= new GameObject("Clipping", new Type[]{typeof(SpriteBatch)} );
			SpriteBatch		sb			= clipping.GetComponent<SpriteBatch>();
			sb.setShader(Shader.Find("Sprite/SpriteShaderWithWriteStencil"));
			sb.tag		= "Clipping";

			filler_ = lib.sprite.Sprite.create();
			filler_.setAlpha(0);
			filler_.setLeftTop(left_, top_);
			filler_.setSize(width_, height_);
			filler_.show();
			filler_.name = "ClippingFiller";

			sb.add(filler_);
			clipping.transform.localScale		= Vector3.one;
			clipping.transform.localRotation	= Quaternion.identity;
			// The child's local transform is reset before addChild, so the filler coordinates are
			// relative to this object.
			clipping.transform.localPosition	= Vector3.zero;
			this.GetComponent<Renderer2D>().addChild(clipping);
		}

		public void update()
		{
			filler_.setLeftTop(left_, top_);
			filler_.setSize(width_, height_);

			filler_.update();
		}
	}
}
