// Stand-in for the Unity engine: maths types (vectors, quaternion, colours, rect, Mathf, Random,
// LayerMask).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2( float x, float y )
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2( 0f, 0f ); } }
		public static Vector2 one { get { return new Vector2( 1f, 1f ); } }

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)Math.Sqrt( x * x + y * y ); } }

		public static float Dot( Vector2 lhs, Vector2 rhs )
		{
			return lhs.x * rhs.x + lhs.y * rhs.y;
		}

		public void Set( float newX, float newY )
		{
			x = newX;
			y = newY;
		}

		public void Normalize()
		{
			float m = magnitude;
			if( m > 1E-05f ) {
				x /= m;
				y /= m;
			} else {
				x = 0f;
				y = 0f;
			}
		}

		public static Vector2 Lerp( Vector2 a, Vector2 b, float t )
		{
			t = Mathf.Clamp01( t );
			return new Vector2( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t );
		}

		public static Vector2 operator +( Vector2 a, Vector2 b ) { return new Vector2( a.x + b.x, a.y + b.y ); }
		public static Vector2 operator -( Vector2 a, Vector2 b ) { return new Vector2( a.x - b.x, a.y - b.y ); }
		public static Vector2 operator -( Vector2 a ) { return new Vector2( -a.x, -a.y ); }
		public static Vector2 operator *( Vector2 a, float d ) { return new Vector2( a.x * d, a.y * d ); }
		public static Vector2 operator *( float d, Vector2 a ) { return new Vector2( a.x * d, a.y * d ); }
		public static Vector2 operator /( Vector2 a, float d ) { return new Vector2( a.x / d, a.y / d ); }
		public static bool operator ==( Vector2 a, Vector2 b ) { return ( a - b ).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=( Vector2 a, Vector2 b ) { return !( a == b ); }

		public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }
		public static implicit operator Vector3( Vector2 v ) { return new Vector3( v.x, v.y, 0f ); }

		public override bool Equals( object other )
		{
			if( !( other is Vector2 ) ) {
				return false;
			}
			var v = (Vector2)other;
			return x.Equals( v.x ) && y.Equals( v.y );
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ ( y.GetHashCode() << 2 );
		}

		public override string ToString()
		{
			return string.Format( "({0:F1}, {1:F1})", x, y );
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3( float x, float y, float z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3( float x, float y )
		{
			this.x = x;
			this.y = y;
			this.z = 0f;
		}

		public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }
		public static Vector3 one { get { return new Vector3( 1f, 1f, 1f ); } }

		public void Set( float newX, float newY, float newZ )
		{
			x = newX;
			y = newY;
			z = newZ;
		}

		public static Vector3 Lerp( Vector3 a, Vector3 b, float t )
		{
			t = Mathf.Clamp01( t );
			return new Vector3( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t, a.z + ( b.z - a.z ) * t );
		}

		internal static Vector3 scale( Vector3 a, Vector3 b )
		{
			return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z );
		}

		internal float sqrMagnitude { get { return x * x + y * y + z * z; } }

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator *( float d, Vector3 a ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator /( Vector3 a, float d ) { return new Vector3( a.x / d, a.y / d, a.z / d ); }
		public static bool operator ==( Vector3 a, Vector3 b ) { return ( a - b ).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }

		public override bool Equals( object other )
		{
			if( !( other is Vector3 ) ) {
				return false;
			}
			var v = (Vector3)other;
			return x.Equals( v.x ) && y.Equals( v.y ) && z.Equals( v.z );
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ ( y.GetHashCode() << 2 ) ^ ( z.GetHashCode() >> 2 );
		}

		public override string ToString()
		{
			return string.Format( "({0:F1}, {1:F1}, {2:F1})", x, y, z );
		}
	}

	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4( float x, float y, float z, float w )
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public override string ToString()
		{
			return string.Format( "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w );
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion( float x, float y, float z, float w )
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion( 0f, 0f, 0f, 1f ); } }

		// Rotation by z degrees around z, then x around x, then y around y (Unity's order).
		public static Quaternion Euler( float x, float y, float z )
		{
			return axis( 0f, 1f, 0f, y ) * axis( 1f, 0f, 0f, x ) * axis( 0f, 0f, 1f, z );
		}

		private static Quaternion axis( float ax, float ay, float az, float degrees )
		{
			double h = degrees * Math.PI / 360.0;
			float s = (float)Math.Sin( h );
			return new Quaternion( ax * s, ay * s, az * s, (float)Math.Cos( h ) );
		}

		internal static Quaternion inverse( Quaternion q )
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if( n <= 0f ) {
				return identity;
			}
			return new Quaternion( -q.x / n, -q.y / n, -q.z / n, q.w / n );
		}

		public static Quaternion operator *( Quaternion a, Quaternion b )
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v )
		{
			// v + 2w(u x v) + 2 u x (u x v), with u the vector part.
			float cx = q.y * v.z - q.z * v.y;
			float cy = q.z * v.x - q.x * v.z;
			float cz = q.x * v.y - q.y * v.x;
			float ccx = q.y * cz - q.z * cy;
			float ccy = q.z * cx - q.x * cz;
			float ccz = q.x * cy - q.y * cx;
			return new Vector3(
				v.x + 2f * ( q.w * cx + ccx ),
				v.y + 2f * ( q.w * cy + ccy ),
				v.z + 2f * ( q.w * cz + ccz ) );
		}

		public override string ToString()
		{
			return string.Format( "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w );
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color( float r, float g, float b, float a )
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color( float r, float g, float b )
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = 1f;
		}

		public static Color white { get { return new Color( 1f, 1f, 1f, 1f ); } }
		public static Color black { get { return new Color( 0f, 0f, 0f, 1f ); } }
		public static Color gray { get { return new Color( 0.5f, 0.5f, 0.5f, 1f ); } }
		public static Color red { get { return new Color( 1f, 0f, 0f, 1f ); } }
		public static Color yellow { get { return new Color( 1f, 0.92156863f, 0.015686275f, 1f ); } }

		public static bool operator ==( Color x, Color y )
		{
			float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
			return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
		}

		public static bool operator !=( Color x, Color y )
		{
			return !( x == y );
		}

		public override bool Equals( object other )
		{
			if( !( other is Color ) ) {
				return false;
			}
			var c = (Color)other;
			return r.Equals( c.r ) && g.Equals( c.g ) && b.Equals( c.b ) && a.Equals( c.a );
		}

		public override int GetHashCode()
		{
			return r.GetHashCode() ^ ( g.GetHashCode() << 2 ) ^ ( b.GetHashCode() >> 2 ) ^ ( a.GetHashCode() >> 1 );
		}

		public override string ToString()
		{
			return string.Format( "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a );
		}
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32( byte r, byte g, byte b, byte a )
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static implicit operator Color32( Color c )
		{
			return new Color32( toByte( c.r ), toByte( c.g ), toByte( c.b ), toByte( c.a ) );
		}

		public static implicit operator Color( Color32 c )
		{
			return new Color( c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f );
		}

		private static byte toByte( float v )
		{
			return (byte)Math.Round( Mathf.Clamp01( v ) * 255f );
		}

		public override string ToString()
		{
			return string.Format( "RGBA({0}, {1}, {2}, {3})", r, g, b, a );
		}
	}

	public struct Rect
	{
		private float x_;
		private float y_;
		private float width_;
		private float height_;

		public Rect( float x, float y, float width, float height )
		{
			x_ = x;
			y_ = y;
			width_ = width;
			height_ = height;
		}

		public float x { get { return x_; } set { x_ = value; } }
		public float y { get { return y_; } set { y_ = value; } }
		public float width { get { return width_; } set { width_ = value; } }
		public float height { get { return height_; } set { height_ = value; } }

		// Moving a min edge keeps the max edge, and the other way round.
		public float xMin { get { return x_; } set { float xMax = x_ + width_; x_ = value; width_ = xMax - x_; } }
		public float yMin { get { return y_; } set { float yMax = y_ + height_; y_ = value; height_ = yMax - y_; } }
		public float xMax { get { return x_ + width_; } set { width_ = value - x_; } }
		public float yMax { get { return y_ + height_; } set { height_ = value - y_; } }

		public static bool operator ==( Rect a, Rect b )
		{
			return a.x_ == b.x_ && a.y_ == b.y_ && a.width_ == b.width_ && a.height_ == b.height_;
		}

		public static bool operator !=( Rect a, Rect b )
		{
			return !( a == b );
		}

		public override bool Equals( object other )
		{
			return other is Rect && this == (Rect)other;
		}

		public override int GetHashCode()
		{
			return x_.GetHashCode() ^ ( width_.GetHashCode() << 2 ) ^ ( y_.GetHashCode() >> 2 ) ^ ( height_.GetHashCode() >> 1 );
		}

		public override string ToString()
		{
			return string.Format( "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x_, y_, width_, height_ );
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = (float)( Math.PI / 180.0 );

		public static float Sin( float f ) { return (float)Math.Sin( f ); }
		public static float Cos( float f ) { return (float)Math.Cos( f ); }
		public static float Atan2( float y, float x ) { return (float)Math.Atan2( y, x ); }
		public static float Sqrt( float f ) { return (float)Math.Sqrt( f ); }
		public static float Pow( float f, float p ) { return (float)Math.Pow( f, p ); }
		public static float Abs( float f ) { return Math.Abs( f ); }
		public static int Abs( int value ) { return Math.Abs( value ); }
		public static float Min( float a, float b ) { return a < b ? a : b; }
		public static int Min( int a, int b ) { return a < b ? a : b; }
		public static float Max( float a, float b ) { return a > b ? a : b; }
		public static int Max( int a, int b ) { return a > b ? a : b; }
		// The largest / smallest of the values (0 for none).
		public static float Max( params float[] values )
		{
			// A null array gives 0 here, as an empty one does, whereas Unity throws on a null
			// array.
			if( values == null || values.Length == 0 ) return 0f;
			float m = values[0];
			foreach( var v in values ) if( v > m ) m = v;
			return m;
		}

		public static int Max( params int[] values )
		{
			if( values == null || values.Length == 0 ) return 0;
			int m = values[0];
			foreach( var v in values ) if( v > m ) m = v;
			return m;
		}

		public static float Min( params float[] values )
		{
			if( values == null || values.Length == 0 ) return 0f;
			float m = values[0];
			foreach( var v in values ) if( v < m ) m = v;
			return m;
		}

		public static int Min( params int[] values )
		{
			if( values == null || values.Length == 0 ) return 0;
			int m = values[0];
			foreach( var v in values ) if( v < m ) m = v;
			return m;
		}

		public static float Floor( float f ) { return (float)Math.Floor( f ); }
		public static float Round( float f ) { return (float)Math.Round( f ); }
		public static int CeilToInt( float f ) { return (int)Math.Ceiling( f ); }
		public static int FloorToInt( float f ) { return (int)Math.Floor( f ); }
		public static int RoundToInt( float f ) { return (int)Math.Round( f ); }

		public static float Clamp( float value, float min, float max )
		{
			if( value < min ) return min;
			if( value > max ) return max;
			return value;
		}

		public static int Clamp( int value, int min, int max )
		{
			if( value < min ) return min;
			if( value > max ) return max;
			return value;
		}

		public static float Clamp01( float value )
		{
			return Clamp( value, 0f, 1f );
		}
	}

	public static class Random
	{
		private static readonly System.Random random_ = new System.Random();

		// min inclusive, max exclusive (min when max <= min).
		public static int Range( int min, int max )
		{
			if( max <= min ) {
				return min;
			}
			return random_.Next( min, max );
		}

		// min and max inclusive.
		public static float Range( float min, float max )
		{
			// NextDouble stays below 1, so max is reached only through float rounding. Unity's
			// float Range can return max itself.
			return min + (float)random_.NextDouble() * ( max - min );
		}
	}

	public struct LayerMask
	{
		private int mask_;

		// Unity's built-in layers and the game's named layers; any other name gets the next free
		// number, the same one for the rest of the run.
		private static readonly string[] names_ = new string[32];

		static LayerMask()
		{
			string[] fixedNames = {
				"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
				"common", "common1", "common2", "common3", "common4",
				"dialog", "dialog1", "dialog2", "dialog3", "dialog4",
			};
			for( int i = 0; i < fixedNames.Length; ++i ) {
				names_[i] = fixedNames[i];
			}
		}

		public int value
		{
			get { return mask_; }
			set { mask_ = value; }
		}

		public static implicit operator int( LayerMask mask )
		{
			return mask.mask_;
		}

		public static implicit operator LayerMask( int intVal )
		{
			LayerMask m;
			m.mask_ = intVal;
			return m;
		}

		public static int NameToLayer( string layerName )
		{
			if( string.IsNullOrEmpty( layerName ) ) {
				return -1;
			}
			lock( names_ ) {
				for( int i = 0; i < names_.Length; ++i ) {
					if( names_[i] == layerName ) {
						return i;
					}
				}
				// A name not yet in the table is given the first free slot from 8 upward here, and
				// -1 once all 32 slots are taken. Unity returns -1 for any name not set up as a
				// layer in the project.
				for( int i = 8; i < names_.Length; ++i ) {
					if( names_[i] == null ) {
						names_[i] = layerName;
						return i;
					}
				}
			}
			return -1;
		}

		public static string LayerToName( int layer )
		{
			if( layer < 0 || layer >= names_.Length ) {
				return string.Empty;
			}
			return names_[layer] ?? string.Empty;
		}
	}
}
