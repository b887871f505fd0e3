/*
 * Holds twelve tutorial panel layouts as a jagged array of ints. Each row has 24 values between 0
 * and 3, written in groups of three, and rows 8 and 9 hold identical values.
 */
using UnityEngine;

namespace game.scene.battle2.state
{
	public class TutorialPanelDefine
	{
		/// <summary>
		/// The trailing numbers count from 1, so the row marked 1 is panels[0] and the row marked
		/// 12 is panels[11].
		/// </summary>
		public static readonly int[][] panels = {

			new int[]{ 1,2,1, 2,0,0, 1,2,1, 0,1,2, 2,1,2,  //1
					   1,2,1, 2,1,0, 0,0,1 },
		
			new int[]{ 1,2,1, 2,0,0, 1,2,1, 0,1,2, 2,0,1,  //2
					   1,2,1, 2,1,0, 0,0,1 },
		
			new int[]{ 2,2,1, 2,0,0, 2,0,2, 0,1,2, 1,0,1,  //3
					   1,2,1, 1,1,0, 0,0,1 },
		
			new int[]{ 2,2,1, 2,0,0, 2,3,2, 0,1,2, 1,0,1,  //4
					   1,2,1, 1,0,0, 2,1,1 },
		
			new int[]{ 2,2,1, 2,0,0, 2,3,2, 0,1,2, 1,1,1,  //5
					   1,2,1, 1,0,0, 2,1,1 },
		
			new int[]{ 2,2,1, 2,0,0, 2,1,3, 2,0,1, 1,1,1,  //6
					   1,1,1, 1,3,0, 0,1,1 },
		
			new int[]{ 2,2,2, 2,0,0, 2,3,2, 3,2,0, 1,3,3,  //7
					   0,2,1, 1,2,1, 3,0,0 },
		
			new int[]{ 2,2,2, 2,0,0, 2,3,2, 3,2,0, 1,0,3,  //8
					   3,2,1, 1,0,0, 2,1,3 },
		
			new int[]{ 2,2,2, 2,0,0, 2,3,2, 3,2,0, 1,0,3,  //9
					   3,2,1, 1,0,0, 2,1,3 },
		
			new int[]{ 2,0,0, 2,2,2, 2,0,3, 2,3,2, 1,0,3,  //10
					   3,2,1, 1,0,0, 2,1,3 },
		
			new int[]{ 1,0,0, 2,2,2, 1,2,2, 0,2,2, 2,2,1,  //11
					   0,2,1, 2,0,0, 2,1,0 },
		
			new int[]{ 2,0,1, 2,0,0, 2,2,0, 1,0,0, 1,0,3,  //12
					   1,0,1, 1,2,0, 0,1,3 }
			};
	}
}
