/*
 * Loads firmware image files made of a 256-byte plain header followed by an encrypted payload.
 * ReadInfo reads only the header from disk, while both Read overloads take the whole file, check
 * it with TryParseHeader and then decrypt the rest in 16-byte blocks with the shared static key.
 * The header holds four NUL-terminated text fields: device name, hardware revision, firmware
 * revision and date. It is accepted only when the date parses and the device name matches a fixed
 * value. On any failure each entry point returns false with a default FirmwareInfo, and null data
 * where relevant.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CaldeNex.Model
{
    public static class FirmwareFile
    {
        private static Aes.KeySize keySize = Aes.KeySize.Bits128;
        
        private static byte[] keyBytes = new byte[]{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static bool ReadInfo(string fileName, out FirmwareInfo firmwareInfo)
        {
            if (File.Exists(fileName))
            {
                FileInfo fileInfo = new FileInfo(fileName);
                // Size window used by every reader: strictly more than the 256-byte header and
                // under 1 MiB, so a file of exactly 256 bytes, with no payload, is rejected.
                if ((fileInfo.Length > 256) && (fileInfo.Length < 1024 * 1024))
                {
                    byte[] header = null;
                    using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        // Only the header is read here, so the payload is never loaded or
                        // decrypted.
                        header = reader.ReadBytes(256);
                    }
                    return TryParseHeader(header, out firmwareInfo, fileName);
                }
            }

            firmwareInfo = new FirmwareInfo();
            return false;
        }

        public static bool Read(string fileName, out FirmwareInfo firmwareInfo, out byte[] hexData)
        {
            if (File.Exists(fileName))
            {
                FileInfo fileInfo = new FileInfo(fileName);
                if ((fileInfo.Length > 256) && (fileInfo.Length < 1024 * 1024))
                {
                    byte[] inputData = File.ReadAllBytes(fileName);
                    return Read(inputData, out firmwareInfo, out hexData, fileName);
                }
            }

            hexData = null;
            firmwareInfo = new FirmwareInfo();
            return false;
        }

        public static bool Read(byte[] inputData, out FirmwareInfo firmwareInfo, out byte[] hexData, string fileName = "")
        {
            if (inputData != null && ((inputData.Length > 256) && (inputData.Length < 1024 * 1024)))
            {
                // Decrypting process is done after parsing header, but before reading hex data
                byte[] decryptedData = new byte[inputData.Length - 256];
                if (TryParseHeader(inputData, out firmwareInfo, fileName))
                {
                    Aes aes = new Aes(keySize, keyBytes);
                    // hexIndex walks the input from just past the header, and resultIndex walks
                    // the output in step with it, both by whole 16-byte blocks.
                    int i = 0, hexIndex = 256, resultIndex = 0;
                    byte[] temp = new byte[16];
                    byte[] result = new byte[16];

                    while (hexIndex < inputData.Length)
                    {
                        for (i = 0; i < 16 && hexIndex + i < inputData.Length; i++)
                            temp[i] = inputData[hexIndex + i];

                        // A trailing partial block is padded with zeros to 16 bytes; e.g. a
                        // 300-byte file leaves 44 payload bytes, decrypted as blocks of 16, 16 and
                        // 12 input bytes plus four zero pad bytes.
                        for (; i < 16; i++)
                            temp[i] = 0x00;

                        aes.InvCipher(temp, result);

                        // Copying stops at decryptedData.Length, so output that comes from the
                        // padded tail of the last block is dropped.
                        for (i = 0; i < 16 && resultIndex + i < decryptedData.Length; i++)
                            decryptedData[resultIndex + i] = result[i];

                        hexIndex += 16;
                        resultIndex += 16;
                    }

                    // Extracting hex data
                    for (i = 0; i < decryptedData.Length && decryptedData[i] != 0x00; i++) ;
                    // i now counts the bytes before the first zero byte, or the whole payload if
                    // there is none, so everything from the first zero byte onward is left out of
                    // hexData.
                    hexData = new byte[i];
                    for (i = 0; i < hexData.Length; i++)
                        hexData[i] = decryptedData[i];

                    return true;
                }
            }
            hexData = null;
            firmwareInfo = new FirmwareInfo();
            return false;
        }


        public static bool TryParseHeader(byte[] header, out FirmwareInfo firmwareInfo, string fileName = "")
        {
            if (header != null)
            {
                try
                {
                    string devName, hwRev, date, fwRev;
                    // Fields sit at fixed offsets: name at 0 (32 bytes), hardware revision at 32
                    // (32), firmware revision at 64 (16) and date at 80 (16). Each is read up to
                    // its first zero byte or its full width.
                    int index = 0, textLen = 0;

                    // read Software name
                    for (textLen = 0; (header[textLen + index]) != 0x00 && (textLen < 32); textLen++) ;
                    devName = Encoding.UTF8.GetString(header, index, textLen);
                    index += 32;

                    // read Hardware revision
                    for (textLen = 0; (header[textLen + index]) != 0x00 && (textLen < 32); textLen++) ;
                    hwRev = Encoding.UTF8.GetString(header, index, textLen);
                    index += 32;

                    // read Software revision
                    for (textLen = 0; (header[textLen + index]) != 0x00 && (textLen < 16); textLen++) ;
                    fwRev = Encoding.UTF8.GetString(header, index, textLen);
                    index += 16;

                    // read date
                    for (textLen = 0; (header[textLen + index]) != 0x00 && (textLen < 16); textLen++) ;
                    date = Encoding.UTF8.GetString(header, index, textLen);

                    // The date text is parsed with Italian culture rules and taken as local time.
                    CultureInfo ci = CultureInfo.CreateSpecificCulture("it-IT");
                    DateTimeStyles styles = DateTimeStyles.AssumeLocal;
                    DateTime dt;
                    if (DateTime.TryParse(date, ci, styles, out dt))
                    {
                        // A header whose name field differs from this fixed name is rejected even
                        // when its date is valid.
                        if (devName == "Pelravex")
                        {
                            firmwareInfo = new FirmwareInfo(hwRev, fwRev, dt, fileName);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as reading past the end of a header shorter than the
                    // fields need, is logged to the console and ends in a false return.
                    Console.WriteLine(ex);
                }
            }
            firmwareInfo = new FirmwareInfo();
            return false;
        }
    }
}
