/*
 * Flashes a small ECY and reads back versions and raw bytes over the serial port named by
 * BURN_PORT. A flash passes when the text in Flash.Flashed equals Flash.Records of the ECY. A
 * refused record fails the run and leaves no Flashed file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Burn.Tests
{
    /// <summary>
    /// Flashes and version reads over RS232, through the stand-in on BURN_PORT.
    /// </summary>
    public class Rs232Tests
    {
        static string Port
        {
            // If BURN_PORT is not set this returns null, and every test here gets null as its
            // port.
            get { return Environment.GetEnvironmentVariable("BURN_PORT"); }
        }

        [Fact]
        public void FlashCompletesWithEveryRecordAtTheDevice()
        {
            string Ecy = HexFiles.SmallEcy("GR3A");
            Burn Job = Flash.Run("RS232", Port, Ecy);
            Assert.True(Job.GetComplete);
            Assert.Equal(Flash.Records(Ecy), File.ReadAllText(Flash.Flashed));
        }

        [Fact]
        public void RecordTheDeviceRefusesEndsFailed()
        {
            string Ecy = HexFiles.SmallEcy("GR3A");
            // Changing one character in this record makes the device refuse it.
            Burn Job = Flash.Run("RS232", Port, Ecy.Replace(":10809000A2", ":10809000A3"));
            Assert.True(Job.GetFail);
            Assert.False(Job.GetComplete);
            // A failed run leaves no Flashed file behind.
            Assert.False(File.Exists(Flash.Flashed));
        }

        /// <summary>
        /// "Le" is answered with four bytes; a read of three takes the first three.
        /// </summary>
        [Fact]
        public void ReadTakesItsBytesWhenMoreHaveArrived()
        {
            // The settings string is the port name followed by a comma and a number.
            RS232 Port232 = new RS232(Port + ",9600");
            Assert.True(Port232.Connect());
            Port232.SetLen = 3;
            Port232.SetWaitTime = 500;
            Port232.SetIntervalTime = 50;
            byte[] Reply = new byte[0];
            Port232.SendByte(new byte[] { 0x4C, 0x65, 0x0D });
            // The return value is the count asked for by SetLen, 3, even though four bytes have
            // arrived.
            Assert.Equal(3, Port232.ReceiveByte(ref Reply));
            Port232.DisConnect();
            Assert.Equal(new byte[] { 0x21, 0x4C, 0x65 }, Reply);
        }

        [Fact]
        public void GetVersionReadsTheFirmwareVersionThatPreventWarningCompares()
        {
            List<string> Versions = CheckTool.GetVersion("GRs", "RS232", Port);
            // The expected list holds one element, the value of BURN_DEVICE_FIRMWARE.
            Assert.Equal(new[] { Environment.GetEnvironmentVariable("BURN_DEVICE_FIRMWARE") }, Versions);
        }
    }
}
