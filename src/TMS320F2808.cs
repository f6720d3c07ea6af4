/*
 * Reads a HEX-style text file into parsed records. It then builds an output text that keeps only
 * data lying in pages 003E/003F inside two address windows. Those records are re-emitted with type
 * codes 84/80/81 in place of 04/00/01, and each data byte is swapped through a 256-entry table.
 * After that, the in-window data is laid into a 0xFF-filled image and packed into 32-bit words. A
 * CRC32 is computed over them, its substituted bytes are appended at 003F3FFE, and version and CRC
 * header lines are prepended. Call Load_Main, then InitTurnInto, then SetCRCPoly, then
 * HexTurnIntoECY, because InitTurnInto clears the polynomial.
 */
using System;

namespace Burn
{
    class TMS320F2808
    {
        /// <summary>
        /// DSP记录结构体
        /// </summary>
        struct HexForm
        {
            /// <summary>
            /// The string fields keep the upper-cased hex text so TurnInto can copy the count and
            /// address into new records unchanged; the numeric fields hold the same text parsed as
            /// base 16.
            /// </summary>
            public string Byte_CountString;                    //记录长度字符串
            public string AddressString;                       //地址域字符串
            public string Record_TypeString;                   //记录类型字符串
            public string DataString;                          //数据域字符串
            public string ChecksumString;                      //校验域字符串
            public byte Byte_CountNum;                         //记录长度数值
            public UInt16 AddressNum;                          //地址域数值
            public byte Record_TypeNum;                        //记录类型数值
            /// <summary>
            /// Left null for a type 01 record, since Load only fills it for other record types.
            /// </summary>
            public byte[] DataNum;                             //数据域数值
            public byte ChecksumNum;                           //校验域数值
        }
        /// <summary>
        /// 对应DSP数据加密的编码表（256字节）
        /// </summary>
        private byte[] EncodeArray = R5F51115ADFL.EncodeArray;
        /// <summary>
        /// DSP记录
        /// </summary>
        private HexForm[] Main = new HexForm[0];
        /// <summary>
        /// Ecy字符串
        /// </summary>
        private string Ecy = "";
        /// <summary>
        /// 版本字符串
        /// </summary>
        private string Version = "";
        /// <summary>
        /// 是否进入003F
        /// </summary>
        private bool IsIn003F = false;
        /// <summary>
        /// 计算出的CRC字符串
        /// </summary>
        private string CRCString = "";
        /// <summary>
        /// CRC多项式
        /// </summary>
        private string CRCPoly = "";
        /// <summary>
        /// 获取值
        /// </summary>
        public string GetEcy { get { return Ecy; } }
        /// <summary>
        /// Uppercase 8-digit hex CRC from the last HexTurnIntoECY; empty before that or after
        /// InitTurnInto.
        /// </summary>
        public string GetCRCString { get { return CRCString; } }
        /// <summary>
        /// Passed as-is to CheckTool.CalCRC32; InitTurnInto resets it to empty, so it must be set
        /// after the reset.
        /// </summary>
        public string SetCRCPoly { set { CRCPoly = value; } }
        /// <summary>
        /// 清除字符串
        /// </summary>
        public void InitTurnInto()
        {
            // Clears each record's contents but keeps the array length; the next Load resizes it
            // to the new line count.
            Array.Clear(Main, 0, Main.Length);
            // Resetting this makes AddCRC32 emit a 003F page record again unless TurnInto selects
            // 003F itself.
            IsIn003F = false;
            // Ecy is built with +=, so without this a second conversion would append to the
            // previous output.
            Ecy = "";
            CRCString = "";
            CRCPoly = "";
        }
        /// <summary>
        /// 加载文件
        /// </summary>
        /// <param name="Path">文件路径</param>
        /// <returns></returns>
        public bool Load_Main(string Path)
        {
            bool TempBool = false;
            string TempString = FileTool.ReadFile(Path);
            // Upper-casing lets the string comparisons against "003E", "003F" and "01" match files
            // written in lowercase hex.
            TempString = TempString.ToUpper();
            if (TempString.Length>0)
            {
                TempBool = Load(TempString, ref Main);
            }
            else
            {
                TempBool = false;
            }
            // Runs whether or not parsing succeeded, so Version always reflects the last path
            // given.
            GetVersion(Path);
            return TempBool;
        }
        /// <summary>
        /// 装载DSP数据
        /// </summary>
        /// <param name="Context">Hex数据</param>
        /// <param name="Type">要装载的Hex数据记录</param>
        /// <returns>成功或失败</returns>
        private bool Load(string Context, ref HexForm[] Type)
        {
            try
            {
                int TempInt = 0;
                // Each line becomes one record slot. With CRLF endings each line keeps a trailing
                // '\r', which is never read because fields are taken at fixed offsets.
                string[] Hex = Context.Split('\n');
                Array.Resize(ref Type, Hex.Length);
                for (int i = 0; i < Hex.Length; i++)
                {
                    TempInt = 0;
                    // An empty line makes Substring throw, which lands in the catch below rather
                    // than here.
                    if (Hex[i].Substring(0, 1) != ":")
                    {
                        return false;
                    }
                    // Fixed layout: char 0 is ':', 1-2 count, 3-6 address, 7-8 type, data from 9,
                    // checksum after it. For ":10C00000…", count 0x10 gives 32 data characters at
                    // 9-40 and the checksum at 41-42.
                    Type[i].Byte_CountString = Hex[i].Substring(1, 2);
                    Type[i].Byte_CountNum = Convert.ToByte(Hex[i].Substring(1, 2), 16);
                    Type[i].AddressString = Hex[i].Substring(3, 4);
                    Type[i].AddressNum = Convert.ToUInt16(Hex[i].Substring(3, 4), 16);
                    Type[i].Record_TypeString = Hex[i].Substring(7, 2);
                    Type[i].Record_TypeNum = Convert.ToByte(Hex[i].Substring(7, 2), 16);
                    if (Type[i].Record_TypeString!="01")
                    {
                        Type[i].DataString = Hex[i].Substring(9, (Type[i].Byte_CountNum) * 2);
                        Type[i].DataNum = new byte[Type[i].Byte_CountNum];
                        // j walks the data text two characters at a time while TempInt counts the
                        // bytes written, so DataNum gets exactly Byte_CountNum entries.
                        for (int j = 0; j < Type[i].DataString.Length; j += 2)
                        {
                            Type[i].DataNum[TempInt] = Convert.ToByte(Type[i].DataString.Substring(j, 2), 16);
                            TempInt++;
                        }
                        Type[i].ChecksumString = Hex[i].Substring(9 + Type[i].Byte_CountNum * 2, 2);
                        Type[i].ChecksumNum = Convert.ToByte(Hex[i].Substring(9 + Type[i].Byte_CountNum * 2, 2), 16);
                    }
                    else
                    {
                        Type[i].ChecksumString = Hex[i].Substring(9, 2);
                        Type[i].ChecksumNum = Convert.ToByte(Hex[i].Substring(9, 2), 16);
                        // Ends parsing at the end-of-file record. Text ending in "\n" splits into
                        // a final empty string; with the 01 record at index N-2, the array shrinks
                        // to N-1 and that empty line is never parsed.
                        if (i!=Hex.GetUpperBound(0))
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
                // Any parse failure (short line, non-hex digit) clears the records and reports
                // false; the array keeps its resized length.
                Array.Clear(Type, 0, Type.Length);
                return false;
            }
        }
        /// <summary>
        /// 获得文件名里的版本号
        /// </summary>
        /// <param name="Path"></param>
        private void GetVersion(string Path)
        {
            Version = "";
            string FileName = FileTool.GetFileName(Path);
            string FileExtension = FileTool.GetFileExtension(Path);
            // Version is the part of the file name before the first place the extension text
            // occurs, e.g. name "ABC.hex" with extension ".hex" gives "ABC". If the extension is
            // not found, Version stays empty.
            int TempInt = FileName.IndexOf(FileExtension);
            if (TempInt!=-1)
            {
                for (int i = 0; i < TempInt; i++)
                {
                    Version += FileName[i];
                }
            }
        }
        /// <summary>
        /// Hex转Ecy
        /// </summary>
        public void HexTurnIntoECY()
        {
            // Order matters: TurnInto sets IsIn003F, which AddCRC32 reads, and AddCRC32 prepends
            // the header to the finished body.
            TurnInto();
            AddCRC32();//补CRC
        }
        /// <summary>
        /// 转换
        /// </summary>
        private void TurnInto()
        {
            // Kept across iterations, so each type 00 record is judged against the page set by the
            // most recent 04 record.
            string TempMem_Page = "";               //记录型为04时，临时变量存储所对应的数据域
            string TempString = "";                 //临时变量存储转换后的记录
            byte TempChecksum = 0;                  //Checksum
            for (int i = 0; i < Main.Length; i++)
            {
                // A 04 record is handled together with the record right after it; both are
                // consumed here, with the skip done by i++ below. A new page record is emitted
                // before that data because the page has just changed.
                if (Main[i].Record_TypeString == "04")                                       //记录型为04 切换Memory Page并观察是否跳入003E/003F
                {
                    TempMem_Page = Main[i].DataString;
                    if (TempMem_Page=="003E" || TempMem_Page == "003F")
                    {
                        // The page and the 4-digit address are joined into one 8-digit address.
                        // Page 003E with address 8000 gives 003E8000, the window's lower bound;
                        // 003F with 4000 gives 003F4000, which falls outside.
                        if (IsInRange(TempMem_Page + Main[i + 1].AddressString, "003E8000", "003F3FFD"))//范围检测 同时此记录对应EEPROM 记录加密
                        {
                            TempString = "02840000" + TempMem_Page;                         //构成02840000003E/003F记录
                            TempChecksum = CheckTool.Checksum(TempString);                  //计算校验和
                            // Convert.ToString(byte, 16) gives lowercase digits without a leading
                            // zero, so PadLeft makes e.g. 0x0A into "0a"; the whole text is
                            // upper-cased at the end of AddCRC32.
                            Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0') + "\r\n";
                            TempString = Main[i + 1].Byte_CountString + "80" + Main[i + 1].AddressString;      //构造数据记录
                            for (int j = 0; j < Main[i + 1].Byte_CountNum; j++)                                 //数据加密
                            {
                                // Each byte is replaced by the table entry at its own value. The
                                // table has 256 entries, so every byte value is a valid index, and
                                // the length is unchanged, so the original count string still
                                // fits.
                                TempString += Convert.ToString(EncodeArray[Main[i + 1].DataNum[j]], 16).PadLeft(2, '0');
                            }
                            TempChecksum = CheckTool.Checksum(TempString);                  //计算校验和
                            Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0') + "\r\n";
                            // This tracks whether the last page record selected 003F, so AddCRC32
                            // knows whether to emit a page record first.
                            IsIn003F = TempMem_Page == "003F";
                        }
                        else if (IsInRange(TempMem_Page + Main[i + 1].AddressString, "003F7FF6", "003F7FF8"))   //输入口令CSM Password
                        {
                            TempString = "02840000" + TempMem_Page;                         //构成02840000003E/003F记录
                            TempChecksum = CheckTool.Checksum(TempString);                  //计算校验和
                            Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0') + "\r\n";
                            TempString = Main[i + 1].Byte_CountString + "80" + Main[i + 1].AddressString;      //构造数据记录
                            for (int j = 0; j < Main[i + 1].Byte_CountNum; j++)                                 //数据加密
                            {
                                TempString += Convert.ToString(EncodeArray[Main[i + 1].DataNum[j]], 16).PadLeft(2, '0');
                            }
                            TempChecksum = CheckTool.Checksum(TempString);                  //计算校验和
                            Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0') + "\r\n";
                            IsIn003F = TempMem_Page == "003F";
                        }
                    }
                    // Skips the record after the page record whether or not it was emitted, so
                    // data following a page outside 003E/003F is dropped.
                    i++;
                }
                else if (Main[i].Record_TypeString == "00")                                                   //记录型为00 数据处理及记录存储
                {
                    // Data records outside pages 003E/003F, or outside both windows, produce no
                    // output.
                    if (TempMem_Page == "003E" || TempMem_Page == "003F")
                    {
                        // Only the record's start address is tested, so a record that starts
                        // inside the window is emitted whole.
                        if (IsInRange(TempMem_Page + Main[i].AddressString, "003E8000", "003F3FFD"))        //范围检测 同时此记录对应EEPROM 记录加密
                        {
                            TempString = Main[i].Byte_CountString + "80" + Main[i].AddressString;           //构造数据记录
                            for (int j = 0; j < Main[i].Byte_CountNum; j++)                                 //数据加密
                            {
                                TempString += Convert.ToString(EncodeArray[Main[i].DataNum[j]], 16).PadLeft(2, '0');
                            }
                            TempChecksum = CheckTool.Checksum(TempString);                  //计算校验和
                            Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0') + "\r\n";
                        }
                        else if (IsInRange(TempMem_Page + Main[i].AddressString, "003F7FF6", "003F7FF8"))    //输入口令 CSM password
                        {
                            TempString = Main[i].Byte_CountString + "80" + Main[i].AddressString;           //构造数据记录
                            for (int j = 0; j < Main[i].Byte_CountNum; j++)                                 //数据加密
                            {
                                TempString += Convert.ToString(EncodeArray[Main[i].DataNum[j]], 16).PadLeft(2, '0');
                            }
                            TempChecksum = CheckTool.Checksum(TempString);                  //计算校验和
                            Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0') + "\r\n";
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 加CRC32
        /// </summary>
        private void AddCRC32()
        {
            // 0x5FFF (24575) words matches FillMemory exactly: its 98300-byte image packed four
            // bytes per word gives 24575 entries.
            uint[] CRCData = new uint[0x5FFF];
            uint TempCRCNum = 0;
            FillMemory(ref CRCData);
            TempCRCNum = CheckTool.CalCRC32(CRCData,CRCPoly);
            string TempString = "";
            byte TempChecksum = 0;
            CRCString = Convert.ToString(TempCRCNum, 16).PadLeft(8, '0').ToUpper();
            // Swaps the 16-bit halves, e.g. "1234ABCD" becomes "ABCD1234", so the low half is
            // written first.
            string CRC = CRCString.Substring(4, 4) + CRCString.Substring(0, 4);
            // A page record is needed only when the last one emitted by TurnInto did not select
            // 003F.
            if (IsIn003F==false)
            {
                TempString = "02840000003F";                                                    //构成02840000003F记录
                TempChecksum = CheckTool.Checksum(TempString);                                  //计算校验和
                Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0') + "\r\n";
                IsIn003F = true;
            }
            // Four bytes at address 3FFE; with page 003F this is 003F3FFE, the word just past the
            // window's end at 003F3FFD. Each CRC byte goes through the same table.
            TempString = "04803FFE";                                                               //构成数据记录
            for (int i = 0; i < CRC.Length; i += 2)
            {
                TempString += Convert.ToString(EncodeArray[Convert.ToByte(CRC.Substring(i, 2), 16)], 16).PadLeft(2, '0');
            }
            TempChecksum = CheckTool.Checksum(TempString);                                  //计算校验和
            Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0') + "\r\n";
            TempString = "00810000";                                                        //构成00810000记录
            TempChecksum = CheckTool.Checksum(TempString);                                  //计算校验和
            // The end record gets no trailing line break.
            Ecy += ":" + TempString + Convert.ToString(TempChecksum, 16).PadLeft(2, '0');
            Ecy = Ecy.ToUpper();
            // The header line carries CRCString in plain form, while the body holds its
            // table-substituted bytes.
            Ecy = "~" + Version + "\r\n" + "~0x" + CRCString + "\r\n" + Ecy;
        }
        /// <summary>
        /// 数组补齐
        /// </summary>
        /// <param name="Arr"></param>
        private void FillMemory(ref uint[] Arr)
        {
            // The window 003E8000..003F3FFD spans 0xBFFE (49150) 16-bit words; at two bytes per
            // word that is 98300 bytes.
            byte[] CommMem = new byte[98300];
            // Word address 0x3E8000 doubled gives the byte offset 0x7D0000 that maps the window's
            // first word to index 0.
            uint StartAddress = 0x003E8000*2;
            string MemPage = "";
            string TempString;                //临时变量存储转换后的记录
            int TempFor = 0;
            for (int i = 0; i < CommMem.Length; i++)                                    //初始化
            {
                // Bytes never written by a record stay 0xFF in the CRC input.
                CommMem[i] = 0xFF;
            }
            for (int i = 0; i < Main.Length; i++)                                      //数据放入内存块中
            {
                if (Main[i].Record_TypeString == "04")
                {
                    MemPage = Main[i].DataString;
                    if (MemPage=="003E" || MemPage=="003F")
                    {
                        // The same 04-plus-next-record pairing as TurnInto. Only the main window
                        // is placed in the image; the password window at 003F7FF6..003F7FF8 is
                        // not.
                        TempString = MemPage + Main[i + 1].AddressString;
                        if (IsInRange(TempString,"003E8000","003F3FFD")==true)
                        {
                          // Byte index = word address × 2 − StartAddress + k. For page 003E,
                          // address 8010, 0x3E8010×2 − 0x7D0000 = 32. The bound stops a record
                          // running past the image end.
                          for(int k = 0; k < Main[i+1].DataNum.Length && Convert.ToUInt32(TempString, 16) * 2 - StartAddress + k < CommMem.Length; k++)
                          {
                              CommMem[Convert.ToUInt32(TempString, 16) * 2 - StartAddress + k] = Main[i + 1].DataNum[k];
                          }
                        }
                    }
                    i++;
                }
                else if (Main[i].Record_TypeString == "00")
                {
                    if (MemPage == "003E" || MemPage == "003F")
                    {
                        TempString = MemPage + Main[i].AddressString;
                        if (IsInRange(TempString, "003E8000", "003F3FFD") == true)
                        {
                            for (int k = 0; k < Main[i].DataNum.Length && Convert.ToUInt32(TempString, 16) * 2 - StartAddress + k < CommMem.Length; k++)
                            {
                                CommMem[Convert.ToUInt32(TempString, 16) * 2 - StartAddress + k] = Main[i].DataNum[k];
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < CommMem.Length; i += 4)
            {
                // The four bytes of a word pair form one word, with the lower-addressed pair in
                // the low half, each pair high byte first. Bytes 11 22 33 44 give 0x1122 +
                // 0x33000000 + 0x440000 = 0x33441122.
                Arr[TempFor] = (((UInt32)CommMem[i + 0] << 8) + (CommMem[i + 1]) + ((UInt32)CommMem[i + 2] << 24) + ((UInt32)CommMem[i + 3] << 16));
                TempFor++;
            }
        }
        /// <summary>
        /// 检测地址数据是否在设置的空间之内
        /// </summary>
        /// <param name="InAddress"></param>
        /// <param name="StartAddress"></param>
        /// <param name="EndAddress"></param>
        /// <returns></returns>
        private bool IsInRange(string InAddress,string StartAddress,string EndAddress)
        {
            bool TempBool = false;
            UInt32 TempInAddress = 0;
            UInt32 TempStartAddress = 0;
            UInt32 TempEndAddress = 0;
            // All three strings are parsed as hex; a non-hex string throws FormatException, which
            // is not caught here.
            TempInAddress = Convert.ToUInt32(InAddress,16);
            TempStartAddress = Convert.ToUInt32(StartAddress,16);
            TempEndAddress = Convert.ToUInt32(EndAddress,16);
            // Both bounds are inclusive, so "003F3FFD" itself is in range.
            if (TempInAddress>=TempStartAddress && TempInAddress<=TempEndAddress)
            {
                TempBool = true;
            }
            else
            {
                TempBool = false;
            }
            return TempBool;
        }
    }
}
