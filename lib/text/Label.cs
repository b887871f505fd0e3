/*
 * Wraps a TextMesh on a prefab instance so its text, layout, color and position can be set through
 * one component. The Label sits on an object whose transform parent acts as a container. Assigning
 * a parent attaches that container to a SpriteBatch, a Renderer2D or a plain transform. Start
 * resolves the parent, sets the label's depth from the parent's camera and z_, and resets the
 * container's rotation and scale. The make overloads instantiate the prefab and return the Label
 * found in it.
 */
using UnityEngine;
using System;
using lib.sprite;
using lib.system;

namespace lib.text
{
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(TextMesh))]
	public class Label : MonoBehaviour
	{
		public GameObject parent_;

		private GameObject label_ = null;
		private TextMesh mesh_ = null;
		private MeshRenderer renderer_ = null;

		public	float 			z_					= 0;

		private void Awake()
		{
			label_		= gameObject;
			mesh_		= label_.GetComponent<TextMesh>();
			renderer_	= label_.GetComponent<MeshRenderer>();
		}

		private void Start()
		{
			float	z	= z_;

			// When no parent was set, the container's own parent is used, so transform.parent must
			// exist at this point.
			if(parent_ == null && transform.parent.parent != null)
			{
				parent_	= transform.parent.parent.gameObject;
			}

			label_ = gameObject;
			// Going through the property re-attaches the container to parent_ by the same rules as
			// any later assignment.
			this.parent = parent_;
			label_.SetActive(true);

			mesh_		= label_.GetComponent<TextMesh>();
			renderer_	= label_.GetComponent<MeshRenderer>();

			Camera	camera	= parent_.camera;
			Vector3	lp		= label_.transform.localPosition;
			if(camera != null)
			{
				// Depth counts back from the far end of the clip range. For example, near 0.3, far
				// 1000, camera z -10 and z_ 5 give 999.7 - 10 - 5 = 984.7.
				lp.z = (camera.farClipPlane - camera.nearClipPlane) + camera.transform.localPosition.z - z;
			}else{
				// Without a camera z_ is only negated, so a larger z_ moves the label toward
				// negative z.
				lp.z = -z;
			}
			label_.transform.localPosition = lp;

			mesh_.transform.parent.localRotation = Quaternion.identity;
			// Under a SpriteBatch the container keeps unit scale. Otherwise its y scale is -1,
			// mirroring the text vertically.
			if(parent_.GetComponent<SpriteBatch>() != null)
			{
				mesh_.transform.parent.localScale = Vector3.one;
			}else{
				mesh_.transform.parent.localScale = new Vector3(1.0f, -1.0f, 1.0f);
			}
			// This overwrites any size set before Start; through the size property it reads back
			// as 48.
			mesh_.fontSize = 24;
			label_.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}

		/// <summary>
		/// The target must have run Awake so that its renderer_ and mesh_ are set. Position is
		/// copied last through setLeftTop, which keeps the target's z.
		/// </summary>
		public void copyTo(Label other)
		{
			other.renderer_.material.color	= renderer_.material.color;
			other.renderer_.material.shader	= renderer_.material.shader;

			other.text		= text;
			other.alignment	= alignment;
			other.anchor	= anchor;
			other.name		= name;
			other.size		= size;

			other.setLeftTop(left, top);
		}

		public void setColor(byte r, byte g, byte b)
		{
			// Bytes are scaled to 0..1. The three-argument Color sets alpha to 1, so call setAlpha
			// after this.
			renderer_.material.color = new Color(r/255.0f, g/255.0f, b/255.0f);
		}

		public void setAlpha(byte a)
		{
			// Reads the current material color so only the alpha channel changes.
			Color	c = renderer_.material.color;
			c.a = a/255.0f;
			renderer_.material.color = c;
		}

		public string text
		{
			get
			{
				return mesh_.text;
			}

			set
			{
				// Plain text turns rich-text parsing off so markup is shown literally; the
				// richText setter below turns it on.
				mesh_.richText	= false;
				mesh_.text		= value;
			}
		}

		public string richText
		{
			set
			{
				mesh_.richText	= true;
				mesh_.text		= value;
			}
		}

		public TextAlignment alignment
		{
			get
			{
				return mesh_.alignment;
			}

			set
			{
				mesh_.alignment = value;
			}
		}

		public TextAnchor anchor
		{
			get
			{
				return mesh_.anchor;
			}

			set
			{
				mesh_.anchor = value;
			}
		}

		public int size
		{
			get
			{
				// The reported size is twice the TextMesh font size and the setter halves it with
				// a shift, so odd values lose one: setting 25 stores 12 and reads back 24.
				return mesh_.fontSize * 2;
			}

			set
			{
				mesh_.fontSize = value >> 1;
			}
		}

		public GameObject parent
		{
			set
			{
				// A null value is ignored and parent_ keeps its old value.
				if(value != null)
				{
					// The container is first added to the Renderer2D on the batch's own parent,
					// then reparented under the batch itself at unit scale.
					if(value.GetComponent<SpriteBatch>() != null)
					{
						value.transform.parent.gameObject.GetComponent<Renderer2D>().addChild(label_.transform.parent.gameObject);
						label_.transform.parent.parent = value.transform;
						label_.transform.parent.transform.localScale = Vector3.one;

						parent_ = value;

					}else if(value.GetComponent<Renderer2D>() != null) {
						// A Renderer2D receives the container through addChild; any other object
						// simply becomes the container's transform parent.
						value.GetComponent<Renderer2D>().addChild(label_.transform.parent.gameObject);
					}else{
						label_.transform.parent.parent = value.transform;
					}

					parent_ = value;
				}
			}
		}

		public void setShader(Shader shader)
		{
			renderer_.material.shader = shader;
		}

		public void setLeftTop(float left, float top)
		{
			mesh_.transform.localPosition = new Vector3(left, top, mesh_.transform.localPosition.z);
		}

		public float left
		{
			get
			{
				return mesh_.transform.localPosition.x;
			}

			set
			{
				mesh_.transform.localPosition = new Vector3(value, mesh_.transform.localPosition.y, mesh_.transform.localPosition.z);
			}
		}

		public float top
		{
			get
			{
				return mesh_.transform.localPosition.y;
			}

			set
			{
				mesh_.transform.localPosition = new Vector3(mesh_.transform.localPosition.x, value, mesh_.transform.localPosition.z);
			}
		}

		public float lineSpacing
		{
			get
			{
				return mesh_.lineSpacing;
			}

			set
			{
				mesh_.lineSpacing = value;
			}
		}

		public void show()
		{
			label_.SetActive(true);
		}

		public void hide()
		{
			label_.SetActive(false);
		}

		public bool isVisible()
		{
			return label_.activeSelf;
		}

		public static Label make(GameObject parent)
		{
			// The prefab is loaded from Resources on every call.
			UnityEngine.Object	labelPrefab	= Resources.Load("Library/label/LabelPrefab");

			GameObject	label	= (Instantiate(labelPrefab) as GameObject);
			if(parent != null)
			{
				label.transform.parent = parent.transform;
			}
			// The local transform is reset after parenting, so the instance sits at the parent's
			// origin with identity rotation and unit scale.
			label.transform.localPosition = Vector3.zero;
			label.transform.localRotation = Quaternion.identity;
			label.transform.localScale = Vector3.one;

			return label.GetComponentInChildren<Label>();
		}

		public static Label make(Renderer2D renderer)
		{
			UnityEngine.Object	labelPrefab	= Resources.Load("Library/label/LabelPrefab");

			GameObject	label	= (Instantiate(labelPrefab) as GameObject);
			// Same as the overload above, except the instance is handed to the Renderer2D through
			// addChild before its transform is reset.
			renderer.addChild(label);
			label.transform.localPosition = Vector3.zero;
			label.transform.localRotation = Quaternion.identity;
			label.transform.localScale = Vector3.one;

			return label.GetComponentInChildren<Label>();
		}

	}
}
