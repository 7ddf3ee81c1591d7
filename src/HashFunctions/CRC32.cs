using System.Security.Cryptography;

namespace HashCalculator.HashFunctions {
    /// <summary>
    /// CRC-32 of IEEE 802.3, as zip files and .sfv lists use it: reflected polynomial 0xEDB88320,
    /// start value and final XOR 0xFFFFFFFF. The digest is the 4 bytes most significant first, so
    /// the text "123456789" gives CBF43926.
    /// </summary>
    class CRC32 : HashAlgorithm {
        public CRC32() {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize() {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize) {
            for (int i = ibStart; i < ibStart + cbSize; i++) {
                crc = table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            }
        }

        protected override byte[] HashFinal() {
            uint value = ~crc;
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        uint crc;

        /// <summary>
        /// The CRC of each byte value, so that a byte is processed in one step instead of eight.
        /// </summary>
        static readonly uint[] table = MakeTable();

        static uint[] MakeTable() {
            uint[] result = new uint[256];
            for (uint n = 0; n < 256; n++) {
                uint c = n;
                for (int k = 0; k < 8; k++) {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                result[n] = c;
            }
            return result;
        }
    }
}
