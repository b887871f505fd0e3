/*
 * Converts a string-keyed dictionary to and from a tagged binary stream, and passes byte payloads
 * through a rotating-key BinaryConverter and an HMAC-SHA1 digest. The writing make walks the
 * entries in a shuffled order and encodes each key with keyOf. It tags each value as single, array
 * or nested dictionary, recursing for nested dictionaries. The reading make follows the same tags,
 * restores keys with keyFrom and looks value types up by id in MessagePack.kTypeTable. Both
 * conversion methods read the static rotateKey_ buffer and then advance it, so every call in
 * either direction changes the key the next call receives.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System;
using System.Security.Cryptography;
using lib.message;

namespace game.util
{
    public class Serializer
    {
        /// <summary>
        /// Shared 32-byte key handed to every BinaryConverter; it is filled by the static
        /// constructor and rewritten by each rotateKey call.
        /// </summary>
        private static byte[] rotateKey_ = new byte[32];

        /// <summary>
        /// Maps the two low bits of a pattern to a sort key: 0 gives -1, 1 and 3 give 0, and 2
        /// gives 1.
        /// </summary>
        private static int[] bitt = new[] { -1, 0, 1, 0 };

        /// <summary>
        /// Rotates right by one bit, so the low bit moves to bit 31: 1 becomes 0x80000000 and 6
        /// becomes 3.
        /// </summary>
        private static uint rotate(uint bit)
        {
            return (bit >> 1) | (bit << (32 - 1));
        }

        private static int bit(uint bit)
        {
            return bitt[bit & 3];
        }

        /// <summary>
        /// Unity's integer Range excludes its maximum, so the first byte falls between 0 and 126.
        /// The second byte is derived from the first because rotateKey reseeds from exactly these
        /// two bytes before it fills all 32.
        /// </summary>
        static Serializer()
        {
            rotateKey_[0] = (byte)(UnityEngine.Random.Range(0, 127) & 0xff);
            rotateKey_[1] = (byte)((rotateKey_[0] ^ 0x17) & 0xff);
            rotateKey();
        }

        /// <summary>
        /// Reverses the key and lowers each character by 0x12, so "ab" becomes "PO"; keyFrom
        /// applies the inverse when reading.
        /// </summary>
        public static string keyOf(string key)
        {
            var c = new char[key.Length];
            for (var i = 0; i < c.Length; ++i)
            {
                c[i] = (char)(key[key.Length - i - 1] - 0x12);
            }
            return new string(c);
        }

        /// <summary>
        /// Inverse of keyOf: reversing again and raising each character by 0x12 turns "PO" back
        /// into "ab".
        /// </summary>
        private static string keyFrom(string key)
        {
            var c = new char[key.Length];
            for (var i = 0; i < c.Length; ++i)
            {
                c[i] = (char)(key[key.Length - i - 1] + 0x12);
            }
            return new string(c);
        }

        /// <summary>
        /// Reseeds System.Random with the sum of the current first two bytes and draws one value.
        /// Each byte takes that value's low 8 bits, and the value is shifted left and XOR-ed with a
        /// constant before the next byte. The output depends only on that sum, and the new first
        /// two bytes seed the following call.
        /// </summary>
        private static void rotateKey()
        {
            var r = new System.Random(rotateKey_[0] + rotateKey_[1]);
            var rk = r.Next();
            for (var i = 0; i < 32; ++i)
            {
                rotateKey_[i] = (byte)(rk & 0xff);
                rk = ((rk << 1) ^ 120053);
            }
        }

        /// <summary>
        /// Per entry it writes a marker byte: 2 for a null value, with no key after it, or 1
        /// otherwise. The encoded key, a kind byte (0 single, 1 array, 2 dictionary) and the
        /// payload follow, and a closing 0 byte that the reading make stops on ends the dictionary.
        /// A value of any other type leaves the method at once, before the closing byte.
        /// </summary>
        public static void make(BinaryWriter writer, Dictionary<string, object> parameters)
        {
            List<KeyValuePair<string, object>> d = new List<KeyValuePair<string, object>>(parameters.Count);
            foreach (var kv in parameters) {
                d.Add(kv);
            }
            { //シャッフル
                // One random 32-bit seed is drawn per call, and each entry's key reads the next
                // two low bits after a rotation. Seed 6 gives keys 0, 0 and -1 for three entries,
                // so the third entry moves first. OrderBy is stable, so entries with equal keys
                // keep their dictionary order, and there are only three groups.
                var bitPattern = (uint)(new System.Random().Next(int.MinValue, int.MaxValue));
                // List.Sort throws on .NET when the comparison answers at random, so each entry draws its key once.
                d = d.OrderBy(kv => Serializer.bit(bitPattern = Serializer.rotate(bitPattern))).ToList();
            }
            foreach (var kv in d)
            {
                if (kv.Value == null)
                {
                    StreamBridge.Write(writer, (byte)2);
                    continue;
                }

                StreamBridge.Write(writer, (byte)1);

                var t = kv.Value.GetType();
                StreamBridge.Write(writer, (object)keyOf(kv.Key));

                if (t.IsPrimitive || t.Equals(typeof(string)))
                {
                    StreamBridge.Write(writer, (byte)0);    // Single
                    // The type id and the value are written only when the runtime type appears in
                    // the table; otherwise only the kind byte is emitted for this entry.
                    foreach (MessagePack.Types types in MessagePack.kTypeTable)
                    {
                        if (types.type.Equals(t))
                        {
                            StreamBridge.Write(writer, (byte)types.id);
                            StreamBridge.Write(writer, (byte)(kv.Value == null ? 0 : 1));
                            StreamBridge.Write(writer, kv.Value);
                            break;
                        }
                    }
                }
                else if (t.IsArray)
                {
                    StreamBridge.Write(writer, (byte)1);    // Array
                    var et = t.GetElementType();

                    // For primitive or string elements, the element type id and the length are
                    // written once, followed by a presence byte and the value for each element.
                    if (et.IsPrimitive || et.Equals(typeof(string)))
                    {
                        StreamBridge.Write(writer, (byte)0);    // プリミティブ(int,float...) or string

                        var ar = (Array)kv.Value;
                        foreach (MessagePack.Types types in MessagePack.kTypeTable)
                        {
                            if (types.type.Equals(et))
                            {
                                StreamBridge.Write(writer, (byte)types.id);
                                StreamBridge.Write(writer, ar.Length);
                                break;
                            }
                        }
                        for (var i = 0; i < ar.Length; ++i)
                        {
                            var e = ar.GetValue(i);
                            StreamBridge.Write(writer, (byte)(kv.Value == null ? 0 : 1));
                            StreamBridge.Write(writer, e);
                        }
                    }
                    else if (et.Equals(typeof(Dictionary<string, object>)))
                    {
                        // Writes the count, then each element serialized on its own by the
                        // byte-array make; the reader consumes these by calling itself once per
                        // element.
                        StreamBridge.Write(writer, (byte)2);    // dictionary 

                        var ar = (Array)kv.Value;
                        StreamBridge.Write(writer, ar.Length);
                        for (int i = 0; i < ar.Length; ++i)
                        {
                            var a = make((Dictionary<string, object>)ar.GetValue(i));
                            if (kv.Value == null)
                            {
                                StreamBridge.Write(writer, (byte)0);
                            }
                            else
                            {
                                StreamBridge.Write(writer, a);
                            }
                        }
                    }
                }
                else if (t.Equals(typeof(Dictionary<string, object>)))
                {
                    // The nested dictionary is serialized first and then written after a presence
                    // byte, which the reader checks before it recurses.
                    StreamBridge.Write(writer, (byte)2);    // dictionary 
                    var data = make((Dictionary<string, object>)kv.Value);
                    StreamBridge.Write(writer, (byte)(kv.Value == null ? 0 : 1));
                    if (kv.Value != null)
                    {
                        StreamBridge.Write(writer, data);
                    }
                }
                else
                {
                    return;
                }

            }
            // dictionary終端
            StreamBridge.Write(writer, (byte)0);
        }

        /// <summary>
        /// Collects the stream form into a byte array; the dictionary branches of the writing make
        /// use it to build nested payloads.
        /// </summary>
        public static byte[] make(Dictionary<string, object> parameters)
        {
            using (var buffer = new MemoryStream())
            {
                using (var writer = new BinaryWriter(buffer))
                {
                    make(writer, parameters);
                    return buffer.ToArray();
                }
            }
        }

        /// <summary>
        /// Copies a stream into a byte array up to its end. The single ReadByte detects end of
        /// stream, since a zero-length Read alone does not stop the loop; each pass then copies up
        /// to 1024 more bytes.
        /// </summary>
        private static byte[] readFull(Stream stream)
        {
            var buf = new byte[1024];
            using (var s = new MemoryStream())
            {
                for (; ; ) {
                    var b = stream.ReadByte();
                    if (b < 0)
                        break;
                    s.WriteByte((byte)b);
                    var n = stream.Read(buf, 0, buf.Length);
                    if (n > 0)
                        s.Write(buf, 0, n);
                }
                return s.ToArray();
            }
        }

        /// <summary>
        /// Rejects negative lengths, and on seekable streams any length larger than the bytes left.
        /// With Length 100 at Position 90, a length of 10 passes and 12 fails. Non-seekable streams
        /// accept any non-negative length.
        /// </summary>
        private static bool isReadableLength(BinaryReader reader, int length)
        {
            if (length < 0)
                return false;
            var s = reader.BaseStream;
            return !s.CanSeek || length <= s.Length - s.Position;
        }

        /// <summary>
        /// Reads entries until a 0 marker. It returns null when a length fails isReadableLength or
        /// an array has an unknown sub-kind; a null from a nested call is stored as that entry's
        /// value and does not end the outer read.
        /// </summary>
        public static Dictionary<string, object> make(BinaryReader reader)
        {
            var row = new Dictionary<string, object>();
            while(true) {
                // BinaryReader.Read returns the next character, or -1 at end of stream.
                int type = reader.Read(); // dictionaryの終端

                if (type == 0)
                    break;

                // Marker 2 stands for an entry whose value was null; the writer sent no key for
                // it, so nothing is added to the result.
                if (type == 2)
                {
                    // nullobj
                    continue;
                }

                var length = StreamBridge.ReadInt(reader);
                if (!isReadableLength(reader, length))
                    return null;

                var key = keyFrom(StreamBridge.ReadString(reader, length));

                var flag = StreamBridge.ReadByte(reader);

                object v = null;
                if (flag == 0)
                { // 単一
                    var t = StreamBridge.ReadByte(reader);
                    // An id missing from the table leaves v null, and the entry is still added
                    // with that null.
                    foreach (MessagePack.Types types in MessagePack.kTypeTable)
                    {
                        if (types.id == t)
                        {
                            v = types.bridge(reader);
                            break;
                        }
                    }
                }
                else if (flag == 1)
                {// 配列
                    flag = StreamBridge.ReadByte(reader);
                    if (flag == 0)
                    {
                        var t = StreamBridge.ReadByte(reader);
                        length = StreamBridge.ReadInt(reader);
                        if (!isReadableLength(reader, length))
                            return null;
                        foreach (MessagePack.Types types in MessagePack.kTypeTable)
                        {
                            if (types.id == t)
                            {
                                // Builds a typed array, such as int[] for the int id, and fills
                                // each element through that type's bridge.
                                var ar = Array.CreateInstance(types.type, length);
                                for (int i = 0; i < length; ++i)
                                {
                                    ar.SetValue(types.bridge(reader), i);
                                }
                                v = ar;
                                break;
                            }
                        }
                    }
                    else if (flag == 2)
                    {// dictionary
                        length = StreamBridge.ReadInt(reader);
                        if (!isReadableLength(reader, length))
                            return null;
                        var ar = Array.CreateInstance(typeof(Dictionary<string, object>), length);
                        for (int i = 0; i < length; ++i)
                        {
                            ar.SetValue(make(reader), i);
                        }
                        v = ar;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (flag == 2)
                {// 辞書
                    // A presence byte of 0 means the writer had no dictionary to send, which
                    // leaves v null.
                    flag = StreamBridge.ReadByte(reader);
                    if (flag != 0)
                        v = make(reader);
                }

                // Dictionary.Add throws ArgumentException on a repeated key, so a stream holding
                // duplicate keys fails here.
                row.Add(key, v);
            }
            return row;
        }

        public static Dictionary<string, object> makeWithDecrypt(byte[] data)
        {
            // Empty input returns null before decrypting, so the rotating key advances only for
            // non-empty data.
            if (data.Length == 0) return null;
            byte[] sEncrypted = getDecryptHashedData(data);
            using (var buffer = new MemoryStream(sEncrypted))
            {
                using (var reader = new BinaryReader(buffer))
                {
                    return Serializer.make(reader);
                }
            }
        }

        /// <summary>
        /// Concatenates a and then b: [1,2] and [3] give [1,2,3].
        /// </summary>
        public static byte[] mergeArrays(byte[] a, byte[] b)
        {
            var c = new byte[a.Length + b.Length];
            Array.Copy(a, c, a.Length);
            Array.Copy(b, 0, c, a.Length, b.Length);
            return c;
        }

        public static byte[] toHash(byte[] packet)
        {
            // The literal key is used only when Constant.kWebCryptoKey is null; an empty string is
            // passed on as it is.
            return toHash(packet, Constant.kWebCryptoKey ?? "hhh");
        }

        /// <summary>
        /// HMAC-SHA1 over the whole packet, keyed with the UTF-8 bytes of pk; the result is always
        /// 20 bytes.
        /// </summary>
        public static byte[] toHash(byte[] packet, string pk)
        {
            string key = pk;
            var k = Encoding.UTF8.GetBytes(key);
            var sha1 = new System.Security.Cryptography.HMACSHA1();
            sha1.Key = k;
            var hash = sha1.ComputeHash(packet, 0, packet.Length);
            return hash;
        }

        /// <summary>
        /// Compares the first 20 bytes of inputHash with the HMAC of packet under the default key
        /// and returns at the first difference. An inputHash shorter than 20 bytes throws
        /// IndexOutOfRangeException, and bytes past 20 are ignored.
        /// </summary>
        public static bool isValidHash(byte[] packet, byte[] inputHash)
        {
            var hash = toHash(packet);
            for (var i = 0; i < 20; ++i)
            {
                if (hash[i] != inputHash[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Passes the UTF-8 bytes of the configured key, or null when none is set, together with
        /// the current rotating key, then advances rotateKey_ before converting.
        /// </summary>
        public static byte[] getEncryptHashedData(byte[] packet)
        {
            if (!string.IsNullOrEmpty(Constant.kWebCryptoKey))
            {
                var bridge = new BinaryConverter();
                bridge.setEnvironment(Encoding.UTF8.GetBytes(Constant.kWebCryptoKey), rotateKey_);
                rotateKey();
                var cyptData = bridge.convert(packet);
                return cyptData;
            }
            else
            {
                var bridge = new BinaryConverter();
                bridge.setEnvironment(null, rotateKey_);
                rotateKey();
                return bridge.convert(packet);
            }
        }

        /// <summary>
        /// Same setup as getEncryptHashedData, but it calls revert. It advances the shared rotating
        /// key as well, so encrypt and decrypt calls draw from one sequence.
        /// </summary>
        public static byte[] getDecryptHashedData(byte[] packet)
        {
            if (!string.IsNullOrEmpty(Constant.kWebCryptoKey))
            {
                var bridge = new BinaryConverter();
                bridge.setEnvironment(Encoding.UTF8.GetBytes(Constant.kWebCryptoKey), rotateKey_);
                rotateKey();
                return bridge.revert(packet);
            }
            else
            {
                var bridge = new BinaryConverter();
                bridge.setEnvironment(null, rotateKey_);
                rotateKey();
                return bridge.revert(packet);
            }
        }

    }
}
