/*
 * Merges three Intel HEX images (CRC, bootloader and main) into one HEX text and, separately,
 * turns the main image into a second text format. For merging, Load_CRC, Load_Bootloader and
 * Load_Main parse files into HexForm arrays, and CombineHex keeps only records whose full 32-bit
 * address falls in each image's fixed windows, then appends a CRC32 record at 1D03FFFC; GetHex
 * returns the result. For the second format, InitTurnInto resets state, then Load_Main and
 * SetCRCPoly are called, and HexTurnIntoECY lays Main into the Mem banks and writes
 * byte-substituted records plus a CRC tail, read back through GetEcy. Mem, MaxPoint, CRCPoly and
 * CRCString are shared by both paths, so the call order matters.
 */
using System;

namespace Burn
{
    /// <summary>
    /// Instances keep state between calls: parsed records, output text and memory banks. A new run
    /// should start with InitCombine or InitTurnInto.
    /// </summary>
    class PIC32MX575F256H_USB
    {
        /// <summary>
        /// One parsed HEX record. The string fields keep the record's original hex text, so
        /// FilterArea can write it back unchanged, while the numeric fields drive the address
        /// arithmetic.
        /// </summary>
        private struct HexForm
        {
            /// <summary>
            /// For an end-of-file (type 01) record, DataString and DataNum stay null.
            /// </summary>
            public string Byte_CountString;
            public string AddressString;
            public string Record_TypeString;
            public string DataString;
            public string ChecksumString;

            /// <summary>
            /// The byte count is at most 255, so a data record never holds more than 255 bytes.
            /// </summary>
            public byte Byte_CountNum;
            public UInt16 AddressNum;
            public byte Record_TypeNum;
            public byte[] DataNum;
            public byte ChecksumNum;
        }

        /// <summary>
        /// All three arrays start empty, and Load resizes them to the row count. InitCombine clears
        /// the entries but keeps each array's length.
        /// </summary>
        private HexForm[] CRC = new HexForm[0];
        private HexForm[] Bootloader = new HexForm[0];
        private HexForm[] Main = new HexForm[0];
        /// <summary>
        /// Each range is "start~end", two 8-digit hex addresses, and both ends are inclusive.
        /// FilterArea takes characters 0–7 and 9–16, so this exact format must be kept. The CRC
        /// windows sit on both sides of the bootloader window and share its end addresses.
        /// </summary>
        private string[] CRC_AddressRange = new string[2];
        private string[] Bootloader_AddressRange = new string[2];
        private string[] Main_AddressRange = new string[1];
        private string Hex = "";
        /// <summary>
        /// A 256-entry substitution table indexed by a byte's value. TurnInto and AddCRC32_Ecy
        /// replace every data byte they write to the Ecy output with its entry here.
        /// </summary>
        private byte[] EncodeArray = new byte[256] {162,217,57,14,195,90,87,32,249,40,16,17,53,51,9,11,70,167,221,211,146,133,236,140,
                                                    44,132,43,142,77,101,157,107,181,82,128,19,173,248,191,164,31,103,23,88,219,68,66,84,12,34,255,193,151,154,125,78,
                                                    67,93,95,41,45,99,10,65,91,109,105,126,251,227,174,2,190,72,215,199,188,153,54,204,62,114,150,147,39,184,49,179,
                                                    22,121,3,239,206,232,183,97,106,160,225,234,104,119,144,218,120,135,30,201,27,223,213,35,0,79,25,141,241,245,74,134,210,4,
                                                    138,252,20,58,205,254,207,163,220,253,149,229,56,137,169,222,130,176,240,187,212,127,48,158,15,145,18,159,136,185,112,202,182,26,
                                                    186,69,168,194,244,231,203,209,172,113,180,38,143,13,226,155,94,178,192,189,118,177,131,96,117,196,148,161,152,50,75,60,
                                                    81,250,115,86,28,63,1,208,42,235,166,124,246,200,29,233,33,129,110,37,228,111,85,238,76,8,80,156,55,59,100,116,
                                                    73,122,139,247,7,21,102,242,108,83,46,36,123,216,237,197,175,170,230,89,214,24,6,52,98,61,71,198,5,64,243,224,
                                                    92,171,165,47};
        /// <summary>
        /// Four 64 KiB banks; index 0 to 3 holds the bytes whose upper 16 address bits are 1D00,
        /// 1D01, 1D02 and 1D03. Bytes never written stay 0xFF.
        /// </summary>
        private byte[][] Mem = new byte[4][];
        /// <summary>
        /// For each bank, one past the highest offset written so far; 0 means nothing landed in
        /// that bank. Fill raises it through SavePoint.
        /// </summary>
        private UInt32[] MaxPoint = new UInt32[4];
        /// <summary>
        /// Ecy accumulates the second-format output. Version is taken from the main file name by
        /// GetVersion.
        /// </summary>
        private string Ecy = "";
        private string Version = "";
        /// <summary>
        /// CRCString holds the last CRC computed by either path as 8 uppercase hex digits. CRCPoly
        /// is passed unchanged to CheckTool.CalCRC32.
        /// </summary>
        private string CRCString = "";
        private string CRCPoly = "";

#region Initial
        public PIC32MX575F256H_USB()
        {
            // The CRC image keeps everything in 1FC00000–1FC02FFF except the bootloader's slice in
            // the middle. The main image gets everything from 1D006000 upward.
            CRC_AddressRange[0] = "1FC00000~1FC00490";
            CRC_AddressRange[1] = "1FC00850~1FC02FFF";

            Bootloader_AddressRange[0] = "1FC00490~1FC00850";
            Bootloader_AddressRange[1] = "1D000000~1D006000";

            Main_AddressRange[0] = "1D006000~1D03FFFF";
        }

        /// <summary>
        /// Initial each variable.
        /// </summary>
        public void InitCombine()
        {
            // Only the merge state is reset. Mem, CRCPoly and CRCString are left as they are, and
            // Hex must be emptied because CombineHex only appends to it.
            Array.Clear(CRC, 0, CRC.Length);
            Array.Clear(Bootloader, 0, Bootloader.Length);
            Array.Clear(Main, 0, Main.Length);
            Hex = "";
        }
#endregion
#region Load file
        /// <summary>
        /// Load CRC file.
        /// </summary>
        /// <param name="Path">File Path</param>
        /// <returns>Load status.</returns>
        public bool Load_CRC(string Path)
        {
            bool OK = false;
            // An empty file returns false and leaves CRC untouched. Load_Bootloader and Load_Main
            // follow the same steps for their own arrays.
            string Context = FileTool.ReadFile(Path);

            // Upper-casing makes later string comparisons such as "01", "1D00" and "FFFC" match
            // whatever case the file used.
            Context = Context.ToUpper();
            if (Context.Length > 0)
                OK = Load(Context, ref CRC); // Load CRC
            else
                OK = false;
            return OK;
        }

        /// <summary>
        /// Load Bootloader file.
        /// </summary>
        /// <param name="Path">File Path</param>
        /// <returns>Load status</returns>
        public bool Load_Bootloader(string Path)
        {
            bool OK = false;
            string Context = FileTool.ReadFile(Path);

            Context = Context.ToUpper();
            if (Context.Length > 0)
                OK = Load(Context, ref Bootloader); // Load Bootloader
            else
                OK = false;
            return OK;
        }

        /// <summary>
        /// Load Main file.
        /// </summary>
        /// <param name="Path">File Path</param>
        /// <returns>Load status</returns>
        public bool Load_Main(string Path)
        {
            bool OK = false;
            string Context = FileTool.ReadFile(Path);

            Context = Context.ToUpper();
            if (Context.Length > 0)
                OK = Load(Context, ref Main); // Load Main
            else
                OK = false;

            // The version is taken from the file name even when parsing failed.
            GetVersion(Path);

            return OK;
        }

        /// <summary>
        /// Splits on '\n' and reads each row at fixed offsets, so a trailing '\r' after the
        /// checksum is simply not read. Any exception, such as a short row or a non-hex digit, is
        /// caught, the array is cleared and false is returned. Example: ":020000041D00xx" gives
        /// count 02, address 0000, type 04 and data "1D00". Checksums are stored as read, for
        /// writing back.
        /// </summary>
        private bool Load(string Context, ref HexForm[] Type)
        {
            try
            {
                int Index = 0;
                string[] HexRows = Context.Split('\n');

                // Add row
                Array.Resize<HexForm>(ref Type, HexRows.Length);

                for (int h = 0; h < HexRows.Length; h++) // Read Hex file row by row
                {
                    Index = 0;
                    // An empty row throws in Substring and so fails the whole load through the
                    // catch. This includes a blank row placed before the end-of-file record.
                    if (HexRows[h].Substring(0, 1) != ":") // Determine if each line begins with ":", if not return false
                        return false;

                    // 讀取資料長度
                    Type[h].Byte_CountString = HexRows[h].Substring(1, 2);
                    Type[h].Byte_CountNum = Convert.ToByte(HexRows[h].Substring(1, 2), 16);

                    // 讀取位置
                    Type[h].AddressString = HexRows[h].Substring(3, 4);
                    Type[h].AddressNum = Convert.ToUInt16(HexRows[h].Substring(3, 4), 16);

                    // 讀取記錄類型
                    Type[h].Record_TypeString = HexRows[h].Substring(7, 2);
                    Type[h].Record_TypeNum = Convert.ToByte(HexRows[h].Substring(7, 2), 16);

                    if (Type[h].Record_TypeString != "01") // 01說明它是文件行檔案結尾
                    {
                        // 讀取資料
                        Type[h].DataString = HexRows[h].Substring(9, Type[h].Byte_CountNum * 2);
                        Type[h].DataNum = new byte[Type[h].Byte_CountNum];
                        for (int i = 0; i < Type[h].DataString.Length; i += 2)
                        {
                            Type[h].DataNum[Index] = Convert.ToByte(Type[h].DataString.Substring(i, 2), 16);
                            Index++;
                        }

                        // 讀取校驗碼
                        Type[h].ChecksumString = HexRows[h].Substring(9 + Type[h].Byte_CountNum * 2, 2);
                        Type[h].ChecksumNum = Convert.ToByte(HexRows[h].Substring(9 + Type[h].Byte_CountNum * 2, 2), 16);
                    }
                    else
                    {
                        // 讀取校驗碼
                        Type[h].ChecksumString = HexRows[h].Substring(9, 2);
                        Type[h].ChecksumNum = Convert.ToByte(HexRows[h].Substring(9, 2), 16);

                        // Rows after the first end-of-file record, such as an empty string left by
                        // a final newline, are cut off. This makes that record the array's last
                        // entry, which CombineHex relies on.
                        if (h != HexRows.GetUpperBound(0))
                        {
                            Array.Resize<HexForm>(ref Type, h + 1); // 刪除多餘行
                            break;
                        }
                    }
                }
                return true;
            }
            catch
            {
                Array.Clear(Type, 0, Type.Length);
                return false;
            }
        }

        /// <summary>
        /// Version becomes every character of the file name before the first place where
        /// FileTool.GetFileExtension's result appears. If the name is "ABC.HEX" and the extension
        /// string is ".HEX", Version is "ABC". If the extension is not found, Version stays empty.
        /// </summary>
        private void GetVersion(string Path)
        {
            Version = "";
            string FileName = FileTool.GetFileName(Path);
            string Extension = FileTool.GetFileExtension(Path);
            int StrIndex = FileName.IndexOf(Extension);
            if (StrIndex != -1)
                for (int i = 0; i < StrIndex; i++)
                    Version += FileName[i];
        }
#endregion
#region Combine Hex
        /// <summary>
        /// Combine Hex files
        /// </summary>
        public void CombineHex()
        {
            // The call order sets the output order: CRC image records, bootloader records in 1FC0,
            // bootloader records in 1D00, main records, then the CRC32 record and the end-of-file
            // record. Each call sees only the segments listed in its group.
            FilterArea(CRC, CRC_AddressRange, new string[] { "1FC0" });
            FilterArea(Bootloader, Bootloader_AddressRange, new string[] { "1FC0" });
            FilterArea(Bootloader, Bootloader_AddressRange, new string[] { "1D00" });
            FilterArea(Main, Main_AddressRange, new string[] { "1D00", "1D01", "1D02", "1D03" });

            // Add CRC32 hex code
            AddCRC32_Hex();

            // The end-of-file record reuses the address and checksum text of Main's last row. This
            // assumes that row is Main's end-of-file record.
            Hex += ":00" + Main[Main.GetUpperBound(0)].AddressString + "01" + Main[Main.GetUpperBound(0)].ChecksumString;
        }

        /// <summary>
        /// 過濾地址
        /// </summary>
        private void FilterArea(HexForm[] Type, string[] Range, string[] AddrAreaGroup)
        {
            // Walks the records while tracking the current segment. AddrArea is the segment's
            // upper address when it is in AddrAreaGroup and empty otherwise, and CanAdd becomes
            // true once that segment's type-04 record has been written. Data rows are written only
            // when their full address, AddrArea plus their own 4 digits, falls in one of the
            // ranges.
            bool AddLine = false;
            bool CanAdd = false;
            string AddrArea = "";

            for (int h = 0; h < Type.Length; h++)
            {
                // Only type-04 records at address 0000 open a segment. Other record types,
                // including type 04 at other addresses, fall to the else branch, where only type
                // 00 is written.
                if (Type[h].AddressString == "0000" && Type[h].Record_TypeString == "04") // 偏移地址段
                {
                    CanAdd = false;
                    AddrArea = "";

                    // A 0000 segment is never written itself. It only sets AddLine, so that when
                    // the next type-04 record opens a segment in range, the row just before that
                    // record (Type[h - 1]) is written first.
                    if (Type[h].DataString == "0000") // Check if it's first
                        AddLine = true; // 如果地址段第一次出現，這個地址段前2行都要輸出
                    else
                    {
                        for (int i = 0; i < AddrAreaGroup.Length; i++)
                        {
                            if (Type[h].DataString == AddrAreaGroup[i]) // 判斷地址段
                            {
                                AddrArea = AddrAreaGroup[i];
                                for (int j = 0; j < Range.Length; j++) // Filter process
                                {
                                    // The type-04 row goes out with the first row after it when
                                    // that row is in range, else before the segment's first row in
                                    // range. The code reads Type[h + 1], so a type-04 row must
                                    // never be the last row.
                                    if (IsInRange(AddrArea + Type[h + 1].AddressString, Range[j].Substring(0, 8), Range[j].Substring(9, 8)))
                                    {
                                        CanAdd = true;

                                        if (AddLine) // First time output
                                            Hex += ":" + Type[h - 1].Byte_CountString + Type[h - 1].AddressString + Type[h - 1].Record_TypeString + Type[h - 1].DataString + Type[h - 1].ChecksumString + "\r\n";

                                        // 輸出字串
                                        Hex += ":" + Type[h].Byte_CountString + Type[h].AddressString + Type[h].Record_TypeString + Type[h].DataString + Type[h].ChecksumString + "\r\n";
                                        Hex += ":" + Type[h + 1].Byte_CountString + Type[h + 1].AddressString + Type[h + 1].Record_TypeString + Type[h + 1].DataString + Type[h + 1].ChecksumString + "\r\n";
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        // AddLine is reset after any non-0000 segment, whether or not it matched,
                        // so the extra row is written at most once per 0000 segment.
                        AddLine = false;
                        // Type[h + 1] is skipped because it was already tested against every range
                        // above, and written if it matched.
                        h++;
                    }
                }
                else
                {
                    if (Type[h].Record_TypeString == "00")
                    {
                        // Both checks are needed. CanAdd is true when the segment's first row was
                        // in range, and AddrArea alone lets later rows qualify when that first row
                        // was not.
                        if (CanAdd || AddrArea != "")
                        {
                            for (int i = 0; i < Range.Length; i++) // Filter process
                            {
                                if (IsInRange(AddrArea + Type[h].AddressString, Range[i].Substring(0, 8), Range[i].Substring(9, 8)))
                                {
                                    // 地址段第一行不在範圍內時，在第一筆範圍內的資料前補上偏移地址
                                    if (!CanAdd)
                                    {
                                        // Writes a new type-04 record for the segment, with its
                                        // checksum from CheckTool.Checksum as two uppercase hex
                                        // digits. CanAdd then stops it from being written again in
                                        // the same segment.
                                        Hex += ":02000004" + AddrArea + Convert.ToString(CheckTool.Checksum("02000004" + AddrArea), 16).PadLeft(2, '0').ToUpper() + "\r\n";
                                        CanAdd = true;
                                    }
                                    // 輸出字串
                                    Hex += ":" + Type[h].Byte_CountString + Type[h].AddressString + Type[h].Record_TypeString + Type[h].DataString + Type[h].ChecksumString + "\r\n";
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 比對是否為區段內地址
        /// </summary>
        /// <param name="InAddress">要判斷的目標地址</param>
        /// <param name="StartAddress">區段起始地址</param>
        /// <param name="EndAddress">區段結束地址</param>
        private bool IsInRange(string InAddress, string StartAddress, string EndAddress)
        {
            bool OK = false;
            uint InAdd = 0;
            uint StartAdd = 0;
            uint EndAdd = 0;

            // Joins and parses the hex strings, then tests inclusive bounds. Example: "1D00" +
            // "6000" gives 0x1D006000, which equals the start of the main range and so counts as
            // inside.
            InAdd = Convert.ToUInt32(InAddress, 16);
            StartAdd = Convert.ToUInt32(StartAddress, 16);
            EndAdd = Convert.ToUInt32(EndAddress, 16);

            if (InAdd >= StartAdd && InAdd <= EndAdd)
                OK = true;
            else
                OK = false;
            return OK;
        }

        /// <summary>
        /// Add CRC Hex
        /// </summary>
        private void AddCRC32_Hex()
        {
            int DataIndex;
            int MemIndex;
            // Every bank is reset to 0xFF before filling, so the CRC covers only what FillMemory
            // writes from Main. The CRC and bootloader images never enter Mem.
            for (DataIndex = 0; DataIndex < Mem.Length; DataIndex++) // Initial
            {
                Mem[DataIndex] = new byte[65536];
                for (MemIndex = 0; MemIndex < Mem[DataIndex].Length; MemIndex++)
                    Mem[DataIndex][MemIndex] = 0xff;
                MaxPoint[DataIndex] = 0;
            }

            FillMemory();

            // 要驗證的記憶體大小，會是地址區間的大小除以4，就是驗證的數目
            int TotalDataLen = 0;
            // (36864 + 196608 − 4) / 4 = 58367 words: 9216 from bank 0 (offsets 0x7000–0xFFFC),
            // 16384 each from banks 1 and 2, and 16383 from bank 3, which stops before offset FFFC
            // where the CRC itself goes.
            TotalDataLen = (36 * 1024 + 64 * 1024 * 3 - 4) / 4;

            UInt32[] Data = new UInt32[TotalDataLen];
            UInt32 CRCData;

            // 1D00XXXX Type FIFO 1
            // ==========================================
            int index = 0;
            for (int DataPoint = 28 * 1024; DataPoint < 64 * 1024 - 1; DataPoint += 4)
            {
                // Each word is little-endian: the byte at the lowest offset becomes bits 0–7.
                Data[index] = Mem[0][DataPoint] +
                             ((UInt32)Mem[0][DataPoint + 1] << 8) +
                             ((UInt32)Mem[0][DataPoint + 2] << 16) +
                             ((UInt32)Mem[0][DataPoint + 3] << 24);
                index++;
            }

            // 1D01XXXX Type FIFO 1
            // ==========================================
            for (int DataPoint = 0; DataPoint < 64 * 1024 - 1; DataPoint += 4)
            {
                Data[index] = Mem[1][DataPoint] +
                             ((UInt32)Mem[1][DataPoint + 1] << 8) +
                             ((UInt32)Mem[1][DataPoint + 2] << 16) +
                             ((UInt32)Mem[1][DataPoint + 3] << 24);
                index++;
            }

            // 1D02XXXX Type FIFO 1
            // ==========================================
            for (int DataPoint = 0; DataPoint < 64 * 1024 - 1; DataPoint += 4)
            {
                Data[index] = Mem[2][DataPoint] +
                             ((UInt32)Mem[2][DataPoint + 1] << 8) +
                             ((UInt32)Mem[2][DataPoint + 2] << 16) +
                             ((UInt32)Mem[2][DataPoint + 3] << 24);
                index++;
            }

            // 1D03XXXX Type FIFO 1
            // ==========================================
            for (int DataPoint = 0; DataPoint < 64 * 1024 - 1 - 4; DataPoint += 4)
            {
                Data[index] = Mem[3][DataPoint] +
                             ((UInt32)Mem[3][DataPoint + 1] << 8) +
                             ((UInt32)Mem[3][DataPoint + 2] << 16) +
                             ((UInt32)Mem[3][DataPoint + 3] << 24);
                index++;
            }

            CRCData = CheckTool.CalCRC32(Data, CRCPoly);
            string HexStr = "";
            byte HexChecksum = 0;

            CRCString = Convert.ToString(CRCData, 16).PadLeft(8, '0').ToUpper();

            // Reverses the byte order so the record stores the CRC little-endian. Example: CRC
            // 0x12345678 gives "78563412".
            string AddData = CRCString.Substring(6, 2) + CRCString.Substring(4, 2) + CRCString.Substring(2, 2) + CRCString.Substring(0, 2);

            // High Address 0000
            HexStr = "020000040000";
            HexChecksum = CheckTool.Checksum(HexStr);
            Hex += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";


            // High Address 1D03
            HexStr = "020000041D03";
            HexChecksum = CheckTool.Checksum(HexStr);
            Hex += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";

            // Lower Address FFFC and CRC32 Data
            HexStr = "04FFFC00" + AddData;
            HexChecksum = CheckTool.Checksum(HexStr);
            Hex += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";

            // Convert.ToString writes the checksums in lowercase, so the whole text is upper-cased
            // here. This also covers everything FilterArea appended.
            Hex = Hex.ToUpper();
        }

        public string GetHex
        {
            get
            {
                return Hex;
            }
        }
#endregion
#region Hex轉成Ecy
        /// <summary>
        /// Initial each variable.
        /// </summary>
        public void InitTurnInto()
        {
            // Clears Main's entries, so Load_Main must be called after this method. CRCPoly is
            // cleared too, so SetCRCPoly must also come after it and before HexTurnIntoECY.
            Array.Clear(Main, 0, Main.Length);

            for (int DataIndex = 0; DataIndex < Mem.Length; DataIndex++) // Initial
            {
                Mem[DataIndex] = new byte[65536];
                for (int MemIndex = 0; MemIndex < Mem[DataIndex].Length; MemIndex++)
                    Mem[DataIndex][MemIndex] = 0xff;
                MaxPoint[DataIndex] = 0;
            }

            Ecy = "";
            CRCString = "";
            CRCPoly = "";
        }

        /// <summary>
        /// Hex格式轉成Ecy格式。
        /// </summary>
        public void HexTurnIntoECY()
        {
            string HexStr = "";
            byte HexChecksum = 0;

            // Mem is not reset here; it depends on InitTurnInto having reset it. Each bank with
            // data gets a type-84 record carrying two data bytes, followed by that bank's records
            // from TurnInto. Banks with MaxPoint 0 are left out, but the CRC tail is always added.
            FillMemory();

            if (MaxPoint[0] > 0)
            {
                // Record text: byte count 02, address 8400, then the data 9D00. Only the last two
                // hex digits change from bank to bank.
                HexStr = "028400009D00";
                HexChecksum = CheckTool.Checksum(HexStr);
                Ecy += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";
                TurnInto("1D00");
            }

            if (MaxPoint[1] > 0)
            {
                HexStr = "028400009D01";
                HexChecksum = CheckTool.Checksum(HexStr);
                Ecy += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";
                TurnInto("1D01");
            }

            if (MaxPoint[2] > 0)
            {
                HexStr = "028400009D02";
                HexChecksum = CheckTool.Checksum(HexStr);
                Ecy += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";
                TurnInto("1D02");
            }

            if (MaxPoint[3] > 0)
            {
                HexStr = "028400009D03";
                HexChecksum = CheckTool.Checksum(HexStr);
                Ecy += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";
                TurnInto("1D03");
            }

            // Add CRC32 EH Format code
            AddCRC32_Ecy();
        }

        /// <summary>
        /// Writes every type-00 record of Main into Mem under the current segment. A type-04 record
        /// carrying 0000 leaves the previous segment in place. Rows seen before any other segment
        /// go to no bank, because Fill ignores an empty AddrArea.
        /// </summary>
        private void FillMemory()
        {
            string AddrArea = "";
            for (int h = 0; h < Main.Length; h++)
            {
                if (Main[h].Record_TypeString == "04") // 偏移地址段
                {
                    if (Main[h].DataString != "0000")
                        AddrArea = Main[h].DataString;
                }
                else if (Main[h].Record_TypeString == "00")
                {
                    // Judgement keep CRC32 EH format debug.
                    bool CRC32Hex = false;
                    // A data row at 1D03:FFFC is treated as the CRC slot. It is never split, and
                    // Fill skips it.
                    if (AddrArea == "1D03" && Main[h].AddressString == "FFFC")
                        CRC32Hex = true;
                    else
                        CRC32Hex = false;

                    if (Main[h].AddressNum + Main[h].Byte_CountNum > 65536 && !CRC32Hex) // This row data more than memory, need divide 2 row save
                    {
                        // Bytes that still fit below 0x10000. Example: address FFF8 with count 16
                        // gives 0xFFFF − 0xFFF8 + 1 = 8 bytes here, and the other 8 go to the next
                        // bank at offset 0000. The result always fits in a byte, because the count
                        // is at most 255.
                        byte Byte_Count = Convert.ToByte(0xFFFF - Main[h].AddressNum + 1); // Suppose data can all save this memory

                        Fill(AddrArea, Main[h].AddressString, Byte_Count, Main[h].DataNum);

                        byte[] Data = new byte[Main[h].Byte_CountNum - Byte_Count];
                        int i;
                        for (i = 0; i < Data.Length; i++) // Fill remind data
                            Data[i] = Main[h].DataNum[Byte_Count + i];

                        // Change memory area
                        switch (AddrArea)
                        {
                            case "1D00":
                                AddrArea = "1D01";
                                break;
                            case "1D01":
                                AddrArea = "1D02";
                                break;
                            case "1D02":
                                AddrArea = "1D03";
                                break;
                            default:
                                break;
                        }

                        Byte_Count = (byte)(Main[h].Byte_CountNum - Byte_Count); // Rest of data length
                        Fill(AddrArea, "0000", Byte_Count, Data);
                    }
                    else
                        Fill(AddrArea, Main[h].AddressString, Main[h].Byte_CountNum, Main[h].DataNum);
                }
            }
        }

        /// <summary>
        /// Copies Byte_Count bytes to Mem at the given 16-bit offset for one of the four segments
        /// and raises that bank's MaxPoint. Any other AddrArea writes nothing.
        /// </summary>
        private void Fill(string AddrArea, string Address, byte Byte_Count, byte[] Data)
        {
            switch (AddrArea)
            {
                case "1D00":
                    {
                        UInt16 StartAddress = Convert.ToUInt16(Address, 16);

                        for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                            Mem[0][i] = Data[i - StartAddress];

                        SavePoint(ref MaxPoint[0], (UInt32)StartAddress + Byte_Count);
                        break;
                    }
                case "1D01":
                    {
                        UInt16 StartAddress = Convert.ToUInt16(Address, 16);

                        for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                            Mem[1][i] = Data[i - StartAddress];

                        SavePoint(ref MaxPoint[1], (UInt32)StartAddress + Byte_Count);
                        break;
                    }
                case "1D02":
                    {
                        UInt16 StartAddress = Convert.ToUInt16(Address, 16);

                        for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                            Mem[2][i] = Data[i - StartAddress];

                        SavePoint(ref MaxPoint[2], (UInt32)StartAddress + Byte_Count);
                        break;
                    }
                case "1D03":
                    {
                        // Offset FFFC in 1D03 is kept out of Mem and MaxPoint[3], so an existing
                        // CRC row neither enters the CRC data nor makes the bank's output longer.
                        if (Address != "FFFC") // For CRC32 format debug. 
                        {
                            UInt16 StartAddress = Convert.ToUInt16(Address, 16);

                            for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                                Mem[3][i] = Data[i - StartAddress];

                            SavePoint(ref MaxPoint[3], (UInt32)StartAddress + Byte_Count);
                        }
                        break;
                    }

            }
        }

        /// <summary>
        /// Keeps the larger value, so MaxPoint only grows. Example: a 16-byte row at 0x7000 raises
        /// it to at least 0x7010.
        /// </summary>
        private void SavePoint(ref UInt32 OldPoint, UInt32 NewPoint)
        {
            if (NewPoint > OldPoint)
                OldPoint = NewPoint;
        }

        /// <summary>
        /// Writes the bank from Start up to its MaxPoint in 32-byte records of type 80, each byte
        /// substituted through EncodeArray, with the checksum computed over the substituted text.
        /// Example: Start 0x7000 and Final 0x7050 give records at 7000 (32 bytes), 7020 (32 bytes)
        /// and 7040 (16 bytes). Gaps inside the span are written as substituted 0xFF.
        /// </summary>
        private void TurnInto(string AddrArea)
        {
            UInt32 Start = 0;
            UInt32 Final = 0;
            byte[] DataBank = null;
            switch (AddrArea)
            {
                case "1D00":
                    {
                        // Bank 0 output starts at 0x7000, so bytes filled below 1D007000 are not
                        // written. If MaxPoint[0] is not above 0x7000, only the bank's header
                        // record appears.
                        Start = 0x7000;
                        Final = MaxPoint[0];
                        DataBank = Mem[0];
                        break;
                    }
                case "1D01":
                    {
                        Start = 0x0000;
                        Final = MaxPoint[1];
                        DataBank = Mem[1];
                        break;
                    }
                case "1D02":
                    {
                        Start = 0x0000;
                        Final = MaxPoint[2];
                        DataBank = Mem[2];
                        break;
                    }
                case "1D03":
                    {
                        Start = 0x0000;
                        Final = MaxPoint[3];
                        DataBank = Mem[3];
                        break;
                    }
            }

            string HexStr = "";
            byte HexChecksum = 0;

            while (Start < Final)
            {
                HexChecksum = 0;

                if (Start + 32 <= Final)
                {
                    // Convert.ToString yields lowercase hex here. AddCRC32_Ecy upper-cases the
                    // whole output at the end.
                    HexStr = Convert.ToString(32, 16).PadLeft(2, '0') + "80" + Convert.ToString(Start, 16).PadLeft(4, '0');
                    for (UInt32 i = Start; i < Start + 32; i++)
                        HexStr += Convert.ToString(EncodeArray[DataBank[i]], 16).PadLeft(2, '0');
                }
                else
                {
                    HexStr = Convert.ToString(Final - Start, 16).PadLeft(2, '0') + "80" + Convert.ToString(Start, 16).PadLeft(4, '0');
                    for (UInt32 i = Start; i < Final; i++)
                        HexStr += Convert.ToString(EncodeArray[DataBank[i]], 16).PadLeft(2, '0');
                }
                HexChecksum = CheckTool.Checksum(HexStr);
                Ecy += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";
                Start += 32;
            }
        }

        /// <summary>
        /// Covers the same 58367 words (1D007000–1D03FFFB) as AddCRC32_Hex, using the raw bytes in
        /// Mem rather than the substituted ones. It then writes the 1D03 header, a type-80 record
        /// at FFFC holding the reversed CRC bytes each passed through EncodeArray, and a
        /// zero-length type-81 record with no line break after it.
        /// </summary>
        private void AddCRC32_Ecy()
        {
            int DataPoint = 0;
            UInt32 CrcTotal = 0;
            
            UInt32[] Data = new UInt32[(36 * 1024 + 64 * 1024 * 3 - 4) / 4];

            // 1D007000~1D00FFFF
            for (int i = 0x7000; i < 0xffff; i += 4)
            {
                Data[DataPoint] = Mem[0][i] +
                                 ((UInt32)Mem[0][i + 1] << 8) +
                                 ((UInt32)Mem[0][i + 2] << 16) +
                                 ((UInt32)Mem[0][i + 3] << 24);
                DataPoint++;
            }

            // 1D010000~1D01FFFF
            for (int i = 0x00; i < 0xffff; i += 4)
            {
                Data[DataPoint] = Mem[1][i] +
                                 ((UInt32)Mem[1][i + 1] << 8) +
                                 ((UInt32)Mem[1][i + 2] << 16) +
                                 ((UInt32)Mem[1][i + 3] << 24);
                DataPoint++;
            }

            // 1D020000~1D02FFFF
            for (int i = 0x00; i < 0xffff; i += 4)
            {
                Data[DataPoint] = Mem[2][i] +
                                 ((UInt32)Mem[2][i + 1] << 8) +
                                 ((UInt32)Mem[2][i + 2] << 16) +
                                 ((UInt32)Mem[2][i + 3] << 24);
                DataPoint++;
            }

            // 1D030000~1D03FFFB
            for (int i = 0x00; i < 0xfffb; i += 4)
            {
                Data[DataPoint] = Mem[3][i] +
                                 ((UInt32)Mem[3][i + 1] << 8) +
                                 ((UInt32)Mem[3][i + 2] << 16) +
                                 ((UInt32)Mem[3][i + 3] << 24);
                DataPoint++;
            }

            CrcTotal = CheckTool.CalCRC32(Data, CRCPoly);
            string HexStr = "";
            byte HexChecksum = 0;

            CRCString = Convert.ToString(CrcTotal, 16).PadLeft(8, '0').ToUpper();

            string AddData = CRCString.Substring(6, 2) + CRCString.Substring(4, 2) + CRCString.Substring(2, 2) + CRCString.Substring(0, 2);

            HexStr = "028400009D03";
            HexChecksum = CheckTool.Checksum(HexStr);
            Ecy += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";
            HexStr = "0480FFFC";
            // Each CRC byte, already in little-endian order, is replaced by its EncodeArray entry.
            for (int i = 0; i < AddData.Length; i += 2)
                HexStr += Convert.ToString(EncodeArray[Convert.ToByte(AddData.Substring(i, 2), 16)], 16).PadLeft(2, '0');
            HexChecksum = CheckTool.Checksum(HexStr);
            Ecy += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0') + "\r\n";
            HexStr = "00810000";
            HexChecksum = CheckTool.Checksum(HexStr);
            Ecy += ":" + HexStr + Convert.ToString(HexChecksum, 16).PadLeft(2, '0');

            Ecy = Ecy.ToUpper();
            // Two header lines go in front: "~" plus Version, then "~0x" plus the CRC in normal
            // byte order and not substituted. Example: "~0x12345678".
            Ecy = "~" + Version + "\r\n~0x" + CRCString + "\r\n" + Ecy;
        }

        public string GetEcy
        {
            get
            {
                return Ecy;
            }
        }
#endregion
#region Check CRC
        /// <summary>
        /// Returns the CRC from whichever path ran last. It is empty after InitTurnInto until
        /// HexTurnIntoECY runs.
        /// </summary>
        public string GetCRCString
        {
            get
            {
                return CRCString;
            }
        }
        /// <summary>
        /// 從外部設定 CRC 校驗多項式
        /// </summary>
        public string SetCRCPoly
        {
            set
            {
                // Write-only. The string reaches CheckTool.CalCRC32 unchanged, and InitTurnInto
                // clears it.
                CRCPoly = value;
            }
        }
#endregion
    }
}
