/*
 * Tests UsbVirtualPortDriverManager against a temporary Windows folder: each test makes a fresh
 * directory with an inf subfolder, points the SystemRoot environment variable at it, and deletes
 * it afterwards, so installed .inf files land there.
 */
using System;
using System.IO;
using Xunit;

namespace CaldeNex.Tests
{
    public class DriverManagerTests : IDisposable
    {
        private readonly string _systemRoot = Path.Combine(Path.GetTempPath(), "caldenex-windows-" + Guid.NewGuid());
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own folder and
        /// manager.
        /// </summary>
        private readonly UsbVirtualPortDriverManager _driverManager = new UsbVirtualPortDriverManager(7284, 200);

        public DriverManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(_systemRoot, "inf"));
            Environment.SetEnvironmentVariable("SystemRoot", _systemRoot);
        }

        public void Dispose()
        {
            Directory.Delete(_systemRoot, true);
        }

        [Fact]
        public void InstallingTheShippedInfMakesTheDriverPresent()
        {
            Assert.False(_driverManager.IsDriverInstalled());

            Assert.True(_driverManager.InstallDriver(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Quarevik.inf")));

            Assert.True(_driverManager.IsDriverInstalled());
            Assert.True(_driverManager.CheckDriver());
            // The inf folder starts empty, so the copied .inf is expected under the first OEM
            // name, oem0.inf.
            Assert.True(File.Exists(Path.Combine(_systemRoot, "inf", "oem0.inf")));
        }

        [Fact]
        public void InstallDriverRefusesAMissingFileAndAnInfForAnotherDevice()
        {
            Assert.False(_driverManager.InstallDriver(Path.Combine(_systemRoot, "missing.inf")));
            Assert.Equal("InstallDriver() error: file does not exist", _driverManager.GetLastError());

            string otherInf = Path.Combine(_systemRoot, "other.inf");
            File.WriteAllText(otherInf, "[DeviceList]\r\n%DeviceName%=DriverInstall,USB\\VID_1234&PID_5678\r\n");
            // The file exists but lists another USB hardware id, so it is refused as an .inf for
            // another device.
            Assert.False(_driverManager.InstallDriver(otherInf));
            Assert.Equal("InstallDriver() error: invalid .inf file", _driverManager.GetLastError());
            // Neither failed install leaves a driver behind.
            Assert.False(_driverManager.CheckDriver());
        }
    }
}
