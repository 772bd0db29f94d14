/*
 * Build writes the four header strings at fixed offsets and appends the encrypted body, and Write
 * stores the result and returns its path for FirmwareFile to read.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CaldeNex.Tests
{
    /// <summary>
    /// Builds firmware packages as FirmwareFile reads them: a 256-byte header, then the Intel HEX
    /// text encrypted in 16-byte blocks with the package key.
    /// </summary>
    internal static class Packages
    {
        /// <summary>
        /// Four Intel HEX records, each ending in a line feed: an address record, two 16-byte data
        /// records and the end-of-file record, 116 bytes in all.
        /// </summary>
        public const string Hex =
            ":020000040000FA\n" +
            ":10010000214601360121470136007EFE09D2190140\n" +
            ":100110002146017E17C20001FF5F16002148011928\n" +
            ":00000001FF\n";

        public static byte[] Build(string device, string product, string version, string date, string hexText)
        {
            // Each string is followed by zeros up to the next field, so device and product have 32
            // bytes each, version 16 and date 176.
            byte[] header = new byte[256];
            Encoding.UTF8.GetBytes(device).CopyTo(header, 0);
            Encoding.UTF8.GetBytes(product).CopyTo(header, 32);
            Encoding.UTF8.GetBytes(version).CopyTo(header, 64);
            Encoding.UTF8.GetBytes(date).CopyTo(header, 80);

            byte[] text = Encoding.ASCII.GetBytes(hexText);
            // This rounds up to whole 16-byte AES blocks with zero fill, as ECB without padding
            // needs: the 116 bytes of Hex become 128, and the package is 384 bytes.
            byte[] body = new byte[(text.Length + 15) / 16 * 16];
            text.CopyTo(body, 0);
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                body = aes.CreateEncryptor(new byte[16], null).TransformFinalBlock(body, 0, body.Length);
            }

            byte[] package = new byte[256 + body.Length];
            header.CopyTo(package, 0);
            body.CopyTo(package, 256);
            return package;
        }

        public static string Write(string folder, string name, byte[] package)
        {
            string fileName = Path.Combine(folder, name);
            File.WriteAllBytes(fileName, package);
            return fileName;
        }
    }
}
