// Stand-in for the device: the communication MCU's bootloader and the UPS firmware that answers
// version queries. It is not the device; it computes each reply from the request and from its
// settings, so that every flashing flow runs to its end here. The USB stand-in (HidStack.cs) and
// the RS232 stand-in (PtyDevice.cs) share it. Settings, read at each request:
//   BURN_DEVICE_BOOTLOADER  bootloader version, such as JC01 (default JC93)
//   BURN_DEVICE_MODE        JBUS mode, such as ATS5 (default ATS1)
//   BURN_DEVICE_FIRMWARE    firmware version text, such as GR3A0100 (default GR3A0100)
//   BURN_DEVICE_FLASHED     file that gets the records held at quit (default burn-flashed.ecy in
//                           the temp folder)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Burn
{
    class DeviceStandIn
    {
        private List<string> Records = new List<string>();

        /// <summary>
        /// Length of the request frame at the start of Data, 0 while more bytes are needed to tell.
        /// </summary>
        public static int FrameLength(IList<byte> Data)
        {
            if (Data.Count == 0)
                return 0;
            switch (Data[0])
            {
                case 0x3A:
                    if (Data.Count < 3)
                        return 0;
                    if (Data[1] == 0x00 && (Data[2] == 0x41 || Data[2] == 0x01 || Data[2] == 0x02))
                        return 4;
                    return Data[1] + 6;
                case 0xFF:
                    return 8;
                case 0x4C:
                case 0x49:
                    int End = Data.IndexOf(0x0D);
                    return End < 0 ? 0 : End + 1;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// The reply to one whole request frame, or null where the device answers nothing.
        /// </summary>
        public byte[] Answer(byte[] Request)
        {
            string Text = Encoding.ASCII.GetString(Request);
            if (Text == "Le\r")
                return Encoding.ASCII.GetBytes("!Le\r");
            if (Text == "I\r")
                return Encoding.ASCII.GetBytes("#Stand-in device".PadRight(28) + Setting("FIRMWARE", "GR3A0100").PadRight(8).Substring(0, 8) + "  \r");
            if (Request[0] == 0xFF && Request.Length == 8)
                return Registers(Request);
            if (Request[0] != 0x3A)
                return null;

            byte Status = (byte)(Checksum(Request) == 0 ? 1 : 0);
            List<byte> Reply = new List<byte> { 0x3A, 0x01, Request[2], Status };
            if (Request.Length == 4 && Request[2] == 0x41)
            {
                Reply = new List<byte> { 0x3A, 0x08, 0x41 };
                Reply.AddRange(Encoding.ASCII.GetBytes(Setting("BOOTLOADER", "JC93").PadRight(8).Substring(0, 8)));
            }
            else if (Request.Length == 4 && Request[2] == 0x01 && Status == 1)
                Records.Clear();
            else if (Request.Length == 4 && Request[2] == 0x02 && Status == 1)
                File.WriteAllText(Setting("FLASHED", Path.Combine(Path.GetTempPath(), "burn-flashed.ecy")), string.Join("\r\n", Records));
            else if (Request.Length != 4 && Status == 1)
                Records.Add(":" + BitConverter.ToString(Request, 1).Replace("-", ""));
            Reply.Add(Checksum(Reply));
            return Reply.ToArray();
        }

        /// <summary>
        /// JBUS read: one register (00, character) per register asked for, from the mode at D1A0
        /// and from the firmware version elsewhere, then the CRC.
        /// </summary>
        private byte[] Registers(byte[] Request)
        {
            int Count = Request[5];
            string Text = (Request[2] == 0xD1 && Request[3] == 0xA0) ? Setting("MODE", "ATS1") : Setting("FIRMWARE", "GR3A0100");
            List<byte> Reply = new List<byte> { 0xFF, 0x03, (byte)(Count * 2) };
            foreach (char c in Text.PadRight(Count).Substring(0, Count))
            {
                Reply.Add(0x00);
                Reply.Add((byte)c);
            }
            ushort CRC = 0xFFFF;
            foreach (byte b in Reply)
            {
                CRC ^= b;
                for (int i = 0; i < 8; i++)
                    CRC = (ushort)((CRC & 1) != 0 ? (CRC >> 1) ^ 0xA001 : CRC >> 1);
            }
            Reply.Add((byte)CRC);
            Reply.Add((byte)(CRC >> 8));
            return Reply.ToArray();
        }

        /// <summary>
        /// The byte that makes bytes 1 to the last sum to 0 mod 256; 0 where they already do.
        /// </summary>
        private static byte Checksum(IList<byte> Reply)
        {
            int Sum = 0;
            for (int i = 1; i < Reply.Count; i++)
                Sum += Reply[i];
            return (byte)(0x100 - Sum % 256);
        }

        private static string Setting(string Name, string Default)
        {
            string Value = Environment.GetEnvironmentVariable("BURN_DEVICE_" + Name);
            return string.IsNullOrEmpty(Value) ? Default : Value;
        }
    }
}
