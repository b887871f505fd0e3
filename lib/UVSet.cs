/*
 * Asset pairing texture UV rectangles with tags by index, plus the texture size. Lookups go by
 * index or tag, and set copies a rectangle into a sprite as corner coordinates.
 */
using System.Collections.Generic;

using UnityEngine;

namespace lib
{
	namespace sprite
	{
		public class UVSet : ScriptableObject
		{
			#region プロパティ

			/// <summary>
			/// Get and set both copy the list, so callers never share the stored list.
			/// </summary>
			public List<Rect> uvs
			{
				get
				{
					return new List<Rect>( uv_ );
				}
				
				set
				{
					uv_ = new List<Rect>( value );
				}
			}
			
			public List<string> tags
			{
				get
				{
					return new List<string>( tag_ );
				}
				
				set
				{
					tag_ = new List<string>( value );
				}
			}

			public int textureWidth
			{
				get
				{
					return textureWidth_;
				}
				
			}

			public int textureHeight
			{
				get
				{
					return textureHeight_;
				}
			}
			
			#endregion
			
			#region メンバ変数

			[SerializeField]
			private List<Rect> uv_;

			[SerializeField]
			private List<string> tag_;
			
			[SerializeField]
			private int textureWidth_;
			
			[SerializeField]
			private int textureHeight_;
			
			#endregion
			
			public void setTextureSize( int w, int h )
			{
				textureWidth_ = w;
				textureHeight_ = h;
			}
			
			/// <summary>
			/// Returns the first matching index, or -1 after a warning when the tag is absent.
			/// </summary>
			public int findId( string tag )
			{
				int id = tag_.IndexOf( tag );
				if( id < 0 )
				{
					Debug.LogWarning( "UVSet#findId:" + tag );
				}

				return id;
			}
			
			public Rect uv( int no )
			{
				return uv_[ no ];
			}
			
			public string tag( int no )
			{
				return tag_[ no ];
			}
			
			public void set( Sprite target, int id )
			{
				// Passes the min and max corners: Rect(0.25, 0.5, 0.25, 0.25) gives 0.25, 0.5,
				// 0.5, 0.75.
				target.setUV( uv_[ id ].x, uv_[ id ].y, uv_[ id ].x + uv_[ id ].width, uv_[ id ].y + uv_[ id ].height );
				target.update();
			}
			
			public void setWithSize( Sprite target, int id )
			{
				set( target, id );
				// Runs after set has applied the UV.
				target.setSizeAtTextureRegion();
			}
			
			public static UVSet create()
			{
				return ScriptableObject.CreateInstance<UVSet>();
			}
			
			public int getCount()
			{
				return uv_.Count;
			}
			
			/// <summary>
			/// The lists are copied and Rect is a value type, so editing the clone leaves the
			/// original untouched.
			/// </summary>
			public UVSet clone()
			{
				UVSet clone = create();
				clone.uv_ = new List<Rect>( uv_ );
				clone.tag_ = new List<string>( tag_ );
				clone.textureWidth_ = textureWidth_;
				clone.textureHeight_ = textureHeight_;
				
				return clone;
			}
		}
	}
}
