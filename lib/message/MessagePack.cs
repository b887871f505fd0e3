/*
 * Links one-character type codes to .NET types and to StreamBridge.Delegate readers. Each reader
 * reads a presence byte and returns the boxed value or null.
 */
using UnityEngine;
using System;
using System.IO;
using System.Reflection;

namespace lib.message {
	public class MessagePack {
		/// <summary>
		/// One table entry: the code, the .NET type and the reader that returns that type as
		/// object.
		/// </summary>
		public struct Types {
			public delegate object ReaderDelegate( BinaryReader reader );
			public readonly char id;
			public readonly Type type;
			public readonly ReaderDelegate bridge;

			public Types( char id, Type type, ReaderDelegate bridge ) {
				this.id = id;
				this.type = type;
				this.bridge = bridge;
			}
		}

		internal const string kMagicHeader = "ampk2\n\r\n";
		private const BindingFlags kBindingFlags =
			(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			
		/// <summary>
		/// decimal is read back from an 8-byte double. string is read from a 4-byte length followed
		/// by UTF-8 bytes.
		/// </summary>
		public static readonly Types[] kTypeTable = new Types[]{
			new Types( 'B', typeof(byte),   StreamBridge.Delegate.ReadByte ),
			new Types( 'b', typeof(sbyte),  StreamBridge.Delegate.ReadSByte ),
			new Types( 'C', typeof(char),   StreamBridge.Delegate.ReadChar ),
			new Types( 'S', typeof(short),  StreamBridge.Delegate.ReadShort ),
			new Types( 'I', typeof(int),    StreamBridge.Delegate.ReadInt ),
			new Types( 'i', typeof(uint),   StreamBridge.Delegate.ReadUInt ),
			new Types( 'J', typeof(long),   StreamBridge.Delegate.ReadLong ),
			new Types( 'j', typeof(ulong),  StreamBridge.Delegate.ReadULong ),
			new Types( 'F', typeof(float),  StreamBridge.Delegate.ReadFloat ),
			new Types( 'G', typeof(double), StreamBridge.Delegate.ReadDouble ),
			new Types( 'g', typeof(decimal),StreamBridge.Delegate.ReadDecimal ),
			new Types( 'Z', typeof(bool),   StreamBridge.Delegate.ReadBool ),
			new Types( 'T', typeof(string), StreamBridge.Delegate.ReadString )
		};
	}
}
