/*
 * Builds a 256x256 mask texture that is opaque white inside a rectangle and transparent outside,
 * and passes it to each listed SpriteBatch through setStencil. setupArea converts the pixel
 * rectangle into mask coordinates using the DotByDot scale of the first Renderer2D found. update
 * then rasterizes that area into the texture. Start must call setupArea before update, because
 * update reads area_.
 */
using System;
using UnityEngine;
using lib.sprite;
using lib.system;

namespace lib.ui
{
	public class LegacyClipping : MonoBehaviour
	{
		private Texture2D	filler_		= null;

		public	int						left_		= 0;
		public	int						top_		= 0;
		public	int						width_		= 1;
		public	int						height_		= 1;
		[SerializeField]
		private	System.Collections.Generic.List<
											SpriteBatch		>	targets_	= null;

		private	Area				area_		= null;

		public int left			{ get { return left_; } }
		public int top			{ get { return top_; } }
		public int width		{ get { return width_; } }
		public int height		{ get { return height_; } }

		private void Start()
		{
			// Point filtering and clamp wrapping keep the mask's edge hard and stop it from
			// repeating.
			filler_ = new Texture2D(256, 256, TextureFormat.ARGB32, false, false);
			filler_.filterMode	= FilterMode.Point;
			filler_.anisoLevel	= 1;
			filler_.hideFlags	= HideFlags.DontSave;
			filler_.wrapMode	= TextureWrapMode.Clamp;

			setupArea();
			update();

			foreach(var it in targets_)
			{
				// The stencil is handed out after update, so targets receive an already filled
				// texture.
				it.setStencil(filler_);
			}
		}

		private void setupArea()
		{
			Renderer2D		el		= GameObject.FindObjectOfType(typeof(Renderer2D)) as Renderer2D;
			lib.system.Environment	env		= el.environment;
			Setting			setting	= Setting.instance();
			Vector2			scale	= DotByDot.scale(env.width, env.height, el.attachType);

			int	left	= 0;
			int	width	= 0;
			int	top		= 0;
			int	height	= 0;
			if(Mathf.Abs((scale.x - 1.0f)) < float.Epsilon && Mathf.Abs((scale.y) - 1.0f) < float.Epsilon)
			{
				left	= left_;
				width	= width_;
				top		= top_;
				height	= height_;

			}else if(Mathf.Abs((scale.x - 1.0f)) < float.Epsilon) {
				left	= left_;
				width	= width_;
				// When only x is unscaled, this first value is the full screen height in
				// environment units. It is used only to centre top by half the difference from
				// env.height, and is then overwritten by the rectangle's own height.
				height	= Mathf.FloorToInt(setting.screenHeight * env.width * setting.inverseScreenWidth);
				top		= Mathf.FloorToInt(top_ * env.width * setting.inverseScreenWidth) + -((height - env.height) >> 1);
				height	= Mathf.FloorToInt(height_ * env.width * setting.inverseScreenWidth);

			}else{
				top		= top_;
				height	= height_;
				// Mirror of the branch above for the case where height is the unscaled axis: the
				// full width centres left, then width is replaced by the rectangle's width.
				width	= Mathf.FloorToInt(setting.screenWidth * env.height * setting.inverseScreenHeight);
				left	= Mathf.FloorToInt(left_ * env.height * setting.inverseScreenHeight) + -((width - env.width) >> 1);
				width	= Mathf.FloorToInt(width_ * env.height * setting.inverseScreenHeight);
			}

			// scaling
			left	= left * 256 / env.width;
			top		= top * 256 / env.height;
			width	= width * 256 / env.width;
			height	= height * 256 / env.height;

			area_ = new Area(left, top, width, height);
		}

		public void update()
		{
			Color32	one		= new Color32(255, 255, 255, 255);
			Color32	zero	= new Color32(0, 0, 0, 0);

			Color32[]	colors	= new Color32[256*256];
			int			idx		= 0;

			for(int y=0;y<256;y++)
			{
				for(int x=0;x<256;x++)
				{
					// Unity fills pixel arrays row by row from the bottom, so y here counts up
					// from the texture's bottom edge.
					colors[idx++] = area_.isIn(x, y) ? one : zero;
				}
			}
			filler_.SetPixels32(colors);
			filler_.Apply();

		}

		private class Area
		{
			public readonly int		x;
			public readonly int		y;
			public readonly int		w;
			public readonly int		h;
			public Area(int x, int y, int w, int h)
			{
				this.x	= x;
				this.y	= y;
				this.w	= w;
				this.h	= h;
			}

			public bool isIn(int x, int y)
			{
				// Bounds are inclusive on both ends, so an area of width w covers w+1 columns.
				return x >= this.x && x <= this.x+w && y >= this.y && y <= this.y+h;
			}
		}
	}
}
