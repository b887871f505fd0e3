/*
 * Singleton that caches screen size and its reciprocals. instance() refreshes the cache before
 * returning it, and aspectRatio combines the cached reciprocals with live Screen sizes.
 */
using UnityEngine;

namespace lib
{
	namespace system
	{
		public class Setting {

			public const bool kIsDebug = true;
			public const bool kIsRelease = false;
			
			private float inverseScreenWidth_;
			private float inverseScreenHeight_;
			private int screenWidth_;
			private int screenHeight_;
			
			private bool isUpdate_;

			private Setting()
			{
			}
			
			/// <summary>
			/// Fields start at zero, so the first instance() call computes the reciprocals for any
			/// nonzero screen size.
			/// </summary>
			private static Setting instance_ = new Setting();
			public static Setting instance()
			{
				instance_.update();
				return instance_;
			}

			/// <summary>
			/// True only for macOS and Windows players and editors.
			/// </summary>
			public static bool isDesktop()
			{
				return ( Application.platform == RuntimePlatform.OSXPlayer 
					|| Application.platform == RuntimePlatform.OSXEditor
					|| Application.platform == RuntimePlatform.WindowsPlayer
					|| Application.platform == RuntimePlatform.WindowsEditor );
			}
			
			public int screenWidth
			{
				get
				{
					return Screen.width;
				}
			}
			
			public int screenHeight
			{
				get
				{
					return Screen.height;
				}
			}

			public float inverseScreenWidth
			{
				get
				{
					return inverseScreenWidth_;
				}
			}
			
			public float inverseScreenHeight
			{
				get
				{
					return inverseScreenHeight_;
				}
			}
			
			/// <summary>
			/// Recomputes a reciprocal only when that screen dimension changed since the last call.
			/// </summary>
			private void update()
			{
				isUpdate_ = false;
				
				if( screenWidth_ != Screen.width )
				{
					screenWidth_ = Screen.width;
					inverseScreenWidth_ = 1.0f / screenWidth_;
					if( float.IsNaN( inverseScreenWidth_ ) )
					{
						inverseScreenWidth_ = 0;
					}
					isUpdate_ = true;
				}
				
				if( screenHeight_ != Screen.height )
				{
					screenHeight_ = Screen.height;
					inverseScreenHeight_ = 1.0f / screenHeight_;
					if( float.IsNaN( inverseScreenHeight_ ) )
					{
						inverseScreenHeight_ = 0;
					}
					isUpdate_ = true;
				}
			}
			
			/// <summary>
			/// Larger side over smaller via the cached reciprocals, so 1920x1080 gives about 1.778;
			/// get the object through instance() so the cache matches Screen.
			/// </summary>
			public float aspectRatio
			{
				get
				{
					if( screenWidth > screenHeight )
					{
						return screenWidth * inverseScreenHeight;
					}
					else
					{
						return screenHeight * inverseScreenWidth;
					}
				}
			}
		}
	}
}
