using System;
using System.Security.Cryptography;

namespace CaldeNex.Model
{
    /// <summary>
    /// AES block decryption for firmware packages: each call decrypts one 16-byte block (ECB, no
    /// padding). The framework's AES does the work.
    /// </summary>
    public class Aes
    {
        public enum KeySize
        {
            Bits128 = 128,
            Bits192 = 192,
            Bits256 = 256
        }

        private readonly ICryptoTransform _decryptor;

        /// <summary>
        /// Only the first keySize / 8 bytes of keyBytes are used.
        /// </summary>
        public Aes(KeySize keySize, byte[] keyBytes)
        {
            byte[] key = new byte[(int)keySize / 8];
            Array.Copy(keyBytes, key, key.Length);

            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                _decryptor = aes.CreateDecryptor(key, null);
            }
        }

        public void InvCipher(byte[] input, byte[] output)
        {
            _decryptor.TransformBlock(input, 0, 16, output, 0);
        }
    }
}
