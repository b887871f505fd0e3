using System;
using System.IO;
using System.Security.Cryptography;

namespace game.util
{
	/// <summary>
	/// The reversible cipher of the wire, the saves and the resource archive: the bytes are XORed
	/// with a keystream of SHA-256 blocks over the key, the rotate key and a block number.
	/// Without a rotate key the length is kept, unless there is a key (the saves): then a check
	/// value ends the bytes and revert throws on a damaged file. With a rotate key, it goes in
	/// front of the converted bytes, and revert reads it back from there.
	/// </summary>
	public class BinaryConverter
	{
		private byte[] key_ = new byte[0];
		private byte[] rotateKey_;

		private const int kCheckLength = 4;

		/// <summary>
		/// A null key is the empty key; a null rotate key is none.
		/// </summary>
		public void setEnvironment(byte[] key, byte[] rotateKey)
		{
			key_ = key ?? new byte[0];
			// Copied: Serializer changes its rotate key right after this call.
			rotateKey_ = rotateKey == null ? null : (byte[])rotateKey.Clone();
		}

		public byte[] convert(byte[] data)
		{
			if (rotateKey_ == null) {
				if (key_.Length > 0) {
					var withCheck = new byte[data.Length + kCheckLength];
					Array.Copy(data, withCheck, data.Length);
					Array.Copy(check(data, data.Length), 0, withCheck, data.Length, kCheckLength);
					data = withCheck;
				}
				return transform(data, 0, null);
			}

			var body   = transform(data, 0, rotateKey_);
			var result = new byte[rotateKey_.Length + body.Length];
			Array.Copy(rotateKey_, result, rotateKey_.Length);
			Array.Copy(body, 0, result, rotateKey_.Length, body.Length);

			return result;
		}

		public byte[] revert(byte[] data)
		{
			if (rotateKey_ == null) {
				if (key_.Length == 0) {
					return transform(data, 0, null);
				}
				var plain = transform(data, 0, null);
				var length = Math.Max(plain.Length - kCheckLength, 0);
				var sum = check(plain, length);
				for (var i = 0; i < kCheckLength; ++i) {
					if (length + i >= plain.Length || plain[length + i] != sum[i]) {
						throw new InvalidDataException("damaged data");
					}
				}
				Array.Resize(ref plain, length);
				return plain;
			}

			var rotate = new byte[rotateKey_.Length];
			Array.Copy(data, rotate, rotate.Length);

			return transform(data, rotate.Length, rotate);
		}

		// The check value: the head of SHA-256 over the key and the plain bytes.
		private byte[] check(byte[] data, int length)
		{
			var all = new byte[key_.Length + length];
			Array.Copy(key_, all, key_.Length);
			Array.Copy(data, 0, all, key_.Length, length);
			using (var sha = SHA256.Create()) {
				return sha.ComputeHash(all);
			}
		}

		private byte[] transform(byte[] data, int offset, byte[] rotate)
		{
			var rotateLength = rotate == null ? 0 : rotate.Length;
			var seed = new byte[key_.Length + rotateLength + 4];
			Array.Copy(key_, seed, key_.Length);
			if (rotate != null) {
				Array.Copy(rotate, 0, seed, key_.Length, rotateLength);
			}

			var result = new byte[data.Length - offset];
			using (var sha = SHA256.Create()) {
				byte[] block = null;
				for (var i = 0; i < result.Length; ++i) {
					if ((i & 31) == 0) {
						// The block number ends the seed, little-endian.
						var n = i >> 5;
						seed[seed.Length - 4] = (byte)n;
						seed[seed.Length - 3] = (byte)(n >> 8);
						seed[seed.Length - 2] = (byte)(n >> 16);
						seed[seed.Length - 1] = (byte)(n >> 24);
						block = sha.ComputeHash(seed);
					}
					result[i] = (byte)(data[offset + i] ^ block[i & 31]);
				}
			}

			return result;
		}
	}
}
