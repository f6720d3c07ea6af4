/*
 * Turns Intel HEX text into two outputs held as strings. The Load methods parse CRC, bootloader
 * and main files into HexForm arrays; CombineHex keeps only records inside each set's address
 * ranges, then appends a CRC record and fixed lines to Hex. InitTurnInto, Load_Main, SetCRCPoly
 * and HexTurnIntoECY, in that order, build a 16-bit word image in Mem from the main records,
 * encode it through EncodeArray into ECY lines and close it with a CRC block. CombineHex also
 * computes its CRC from Mem, whose entries are null until InitTurnInto has run.
 */
using System;
using System.IO;

namespace Burn
{
    class PIC33F64GS606
    {
        //結構體
        private struct HexForm
        {
            /// <summary>
            /// One parsed record; each field is kept as the hex text from the line and as its
            /// numeric value, and the text forms are what get written back out.
            /// </summary>
            public string Byte_CountString;     //位元數量
            public string AddressString;        //位址
            public string Record_TypeString;    //位元格式
            public string DataString;           //資料
            public string ChecksumString;       //驗證碼string

            public byte Byte_CountNum;          //位元數量
            public UInt16 AddressNum;           //位址
            public byte Record_TypeNum;         //位元格式
            public byte[] DataNum;              //資料
            public byte ChecksumNum;            //驗證碼
        }
        /// <summary>
        /// One past the highest Mem word index written by Fill; it bounds how far TurnInto encodes.
        /// </summary>
        uint MaxPoint = 0;
        HexForm[] CRC = new HexForm[0];
        HexForm[] Bootloader = new HexForm[0];
        HexForm[] Main = new HexForm[0];

        //intel hex file address range
        string[] CRC_AddressRange = new string[2];
        string[] Bootloader_AddressRange = new string[1];
        string[] Main_AddressRange = new string[1];

        string Hex = "";

        byte[] EncodeArray = R5F51115ADFL.EncodeArray; //加密表
        /// <summary>
        /// One entry per 16-bit program word, 44032 (0xAC00) in all, each four hex digits holding
        /// the word's two bytes in file order.
        /// </summary>
        string[] Mem = new string[44032];
        string ECY = "";
        string Version = "";

        //CRC
        string CRCString = "";
        string CRCPoly = "";
        public PIC33F64GS606()
        {
            // Each range is start~end as two 8-digit hex addresses, both inclusive; FilterArea
            // reads characters 0-7 and 9-16.
            CRC_AddressRange[0] = "00000000~00000007";
            CRC_AddressRange[1] = "00000400~00000800";
            Bootloader_AddressRange[0] = "00000801~00001800";
            Main_AddressRange[0] = "00000008~000157FC";
            return;
        }
        public void InitCombine()
        {
            // Array.Clear resets the records but keeps the arrays' lengths; Hex is emptied because
            // CombineHex only appends to it.
            Array.Clear(CRC, 0, this.CRC.Length);
            Array.Clear(Bootloader, 0, this.Bootloader.Length);
            Array.Clear(Main, 0, this.Main.Length);
            Hex = "";
            return;
        }

        public bool Load_CRC(string Path)
        {
            bool Flag = false;

            string Context = FileTool.ReadFile(Path);
            // Upper-casing lets later text comparisons such as "01" or "FBFF0000" match whatever
            // case the file used.
            Context = Context.ToUpper();
            if (Context.Length > 0)
            {
                Flag = this.Load(Context, ref this.CRC);
            }
            else
            {
                Flag = false;
            }
            return Flag;
        }

        public bool Load_Bootloader(string Path)
        {
            bool Flag = false;
            string Context = FileTool.ReadFile(Path);
            Context = Context.ToUpper();
            if (Context.Length > 0)
            {
                Flag = this.Load(Context, ref Bootloader);
            }
            else
            {
                Flag = false;
            }
            return Flag;
        }

        public bool Load_Main(string Path)
        {
            bool Flag = false;
            string Context = FileTool.ReadFile(Path);
            Context = Context.ToUpper();
            if (Context.Length > 0)
            {
                Flag = this.Load(Context, ref Main);
            }
            else
            {
                Flag = false;
            }
            // Version comes from the file name and is set even when loading fails.
            GetVersion(Path);
            return Flag;
        }

        private bool Load(string Context, ref HexForm[] Type)
        {
            try
            {
                int index = 0;
                // Split on '\n' only, so CRLF lines keep a trailing '\r'; the fixed offsets below
                // never reach it.
                string[] Lines = Context.Split('\n');
                // Sized to the line count; an end-of-file record before the last line trims the
                // array there, so any trailing text is dropped.
                Array.Resize(ref Type, Lines.Length);
                for (int i = 0; i < Lines.Length; i++)
                {
                    index = 0;
                    if (Lines[i].Substring(0, 1) != ":")
                    {
                        return false;
                    }
                    // Fields sit at fixed offsets: a line such as :10010000… gives count 0x10,
                    // address 0100, type 00, 32 data characters from offset 9 and the checksum at
                    // offset 41. The checksum is stored as read.
                    Type[i].Byte_CountString = Lines[i].Substring(1, 2);
                    Type[i].Byte_CountNum = Convert.ToByte(Lines[i].Substring(1, 2), 16);
                    Type[i].AddressString = Lines[i].Substring(3, 4);
                    Type[i].AddressNum = Convert.ToUInt16(Lines[i].Substring(3, 4), 16);
                    Type[i].Record_TypeString = Lines[i].Substring(7, 2);
                    Type[i].Record_TypeNum = Convert.ToByte(Lines[i].Substring(7, 2), 16);
                    if (Type[i].Record_TypeString != "01")
                    {
                        Type[i].DataString = Lines[i].Substring(9, Type[i].Byte_CountNum * 2);
                        Type[i].DataNum = new byte[Type[i].Byte_CountNum];
                        for (int j = 0; j < Type[i].DataString.Length; j = j + 2)
                        {
                            Type[i].DataNum[index] = Convert.ToByte(Type[i].DataString.Substring(j, 2), 16);
                            index++;
                        }
                        Type[i].ChecksumString = Lines[i].Substring(9 + Type[i].Byte_CountNum * 2, 2);
                        Type[i].ChecksumNum = Convert.ToByte(Lines[i].Substring(9 + Type[i].Byte_CountNum * 2, 2), 16);
                    }
                    else
                    {
                        Type[i].ChecksumString = Lines[i].Substring(9, 2);
                        Type[i].ChecksumNum = Convert.ToByte(Lines[i].Substring(9, 2), 16);
                        if (i != Lines.GetUpperBound(0))
                        {
                            Array.Resize(ref Type, i + 1);
                            break;
                        }
                    }
                }
                return true;
            }
            catch
            {
                // A short line or a bad hex digit lands here; the records are reset but the array
                // keeps its length, and the caller gets false.
                Array.Clear(Type, 0, Type.Length);
                return false;
            }
        }

        private void GetVersion(string Path)
        {
            Version = "";
            string FileName = FileTool.GetFileName(Path);
            string FileExtension = FileTool.GetFileExtension(Path);
            // Version is the file name up to the first place the extension text appears; if the
            // name were A1.hex with extension .hex, Version would be A1. If the extension is not
            // found, Version stays empty.
            int tmp = FileName.IndexOf(FileExtension);
            if (tmp != -1)
            {
                for (int i = 0; i < tmp; i++)
                {
                    Version += FileName[i];
                }
            }
            return;
        }

        public void CombineHex()
        {
            // Output order: CRC records, then bootloader, then main, then the CRC record and the
            // fixed lines, all appended to Hex.
            FilterArea(this.CRC, this.CRC_AddressRange);
            FilterArea(this.Bootloader, this.Bootloader_AddressRange);
            FilterArea(this.Main, this.Main_AddressRange);
            AddCRC32_Hex();
            Hex += ":0200000401F009" + "\r\n";
            Hex += ":100000000F00000000000000070000008300000057" + "\r\n";
            Hex += ":10001000450000007F00000067000000C3000000F2" + "\r\n";
            Hex += ":040020003F0000009D" + "\r\n";
            // Load trims at the end-of-file record, so Main's last entry is normally that record,
            // and its address and checksum text close Hex. The line has no trailing break and
            // throws if Main is empty.
            Hex += (":00" + Main[Main.GetUpperBound(0)].AddressString + "01" + Main[Main.GetUpperBound(0)].ChecksumString);
        }
        

        private void FilterArea(HexForm[] Type, string[] Range)
        {
            bool Flag;
            // Upper address word taken from the latest type-04 record, kept as "0001" or "0000"
            // and prefixed to each four-digit address for the range test.
            string NowExtend = "";
            for (int i = 0; i < Type.Length; i++)
            {
                // This branch reads the next two records, so a type-04 record near the end of the
                // array throws.
                if (Type[i].AddressString == "0000" && Type[i].Record_TypeString == "04")
                {
                    Flag = true;
                    if (Type[i].DataString == "0001")
                    {
                        NowExtend = "0001";
                    }
                    else
                    {
                        NowExtend = "0000";
                    }
                    // When the data record two places on is FBFF0000, this record and the eight
                    // after it are skipped (i += 8, then the loop's i++).
                    if (Type[i + 2].Record_TypeString == "00" && Type[i + 2].DataString == "FBFF0000")//illegal filter
                    {
                        i = i + 8;
                    }
                    else
                    {
                        // Flag true means drop. The 04 record is kept when the record right after
                        // it falls in a range: extension 0000 with next address 0400 gives
                        // 00000400, which is inside 00000400~00000800.
                        for (int j = 0; j < Range.Length; j++)
                        {
                            if (this.IsInRange(NowExtend + Type[i + 1].AddressString, Range[j].Substring(0, 8), Range[j].Substring(9, 8)) == true)
                            {
                                Flag = false;
                            }
                        }
                        if (Type[i + 1].DataString == "0001")
                        {
                            Flag = false;
                        }
                        // AddCRC32_Hex writes its own 57FC record, so here the 04 record and both
                        // records after it are dropped: this i++, the one below, and the loop's.
                        if (Type[i + 2].AddressString == "57FC")
                        {
                            Flag = true;
                            i++;
                        }
                        // A dropped 04 record also skips the record after it, which gets no range
                        // test of its own.
                        if (Flag == true)
                        {
                            i++;
                        }
                        else
                        {
                            Hex += ":" + Type[i].Byte_CountString + Type[i].AddressString + Type[i].Record_TypeString + Type[i].DataString + Type[i].ChecksumString + "\r\n";
                        }
                    }
                }
                else
                {
                    // Outside the 04 handling, only data records are copied, so end-of-file and
                    // other record types never reach Hex from here.
                    if (Type[i].Record_TypeString == "00")
                    {
                        for (int j = 0; j < Range.Length; j++)
                        {
                            if (this.IsInRange(NowExtend + Type[i].AddressString, Range[j].Substring(0, 8), Range[j].Substring(9, 8)) == true)
                            {
                                Hex += ":" + Type[i].Byte_CountString + Type[i].AddressString + Type[i].Record_TypeString + Type[i].DataString + Type[i].ChecksumString + "\r\n";
                                break;
                            }
                        }
                    }
                }
            }
            return;
        }

        private void AddCRC32_Hex()
        {
            uint dis_crc = 0; //discrepency of CRC
            // 20479 words cover Mem entries 0xC00 through 0xABFD, two entries per word, so the CRC
            // words at 0xABFE and 0xABFF are not included.
            uint[] data = new uint[20479]; //program memory size
            for (int i = 0; i < data.Length; i++)  //4 bytes > 32 bits chunks
            {
                // File-order bytes b0 b1 b2 b3 become the word b3b2b1b0: Mem[0xC00]="1234" and
                // Mem[0xC01]="5600" give 0x00563412.
                data[i] = (Convert.ToUInt32(Mem[0xC00 + i * 2 + 1].Substring(2, 2), 16) << 24) + (Convert.ToUInt32(Mem[0xC00 + i * 2 + 1].Substring(0, 2), 16) << 16)
                         + (Convert.ToUInt32(Mem[0xC00 + i * 2].Substring(2, 2), 16) << 8) + Convert.ToUInt32(Mem[0xC00 + i * 2].Substring(0, 2), 16);
            }
            dis_crc = CheckTool.CalCRC32(data, CRCPoly); //CRC32 add to program memory end

            string hex_str = "";
            byte hex_add = 0;

            CRCString = Convert.ToString(dis_crc, 16).PadLeft(8, '0').ToUpper();
            // A CRC of 0x1A2B3C4D becomes 002B3C4D here and 4D3C2B00 after the byte reversal
            // below.
            CRCString = "00" + CRCString.Substring(2, 6); //PIC33F use the lower 24 bits

            //turn int32 into byte lsb
            string ReversedCRC = CRCString.Substring(6, 2) + CRCString.Substring(4, 2) + CRCString.Substring(2, 2) + CRCString.Substring(0, 2);

            // Type-04 record that sets the upper address word to 0001, so the next record lands at
            // 0x157FC, the end of the main range.
            hex_str = "020000040001";
            hex_add = CheckTool.Checksum(hex_str);
            // Checksum text is padded to two digits; ToUpper below turns every hex digit in Hex to
            // upper case.
            Hex += ":" + hex_str + Convert.ToString(hex_add, 16).PadLeft(2, '0') + "\r\n";

            hex_str = "0457FC00" + ReversedCRC;
            hex_add = CheckTool.Checksum(hex_str);
            Hex += ":" + hex_str + Convert.ToString(hex_add, 16).PadLeft(2, '0') + "\r\n";
            Hex = Hex.ToUpper();
            return;
        }

        private bool IsInRange(string InAddress, string StartAddress, string EndAddress)
        {
            bool Flag = false;
            UInt32 InN = 0;
            UInt32 StartN = 0;
            UInt32 EndN = 0;
            // Both bounds are inclusive, and all three strings are parsed as hex, so a non-hex
            // string throws.
            InN = Convert.ToUInt32(InAddress, 16);
            StartN = Convert.ToUInt32(StartAddress, 16);
            EndN = Convert.ToUInt32(EndAddress, 16);
            if (InN >= StartN && InN <= EndN)
            {
                Flag = true;
            }
            else
            {
                Flag = false;
            }
            return Flag;
        }

        public string GetHex
        {
            get { return this.Hex; }
        }
        

        public void InitTurnInto()
        {
            // Main is reset here, so Load_Main must be called after this method, and SetCRCPoly
            // too, since CRCPoly is emptied below.
            Array.Clear(Main, 0, this.Main.Length);

            // Even words start as FFFF and odd words as FF00, so any word Fill never writes enters
            // the CRC and the ECY with these values.
            for (int i = 0; i < Mem.Length; i = i + 2)
            {
                Mem[i] = "FFFF";
                Mem[i + 1] = "FF00";
                MaxPoint = 0;
            }
            ECY = "";
            CRCString = "";
            CRCPoly = "";

            return;
        }

        public void HexTurnIntoECY()
        {
            // TurnInto is skipped when no main data fell in range, but the CRC block is still
            // produced.
            FillMemory();
            if (MaxPoint > 0)
            {
                TurnInto("0000");
            }
            AddCRC32();
        }

        private void FillMemory()
        {
            int Address;
            string Extend = "";
            for (int i = 0; i < Main.Length; i++)
            {
                // Extend holds the type-04 data text; before any such record it is empty and the
                // four-digit address is used alone.
                if (Main[i].Record_TypeString == "04")
                {
                    Extend = Main[i].DataString;
                }
                else
                {
                    if (Main[i].Record_TypeString == "00")
                    {
                        // Byte address becomes word index: extension 0000 with address 1800 gives
                        // 0x1800 / 2 = 0xC00, the first word kept; 0xAC00 is Mem's length.
                        Address = Convert.ToInt32(Extend + Main[i].AddressString, 16) / 2;
                        if (Address >= 0xC00 && Address < 0xAC00)
                        {
                            Fill("0000", Convert.ToString(Address, 16), Main[i].Byte_CountNum, Main[i].DataNum);
                        }
                    }
                }
            }
        }
        private void Fill(string AddrArea, string Address, byte Byte_Count, byte[] Data)
        {
            int MemAddress = 0;
            switch (AddrArea)
            {
                case "0000":
                    {
                        MemAddress = Convert.ToInt32(Address, 16);
                        // Each byte pair becomes one Mem word in lowercase hex, so Byte_Count must
                        // be even; 16 bytes at 0xC00 fill 0xC00-0xC07 and raise MaxPoint to at
                        // least 0xC08.
                        for (int i = 0; i < Byte_Count; i = i + 2)
                        {
                            this.Mem[MemAddress + i / 2] = Convert.ToString(Data[i], 16).PadLeft(2, '0') + Convert.ToString(Data[i + 1], 16).PadLeft(2, '0');
                        }
                        SavePoint(ref MaxPoint, (UInt32)(MemAddress + Byte_Count / 2));
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Keeps the larger of the two values in OldPoint.
        /// </summary>
        private void SavePoint(ref UInt32 OldPoint, UInt32 NewPoint)
        {
            if (NewPoint > OldPoint)
            {
                OldPoint = NewPoint;
            }
        }
        private void TurnInto(string AddrArea)
        {
            switch (AddrArea)
            {
                case "0000":
                    {
                        uint Start = 0xC00;
                        // Blocks run up to the one that holds the word before MaxPoint. Block
                        // 0xABF0 is always written by AddCRC32, so this stops below it.
                        uint End = Math.Min(MaxPoint, 0xABF0);

                        string tmp = "";
                        byte checksum = 0;
                        // Each line encodes 16 words (32 bytes), and every byte is replaced by the
                        // EncodeArray entry at its value; MaxPoint 0xC08 gives a single line, for
                        // block 0xC00.
                        for (uint j = Start; j < End; j = j + 16)
                        {
                            tmp = "";
                            for (int k = 0; k < 16; k++)
                            {
                                tmp = tmp + Convert.ToString(EncodeArray[Convert.ToInt32(Mem[j + k].Substring(0, 2), 16)], 16).PadLeft(2, '0') + Convert.ToString(EncodeArray[Convert.ToInt32(Mem[j + k].Substring(2, 2), 16)], 16).PadLeft(2, '0');
                            }
                            // The prefix 2080 and the block's word index as four hex digits come
                            // before the data, and the checksum covers all of that text.
                            tmp = "2080" + Convert.ToString(j, 16).PadLeft(4, '0') + tmp;
                            checksum = CheckTool.Checksum(tmp);
                            ECY += ":" + tmp + Convert.ToString(checksum, 16).PadLeft(2, '0') + "\r\n";
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        private void AddCRC32()
        {

             int index = 0;

            //CRC32_calculate
            UInt32 dis_crc = 0; //discrepency of CRC
            UInt32[] data = new uint[20479]; //program memory size
            for (int i = 0; i < data.Length; i++)  //4 bytes -> 32 bits chunks
            {
                data[i] = (Convert.ToUInt32(Mem[0xC00 + i * 2 + 1].Substring(2, 2), 16) << 24) + (Convert.ToUInt32(Mem[0xC00 + i * 2 + 1].Substring(0, 2), 16) << 16) 
                        + (Convert.ToUInt32(Mem[0xC00 + i * 2].Substring(2, 2), 16) << 8) + Convert.ToUInt32(Mem[0xC00 + i * 2].Substring(0, 2), 16);
            }
            dis_crc = CheckTool.CalCRC32(data, CRCPoly); //CRC32 add to program memory end

            string tmp = "";
            byte checksum = 0;

            CRCString = Convert.ToString(dis_crc, 16).PadLeft(8, '0').ToUpper();

            // With 1A2B3C4D this gives 4D3C2B00, stored as 4D3C at 0xABFE and 2B00 at 0xABFF; the
            // top CRC byte is dropped.
            string hex_str = CRCString.Substring(6, 2) + CRCString.Substring(4, 2) + CRCString.Substring(2, 2) + "00";

            Mem[0xABFE] = hex_str.Substring(0, 4);  //以兩個byte一組的方式存放crc32到緊貼著ECY區域的特殊區段
            Mem[0xABFF] = hex_str.Substring(4, 4);

            // The last block, 0xABF0-0xABFF, is encoded here along with the CRC words, so its
            // first 14 words hold whatever Fill or InitTurnInto left there.
            index = 0xABF0;

            tmp = "";
            for (int k = 0; k < 16; k++)
            {
                tmp = tmp + Convert.ToString(EncodeArray[Convert.ToInt32(Mem[index + k].Substring(0, 2), 16)], 16).PadLeft(2, '0') + Convert.ToString(EncodeArray[Convert.ToInt32(Mem[index + k].Substring(2, 2), 16)], 16).PadLeft(2, '0');
            }

            // Trimmed only after hex_str is built, giving the same 24-bit form that AddCRC32_Hex
            // produces.
            CRCString = "00" + CRCString.Substring(2, 6);
            tmp = "2080" + Convert.ToString(index, 16).PadLeft(4, '0') + tmp;

            checksum = CheckTool.Checksum(tmp);
            string tempStr = Convert.ToString(checksum, 16);
            if (tempStr.Length == 1)
            {
                 tempStr = "0" + tempStr;
            }
            ECY += ":" + tmp + tempStr + "\r\n";
            ECY = ECY.ToUpper();
            // ToUpper has already run, so Version keeps its own case in the header; the trimmed
            // CRC follows it, and the fixed closing line has no line break.
            ECY = "~" + Version + "\r\n" + "~0x" + CRCString + "\r\n" + ECY + ":008100007F";

        }

        public string GetEcy
        {
            get { return ECY; }
        }

        public string GetCRCString
        {
            get { return CRCString; }
        }

        /// <summary>
        /// Must be set after InitTurnInto, which empties it, and before HexTurnIntoECY or
        /// CombineHex.
        /// </summary>
        public string SetCRCPoly
        {
            set { CRCPoly = value; }
        }

    }
}
