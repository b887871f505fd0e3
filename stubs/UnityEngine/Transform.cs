// Stand-in for the Unity engine: Transform (the object tree and a simple position/rotation/scale
// hierarchy).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each object's local position, rotation and scale, plus its parent and child links, and
	/// derives world values by walking up the parents. On a placeholder, GetChild makes the missing
	/// children up to the index, where Unity throws for an index out of range. Find also makes a
	/// missing child there, where Unity answers null. root is internal in this stub, while Unity's
	/// is public.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPosition_ = Vector3.zero;
		internal Quaternion localRotation_ = Quaternion.identity;
		internal Vector3 localScale_ = Vector3.one;
		internal Transform parent_;
		internal readonly List<Transform> children_ = new List<Transform>();

		public Vector3 localPosition
		{
			get { return localPosition_; }
			set { localPosition_ = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotation_; }
			set { localRotation_ = value; }
		}

		public Vector3 localScale
		{
			get { return localScale_; }
			set { localScale_ = value; }
		}

		public Vector3 position
		{
			get { return (object)parent_ == null ? localPosition_ : parent_.TransformPoint( localPosition_ ); }
			set { localPosition_ = (object)parent_ == null ? value : parent_.InverseTransformPoint( value ); }
		}

		public Quaternion rotation
		{
			get { return (object)parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
			set { localRotation_ = (object)parent_ == null ? value : Quaternion.inverse( parent_.rotation ) * value; }
		}

		public Vector3 lossyScale
		{
			get { return (object)parent_ == null ? localScale_ : Vector3.scale( parent_.lossyScale, localScale_ ); }
		}

		internal Transform root
		{
			get
			{
				var t = this;
				while( (object)t.parent_ != null ) {
					t = t.parent_;
				}
				return t;
			}
		}

		// Setting the parent keeps the world position, rotation and scale, as in Unity.
		public Transform parent
		{
			get { return parent_; }
			set { setParent( isNull( value ) ? null : value ); }
		}

		internal void setParent( Transform p )
		{
			if( ReferenceEquals( p, parent_ ) ) {
				return;
			}
			for( var t = p; (object)t != null; t = t.parent_ ) {
				if( ReferenceEquals( t, this ) ) {
					Debug.LogError( "Cannot make " + name + " a child of itself" );
					return;
				}
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scl = lossyScale;
			var go = gameObject_;
			bool was = go.activeInHierarchy;

			if( (object)parent_ != null ) {
				parent_.children_.Remove( this );
			}
			parent_ = p;
			if( (object)p != null ) {
				p.children_.Add( this );
			}

			position = pos;
			rotation = rot;
			if( (object)p != null ) {
				Vector3 ps = p.lossyScale;
				localScale_ = new Vector3( div( scl.x, ps.x ), div( scl.y, ps.y ), div( scl.z, ps.z ) );
			} else {
				localScale_ = scl;
			}

			bool now = go.activeInHierarchy;
			if( was != now ) {
				Engine.hierarchyActiveChanged( go, now );
			}
		}

		private static float div( float a, float b )
		{
			return b == 0f ? a : a / b;
		}

		public int childCount
		{
			get { return children_.Count; }
		}

		// On a placeholder, missing children up to index are made (as Find makes them).
		public Transform GetChild( int index )
		{
			while( gameObject_.placeholder_ && index >= children_.Count && index >= 0 ) {
				SceneLoader.blank( "child" + children_.Count, gameObject_, gameObject_.placeholderDepth_ + 1 );
			}
			return children_[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children_.ToArray().GetEnumerator();
		}

		// Finds a child by name, or a descendant by a "a/b/c" path of names (inactive ones too); on
		// a placeholder, a missing child is made.
		public Transform Find( string name )
		{
			if( name == null ) {
				return null;
			}
			Transform t = this;
			foreach( var part in name.Split( '/' ) ) {
				if( part.Length == 0 ) {
					continue;
				}
				Transform next = null;
				foreach( var c in t.children_ ) {
					if( !c.destroyed_ && c.gameObject_.name_ == part ) {
						next = c;
						break;
					}
				}
				if( (object)next == null ) {
					// A placeholder has every child asked of it (Scenes.cs).
					if( !t.gameObject_.placeholder_ ) {
						return null;
					}
					next = SceneLoader.blank( part, t.gameObject_, t.gameObject_.placeholderDepth_ + 1 ).transform_;
					next.gameObject_.named_ = true;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild( string name )
		{
			return Find( name );
		}

		public Vector3 TransformPoint( Vector3 position )
		{
			Vector3 p = localPosition_ + localRotation_ * Vector3.scale( localScale_, position );
			return (object)parent_ == null ? p : parent_.TransformPoint( p );
		}

		public Vector3 InverseTransformPoint( Vector3 position )
		{
			Vector3 p = (object)parent_ == null ? position : parent_.InverseTransformPoint( position );
			p = Quaternion.inverse( localRotation_ ) * ( p - localPosition_ );
			return new Vector3( div( p.x, localScale_.x ), div( p.y, localScale_.y ), div( p.z, localScale_.z ) );
		}

		// Moves along the object's own axes (Space.Self).
		public void Translate( float x, float y, float z )
		{
			position = position + rotation * new Vector3( x, y, z );
		}
	}
}
