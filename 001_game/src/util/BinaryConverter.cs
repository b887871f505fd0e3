using System;
using System.Security.Cryptography;

namespace game.util
{
	/// <summary>
	/// The reversible cipher of the wire, the saves and the resource archive: the bytes are XORed
	/// with a keystream of SHA-256 blocks over the key, the rotate key and a block number.
	/// Without a rotate key the length is kept. With one, it goes in front of the converted
	/// bytes, and revert reads it back from there, so the two ends need not share it.
	/// </summary>
	public class BinaryConverter
	{
		private byte[] key_ = new byte[0];
		private byte[] rotateKey_;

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
				return transform(data, 0, null);
			}

			var rotate = new byte[rotateKey_.Length];
			Array.Copy(data, rotate, rotate.Length);

			return transform(data, rotate.Length, rotate);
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
