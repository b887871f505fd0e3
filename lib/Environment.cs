/*
 * Asset storing a target width, height and version string, with their aspect ratio.
 */
using System;

using UnityEngine;

namespace lib
{
	namespace system
	{
		public class Environment : ScriptableObject
		{
			public int width;
			public int height;
			public String version;
			
			/// <summary>
			/// Larger side over smaller: 640x960 gives 1.5, and equal sides give 1.
			/// </summary>
			public float aspectRatio
			{
				get
				{
					if( width > height )
					{
						return ( ( float ) width ) / ( ( float ) height );
					}
					else
					{
						return ( ( float ) height ) / ( ( float ) width );
					}
				}
			}
		}
	}
}
