using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace CaldeNex.Tests
{
    /// <summary>
    /// A serial line for the device tests: socat links a pty pair as ProgramPort (registered for
    /// the device, as Windows registers a Quarevik's COM port) and DevicePort (present, but not
    /// registered). Mono keeps the registry under MONO_REGISTRY_PATH, here a temporary folder.
    /// </summary>
    public sealed class SerialLine : IDisposable
    {
        public const string ProgramPort = "/dev/ttyUSB47";
        public const string DevicePort = "/dev/ttyUSB48";
        public const string AbsentPort = "/dev/ttyUSB49";

        private readonly string _registryFolder = Path.Combine(Path.GetTempPath(), "caldenex-registry-" + Guid.NewGuid());
        private readonly Process _socat;
        private readonly FileStream[] _holders = new FileStream[2];

        public SerialLine()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _registryFolder);
            using (RegistryKey device = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_1C74&PID_00C8"))
            {
                device.CreateSubKey(@"1\Device Parameters").SetValue("PortName", ProgramPort);
                device.CreateSubKey(@"2\Device Parameters").SetValue("PortName", AbsentPort);
            }

            File.Delete(ProgramPort);
            File.Delete(DevicePort);
            _socat = Process.Start("socat", "pty,raw,echo=0,link=" + ProgramPort + " pty,raw,echo=0,link=" + DevicePort);
            for (int i = 0; i < 50 && !(File.Exists(ProgramPort) && File.Exists(DevicePort)); i++)
            {
                Thread.Sleep(100);
            }

            // socat ends when the last user of either end closes it, and the ports are opened and
            // closed at every probe: an end held open here keeps the line up.
            _holders[0] = new FileStream(ProgramPort, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            _holders[1] = new FileStream(DevicePort, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
            File.Delete(ProgramPort);
            File.Delete(DevicePort);
            foreach (FileStream holder in _holders)
            {
                holder.Dispose();
            }
            Directory.Delete(_registryFolder, true);
        }
    }
}
