/*
 * Wraps System.IO.Hashing's running CRC-32 in the HashAlgorithm interface, giving a 4-byte hash.
 */
using System.Security.Cryptography;

namespace IAP.Base {

	/// <summary>
	/// CRC-32 as a HashAlgorithm, computed by System.IO.Hashing.
	/// </summary>
	public class Crc32 : HashAlgorithm {

		System.IO.Hashing.Crc32 crc = new System.IO.Hashing.Crc32();

		public Crc32() {
			HashSizeValue = 32;
		}

		public override void Initialize() {
			crc.Reset();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize) {
			crc.Append(new System.ReadOnlySpan<byte>(array, ibStart, cbSize));
		}

		protected override byte[] HashFinal() {
			byte[] hash = crc.GetCurrentHash();
			// Resetting here lets the next hash computed on this instance start from a fresh CRC.
			crc.Reset();
			return hash;
		}
	}
}
