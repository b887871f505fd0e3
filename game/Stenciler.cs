/*
 * Unity calls OnRenderImage after rendering on camera scripts, so each frame the camera renders is
 * passed to target_ as a setStencilTexture message.
 */
using UnityEngine;

namespace game
{
	namespace scene
	{
		namespace stencil
		{
			public class Stenciler : MonoBehaviour {
				
				[SerializeField]
				GameObject target_ = null;
				[SerializeField]
				GameObject parent_ = null;

				bool isExit_ = false;

				void OnRenderImage(RenderTexture src, RenderTexture dest){
					isExit_ = true;
					target_.SendMessage("setStencilTexture", src);
				}

				// Update is called once per frame
				void Update () {
					if(isExit_){
					}
				}
			}
		}
	}
}
