using System;
using System.IO;
using Xunit;

namespace Burn.Tests
{
    /// <summary>
    /// Flashes over USB, through the HID stand-in.
    /// </summary>
    public class UsbTests
    {
        [Fact]
        public void FlashCompletesWithEveryRecordAtTheDevice()
        {
            string Ecy = HexFiles.SmallEcy("GR3A");
            Burn Job = Flash.Run("USB", "", Ecy);
            Assert.True(Job.GetComplete);
            Assert.Equal(Flash.Records(Ecy), File.ReadAllText(Flash.Flashed));
        }

        [Fact]
        public void Ats5FileToDeviceInAnotherModeFails()
        {
            Environment.SetEnvironmentVariable("BURN_DEVICE_MODE", "ATS1");
            try
            {
                Burn Job = Flash.Run("USB", "", HexFiles.SmallEcy("ATS5"));
                Assert.True(Job.GetFail);
                Assert.True(Job.GetATSStatus);
                Assert.Equal("File Not Match!", Job.GetATSMsg);
                Assert.False(File.Exists(Flash.Flashed));
            }
            finally
            {
                Environment.SetEnvironmentVariable("BURN_DEVICE_MODE", null);
            }
        }

        [Fact]
        public void BootloaderVersionThatDoesNotFitFailsBeforeErase()
        {
            Environment.SetEnvironmentVariable("BURN_DEVICE_BOOTLOADER", "JC01");
            try
            {
                Burn Job = Flash.Run("USB", "", HexFiles.SmallEcy("GR3A"));
                Assert.True(Job.GetFail);
                Assert.False(Job.GetComplete);
                Assert.Equal("Program", Job.GetProgressText);
                Assert.False(File.Exists(Flash.Flashed));
            }
            finally
            {
                Environment.SetEnvironmentVariable("BURN_DEVICE_BOOTLOADER", null);
            }
        }
    }
}
