/*
 * Reads and writes primitive values on BinaryWriter and BinaryReader streams in little-endian byte
 * order. Each multi-byte value passes through ConvertBytes, which reverses the bytes on big-endian
 * hosts, so writer and reader agree on any platform. Strings are a 4-byte length followed by UTF-8
 * bytes. The nested Delegate readers, used by MessagePack.kTypeTable, first read one flag byte:
 * zero yields null; otherwise the value follows and is returned boxed.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

namespace lib.message {
	public class StreamBridge {
		/// <summary>
		/// Reverses the array in place on big-endian hosts and returns that same array. On
		/// little-endian hosts the array is returned unchanged.
		/// </summary>
		internal static byte[] ConvertBytes( byte[] data ) {
			if( !BitConverter.IsLittleEndian ) {
				Array.Reverse(data);				
			}

			return data;

		}

		/* -------------------- write -------------------- */

		public static void Write( BinaryWriter writer, object value ) {
			// value must not be null, since GetType is called on it. A type not listed here writes
			// nothing.
			Type type = value.GetType();

			if( type.Equals(typeof(byte)) ) {
				writer.Write( ConvertBytes( new byte[]{(byte)value} ) );
			}else if( type.Equals(typeof(sbyte)) ) {
				writer.Write( (sbyte)value );
			}else if( type.Equals(typeof(char)) ) {
				writer.Write( ConvertBytes( BitConverter.GetBytes( (char)value ) ) );
			}else if( type.Equals(typeof(short)) ) {
				writer.Write( ConvertBytes( BitConverter.GetBytes( (short)value ) ) );
			}else if( type.Equals(typeof(int)) ) {
				writer.Write( ConvertBytes( BitConverter.GetBytes( (int)value ) ) );
			}else if( type.Equals(typeof(uint)) ) {
				writer.Write( ConvertBytes( BitConverter.GetBytes( (uint)value ) ) );
			}else if( type.Equals(typeof(long)) ) {
				writer.Write( ConvertBytes( BitConverter.GetBytes( (long)value ) ) );
			}else if( type.Equals(typeof(ulong)) ) {
				writer.Write( ConvertBytes( BitConverter.GetBytes( (ulong)value ) ) );
			}else if( type.Equals(typeof(float)) ) {
				writer.Write( ConvertBytes( BitConverter.GetBytes( (float)value ) ) );
			}else if( type.Equals(typeof(double)) ) {
				writer.Write( ConvertBytes( BitConverter.GetBytes( (double)value ) ) );
			}else if( type.Equals(typeof(decimal)) ) {
				// decimal is written as its 8-byte double conversion, which ReadDecimal reverses.
				writer.Write( ConvertBytes( BitConverter.GetBytes( (double)(decimal)value ) ) );
			}else if( type.Equals(typeof(bool)) ) {
				// true is stored as byte 1 and false as byte 0.
				writer.Write( ConvertBytes( new byte[]{(byte)((bool)value==true ? 1 : 0)} ) );
			}else if( type.Equals(typeof(string)) ) {
				byte[] bytes = Encoding.UTF8.GetBytes((string)value);
				// This resolves to the int overload, so a 4-byte little-endian length precedes the
				// UTF-8 bytes.
				Write( writer, bytes.Length );
				Write( writer, bytes );
			}
		}

		public static void Write( BinaryWriter writer, int value ) {
			writer.Write( ConvertBytes( BitConverter.GetBytes( value ) ) );
		}
		
		public static void Write( BinaryWriter writer, byte value ) {
			writer.Write( value );
		}

		public static void Write( BinaryWriter writer, byte[] value ) {
			writer.Write( value );
		}




		/* -------------------- read -------------------- */

		public static byte ReadByte( BinaryReader reader ) {
			return reader.ReadByte();
		}
		
		public static sbyte ReadSByte( BinaryReader reader ) {
			return reader.ReadSByte();
		}
		
		/// <summary>
		/// Each read takes the type's exact byte count and restores host order before BitConverter
		/// decodes it. If the stream ends early, ReadBytes returns a shorter array and BitConverter
		/// throws.
		/// </summary>
		public static short ReadShort( BinaryReader reader ) {
			return BitConverter.ToInt16( ConvertBytes(reader.ReadBytes( 2 )), 0 );
		}
		
		public static int ReadInt( BinaryReader reader ) {
			return BitConverter.ToInt32( ConvertBytes(reader.ReadBytes( 4 )), 0 );
		}
		
		public static uint ReadUInt( BinaryReader reader ) {
			return BitConverter.ToUInt32( ConvertBytes(reader.ReadBytes( 4 )), 0 );
		}
		
		public static long ReadLong( BinaryReader reader ) {
			return BitConverter.ToInt64( ConvertBytes(reader.ReadBytes( 8 )), 0 );
		}
		
		public static ulong ReadULong( BinaryReader reader ) {
			return BitConverter.ToUInt64( ConvertBytes(reader.ReadBytes( 8 )), 0 );
		}
		
		public static float ReadFloat( BinaryReader reader ) {
			return BitConverter.ToSingle( ConvertBytes(reader.ReadBytes( 4 )), 0 );
		}
		
		public static double ReadDouble( BinaryReader reader ) {
			return BitConverter.ToDouble( ConvertBytes(reader.ReadBytes( 8 )), 0 );
		}

		public static decimal ReadDecimal( BinaryReader reader ) {
			return (decimal)BitConverter.ToDouble( ConvertBytes(reader.ReadBytes( 8 )), 0 );
		}

		/// <summary>
		/// length counts bytes, not characters; a UTF-8 character can take several bytes.
		/// </summary>
		public static string ReadString( BinaryReader reader, int length ) {
			return Encoding.UTF8.GetString( reader.ReadBytes( length ) );
		}

		/// <summary>
		/// Matches the ReaderDelegate shape. Each reader consumes one flag byte and returns null if
		/// it is 0; otherwise it reads the value and boxes it.
		/// </summary>
		internal class Delegate {

			internal static object ReadByte( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadByte( reader );
			}

			internal static object ReadSByte( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadSByte( reader );
			}

			/// <summary>
			/// A char is read as a 2-byte short and cast, which matches how a char is written.
			/// </summary>
			internal static object ReadChar( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)(char)StreamBridge.ReadShort( reader );
			}

			internal static object ReadShort( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadShort( reader );
			}

			internal static object ReadInt( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadInt( reader );
			}

			internal static object ReadUInt( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadUInt( reader );
			}

			internal static object ReadLong( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadLong( reader );
			}

			internal static object ReadULong( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadULong( reader );
			}

			internal static object ReadFloat( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadFloat( reader );
			}

			internal static object ReadDouble( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadDouble( reader );
			}

			internal static object ReadDecimal( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)StreamBridge.ReadDecimal( reader );
			}

			/// <summary>
			/// After a non-zero flag, a second byte holds the value, and any non-zero byte reads as
			/// true.
			/// </summary>
			internal static object ReadBool( BinaryReader reader ) {
				return ( StreamBridge.ReadByte( reader ) == 0 ) ?
					null : (object)(StreamBridge.ReadByte( reader ) != 0);
			}

			/// <summary>
			/// Reads the flag byte, then the 4-byte length, then that many UTF-8 bytes.
			/// </summary>
			internal static object ReadString( BinaryReader reader ) {
				if( StreamBridge.ReadByte( reader ) == 0 ) {
					return null;
				} else {
					int len = StreamBridge.ReadInt( reader );
					return StreamBridge.ReadString( reader, len );
				}
			}

		}

	}

}
