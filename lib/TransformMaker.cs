/*
 * Empty marker component; Renderer2D.setDefault rotates objects carrying it 180 degrees about X.
 */
using UnityEngine;

namespace lib
{
	namespace system
	{
		public class TransformMaker : MonoBehaviour
		{
		}
	}
}
