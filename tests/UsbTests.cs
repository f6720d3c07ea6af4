/*
 * Flashes ECY files over USB with an empty port, and sets the device's behaviour through
 * environment variables that each test clears in finally, so later tests see the default. It also
 * checks how an ATS mode mismatch is reported and then cleared by a later Init. Two more checks
 * cover a USB read that times out and a bootloader version that does not fit.
 */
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
            // The device is put in ATS1 mode, while the file below is made for ATS5.
            Environment.SetEnvironmentVariable("BURN_DEVICE_MODE", "ATS1");
            try
            {
                string Ecy = HexFiles.SmallEcy("ATS5");
                Burn Job = Flash.Run("USB", "", Ecy);
                Assert.True(Job.GetFail);
                Assert.True(Job.GetATSStatus);
                Assert.Equal("File Not Match!", Job.GetATSMsg);
                Assert.False(File.Exists(Flash.Flashed));
                // A new Init of the same job, with the device in the file's mode.
                Environment.SetEnvironmentVariable("BURN_DEVICE_MODE", "ATS5");
                // Calling Init again resets the ATS status and message, as the next two asserts
                // show.
                Job.Init(Form2.ModelName, "ATS5", Ecy, "");
                Job.Disconnect();
                Assert.False(Job.GetATSStatus);
                Assert.Equal("", Job.GetATSMsg);
            }
            finally
            {
                // Setting the variable to null removes it.
                Environment.SetEnvironmentVariable("BURN_DEVICE_MODE", null);
            }
        }

        /// <summary>
        /// A read that times out is cancelled and its event closed, so the next reply reaches the
        /// next read.
        /// </summary>
        [Fact]
        public void InOutReadThatTimesOutLeavesNothingBehind()
        {
            USB Usb = new USB("USB_InOut,,005C,04D8,0,64");
            Assert.True(Usb.Connect());
            Usb.SetWaitTime = 100;
            byte[] Reply = new byte[0];
            // Nothing has been sent yet, so the read waits the 100 ms and returns 0 bytes.
            Assert.Equal(0, Usb.ReceiveByte(ref Reply));
            Usb.SendByte(new byte[] { 0x3A, 0x00, 0x41, 0xBF });
            // The reply to the send arrives in this read, 12 bytes long, and not in the read that
            // timed out.
            Assert.Equal(12, Usb.ReceiveByte(ref Reply));
            Usb.DisConnect();
            Assert.Empty(HidStandIn.Events);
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
                // The job fails with its progress text still "Program" and no Flashed file
                // written.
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
