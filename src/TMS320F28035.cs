/*
 * Turns an Intel HEX image for this chip into an encoded output text and a CRC-patched copy of the
 * original HEX. Load_Main parses records into Main, then HexTurnIntoECY runs TurnInto, AddCRC32
 * and HexAddCrc in that order over the same array, building the Ecy and Hex strings. SetCRCPoly is
 * expected before HexTurnIntoECY, and InitTurnInto resets the accumulated state between images.
 */
using System;

namespace Burn
{
    class TMS320F28035
    {
        /// <summary>
        /// One parsed HEX record, kept both as the original hex text (used to rebuild lines) and as
        /// numeric values.
        /// </summary>
        private struct HexForm
        {
            public string Byte_CountString;
            public string AddressString;
            public string Record_TypeString;
            public string DataString;
            public string ChecksumString;
            public Byte Byte_CountNum;
            public UInt16 AddressNum;
            public Byte Record_TypeNum;
            public Byte[] DataNum;
            public Byte ChecksumNum;
        }

        /// <summary>
        /// Parsed records in file order; Load resizes it through ref.
        /// </summary>
        private HexForm[] Main = new HexForm[0];
        //加密编码（256 字节编码表）
        private byte[] EncodeArray = R5F51115ADFL.EncodeArray;
        private string Ecy = "";
        private string Version = "";
        private string CRCString = "";
        private string CRCPoly = "";
        //是否已进入003F区域
        private bool IsIn003F = false;
        private string Hex = "";
        //初始化加密转换变量
        public void InitTurnInto()
        {
            // Resets entries to default values but keeps the array length.
            Array.Clear(Main, 0, Main.Length);
            IsIn003F = false;
            // Hex and Ecy are only appended to elsewhere, so without this reset a second
            // conversion would follow the first in the same string.
            Hex = "";
            Ecy = "";
            CRCString = "";
            CRCPoly = "";
        }
        public bool Load_Main(string Path)
        {
            bool Result = false;
            string Context = FileTool.ReadFile(Path);
            // Upper-casing lets later comparisons such as "003F" and "5FFE" match regardless of
            // the file's letter case.
            Context = Context.ToUpper();
            if (Context.Length > 0)
            {
                Result = Load(Context, ref Main);
            }
            else
            {
                Result = false;
            }
            // Version is taken from the path even when parsing failed.
            GetVersion(Path);
            return Result;
        }
        //Hex加载
        private bool Load(string Context, ref HexForm[] Type)
        {
            try
            {
                int Count = 0;
                // Lines still carry any '\r'; fixed offsets below never read it.
                string[] HexArray = Context.Split('\n');
                //调整数组长度
                Array.Resize(ref Type, HexArray.Length);
                for (int i = 0; i < HexArray.Length; i++)
                {
                    Count = 0;
                    //检测每行数据开头标志是否为:冒号
                    if (HexArray[i].Substring(0, 1) != ":")
                    {
                        // A line without a leading colon, including an empty one, rejects the
                        // whole file.
                        return false;
                    }
                    Type[i].Byte_CountString = HexArray[i].Substring(1, 2);
                    Type[i].Byte_CountNum = Convert.ToByte(HexArray[i].Substring(1, 2), 16);
                    Type[i].AddressString = HexArray[i].Substring(3, 4);
                    Type[i].AddressNum = Convert.ToUInt16(HexArray[i].Substring(3, 4), 16);
                    Type[i].Record_TypeString = HexArray[i].Substring(7, 2);
                    Type[i].Record_TypeNum = Convert.ToByte(HexArray[i].Substring(7, 2), 16);
                    // Type 01 is the end-of-file record and carries no data, so its checksum sits
                    // right after the type field.
                    if (Type[i].Record_TypeString != "01")
                    {
                        // Data length is the byte count times two hex digits; for example a count
                        // of 0x10 reads 32 characters from offset 9.
                        Type[i].DataString = HexArray[i].Substring(9, Type[i].Byte_CountNum * 2);
                        Type[i].DataNum = new Byte[Type[i].Byte_CountNum];
                        for (int n = 0; n < Type[i].DataString.Length; n += 2)
                        {
                            Type[i].DataNum[Count] = Convert.ToByte(Type[i].DataString.Substring(n, 2), 16);
                            Count++;
                        }
                        Type[i].ChecksumString = HexArray[i].Substring(9 + Type[i].Byte_CountNum * 2, 2);
                        Type[i].ChecksumNum = Convert.ToByte(HexArray[i].Substring(9 + Type[i].Byte_CountNum * 2, 2), 16);
                    }
                    else
                    {
                        Type[i].ChecksumString = HexArray[i].Substring(9, 2);
                        Type[i].ChecksumNum = Convert.ToByte(HexArray[i].Substring(9, 2), 16);
                        // Records after the end record, such as an empty final line, are dropped
                        // by trimming the array here.
                        if (i != HexArray.GetUpperBound(0))
                        {
                            //调整数组长度
                            Array.Resize(ref Type, i + 1);
                            break;
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any parse or substring failure clears the entries and reports failure instead of
                // throwing.
                Array.Clear(Type, 0, Type.Length);
                return false;
            }
        }
        //获取文件版本
        private void GetVersion(string Path)
        {
            Version = "";
            string FileName = FileTool.GetFileName(Path);
            string FileExt = FileTool.GetFileExtension(Path);
            // Version becomes every character before the first occurrence of the extension string,
            // and stays empty if the extension is not found.
            int Index = FileName.IndexOf(FileExt);
            if (Index != -1)
            {
                for (int i = 0; i < Index; i++)
                {
                    Version += FileName[i];
                }
            }
        }
        //Hex文件添加校验和
        private void HexAddCrc()
        {
            string Page = "";
            for (int i = 0; i < Main.Length; i++)
            {
                // Type 04 records set the upper address page that applies to the data records that
                // follow them.
                if (Main[i].Record_TypeString == "04")
                {
                    Page = Main[i].DataString;
                }
                if (Page == "003F" && Main[i].AddressString == "5FFE")
                {
                    int Count = 0;
                    byte checksum = 0;
                    // The CRC's low 16 bits are written first; for "12345678" the data becomes
                    // "56781234".
                    string data = CRCString.Substring(4, 4) + CRCString.Substring(0, 4);
                    Main[i].DataString = data;
                    for (int n = 0; n < Main[i].DataString.Length; n += 2)
                    {
                        // The new bytes overwrite the existing DataNum in place, so the record at
                        // 003F:5FFE must already hold at least four bytes.
                        Main[i].DataNum[Count] = Convert.ToByte(Main[i].DataString.Substring(n, 2), 16);
                        Count++;
                    }
                    //计算数据变化后的校验和
                    checksum = CheckTool.Checksum(Main[i].Byte_CountString + Main[i].AddressString + Main[i].Record_TypeString + Main[i].DataString);
                    Main[i].ChecksumString = Convert.ToString(checksum, 16).PadLeft(2, '0').ToUpper();
                    Main[i].ChecksumNum = checksum;
                }
            }
            FilterArea(Main);
        }
        //Hex过滤区域
        private void FilterArea(HexForm[] Type)
        {
            for (int i = 0; i < Type.Length; i++)
            {
                // Each record is appended as a colon line ending in CRLF, using the stored
                // strings, so only patched fields change.
                Hex += ":" + Type[i].Byte_CountString + Type[i].AddressString + Type[i].Record_TypeString
                          + Type[i].DataString + Type[i].ChecksumString + "\r\n";
            }
        }
        public string GetHex
        {
            get { return Hex; }
        }
        //Hex转化为Ecy文件
        public void HexTurnIntoECY()
        {
            // TurnInto must run first: AddCRC32 reads IsIn003F, which TurnInto sets.
            TurnInto();
            AddCRC32();
        }
        //Ecy转换
        private void TurnInto()
        {
            string Page = "";
            string TmpString = "";
            byte checksum = 0;
            for (int i = 0; i < Main.Length; i++)
            {
                if (Main[i].Record_TypeString == "04")
                {
                    Page = Main[i].DataString;
                    if (Page == "003E" || Page == "003F")
                    {
                        // A page record is emitted only when the record that follows it starts
                        // inside 003E0000..003F5FFD, and that following record is read directly as
                        // Main[i + 1].
                        if (IsInRange(Page + Main[i + 1].AddressString, "003E0000", "003F5FFD"))
                        {
                            // Output lines put a marker byte after the byte count: 84 for a page,
                            // 80 for data and 81 for the closing line.
                            TmpString = "02840000" + Page;
                            checksum = CheckTool.Checksum(TmpString);
                            Ecy += ":" + TmpString + Convert.ToString(checksum, 16).PadLeft(2, '0') + "\r\n";
                            TmpString = Main[i + 1].Byte_CountString + "80" + Main[i + 1].AddressString;
                            for (int m = 0; m < Main[i + 1].Byte_CountNum; m++)
                            {
                                // Each data byte is replaced by its entry in the 256-byte table.
                                TmpString += Convert.ToString(EncodeArray[Main[i + 1].DataNum[m]], 16).PadLeft(2, '0');
                            }
                            checksum = CheckTool.Checksum(TmpString);
                            Ecy += ":" + TmpString + Convert.ToString(checksum, 16).PadLeft(2, '0') + "\r\n";
                            // This records whether the last page record announced 003F, so AddCRC32
                            // adds its own 003F page record only when it did not.
                            IsIn003F = Page == "003F";
                        }
                    }
                    // The data record that followed the page record was already written above, so
                    // it is skipped here.
                    i++;
                }
                else if (Main[i].Record_TypeString == "00")
                {
                    if (Page == "003E" || Page == "003F")
                    {
                        // Data records outside the range, or on other pages, are left out of the
                        // output.
                        if (IsInRange(Page + Main[i].AddressString, "003E0000", "003F5FFD"))
                        {
                            TmpString = Main[i].Byte_CountString + "80" + Main[i].AddressString;
                            for (int n = 0; n < Main[i].Byte_CountNum; n++)
                            {
                                TmpString += Convert.ToString(EncodeArray[Main[i].DataNum[n]], 16).PadLeft(2, '0');
                            }
                            checksum = CheckTool.Checksum(TmpString);
                            Ecy += ":" + TmpString + Convert.ToString(checksum, 16).PadLeft(2, '0') + "\r\n";
                        }
                    }
                }
            }
        }
        //添加CRC32
        private void AddCRC32()
        {
            //定义CRC校验源文件
            uint[] Arr = new uint[28671];
            uint crc32 = 0;
            string TmpString = "";
            byte checksum = 0;
            //填充待CRCu32校验数据
            FillMemory(ref Arr);
            // CRCPoly is whatever SetCRCPoly stored; it stays empty unless set.
            crc32 = CheckTool.CalCRC32(Arr, CRCPoly);
            CRCString = Convert.ToString(crc32, 16).PadLeft(8, '0').ToUpper();
            // Same half swap as in HexAddCrc, so the encoded record and the patched HEX hold the
            // same byte order.
            string data = CRCString.Substring(4, 4) + CRCString.Substring(0, 4);
            if (!IsIn003F)
            {
                TmpString = "02840000003F";
                checksum = CheckTool.Checksum(TmpString);
                Ecy += ":" + TmpString + Convert.ToString(checksum, 16).PadLeft(2, '0') + "\r\n";
                IsIn003F = true;
            }
            // The CRC goes to 5FFE on page 003F, just past the checked range that ends at 5FFD.
            TmpString = "04805FFE";
            for (int i = 0; i < data.Length; i += 2)
            {
                TmpString += Convert.ToString(EncodeArray[Convert.ToByte(data.Substring(i, 2), 16)], 16).PadLeft(2, '0');
            }
            checksum = CheckTool.Checksum(TmpString);
            Ecy += ":" + TmpString + Convert.ToString(checksum, 16).PadLeft(2, '0') + "\r\n";
            //添加启动地址
            TmpString = "00810000";
            checksum = CheckTool.Checksum(TmpString);
            // The closing line has no CRLF after it.
            Ecy += ":" + TmpString + Convert.ToString(checksum, 16).PadLeft(2, '0');
            //转换为大写字母
            Ecy = Ecy.ToUpper();
            // Two header lines, the version and the CRC in hex, go before the records.
            Ecy = "~" + Version + "\r\n~0x" + CRCString + "\r\n" + Ecy;
            // Runs last because it reads the CRCString computed above.
            HexAddCrc();
        }

        //填充待校验的数组
        private void FillMemory(ref uint[] Arr)
        {
            // 114684 bytes cover word addresses 003E8000..003F5FFD inclusive: 0xDFFE words at two
            // bytes each.
            byte[] Buffer = new byte[114684];
            // Word address 003E8000 times two is 0x7D0000, so subtracting this turns a word
            // address into a buffer offset.
            uint Position = 0x7D0000;
            string Page = "";
            string TmpString;
            int Count = 0;
            //初始化数组,为后面填充数组做准备
            for (int i = 0; i < Buffer.Length; i++)
            {
                // Addresses no record covers stay 0xFF in the CRC input.
                Buffer[i] = 0xff;
            }
            for (int i = 0; i < Main.Length; i++)
            {
                if (Main[i].Record_TypeString == "04")
                {
                    Page = Main[i].DataString;
                    if (Page == "003E" || Page == "003F")
                    {
                        TmpString = Page + Main[i + 1].AddressString;
                        // The range starts at 003E8000 here, narrower than in TurnInto, so
                        // 003E0000..003E7FFF is converted but not covered by the CRC.
                        if (IsInRange(TmpString, "003E8000", "003F5FFD"))
                        {
                            // The bound stops a record that runs past 003F5FFD from writing beyond
                            // the buffer; for example 003F5FFD gives offset 0x1BFFA, leaving room
                            // for only two bytes.
                            for (int j = 0; j < Main[i + 1].DataNum.Length && Convert.ToUInt32(TmpString, 16) * 2 - Position + j < Buffer.Length; j++)
                            {
                                Buffer[(Convert.ToUInt32(TmpString, 16) * 2 - Position) + j] = Main[i + 1].DataNum[j];
                            }
                        }
                    }
                    // As in TurnInto, the data record after a page record is consumed here.
                    i++;
                }
                else if (Main[i].Record_TypeString == "00")
                {
                    if (Page == "003E" || Page == "003F")
                    {
                        TmpString = Page + Main[i].AddressString;
                        if (IsInRange(TmpString, "003E8000", "003F5FFD"))
                        {
                            for (int j = 0; j < Main[i].DataNum.Length && Convert.ToUInt32(TmpString, 16) * 2 - Position + j < Buffer.Length; j++)
                            {
                                Buffer[(Convert.ToUInt32(TmpString, 16) * 2 - Position) + j] = Main[i].DataNum[j];
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < Buffer.Length; i += 4)
            {
                // Each byte pair forms a big-endian 16-bit word, with the second word as the upper
                // half: bytes 12 34 56 78 give 0x56781234.
                Arr[Count] = ((uint)Buffer[i] << 8) + Buffer[i + 1] + ((uint)Buffer[i + 2] << 24) + ((uint)Buffer[i + 3] << 16);
                Count++;
            }
        }
        //地址是否在范围内
        private bool IsInRange(string InAddress, string StartAddress, string EndAddress)
        {
            bool Result = false;
            uint Address = 0;
            uint Start = 0;
            uint End = 0;
            Address = Convert.ToUInt32(InAddress, 16);
            Start = Convert.ToUInt32(StartAddress, 16);
            End = Convert.ToUInt32(EndAddress, 16);
            if (Address >= Start && Address <= End)
            {
                Result = true;
            }
            else
            {
                Result = false;
            }
            return Result;
        }
        public string GetEcy
        {
            get { return Ecy; }
        }
        public string GetCRCString
        {
            get { return CRCString; }
        }
        /// <summary>
        /// Write-only; the stored string is passed to CheckTool.CalCRC32 unchanged.
        /// </summary>
        public string SetCRCPoly
        {
            set { CRCPoly = value; }
        }
    }
}
