/*
 * Reads firmware version strings from a device over RS232 or USB, checks them against the firmware
 * file type about to be burned, and supplies checksum and CRC helpers for frame data. GetVersion
 * drives the shared Kernel object: it picks the device class, tries each baud rate or USB
 * descriptor in turn until one answers, and turns replies into strings. PreventWarning calls
 * GetVersion and asks the user to confirm when no returned string matches the file name.
 * CheckVersion separately matches a raw reply against a file type and can raise a caller's ref
 * flag. Password state lives in one static field shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

using System.Text;

namespace Burn
{
    /// <summary>
    /// All members are static. The only state the class keeps is the password flag; GetVersion
    /// leaves Kernel stopped with RetryTime set back to 3.
    /// </summary>
    class CheckTool
    {
        #region Data and CRC Check
        /// <summary>
        /// Set by CheckPassword on a match and cleared only through the PasswordConfirm_Value
        /// setter. Because it is static, one successful match holds for every caller in the process
        /// until something clears it.
        /// </summary>
        private static bool PasswordConform = false;
        /// <summary>
        /// Returns the decoded version strings for the model family, or an empty list when nothing
        /// answers or the model name is not handled. The order of entries follows the order of the
        /// successful queries, so for the first family group the identification string comes first
        /// and any process-device strings follow it.
        /// </summary>
        public static List<string> GetVersion(string ModelName  , string type , string COMPort)
        {
            List<string> List = new List<string>();
            List<string> TestUSB = new List<string>();
            // Baud rates are tried in this order and the first one that answers wins, so a device
            // at 38400 is only found after three failed attempts of up to WaitTime each.
            string[] ArrRetry = new string[] { "2400", "9600", "4800", "38400" };
            string FindRS232 = "";
            string FindUSB = "";

            // WaitTime and Interval are passed unchanged to every SendI and Start call in this
            // method.
            int WaitTime = 2000;
            int Interval = 100;

            // Lowered during probing so each failed candidate costs one attempt; it is put back to
            // 3 before the method returns.
            Kernel.RetryTime = 1;

            // Any type other than "RS232" selects USB, including null or a misspelt value.
            if (type == "RS232")
                Kernel.SetDevice = new RS232();
            else
                Kernel.SetDevice = new USB();

            //use         Kernel.GetConnectType for finding connect type(RS232 , USB) , so if you use the local function  you don't know the connect type 

            switch (ModelName)
            {
                // These families share one probe: a SendI handshake first, then a fixed request
                // frame as fallback, then two extra queries for AS or MS devices.
                case "Ares Series":
                case "MSIII Series":
                case "Dry Card":
                case "JULIUS 1-3K":
                case "GR 1-2K":
                case "GRs":

                    // Only fills the USB candidate list; for the RS232 path TestUSB stays unused.
                    switch (ModelName)
                    {
                        case "Ares Series":
                        case "MSIII Series":
                        case "Dry Card":
                        case "JULIUS 1-3K":

                            // Descriptor strings are passed to Kernel.Set as they stand and tried
                            // in list order, so earlier entries win when several would answer.
                            TestUSB.Add("USB_Feature,,0000,FFFF,5,");  
                            TestUSB.Add("USB_Feature,,0000,FFFF,6,");   

                            TestUSB.Add("USB_Feature,,005C,04D8,5,");    
                            TestUSB.Add("USB_Feature,,005C,04D8,6,");   


                            TestUSB.Add("USB_Feature,Upsilon,0000,FFFF,5,");
                            TestUSB.Add("USB_Feature,Upsilon,0000,FFFF,6,");   

                            TestUSB.Add("USB_Feature,Upsilon,A011,05DD,5,");    
                            TestUSB.Add("USB_Feature,Upsilon,A011,05DD,6,");   
                            break;

                        case "Glamor":
                        case "GRs":
                            TestUSB.Add("USB_Feature,Upsilon,0000,FFFF,5,");   
                            TestUSB.Add("USB_Feature,Upsilon,0000,FFFF,6,");   
                            break;
                    }
                    // Branches on Kernel.GetConnectType rather than on the type argument, as the
                    // note above explains.
                    if (Kernel.GetConnectType == "RS232")
                    {
                        foreach (string CheckBaud in ArrRetry)
                        {
                            Console.WriteLine("BaudRate : " + CheckBaud);
                            Kernel.Set(COMPort + "," + CheckBaud);

                            // On success the version is the 8 bytes at offset 28 of the reply,
                            // read with the system's default code page; the reply must be at least
                            // 36 bytes long for this copy.
                            if (Kernel.SendI(WaitTime, Interval))
                            {
                                FindRS232 = COMPort + "," + CheckBaud;
                                byte[] Data = new byte[8];
                                Array.Copy(Kernel.GetReceByte, 28, Data, 0, 8);
                                List.Add(Encoding.Default.GetString(Data));
                                break;
                            }
                            // A short pause separates candidates; the loop ends either on the
                            // first success or after the last candidate.
                            Thread.Sleep(100);
                        }

                    }
                    else
                    {
                        foreach (string CheckDevicePath in TestUSB)
                        {
                            Console.WriteLine(CheckDevicePath);
                            Kernel.Set(CheckDevicePath);
                            if (Kernel.SendI(WaitTime, Interval))
                            {
                                FindUSB = CheckDevicePath;
                                byte[] Data = new byte[8];
                                Array.Copy(Kernel.GetReceByte, 28, Data, 0, 8);
                                List.Add(Encoding.Default.GetString(Data));
                                break;
                            }
                            Thread.Sleep(100);
                        }
                    }

                    // The fixed-frame fallback runs only when the handshake found neither a baud
                    // rate nor a USB path.
                    if (FindRS232 == "" && FindUSB == "")
                    {
                        if (Kernel.GetConnectType == "RS232")
                        {
                            foreach (string CheckBaud in ArrRetry)
                            {
                                Kernel.Set(COMPort + "," + CheckBaud);
                                // The same request frame is resent for each baud rate, since
                                // Kernel.Set reconfigures the connection before every send.
                                Kernel.SetSendByte = new byte[8] { 0xFF, 0x03, 0xE0, 0x90, 0x00, 0x10, 0x66, 0x35 };
                                Kernel.Start(37, WaitTime, Interval, 0, 1, false, false);
                                // A reply is accepted only when it is non-empty and its byte 1 is
                                // 0x03; anything else moves on to the next candidate.
                                if (Kernel.GetReceByte.Length > 0)
                                {
                                    if (Kernel.GetReceByte[1] == 0x03)
                                    {
                                        FindRS232 = COMPort + "," + CheckBaud;

                                        byte[] ByteTemp = new byte[16];
                                        byte[] Byte = new byte[8];
                                        // The 16 bytes after the 3-byte header hold characters
                                        // padded with zero bytes; each non-zero byte at index i
                                        // goes to slot i / 2. For example 00 41 00 53 ... gives
                                        // 'A' at slot 0 (i = 1) and 'S' at slot 1 (i = 3). When
                                        // both bytes of a pair are non-zero, the odd one
                                        // overwrites the even one.
                                        Array.Copy(Kernel.GetReceByte, 3, ByteTemp, 0, 16);

                                        for (int i = 0; i < 16; i++)
                                        {
                                            if (ByteTemp[i] != 0x00)
                                            {
                                                Byte[i / 2] = ByteTemp[i];
                                            }
                                        }

                                        List.Add(Encoding.Default.GetString(Byte));
                                        break;
                                    }
                                }
                                Thread.Sleep(50);
                            }
                        }
                        else
                        {
                            // Same fallback as the RS232 branch, but walking the USB descriptor
                            // list instead of baud rates.
                            foreach (string CheckDevicePath in TestUSB)
                            {
                                Kernel.Set(CheckDevicePath);
                                Kernel.SetSendByte = new byte[8] { 0xFF, 0x03, 0xE0, 0x90, 0x00, 0x10, 0x66, 0x35 };
                                Kernel.Start(37, WaitTime, Interval, 0, 1, false, false);
                                if (Kernel.GetReceByte.Length > 0)
                                {
                                    if (Kernel.GetReceByte[1] == 0x03)
                                    {
                                        FindUSB = CheckDevicePath;

                                        byte[] ByteTemp = new byte[16];
                                        byte[] Byte = new byte[8];
                                        Array.Copy(Kernel.GetReceByte, 3, ByteTemp, 0, 16);

                                        for (int i = 0; i < 16; i++)
                                        {
                                            if (ByteTemp[i] != 0x00)
                                            {
                                                Byte[i / 2] = ByteTemp[i];
                                            }
                                        }

                                        List.Add(Encoding.Default.GetString(Byte));
                                        break;
                                    }
                                }
                                Thread.Sleep(50);
                            }
                        }

                    }

                    // Check Process Device

                    if ((FindRS232 != "" || FindUSB != "") && List.Exists(x => x.Substring(0, 2) == "AS" || x.Substring(0, 2) == "MS"))
                    {
                        // Reached only when a port or path answered and some string starts with
                        // "AS" or "MS". It reconnects with the setting that answered and sends two
                        // further fixed requests. Each reply with byte 1 equal to 0x03 appends one
                        // more decoded string, so the list can end with up to three entries.
                        Kernel.Set(((Kernel.GetConnectType == "RS232") ? FindRS232 : FindUSB));

                        Kernel.SetSendByte = new byte[8] { 0xFF, 0x03, 0xE3, 0x20, 0x00, 0x10, 0x67, 0x96 };
                        Kernel.Start(37, WaitTime, Interval, 0, 1, false, false);
                        if (Kernel.GetReceByte.Length > 0)
                        {
                            if (Kernel.GetReceByte[1] == 0x03)
                            {
                                byte[] ByteTemp = new byte[16];
                                byte[] Byte = new byte[8];
                                Array.Copy(Kernel.GetReceByte, 3, ByteTemp, 0, 16);

                                for (int i = 0; i < 16; i++)
                                {
                                    if (ByteTemp[i] != 0x00)
                                    {
                                        Byte[i / 2] = ByteTemp[i];
                                    }
                                }

                                List.Add(Encoding.Default.GetString(Byte));
                            }
                        }


                        // Reconnects again before the second query, so it does not rely on the
                        // connection state left by the first.
                        Kernel.Set(((Kernel.GetConnectType == "RS232") ? FindRS232 : FindUSB));

                        Kernel.SetSendByte = new byte[8] { 0xFF, 0x03, 0xE0, 0x80, 0x00, 0x10, 0x67, 0xF0 };
                        Kernel.Start(37, WaitTime, Interval, 0, 1, false, false);
                        if (Kernel.GetReceByte.Length > 0)
                        {
                            if (Kernel.GetReceByte[1] == 0x03)
                            {
                                byte[] ByteTemp = new byte[16];
                                byte[] Byte = new byte[8];
                                Array.Copy(Kernel.GetReceByte, 3, ByteTemp, 0, 16);

                                for (int i = 0; i < 16; i++)
                                {
                                    if (ByteTemp[i] != 0x00)
                                    {
                                        Byte[i / 2] = ByteTemp[i];
                                    }
                                }

                                List.Add(Encoding.Default.GetString(Byte));
                            }
                        }

                    }

                    break;
                // CPSS devices are queried only with the fixed request frame; there is no SendI
                // handshake step.
                case "CPSS":

                    // The feature indices are tried here as 6 then 5, the reverse of the order
                    // used for the other families.
                    TestUSB.Add("USB_Feature,,0000,FFFF,6,");
                    TestUSB.Add("USB_Feature,,0000,FFFF,5,");

                    if (Kernel.GetConnectType == "RS232")
                    {
                        foreach (string CheckBaud in ArrRetry)
                        {
                            Kernel.Set(COMPort + "," + CheckBaud);
                            Kernel.SetSendByte = new byte[8] { 0xFF, 0x03, 0xE4, 0x16, 0x00, 0x0A, 0x07, 0x27 };
                            // The first argument to Start differs per family (37, 25, 21),
                            // matching the larger or smaller reply each request produces.
                            Kernel.Start(25, WaitTime, Interval, 0, 1, false, false);

                            if (Kernel.GetReceByte.Length > 0)
                            {
                                if (Kernel.GetReceByte[1] == 0x03)
                                {
                                    FindRS232 = COMPort + "," + CheckBaud;

                                    // The version occupies 20 padded bytes here, packed into 10
                                    // slots with the same i / 2 rule, giving a 10-byte string.
                                    byte[] Byte = new byte[10];
                                    byte[] ByteTemp = new byte[20];

                                    Array.Copy(Kernel.GetReceByte, 3, ByteTemp, 0, 20);

                                    for (int i = 0; i < 20; i++)
                                    {
                                        if (ByteTemp[i] != 0x00)
                                        {
                                            Byte[i / 2] = ByteTemp[i];
                                        }
                                    }

                                    List.Add(Encoding.Default.GetString(Byte));
                                    break;
                                }
                            }
                            Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        // Unlike the RS232 loop, this loop has no break, so every descriptor that
                        // answers appends its own entry and overwrites FindUSB with the latest
                        // match.
                        foreach (string CheckDevicePath in TestUSB)
                        {
                            Kernel.Set(CheckDevicePath);
                            Kernel.SetSendByte = new byte[8] { 0xFF, 0x03, 0xE4, 0x16, 0x00, 0x0A, 0x07, 0x27 };
                            Kernel.Start(25, WaitTime, Interval, 0, 1, false, false);

                            if (Kernel.GetReceByte.Length > 0)
                            {
                                if (Kernel.GetReceByte[1] == 0x03)
                                {
                                    FindUSB = CheckDevicePath;

                                    byte[] Byte = new byte[10];
                                    byte[] ByteTemp = new byte[20];

                                    Array.Copy(Kernel.GetReceByte, 3, ByteTemp, 0, 20);

                                    for (int i = 0; i < 20; i++)
                                    {
                                        if (ByteTemp[i] != 0x00)
                                        {
                                            Byte[i / 2] = ByteTemp[i];
                                        }
                                    }

                                    List.Add(Encoding.Default.GetString(Byte));
                                }
                            }
                            Thread.Sleep(50);
                        }
                    }
                    break;
                // ATS devices use a different request frame and a shorter reply, with 16 padded
                // bytes packed into 8.
                case "ATS":

                    TestUSB.Add("USB_Feature,,005C,04D8,5,");    
                    TestUSB.Add("USB_Feature,,005C,04D8,6,");   
                    if (Kernel.GetConnectType == "RS232")
                    {
                        foreach (string CheckBaud in ArrRetry)
                        {
                            Kernel.Set(COMPort + "," + CheckBaud);
                            Kernel.SetSendByte = new byte[8] { 0xFF, 0x03, 0xD0, 0x88, 0x00, 0x08, 0xE9, 0x38 };
                            Kernel.Start(21, WaitTime, Interval, 0, 1, false, false);
                            if (Kernel.GetReceByte.Length > 0)
                            {
                                if (Kernel.GetReceByte[1] == 0x03)
                                {
                                    FindRS232 = COMPort + "," + CheckBaud;

                                    byte[] ByteTemp = new byte[8];
                                    byte[] Byte = new byte[16];
                                    // The buffer names are swapped compared with the other
                                    // branches: Byte receives the raw 16 bytes and ByteTemp
                                    // receives the packed 8, which are then decoded.
                                    Array.Copy(Kernel.GetReceByte, 3, Byte, 0, 16);

                                    for (int i = 0; i < 16; i++)
                                    {
                                        if (Byte[i] != 0x00)
                                        {
                                            ByteTemp[i / 2] = Byte[i];
                                        }
                                    }

                                    List.Add(Encoding.Default.GetString(ByteTemp));
                                    break;
                                }
                            }
                            Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        foreach (string CheckDevicePath in TestUSB)
                        {
                            Kernel.Set(CheckDevicePath);
                            Kernel.SetSendByte = new byte[8] { 0xFF, 0x03, 0xD0, 0x88, 0x00, 0x08, 0xE9, 0x38 };
                            Kernel.Start(21, WaitTime, Interval, 0, 1, false, false);
                            if (Kernel.GetReceByte.Length > 0)
                            {
                                if (Kernel.GetReceByte[1] == 0x03)
                                {
                                    FindUSB = CheckDevicePath;

                                    byte[] ByteTemp = new byte[8];
                                    byte[] Byte = new byte[16];
                                    Array.Copy(Kernel.GetReceByte, 3, Byte, 0, 16);

                                    for (int i = 0; i < 16; i++)
                                    {
                                        if (Byte[i] != 0x00)
                                        {
                                            ByteTemp[i / 2] = Byte[i];
                                        }
                                    }

                                    List.Add(Encoding.Default.GetString(ByteTemp));
                                    break;
                                }
                            }
                            Thread.Sleep(50);
                        }
                    }
                    break;
            }

            // Restores the retry count and stops the connection on every path, including when no
            // device answered.
            Kernel.RetryTime = 3;
            Kernel.Stop();
            return List;
        }
        /// <summary>
        /// 計算Checksum
        /// </summary>
        /// <param name="Array">資料</param>
        /// <returns>回傳Checksum</returns>
        public static byte Checksum(byte[] Array)
        {
            // Sums every byte except index 0 and returns the two's complement of the low byte, so
            // that byte plus the sum wraps to zero. Example: {0x3A, 0x02, 0x10} sums to 0x12,
            // giving 0xFF - 0x12 + 1 = 0xEE. When the low byte of the sum is 0, the result 0x100
            // truncates to 0.
            int AddTemp = 0;
            try
            {
                for (int i = 1; i < Array.Length; i++)
                {
                    AddTemp += Array[i];
                }
                return (byte)(0xFF - (AddTemp & 0xFF) + 1);
            }
            catch
            {
                // A null array throws inside the try and is reported as checksum 0, which cannot
                // be told apart from a real result of 0.
                return 0;
            }
        }

        /// <summary>
        /// 計算Checksum
        /// </summary>
        /// <param name="Data">資料</param>
        /// <returns>回傳Checksum</returns>
        public static byte Checksum(string Data)
        {
            // Parses the text as hex byte pairs, then checks the frame before summing. Unlike the
            // byte-array overload, this sum includes byte 0.
            byte[] Array = null;
            int AddTemp = 0;
            try
            {
                // Integer division means a trailing odd character is dropped; bad hex digits make
                // Convert.ToByte throw, which returns 0.
                Array = new byte[Data.Length / 2];
                for (int i = 0; i < Array.Length; i++)
                {
                    Array[i] = Convert.ToByte(Data.Substring(i * 2, 2), 16);
                }
                // The first byte must equal the byte count minus 4, otherwise 0 is returned.
                // Example: "020011223344" is 6 bytes with first byte 02 = 6 - 4; the sum 0xAC
                // gives 0xFF - 0xAC + 1 = 0x54.
                if (Array[0] == Array.Length - 4)
                {
                    for (int i = 0; i < Array.Length; i++)
                    {
                        AddTemp += Array[i];
                    }
                    return (byte)(0xFF - (AddTemp & 0xFF) + 1);
                }
                else
                    return 0;

            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Checksum檢查
        /// </summary>
        /// <param name="Data"></param>
        /// <returns>[true]Checksum相同[false]Checksum不相同</returns>
        public static bool DataCheck(byte[] Data)
        {
            int AddTemp = 0;
            // The last byte is the expected checksum. It is read before the try block, so a null
            // or empty array throws instead of returning false.
            byte ChecksumTemp = Data[Data.GetUpperBound(0)];
            byte Checksum = 0;
            try
            {
                // Sums indices 1 through Length - 2, the same range Checksum(byte[]) would cover
                // if given the frame without its last byte, so the two methods agree on one frame
                // layout.
                for (int i = 1; i < Data.Length - 1; i++)
                {
                    AddTemp += Data[i];
                }
                Checksum = (byte)(0xFF - (AddTemp & 0xFF) + 1);
                if (ChecksumTemp == Checksum)
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 計算CRC32
        /// </summary>
        /// <param name="Data">資料</param>
        /// <param name="CRCPoly">CRC多項式</param>
        /// <returns></returns>
        public static uint CalCRC32(uint[] Data, string CRCPoly)
        {
            // The polynomial comes from a hex string. It is parsed outside the try, so a bad
            // string throws instead of returning 0.
            uint poly = Convert.ToUInt32(CRCPoly, 0x10);
            // Starts from all ones, shifts MSB-first with no reflection and no final XOR. Each
            // uint is fed as 32 bits, highest bit first.
            uint crc = 0xffffffff;
            try
            {
                for (int j = 0; j < Data.Length; j++)
                {
                    uint b = Data[j];
                    for (int i = 0; i < 32; i++)
                    {
                        // The top bits of the register and of the input word are compared through
                        // their XOR; when they differ, the shifted register is XORed with the
                        // polynomial.
                        if (((crc ^ b) & 0x80000000) == 0x80000000)
                        {
                            crc = (poly ^ (crc << 1));
                        }
                        else
                        {
                            crc <<= 1;
                        }
                        b <<= 1;
                    }
                }
                return crc;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 計算CRC16
        /// </summary>
        /// <param name="Data">資料</param>
        /// <param name="CRCPoly">CRC多項式</param>
        /// <returns></returns>
        public static ushort CalCRC16(byte[] Data, string CRCPoly)
        {
            // As in CalCRC32, a bad polynomial string throws because it is parsed before the try.
            ushort poly = Convert.ToUInt16(CRCPoly, 0x10);
            ushort crc = 0xFFFF, temp = 0x0000;
            try
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    // Bytes are paired into big-endian 16-bit words: even index gives the high
                    // byte, the next odd index adds the low byte. An odd trailing byte is never
                    // folded in. Example: {0x12, 0x34} gives 0x1234, and 0xFFFF ^ 0x1234 = 0xEDCB
                    // is then shifted.
                    if (i % 2 == 0)
                    {
                        temp = (ushort)(Data[i] * 0x100);
                    }
                    else
                    {
                        temp += Data[i];

                        crc = (ushort)(crc ^ temp);
                        // Each word gets eight right-shift steps, XORing the polynomial whenever
                        // the bit shifted out was 1.
                        for (int j = 1; j <= 8; j++)
                        {
                            if (crc % 2 == 0)
                            {
                                crc = (ushort)(crc >> 1);
                            }
                            else
                            {
                                crc = (ushort)(crc >> 1);
                                crc = (ushort)(crc ^ poly);
                            }
                        }
                        temp = 0;
                    }
                }
                // A null array is caught and returns 0.
                return crc;
            }
            catch
            {
                return 0;
            }
        }
        #endregion Data and CRC Check


        #region Check Version It should be the same.

        /// <summary>
        /// Decides whether the device reply in Data fits the firmware FileType; byte 1 is a length
        /// and the text starts at byte 3. Besides returning true or false, some types set
        /// FirstBurnCommunicationMCU to true when the device reports "JC00" or "JC10", and still
        /// return false. The flag is never set back to false here.
        /// </summary>
        public static bool CheckVersion(string FileType, byte[] Data, ref bool FirstBurnCommunicationMCU)
        {
            string temp = "";
            // A one-byte payload is a status rather than a version string: 0xFF rejects outright,
            // and 0x00 accepts only the file types listed below.
            if (Data[1] == 0x01)
            {
                if (Data[3] == 0xFF)
                {
                    return false;
                }
                else if (Data[3] == 0x00)
                {
                    if (FileType == "AS99")
                        return true;
                    if (FileType == "AS19")
                        return true;
                    if (FileType == "AS01")
                        return true;
                    if (FileType == "AS0")
                        return true;
                    if (FileType == "AS1")
                        return true;
                    if (FileType == "AS2")
                        return true;
                    if (FileType == "MS6")
                        return true;
                    if (FileType == "ATS1")
                        return true;
                    if (FileType == "ATS2")
                        return true;
                    if (FileType == "ATS6")
                        return true;
                    if (FileType == "ATS7")
                        return true;
                    if (FileType == "ATS8")
                        return true;
                    if (FileType == "ATS9")
                        return true;
                    // Accepts "ATSA" through "ATSJ" in one test instead of listing each type.
                    if (FileType.StartsWith("ATS") && FileType[3] >= 'A' && FileType[3] <= 'J')
                        return true;
                    if (FileType == "MS9")
                        return true;
                    if (FileType == "JU01")
                        return true;
                    if (FileType == "GRab")
                        return true;
                    if (FileType == "GSab")
                        return true;

                }

            }
            try
            {
                // Reads Data[1] characters starting at byte 3. When fewer than 4 are read, as with
                // a one-byte status for an unlisted type, Substring throws and the method returns
                // false.
                for (int i = 3; i < (3 + Data[1]); i++)
                {
                    temp += Convert.ToChar(Data[i]);
                }
                // Only the first four characters are compared, uppercased, so longer reply strings
                // and lower-case replies still match.
                temp = temp.Substring(0, 4).ToUpper();
            }
            catch
            {
                return false;
            }

            // Any FileType not listed here falls through to false, whatever the device reported.
            switch (FileType)
            {
                case "AS00":
                    if (temp == "JC00") return true;
                    break;
                case "MSA0":
                    if (temp == "JC00") return true;
                    break;
                case "MSA1":
                    if (temp == "JC00") return true;
                    break;
                case "ATS0":
                case "ATS4":
                    if (temp == "JC10") return true;
                    break;
                case "ATS5":
                case "ATSK":
                case "ATSL":
                case "ATSM":
                case "ATSN":
                case "ATSO":
                case "ATSP":
                case "ATSQ":
                case "ATSR":
                case "ATSS":
                case "ATST":
                case "ATSU":
                case "ATSV":
                case "ATSW":
                case "ATSX":
                case "ATSY":
                case "ATSZ":
                    if (temp == "JC00") return true;
                    break;
                case "ATS1":
                case "ATS2":
                case "ATS6":
                case "ATS7":
                case "ATS8":
                case "ATS9":
                case "ATSA":
                case "ATSB":
                case "ATSC":
                case "ATSD":
                case "ATSE":
                case "ATSF":
                case "ATSG":
                case "ATSH":
                case "ATSI":
                case "ATSJ":
                    // For these ATS types "JC11" matches, while "JC00" or "JC10" sets the flag
                    // without matching.
                    if (temp == "JC11")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    else if (temp == "JC10")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "ASN9":
                case "ASNX":
                    if (temp == "JC00") return true;
                    break;
                case "ASN":
                    if (temp == "JC00") return true;
                    break;
                case "AS19":
                    if (temp == "JC01")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "AS99":
                    if (temp == "JC01")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "AS01":
                    if (temp == "JC01")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "AS0":
                    if (temp == "JC01")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "AS1":
                    if (temp == "JC01")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "AS2":
                    if (temp == "JC01")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "JU01":
                    if (temp == "JC01")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "MS6":
                    if (temp == "JC02")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "MS9":
                    if (temp == "JC92")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "GRab":
                    if (temp == "JC93")
                        return true;
                    else if (temp == "JC00")
                    {
                        FirstBurnCommunicationMCU = true;
                    }
                    break;
                case "GSab":
                    // For GSab, "JC00" does not set the flag, unlike the neighbouring types.
                    if (temp == "JC23")
                        return true;
                    break;


                // The LD and DC types only match; they never set the flag.
                case "LD00":
                    if (temp == "JC90")
                        return true;
                    break;
                case "LD02":
                    if (temp == "JC90")
                        return true;
                    break;
                case "LD04":
                    if (temp == "JC90")
                        return true;
                    break;
                case "LD05":
                    if (temp == "JC90")
                        return true;
                    break;
                case "LD09":
                    if (temp == "JC90")
                        return true;
                    break;
                case "LD1":
                    if (temp == "JC90")
                        return true;
                    break;
                case "LD01":
                    if (temp == "JC90")
                        return true;
                    break;
                case "LD0N":
                    if (temp == "JC90")
                        return true;
                    break;
                case "DC00":
                    if (temp == "JC92")
                        return true;
                    break;				
                case "DC02":
                    if (temp == "JC92")
                        return true;
                    break;
            }
            return false;
        }
        #endregion Check Version It should be the same.

        #region Check Device is connected , Connecting port is avalid.

        /// <summary>
        /// 檢查電腦上的COMPort是否存在
        /// </summary>
        /// <param name="ComPort"></param>
        /// <returns></returns>
        public static bool CheckIsComPortStillExist(string ComPort)
        {
            // Compares the name exactly, so case or spacing differences count as missing. It
            // reflects the port list at the moment of the call.
            String[] Ports = System.IO.Ports.SerialPort.GetPortNames();//先找出目前PC上所使用的COMPORT
            for (int i = 0; i < Ports.Length; i++)
            {
                if (ComPort == Ports[i])
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Check Device is connected , Connecting port is avalid.

        #region Check Password

        /// <summary>
        /// Only a match changes state; a wrong password leaves an earlier confirmation in place.
        /// </summary>
        public static void CheckPassword(string Password)
        {
            if (Password == "PASSWORD_PLACEHOLDER")
            {
                PasswordConform = true;
            }
        }

        /// <summary>
        /// The setter ignores the assigned value and always clears the flag, so assigning true also
        /// resets it.
        /// </summary>
        public static bool PasswordConfirm_Value
        {
            set
            {
                PasswordConform = false;
            }
            get
            {
                return PasswordConform;
            }
        }

        #endregion Check Password

        /// <summary>
        /// Returns true when a version matches the file name or the user presses OK on the warning.
        /// It returns false only when nothing matches and the user cancels.
        /// </summary>
        public static bool PreventWarning(string ModelName, string filename, string type , string COMPort)
        {
            bool Pass = false;
            List<string> Versions = GetVersion(ModelName, type, COMPort);
            if (Versions.Count > 0)
            {
                Versions.ForEach(item =>
                {
                    Console.WriteLine(item);
                    // Matches when the first four characters of any returned version equal the
                    // file name; later entries cannot undo an earlier match.
                    Pass = (item.Substring(0, 4) == filename) ? true : Pass;
                });

            }
            // An empty version list, where no device answered, also leads to the warning.
            if (!Pass)
            {
                string Title = "Warning !!";
                string Message = "The firmware version of family tree is different than the object device.";
                Message += Environment.NewLine + Environment.NewLine + "Please make sure it is no damage to device.";

                MessageBoxButtons buttons = MessageBoxButtons.OKCancel;
                // The modal dialog blocks the calling thread until the user answers.
                DialogResult Result = MessageBox.Show(Message, Title, buttons);
                if (Result == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
