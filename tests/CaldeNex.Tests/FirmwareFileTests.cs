/*
 * Tests how FirmwareFile reads packages and how FirmwareInfo orders itself. The packages are the
 * one shipped beside the tests and ones that Packages builds. Read decrypts a whole package into
 * header fields and Intel HEX text, ReadInfo gives only the header fields, and TryParseHeader
 * checks a raw package's device name and date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CaldeNex.Model;
using Xunit;

namespace CaldeNex.Tests
{
    public class FirmwareFileTests
    {
        [Fact]
        public void ShippedPackageDecryptsToItsHeaderAndIntelHex()
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuarevikFirmware.pvf");

            FirmwareInfo info;
            byte[] hexData;
            Assert.True(FirmwareFile.Read(fileName, out info, out hexData));

            Assert.Equal("Quarevik", info.ProductName);
            Assert.Equal("01.02.00", info.Version);
            Assert.Equal(new DateTime(2013, 3, 15), info.ReleaseDate);
            Assert.Equal(fileName, info.SourceName);
            string hex = Encoding.ASCII.GetString(hexData);
            Assert.StartsWith(":", hex);
            Assert.EndsWith(":00000001FF\n", hex);
        }

        [Fact]
        public void ReadInfoAndReadGiveTheBuiltPackage()
        {
            string folder = Path.GetTempPath();
            string fileName = Packages.Write(folder, "built.pvf",
                Packages.Build("Pelravex", "Quarevik", "02.10.05", "28/02/2021", Packages.Hex));

            FirmwareInfo info;
            // The package may be open elsewhere for reading at the same time.
            using (File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The outer handle shares only reading, so ReadInfo can succeed here only by
                // opening the file for reading alone.
                Assert.True(FirmwareFile.ReadInfo(fileName, out info));
            }
            Assert.Equal("02.10.05", info.Version);
            // The header date "28/02/2021" is read day first, as 28 February 2021.
            Assert.Equal(new DateTime(2021, 2, 28), info.ReleaseDate);

            byte[] hexData;
            Assert.True(FirmwareFile.Read(fileName, out info, out hexData));
            // Packages.Hex is 116 bytes and is encrypted as 128, so this equality shows that Read
            // drops the 12 zero bytes of block fill.
            Assert.Equal(Packages.Hex, Encoding.ASCII.GetString(hexData));
        }

        /// <summary>
        /// The first row names a device other than Pelravex, and the second gives 31 February,
        /// which is no real date; both are refused and leave info undefined.
        /// </summary>
        [Theory]
        [InlineData("Other", "28/02/2021")]
        [InlineData("Pelravex", "31/02/2021")]
        public void TryParseHeaderRefusesAWrongDeviceOrABadDate(string device, string date)
        {
            FirmwareInfo info;
            Assert.False(FirmwareFile.TryParseHeader(Packages.Build(device, "Quarevik", "02.10.05", date, Packages.Hex), out info));
            Assert.False(info.IsDefined());
        }

        [Fact]
        public void ReadRefusesMissingFilesAndBareHeaders()
        {
            FirmwareInfo info;
            byte[] hexData;
            Assert.False(FirmwareFile.Read(Path.Combine(Path.GetTempPath(), "missing.pvf"), out info, out hexData));
            // A 256-byte zero buffer is header-sized with no encrypted body after it; Read fails
            // and leaves hexData null.
            Assert.False(FirmwareFile.Read(new byte[256], out info, out hexData));
            Assert.Null(hexData);
        }

        [Fact]
        public void FirmwareInfoOrdersByVersionThenDate()
        {
            var newest = new FirmwareInfo("Quarevik", "01.02.00", new DateTime(2013, 1, 1));
            var sameVersionOlder = new FirmwareInfo("Quarevik", "01.02.00", new DateTime(2012, 1, 1));
            var olderVersionLater = new FirmwareInfo("Quarevik", "01.01.09", new DateTime(2014, 1, 1));
            var list = new List<FirmwareInfo> { newest, olderVersionLater, sameVersionOlder };

            // The ascending sort compares the version first: 01.01.09 comes before both 01.02.00
            // entries despite its 2014 date. Equal versions fall back to the date, so 2012 comes
            // before 2013.
            list.Sort();

            Assert.Equal(new[] { olderVersionLater, sameVersionOlder, newest }, list);
        }
    }
}
