/*
 * Turns an Intel HEX file into text records of a format of its own: Load_Main parses the file into
 * Main, InitTurnInto resets two 64 KiB memory images to 0xFF, and HexTurnIntoECY copies data
 * records into those images, writes each used image as records whose bytes pass through
 * EncodeArray, then appends a CRC-32 over both images. All results build up in instance fields, so
 * InitTurnInto has to come before Load_Main, since it clears Main, and before HexTurnIntoECY,
 * since it allocates Mem. SetCRCPoly has to follow InitTurnInto, which empties the polynomial, and
 * GetEcy and GetCRCString read the results.
 */
using System;
using System.Windows.Forms;

namespace Burn
{
    internal class R5F51115ADFL
    {
        private HexForm[] CRC = new HexForm[0];
        private HexForm[] Bootloader = new HexForm[0];
        private HexForm[] Main = new HexForm[0];
        private string[] CRC_AddressRange = new string[3];
        private string[] Bootloader_AddressRange = new string[1];
        private string[] Main_AddressRange = new string[1];
        private string Hex = "";
        /// <summary>
        /// 256-entry lookup: every image byte and every CRC byte written to Ecy is replaced by
        /// EncodeArray[value] before it is formatted as two hex digits.
        /// </summary>
        internal static byte[] EncodeArray = new byte[] 
        { 0xA2, 0xD9, 0x39, 0x0E, 0xC3, 0x5A, 0x57, 0x20, 0xF9, 0x28, 0x10, 0x11, 0x35, 0x33, 0x09, 
        0x0B, 0x46, 0xA7, 0xDD, 0xD3, 0x92, 0x85, 0xEC, 0x8C, 0x2C, 0x84, 0x2B, 0x8E, 0x4D, 0x65, 0x9D, 
        0x6B, 0xB5, 0x52, 0x80, 0x13, 0xAD, 0xF8, 0xBF, 0xA4, 0x1F, 0x67, 0x17, 0x58, 0xDB, 0x44, 0x42, 
        0x54, 0x0C, 0x22, 0xFF, 0xC1, 0x97, 0x9A, 0x7D, 0x4E, 0x43, 0x5D, 0x5F, 0x29, 0x2D, 0x63, 0x0A, 
        0x41, 0x5B, 0x6D, 0x69, 0x7E, 0xFB, 0xE3, 0xAE, 0x02, 0xBE, 0x48, 0xD7, 0xC7, 0xBC, 0x99, 0x36, 
        0xCC, 0x3E, 0x72, 0x96, 0x93, 0x27, 0xB8, 0x31, 0xB3, 0x16, 0x79, 0x03, 0xEF, 0xCE, 0xE8, 0xB7, 
        0x61, 0x6A, 0xA0, 0xE1, 0xEA, 0x68, 0x77, 0x90, 0xDA, 0x78, 0x87, 0x1E, 0xC9, 0x1B, 0xDF, 0xD5, 
        0x23, 0x00, 0x4F, 0x19, 0x8D, 0xF1, 0xF5, 0x4A, 0x86, 0xD2, 0x04, 0x8A, 0xFC, 0x14, 0x3A, 0xCD, 
        0xFE, 0xCF, 0xA3, 0xDC, 0xFD, 0x95, 0xE5, 0x38, 0x89, 0xA9, 0xDE, 0x82, 0xB0, 0xF0, 0xBB, 0xD4, 
        0x7F, 0x30, 0x9E, 0x0F, 0x91, 0x12, 0x9F, 0x88, 0xB9, 0x70, 0xCA, 0xB6, 0x1A, 0xBA, 0x45, 0xA8, 
        0xC2, 0xF4, 0xE7, 0xCB, 0xD1, 0xAC, 0x71, 0xB4, 0x26, 0x8F, 0x0D, 0xE2, 0x9B, 0x5E, 0xB2, 0xC0, 
        0xBD, 0x76, 0xB1, 0x83, 0x60, 0x75, 0xC4, 0x94, 0xA1, 0x98, 0x32, 0x4B, 0x3C, 0x51, 0xFA, 0x73, 
        0x56, 0x1C, 0x3F, 0x01, 0xD0, 0x2A, 0xEB, 0xA6, 0x7C, 0xF6, 0xC8, 0x1D, 0xE9, 0x21, 0x81, 0x6E, 
        0x25, 0xE4, 0x6F, 0x55, 0xEE, 0x4C, 0x08, 0x50, 0x9C, 0x37, 0x3B, 0x64, 0x74, 0x49, 0x7A, 0x8B, 
        0xF7, 0x07, 0x15, 0x66, 0xF2, 0x6C, 0x53, 0x2E, 0x24, 0x7B, 0xD8, 0xED, 0xC5, 0xAF, 0xAA, 0xE6, 
        0x59, 0xD6, 0x18, 0x06, 0x34, 0x62, 0x3D, 0x47, 0xC6, 0x05, 0x40, 0xF3, 0xE0, 0x5C, 0xAB, 0xA5, 
        0x2F 
        };
        /// <summary>
        /// Index 0 is the image for extended address area FFFE and index 1 for area FFFF; each
        /// holds 65536 bytes once InitTurnInto has run and is null before that.
        /// </summary>
        private byte[][] Mem = new byte[2][];
        /// <summary>
        /// Exclusive end offset of the highest byte written into each image; 0 means the image
        /// received no data and its section is left out.
        /// </summary>
        private uint[] MaxPoint = new uint[2];
        /// <summary>
        /// Output text, appended to with += by TurnInto and AddCRC32 and only reset by
        /// InitTurnInto.
        /// </summary>
        private string Ecy = "";
        private string Version = "";
        private string CRCString = "";
        private string CRCPoly = "";
        /// <summary>
        /// One parsed record: the String fields keep the raw hex text and the Num fields the parsed
        /// values; DataString and DataNum stay null for end records.
        /// </summary>
        private struct HexForm
        {
            public string Byte_CountString;
            public string AddressString;
            public string Record_TypeString;
            public string DataString;
            public string ChecksumString;

            public byte Byte_CountNum;
            public ushort AddressNum;
            public byte Record_TypeNum;
            public byte[] DataNum;
            public byte ChecksumNum;
        }
        public R5F51115ADFL()
        {
            
            
        }
        /// <summary>
        /// Upper-cases the text so later comparisons against "FFFF", "DFFC" and "04" match whatever
        /// case the file used. An empty file returns false, and GetVersion runs whether parsing
        /// succeeded or not.
        /// </summary>
        public bool Load_Main(string Path)
        {           
            bool Successful = false;
            string TMP = FileTool.ReadFile(Path);
            TMP = TMP.ToUpper();
            if (TMP.Length > 0)
            {                
                Successful = Load(TMP, ref Main);
            }              
            else
            {                                
                Successful = false;                
            }
            GetVersion(Path);
            return Successful;
        }         
        /// <summary>
        /// Splits on '\n' only, so a line may keep a trailing '\r'; fields are read at fixed
        /// offsets, so such trailing characters are ignored. A bad hex digit or a short line throws
        /// into the catch, which resets every entry to default but keeps the array length.
        /// </summary>
        private bool Load(string Context, ref HexForm[] Type)
        {
            try
            {
                
                int p = 0;
                string[] ReadBuff = Context.Split('\n');               
                // One slot per line up front; the array is trimmed only when an end record comes
                // before the last line.
                Array.Resize(ref Type, ReadBuff.Length);
                for (int i = 0; i < ReadBuff.Length; i++)
                {
                    p = 0;
                    // An empty line makes Substring throw, so it ends in the catch rather than
                    // here.
                    if (ReadBuff[i].Substring(0, 1) != ":")
                    {                    
                        return false;
                    }
                    
                    Type[i].Byte_CountString = ReadBuff[i].Substring(1, 2);
                    Type[i].Byte_CountNum = Convert.ToByte(ReadBuff[i].Substring(1, 2), 16);
                    Type[i].AddressString = ReadBuff[i].Substring(3, 4);
                    Type[i].AddressNum = Convert.ToUInt16(ReadBuff[i].Substring(3, 4), 16);
                    Type[i].Record_TypeString = ReadBuff[i].Substring(7, 2);
                    Type[i].Record_TypeNum = Convert.ToByte(ReadBuff[i].Substring(7, 2), 16);
                    
                    
                    //00
                    if (Type[i].Record_TypeString != "01")
                    {
                        // Data spans Byte_CountNum * 2 hex characters from offset 9; for a count
                        // of 0x10 that is characters 9 to 40, and the checksum sits at 41 and 42.
                        Type[i].DataString = ReadBuff[i].Substring(9, Type[i].Byte_CountNum * 2);
                        Type[i].DataNum = new byte[Type[i].Byte_CountNum];
                        for (int j = 0; j < Type[i].DataString.Length; j += 2)
                        {                                                                                             
                            Type[i].DataNum[p] = Convert.ToByte(Type[i].DataString.Substring(j, 2), 16);
                            p++;
                        }
                        Type[i].ChecksumString = ReadBuff[i].Substring(9 + Type[i].Byte_CountNum * 2, 2);
                        Type[i].ChecksumNum = Convert.ToByte(ReadBuff[i].Substring(9 + Type[i].Byte_CountNum * 2, 2), 16);
                    }
                    //01
                    else
                    {
                        Type[i].ChecksumString = ReadBuff[i].Substring(9, 2);
                        Type[i].ChecksumNum = Convert.ToByte(ReadBuff[i].Substring(9, 2), 16);
                        // An end record before the last split piece trims the array to end with
                        // it, so anything after it, such as the empty piece left by a trailing
                        // newline, is never parsed.
                        if (i != ReadBuff.GetUpperBound(0))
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
                Array.Clear(Type, 0, Type.Length);
                return false;
            }
        }
        /// <summary>
        /// Version becomes the characters of the file name before the first place the extension
        /// text appears; with FileName "V12.hex" and ext ".hex" that is "V12". If the extension is
        /// not found Version stays empty, and an empty extension gives index 0 and so an empty
        /// Version.
        /// </summary>
        private void GetVersion(string Path)
        {
            Version = "";
            string FileName = FileTool.GetFileName(Path);
            string ext = FileTool.GetFileExtension(Path);
            int Index = FileName.IndexOf(ext);
            if (Index != -1)
            {
                for (int i = 0; i < Index; i++)
                {
                    Version += FileName[i];
                }
            }
        }
        /// <summary>
        /// Must run before each conversion: Mem entries start out null and Ecy is only appended to,
        /// so skipping it either throws in FillMemory or mixes earlier output into the new one.
        /// </summary>
        public void InitTurnInto()
        {
            Array.Clear(Main, 0, Main.Length);

            for (int i = 0; i < Mem.Length; i++)
            {
                Mem[i] = new byte[65536];
                for (int j = 0; j < Mem[i].Length; j++)
                {
                    Mem[i][j] = 0xff;
                }
                MaxPoint[i] = 0;
            }
            Ecy = "";
            CRCString = "";
            CRCPoly = "";
        }
        /// <summary>
        /// Each image that received data is introduced by a type-84 record whose data names its
        /// area and is followed by its type-80 data records; the CRC section is added in every
        /// case, even when both images stayed empty.
        /// </summary>
        public void HexTurnIntoECY()
        {
            string Record = "";
            byte Checksum = 0;
           
            FillMemory();
            if (MaxPoint[0] > 0)
            {
                Record = "02840000FFFE";
                // CheckTool.Checksum over the record text gives the byte that is appended as two
                // hex digits.
                Checksum = CheckTool.Checksum(Record);
                Ecy += ":" + Record + Convert.ToString(Checksum, 16).PadLeft(2, '0') + "\r\n";

                TurnInto("FFFE");
            }
            if (MaxPoint[1] > 0)
            {
                Record = "02840000FFFF";
                Checksum = CheckTool.Checksum(Record);
                Ecy += ":" + Record + Convert.ToString(Checksum, 16).PadLeft(2, '0') + "\r\n";

                TurnInto("FFFF");
            }          
            AddCRC32();
        }
        /// <summary>
        /// AddrArea carries the current extended linear address. A type-04 record with value 0000
        /// leaves the previous area in place.
        /// </summary>
        private void FillMemory()
        {
            string AddrArea = "";
            for (int i = 0; i < Main.Length; i++)
            {
                if (Main[i].Record_TypeString == "04")
                {
                    if (Main[i].DataString != "0000")
                    {
                        AddrArea = Main[i].DataString;
                    }
                }
                if (Main[i].Record_TypeString == "00")
                {
                    bool ROMMirrorArea = false;
                    // A record starting exactly at DFFC in area FFFF is never split, and Fill
                    // drops it, so the slot that AddCRC32 writes at DFFC is not filled from the
                    // file.
                    if ((AddrArea == "FFFF") && (Main[i].AddressString == "DFFC"))
                    {
                        ROMMirrorArea = true;
                    }
                    else
                    {
                        ROMMirrorArea = false;
                    }
                    // A record running past 0xFFFF is split: with address FFF8 and 16 bytes,
                    // Byte_Count = 0xFFFF - 0xFFF8 + 1 = 8, so 8 bytes land at FFF8 to FFFF and
                    // the other 8 at offset 0000.
                    if ((Main[i].AddressNum + Main[i].Byte_CountNum) > 0x10000 && (!ROMMirrorArea))
                    {
                        byte Byte_Count = Convert.ToByte(0xFFFF - Main[i].AddressNum + 1);
                        Fill(AddrArea, Main[i].AddressString, Byte_Count, Main[i].DataNum);
                        byte[] Next = new byte[Main[i].Byte_CountNum - Byte_Count];
                        for (int j = 0; j < Next.Length; j++)
                        {
                            Next[j] = Main[i].DataNum[Byte_Count + j];
                        }
                        // Only FFFE moves on to FFFF, and the change holds for the following
                        // records until the next type-04 record; in any other area the remainder
                        // goes to offset 0000 of the same area.
                        if (AddrArea == "FFFE")
                        {
                            AddrArea = "FFFF";
                        }
                        Byte_Count = Convert.ToByte(Main[i].Byte_CountNum - Byte_Count);
                        Fill(AddrArea, "0000", Byte_Count, Next);
                    }
                    else
                    {
                        Fill(AddrArea, Main[i].AddressString, Main[i].Byte_CountNum, Main[i].DataNum);
                    }
                }            
            }
        }
        /// <summary>
        /// Area FFFE goes to Mem[0] and FFFF to Mem[1], except records starting at DFFC; any other
        /// area, including the empty one before the first type-04 record, is dropped. MaxPoint
        /// grows to the end of the copy, e.g. 0x8C00 + 0x10 = 0x8C10.
        /// </summary>
        private void Fill(string AddrArea, string Address, byte Byte_Count, byte[] Data)
        {
            ushort StartAddress = 0;
            switch (AddrArea)
            {
                case "FFFE":
                    StartAddress = Convert.ToUInt16(Address, 16);
                    for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                    {
                        Mem[0][i] = Data[i - StartAddress];
                    }                        
                    SavePoint(ref MaxPoint[0], (uint)StartAddress + Byte_Count);
                    break;
                case "FFFF":
                    if (Address != "DFFC")
                    {
                        StartAddress = Convert.ToUInt16(Address, 16);
                        for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                        {
                            Mem[1][i] = Data[i - StartAddress];
                        }                        
                        SavePoint(ref MaxPoint[1], (uint)StartAddress + Byte_Count);
                    }
                    break;                                       
            }
        }
        /// <summary>
        /// Keeps the larger value, so MaxPoint only ever grows during one conversion.
        /// </summary>
        private void SavePoint(ref uint OldPoint, uint NewPoint)
        {
            if (NewPoint > OldPoint)
            {
                OldPoint = NewPoint;
            }
        }
        /// <summary>
        /// Writes one image as type-80 records of up to 16 bytes, whose address field is the 16-bit
        /// offset and whose bytes each pass through EncodeArray.
        /// </summary>
        private void TurnInto(string AddrArea)
        {
            uint Low = 0;
            uint High = 0;
            byte[] tmpMem = null;
            string Record = "";
            byte Checksum = 0;

            switch (AddrArea)
            {
                case "FFFE":
                    // Bytes below 0x8C00 in Mem[0] are left out of the output and of the CRC; if
                    // MaxPoint[0] is 0x8C00 or less, only the area record is written.
                    Low = 0x8C00;
                    High = MaxPoint[0];
                    tmpMem = Mem[0];
                    break;
                case "FFFF":
                    Low = 0x0;
                    // Area FFFF always covers 0x0000 to 0xDFFB whatever MaxPoint[1] is, so
                    // unwritten bytes go out as the encoded 0xFF fill.
                    High = 0xDFFC;
                    tmpMem = Mem[1];
                    break;
            }
            while (Low < High)
            {
                Checksum = 0;
                // The last record can be shorter: with High 0x8C25, records start at 8C00 and 8C10
                // with 16 bytes each and at 8C20 with High - Low = 5 bytes.
                if (Low + 16 <= High)
                {
                    // Convert.ToString with base 16 gives lowercase digits; AddCRC32 upper-cases
                    // all of Ecy at the end.
                    Record = Convert.ToString(0x10, 16).PadLeft(2, '0') + "80" + Convert.ToString(Low, 16).PadLeft(4, '0');
                    for (uint i = Low; i < Low + 16; i++)
                    {
                        Record += Convert.ToString(EncodeArray[tmpMem[i]], 16).PadLeft(2, '0');
                    }
                }
                else
                {
                    Record = Convert.ToString(High - Low, 16).PadLeft(2, '0') + "80" + Convert.ToString(Low, 16).PadLeft(4, '0');
                    for (uint i = Low; i < High; i++)
                    {                        
                        Record += Convert.ToString(EncodeArray[tmpMem[i]], 16).PadLeft(2, '0');
                    }
                }
                Checksum = CheckTool.Checksum(Record);
                Ecy += ":" + Record + Convert.ToString(Checksum, 16).PadLeft(2, '0') + "\r\n";
                Low += 16;
            }
        }
        /// <summary>
        /// The CRC-32 covers the plain Mem bytes, not the EncodeArray output, read as 32-bit words:
        /// 0x8C00 to 0xFFFF of Mem[0] (7424 words), then 0x0000 to 0xDFFB of Mem[1] (14335 words),
        /// 21759 in all, with unwritten bytes counted as 0xFF.
        /// </summary>
        private void AddCRC32()
        {
            int j = 0;
            uint CRC32 = 0;
            uint[] CRCData = new uint[(0x10000 - 0x8c00) / 4 + 0xdffc / 4];

            for (int i = 0x8c00; i < 0xffff; i += 4)
            {
                // The byte at i is the least significant one: bytes 01 02 03 04 give 0x04030201.
                CRCData[j] = (uint)(Mem[0][i] + (Mem[0][i + 1] << 8) + (Mem[0][i + 2] << 16) + (Mem[0][i + 3] << 24));
                j++;
            }
            for (int i = 0; i < 0xdffc; i += 4)
            {
                CRCData[j] = (uint)(Mem[1][i] + (Mem[1][i + 1] << 8) + (Mem[1][i + 2] << 16) + (Mem[1][i + 3] << 24));
                j++;
            }
            CRC32 = CheckTool.CalCRC32(CRCData, CRCPoly);

            string Record = "";
            byte Checksum = 0;

            CRCString = Convert.ToString(CRC32, 16).PadLeft(8, '0').ToUpper();
            // Reverses the byte order, so "12345678" becomes "78563412" and the CRC is stored
            // least significant byte first, as the words were read.
            string ReversedCRC = CRCString.Substring(6, 2) + CRCString.Substring(4, 2) + CRCString.Substring(2, 2) + CRCString.Substring(0, 2);
            Record = "02840000FFFF";
            Checksum = CheckTool.Checksum(Record);
            Ecy += ":" + Record + Convert.ToString(Checksum, 16).PadLeft(2, '0') + "\r\n";
            // The four encoded CRC bytes go at DFFC in area FFFF, the offset TurnInto stops before
            // and Fill never writes.
            Record = "0480DFFC";

            for (int i = 0; i < ReversedCRC.Length; i += 2)
            {
                Record += Convert.ToString(EncodeArray[Convert.ToByte(ReversedCRC.Substring(i, 2), 16)], 16).PadLeft(2, '0');
            }
            Checksum = CheckTool.Checksum(Record);
            Ecy += ":" + Record + Convert.ToString(Checksum, 16).PadLeft(2, '0') + "\r\n";
            // The closing record gets no line break after it.
            Record = "00810000";
            Checksum = CheckTool.Checksum(Record);
            Ecy += ":" + Record + Convert.ToString(Checksum, 16).PadLeft(2, '0');
            Ecy = Ecy.ToUpper();
            // The two header lines are added after upper-casing, so Version keeps the case of the
            // file name; the second line holds the CRC as 0x followed by 8 uppercase digits.
            Ecy = "~" + Version + "\r\n~0x" + CRCString + "\r\n" + Ecy;
        }
        public string GetEcy
        {
            get { return Ecy; }
        }
        public string GetCRCString
        {
            get { return CRCString; }
        }
        public string SetCRCPoly
        {
            set { CRCPoly = value; }
        }
    }
}
