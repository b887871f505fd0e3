/*
 * Asset holding an ordered sprite list, with indexing, enumeration and a deep copy that keeps
 * parent links.
 */
using System.Collections.Generic;

using UnityEngine;

namespace lib
{
	namespace sprite
	{
		public class SpriteList : ScriptableObject
		{
			[SerializeField]
			public List<Sprite> sprites_;
			
			public Sprite this[ int no ]
			{
    			get
				{
					return sprites_[ no ];
				}
			}
			
			public Sprite[] cloneFull()
			{
				Sprite[] sprites = new Sprite[ sprites_.Count ];
				for( int i = 0; i < sprites_.Count; i++ )
				{
					sprites[ i ] = sprites_[ i ].clone();
				}
				for( int i = 0; i < sprites_.Count; i++ )
				{
					// Parent links are rebuilt by index so each clone points at the cloned parent;
					// parents outside the list are not assigned here.
					int no = sprites_.IndexOf( sprites_[ i ].parent_ );
					if( no >= 0 )
					{
						sprites[ i ].parent = sprites[ no ];
					}
				}
				return sprites;
			}
			
			public List<Sprite> getList()
			{
				return sprites_;
			}
			
			public List<Sprite>.Enumerator GetEnumerator()
			{
   				return sprites_.GetEnumerator();
			}
		}
	}
}
