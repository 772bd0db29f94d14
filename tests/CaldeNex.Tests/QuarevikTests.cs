/*
 * Tests Quarevik over the SerialLine pty pair: the code under test talks on ProgramPort, while a
 * QuarevikStandIn opened on DevicePort answers in normal or boot mode with a given version and
 * date. The transfer test runs a whole update: enter boot mode, send every record, reset, then
 * wait while the port disappears and returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CaldeNex.Model;
using CaldeNex.Stubs;
using Xunit;

namespace CaldeNex.Tests
{
    public class QuarevikTests : IClassFixture<SerialLine>
    {
        [Fact]
        public void CheckStatusTellsTheModeOrThatNothingAnswers()
        {
            // Nothing is open on DevicePort, so no reply comes and the result is NotConnected.
            Assert.Equal(Quarevik.States.NotConnected, Quarevik.CheckStatus(SerialLine.ProgramPort));
            using (new QuarevikStandIn(SerialLine.DevicePort, false, "1.02.00", "15/03/13"))
            {
                Assert.Equal(Quarevik.States.NormalMode, Quarevik.CheckStatus(SerialLine.ProgramPort));
            }
            using (new QuarevikStandIn(SerialLine.DevicePort, true, "1.02.00", "15/03/13"))
            {
                Assert.Equal(Quarevik.States.BootMode, Quarevik.CheckStatus(SerialLine.ProgramPort));
            }
        }

        [Fact]
        public void ReadInfoDecodesTheVersionAndDateOrTheBootloader()
        {
            FirmwareInfo info;
            using (new QuarevikStandIn(SerialLine.DevicePort, false, "1.02.00", "15/03/13"))
            {
                Assert.True(Quarevik.ReadInfo(SerialLine.ProgramPort, out info));
            }
            Assert.Equal("Quarevik", info.ProductName);
            // The device reports 1.02.00 and 15/03/13; ReadInfo pads the first part to two digits
            // and reads the two-digit year as 2013.
            Assert.Equal("01.02.00", info.Version);
            Assert.Equal(new DateTime(2013, 3, 15), info.ReleaseDate);
            Assert.Equal(SerialLine.ProgramPort, info.SourceName);

            using (new QuarevikStandIn(SerialLine.DevicePort, true, "1.02.00", "15/03/13"))
            {
                Assert.True(Quarevik.ReadInfo(SerialLine.ProgramPort, out info));
            }
            Assert.Equal("Quarevik Bootloader", info.ProductName);
        }

        [Fact]
        public void OnlyRegisteredPresentPortsAreConnected()
        {
            // The registry lists ProgramPort and AbsentPort for the device, but AbsentPort does
            // not exist, and DevicePort exists but is unregistered. So only ProgramPort is
            // returned, and Open on DevicePort fails.
            Assert.Equal(new[] { SerialLine.ProgramPort }, Quarevik.GetConnectedPortNames());
            using (Quarevik device = new Quarevik(SerialLine.DevicePort))
            {
                Assert.False(device.Open());
            }
        }

        [Fact]
        public void TransferLeavesTheDeviceHoldingThePackageRecords()
        {
            string fileName = Packages.Write(Path.GetTempPath(), "transfer.pvf",
                Packages.Build("Pelravex", "Quarevik", "02.00.00", "01/06/2014", Packages.Hex));
            FirmwareInfo info;
            byte[] data;
            Assert.True(FirmwareFile.Read(fileName, out info, out data));

            using (QuarevikStandIn standIn = new QuarevikStandIn(SerialLine.DevicePort, true, "1.02.00", "15/03/13"))
            using (Quarevik device = new Quarevik(SerialLine.ProgramPort))
            {
                Assert.True(device.Open());
                Assert.True(device.SendBootProgramCommand());
                // Records are sent up to and with their line feed, as the update page sends them.
                int recordPointer = 0;
                while (recordPointer < data.Length)
                {
                    // The length runs through the line feed: in :020000040000FA the line feed is
                    // at index 15, which gives 16.
                    int recordLength = Array.IndexOf(data, (byte)'\n', recordPointer) - recordPointer + 1;
                    Assert.True(device.SendBootDataRecord(data, recordPointer, recordLength));
                    recordPointer += recordLength;
                }
                byte[] badRecord = Encoding.ASCII.GetBytes(":0400000001020304F0\n");
                // Its checksum F0 does not fit its bytes, since 04+01+02+03+04 is 0E and its two's
                // complement is F2. The send must fail.
                Assert.False(device.SendBootDataRecord(badRecord, 0, badRecord.Length));
                // After the reset the device re-enumerates: its port is absent for 4 s.
                Task reenumeration = Task.Run(() =>
                {
                    while (standIn.BootMode)
                    {
                        Thread.Sleep(10);
                    }
                    File.Move(SerialLine.ProgramPort, SerialLine.ProgramPort + ".away");
                    Thread.Sleep(4000);
                    File.Move(SerialLine.ProgramPort + ".away", SerialLine.ProgramPort);
                });
                Assert.True(device.SendBootResetCommand());
                // Waiting here puts the port link back before the asserts run and surfaces any
                // exception from the task.
                reenumeration.Wait();

                // The device holds the four good records exactly, without line feeds, and the
                // refused record is not among them.
                Assert.Equal(Packages.Hex.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries), standIn.Records);
                Assert.False(standIn.BootMode);
            }
        }
    }
}
