/*
 * Turns an Intel HEX image into two outputs that share one word buffer, Mem. The first is a
 * rearranged HEX text with an appended CRC record (InitCombine, Load_Main, CombineHex, GetHex).
 * The second is an ECY text of table-encoded 32-byte records (InitTurnInto, Load_Main, SetCRCPoly,
 * HexTurnIntoECY, GetEcy). Load_Main parses the file into Main and takes Version from the file
 * name. FillMemory copies data records whose word address lies in 0x2000..0xA7FF into Mem, where
 * each entry holds two bytes as four hex digits in file order. Both paths run CheckTool.CalCRC32
 * with CRCPoly over words 0x2000..0xA7FD and put the low three CRC bytes, reversed, at words
 * 0xA7FE..0xA7FF.
 */
using System;
using System.Windows.Forms;

namespace Burn
{
    class PIC33EP64MC204
    {
        //hex資訊
        struct HexForm
        {
            /// <summary>
            /// The string fields keep each record's hex text exactly as read, so FilterArea and
            /// CombineHex can re-emit lines unchanged; the numeric fields hold the same values
            /// parsed for address math.
            /// </summary>
            public string Byte_CountString;
            public string AddressString;
            public string Record_TypeString;
            public string DataString;
            public string ChecksumString;

            public byte Byte_CountNum;
            public UInt16 AddressNum;
            public byte Record_TypeNum;
            /// <summary>
            /// Bytes of DataString in order; stays null for end-of-file (type 01) records.
            /// </summary>
            public byte[] DataNum;
            public byte ChecksumNum;
        }
        //判斷合併後的地址上限
        uint MaxPoint;
        /*存放Hex檔訊息
         * [0]:Byte_CountString
         * [1]:AddressString
         * [2]:Record_TypeString
         * [3]:DataString
         * [4]:ChecksumString
         * [5]:Byte_CountNum
         * [6]:AddressNum
         * [7]:Record_TypeNum
         * [8]:DataNum
         * [9]:ChecksumNum
         */ 
        HexForm[] CRC = new HexForm[] { };
        HexForm[] Bootloader = new HexForm[] { };
        /// <summary>
        /// Records of the file read by Load_Main; Load resizes it and cuts it right after an
        /// end-of-file record that is not the last line.
        /// </summary>
        HexForm[] Main = new HexForm[] { };
        //存放Hex檔訊息
        //[0]:Address
        //[1]:Address byte count
        //[2]:Address range
        string[] CRC_AddressRange = new string[3];
        string[] Bootloader_AddressRange = new string[1];
        string[] Main_AddressRange = new string[1];
        //原始HEX檔
        string Hex="";
        //加密陣列:256 bytes 對照表
        byte[] EncodeArray = R5F51115ADFL.EncodeArray;
        //加密字串
        string[] Mem = new string[0xa800];
        /// <summary>
        /// TurnInto appends one record per 16-word block, and AddCRC32 adds the CRC block, the
        /// header lines and the closing record.
        /// </summary>
        string Ecy = "";
        /// <summary>
        /// File name without extension, set by GetVersion and written after '~' as the first ECY
        /// line.
        /// </summary>
        string Version = "";
        /// <summary>
        /// All 8 digits after AddCRC32_Hex; AddCRC32 cuts it to '00' plus its low six digits for
        /// the ECY header.
        /// </summary>
        string CRCString = "";
        /// <summary>
        /// Polynomial handed to CheckTool.CalCRC32; InitTurnInto empties it, so SetCRCPoly has to
        /// come after that call.
        /// </summary>
        string CRCPoly = "";
        #region INIT_COMBINE
        /// <summary>
        /// 初始化合併時的陣列
        /// </summary>
        public void InitCombine()
        {
            // Resets each record to its default but keeps the length; Load resizes Main again. Mem
            // is not cleared here because AddCRC32_Hex refills it itself.
            Array.Clear(Main, 0, Main.Length);
            Hex = "";
        }
        #endregion
        #region Main
        #region 讀取原始Hex檔
        /// <summary>
        /// 將欲合併的檔案讀入
        /// </summary>
        /// <param name="Path">檔案路徑</param>
        /// <returns>成功讀取回傳true;失敗回傳false</returns>
        public bool Load_Main(string Path)
        {
            bool Successful = false;
            string TmpStr = FileTool.ReadFile(Path);
            TmpStr = TmpStr.ToUpper();
            if (TmpStr.Length > 0)
            {
                Successful = Load(TmpStr, ref Main);
            }
            else
            {
                Successful = false;
            }
            // Runs even when the file was empty, so Version always follows the last path given.
            GetVersion(Path);
            return Successful;
        }
        /// <summary>
        /// 將欲合併的檔案讀入
        /// </summary>
        /// <param name="Context">檔案內容</param>
        /// <param name="Type">內部訊息陣列</param>
        /// <returns>成功回傳true;失敗回傳false</returns>
        bool Load(string Context, ref HexForm[] Type)
        {
            try
            {
                int j = 0;
                // Lines split on '\n' keep any trailing '\r', which the fixed-position Substring
                // calls never read.
                string[] ReadBuff = Context.Split('\n');
                // Type is the caller's array passed by ref, so the resize replaces Main itself.
                Array.Resize(ref Type, ReadBuff.Length);
                for (int i = 0; i < ReadBuff.Length; i++)
                {
                    j = 0;
                    // An empty line throws in Substring and ends in the catch; the empty string
                    // after a final newline is reached only if no end-of-file record came first.
                    if (ReadBuff[i].Substring(0, 1)!=":")
                        return false;
                    Type[i].Byte_CountString = ReadBuff[i].Substring(1, 2);
                    Type[i].Byte_CountNum = Convert.ToByte(ReadBuff[i].Substring(1, 2), 16);

                    Type[i].AddressString = ReadBuff[i].Substring(3, 4);
                    Type[i].AddressNum = Convert.ToUInt16(ReadBuff[i].Substring(3, 4), 16);

                    Type[i].Record_TypeString = ReadBuff[i].Substring(7, 2);
                    Type[i].Record_TypeNum = Convert.ToByte(ReadBuff[i].Substring(7, 2), 16);
                    // Every type except 01 is parsed as data, so type 04 records keep their
                    // four-digit upper address in DataString for FillMemory.
                    if (Type[i].Record_TypeString != "01")
                    {
                        //資料段
                        Type[i].DataString = ReadBuff[i].Substring(9, Type[i].Byte_CountNum * 2);
                        Type[i].DataNum = new byte[Type[i].Byte_CountNum];
                        // k steps two hex digits while j counts bytes: count 0x10 gives 32 digits
                        // and 16 bytes.
                        for (int k = 0; k < Type[i].DataString.Length; k += 2)
                        {
                            Type[i].DataNum[j] = Convert.ToByte(Type[i].DataString.Substring(k, 2), 16);
                            j++;
                        }
                        //檢查碼
                        Type[i].ChecksumString = ReadBuff[i].Substring(9 + Type[i].Byte_CountNum * 2, 2);
                        Type[i].ChecksumNum = Convert.ToByte(ReadBuff[i].Substring(9 + Type[i].Byte_CountNum * 2, 2), 16);
                    }
                    else
                    {
                        //檢查碼
                        Type[i].ChecksumString = ReadBuff[i].Substring(9, 2);
                        Type[i].ChecksumNum = Convert.ToByte(ReadBuff[i].Substring(9, 2), 16);
                        // An end-of-file record that is not the last element drops every later
                        // line; the array then ends with this record, whose address and checksum
                        // CombineHex reuses.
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
                // On any parse error the entries are reset, but the array keeps its resized
                // length.
                Array.Clear(Type, 0, Type.Length);
                return false;
            }
        }
        #endregion
        #region Get Version
        /// <summary>
        /// 由檔名取得燒錄時寫入ECY檔的內容
        /// </summary>
        /// <param name="Path">檔案路徑</param>
        private void GetVersion(string Path)
        {
            Version = "";
            string FileName = FileTool.GetFileName(Path);
            string Ex = FileTool.GetFileExtension(Path);
            // IndexOf finds the first match: 'V1.2.hex' gives 4 and Version 'V1.2'; a name without
            // extension gives an empty extension, index 0 and an empty Version.
            int PointIndex = FileName.IndexOf(Ex);
            if (PointIndex != -1)
            {
                for (int i = 0; i < PointIndex; i++)
                    Version += FileName[i];
            }
        }
        #endregion
        #region Combine To Hex
        /// <summary>
        /// 合併Hex檔
        /// </summary>
        public void CombineHex()
        {
            // FilterArea and AddCRC32_Hex both append to Hex, so InitCombine has to empty it
            // first. No line break follows the closing record.
            FilterArea(Main);
            //AddCRC為微芯追加之CRC機制
            AddCRC32_Hex();
            //補上檔尾標號
            Hex += ":00" + Main[Main.GetUpperBound(0)].AddressString + "01" + Main[Main.GetUpperBound(0)].ChecksumString;
        }
        /// <summary>
        /// 將Config置底Hex的結構
        /// </summary>
        /// <param name="Type">Hex內容</param>
        private void FilterArea(HexForm[] Type)
        {
            //當FirstIn不為true時程式只讀有用的程式碼;反之则檢查是否為空白段
            bool FirstIn = true;
            // Records are dropped until the first one with count 08 at address 0000; that record
            // and the one before it are emitted and start the copy, so it cannot be the first
            // record.
            for (int i = 0; i < Type.Length; i++)
            {
                //FirstIn = true表示第一次進入實話才會檢查此段
                if (Type[i].Byte_CountString == "08" && Type[i].AddressString == "0000" && FirstIn != false)
                {
                    //表示T型在開頭,調換至尾端
                    FirstIn = false;
                    Hex += ":" + Type[i - 1].Byte_CountString +
                            Type[i - 1].AddressString +
                            Type[i - 1].Record_TypeString +
                            Type[i - 1].DataString +
                            Type[i - 1].ChecksumString + "\r\n";
                    Hex += ":" + Type[i].Byte_CountString +
                            Type[i].AddressString +
                            Type[i].Record_TypeString +
                            Type[i].DataString +
                            Type[i].ChecksumString + "\r\n";
                }//如果遇到地址位移與是否為T型刪除段時
                else if (Type[i].Byte_CountString == "02" && Type[i].AddressString == "0000" &&
                        Type[i + 1].Byte_CountString == "04" && CheckDel(Type[i + 1]))
                {
                    // A count-02 record at address 0000 followed by a count-04 record that
                    // CheckDel accepts is dropped as a pair, in either phase. Type[i + 1] is read
                    // only after the first two tests pass, so the final end-of-file record never
                    // indexes past the end.
                    i++;
                }//讀取有用的段落
                else if (!FirstIn && Type[i].Record_TypeString != "01")
                {
                    // After the start record, every other record except end-of-file is copied in
                    // its original text with CRLF.
                    Hex += ":" + Type[i].Byte_CountString +
                            Type[i].AddressString +
                            Type[i].Record_TypeString +
                            Type[i].DataString +
                            Type[i].ChecksumString + "\r\n";
                }
            }//for
        }
        /// <summary>
        /// 檢查刪除T型配置
        /// </summary>
        /// <param name="Type"></param>
        /// <returns>成功回傳true;失敗回傳false</returns>
        private bool CheckDel(HexForm Type)
        {
            // True for addresses 0x0008 through 0x0280 in steps of 4: 0x000C passes, while 0x000A
            // and 0x0284 fail.
            for (UInt16 i = 0x0008; i <= 0x280; i += 0x0004)
            {
                if (Type.AddressNum == i)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 增加CRC patch
        /// </summary>
        private void AddCRC32_Hex()
        {
            //填空值,使空白的為0xff
            for (int i = 0; i < Mem.Length; i += 2)
            {
                // Blank pattern: even words FFFF, odd words FF00, so any word the file leaves out
                // still has a defined value in the CRC.
                Mem[i] = "FFFF";
                Mem[i + 1] = "FF00";
                MaxPoint = 0;
            }
            //將讀到的資料匯入記憶體中
            FillMemory();
            //將4bytes組合
            uint Data = 0;
            // 0x43FF values of two words each cover words 0x2000..0xA7FD and stop just before the
            // two CRC words. Bytes b0 b1 of the even word and b2 b3 of the odd word form b3b2b1b0,
            // so 'AABB','CC00' gives 0x00CCBBAA.
            uint[] CRCData = new uint[0x43FF];
            for (int i = 0; i < CRCData.Length; i++)
            {
                CRCData[i] = (Convert.ToUInt32(Mem[0x2000 + (i * 0x02) + 1].Substring(2, 2), 16) << 24)
                    + (Convert.ToUInt32(Mem[0x2000 + (i * 0x02) + 1].Substring(0, 2), 16) << 16)
                    + (Convert.ToUInt32(Mem[0x2000 + (i * 0x02)].Substring(2, 2), 16) << 8)
                    + Convert.ToUInt32(Mem[0x2000 + (i * 0x02)].Substring(0, 2), 16);
            }
            #region === 計算 CRC ===
            //計算CRC
            Data = CheckTool.CalCRC32(CRCData, CRCPoly);
            #region === 將CRC值寫入 ===
            //將CRC值寫入
            CRCString = Convert.ToString(Data, 16).PadLeft(8, '0').ToUpper();   //調換次序 - 例:0x12345678 -> 0x78563412
            // Keeps the low three CRC bytes, least significant first, plus a zero byte: 0x12345678
            // gives '78563400'.
            string sExtRec = CRCString.Substring(6, 2) + CRCString.Substring(4, 2) + CRCString.Substring(2, 2) + "00";
            string tmpStr = "";
            byte tmpByte = 0;
            // Upper address 0x0000 and then 0x0001 put the next record at byte 0x14FFC, which
            // halves to word 0xA7FE, the slot AddCRC32 writes.
            tmpStr = "020000040000";
            tmpByte = CheckTool.Checksum(tmpStr);
            Hex += ":" + tmpStr + Convert.ToString(tmpByte, 16).PadLeft(2, '0') + "\r\n";
            tmpStr = "020000040001";
            tmpByte = CheckTool.Checksum(tmpStr);
            Hex += ":" + tmpStr + Convert.ToString(tmpByte, 16).PadLeft(2, '0') + "\r\n";
            // Four-byte data record at offset 4FFC that holds the reordered CRC.
            tmpStr = "044FFC00" + sExtRec;
            tmpByte = CheckTool.Checksum(tmpStr);
            Hex += ":" + tmpStr + Convert.ToString(tmpByte, 16).PadLeft(2, '0') + "\r\n";
            #endregion
            #endregion
            // Upper-cases the lower-case checksum digits that Convert.ToString produced.
            Hex = Hex.ToUpper();
        }
        /// <summary>
        /// 回傳Hex值
        /// </summary>
        public string GetHex
        {
            // Holds the combined text only after CombineHex; InitCombine empties it.
            get
            { return Hex; }
        }
        #endregion
        #endregion
        #region Turn Into
        #region Clear
        /// <summary>
        /// 清除陣列
        /// </summary>
        public void InitTurnInto()
        {
            //清除資料段方便置換新檔
            Array.Clear(Main, 0, Main.Length);
            // FillMemory writes only the words the file contains, so Mem and MaxPoint have to
            // start blank here.
            for (int i = 0; i < Mem.Length; i += 2)
            {
                Mem[i] = "FFFF";
                Mem[i + 1] = "FF00";
                MaxPoint = 0;
            }
            Ecy = "";
            CRCString = "";
            // Version and Hex are left alone; Load_Main sets Version again.
            CRCPoly = "";
        }
        #endregion
        #region Pack to Ecy
        /// <summary>
        /// 將HEX轉換成可燒錄入裝置之ECY檔
        /// </summary>
        public void HexTurnIntoECY()
        {
            //從頭讀起給到記憶體
            FillMemory();
            //將4Bytes SWAP ; 1~4偶大 ; 0~3偶小
            if (MaxPoint > 0)
                TurnInto("0000");
            // AddCRC32 runs even when no data landed in range, so the ECY text always holds at
            // least the CRC block.
            AddCRC32();
        }
        /// <summary>
        /// 將4Bytes寫入記憶體
        /// </summary>
        private void FillMemory()
        {
            //儲存提升喂128K之段落位置
            string AddrStr = "";
            for (int RecordBuff = 0; RecordBuff < Main.Length; RecordBuff++)
            {
                //取得段落
                if (Main[RecordBuff].Record_TypeString == "04")
                {
                    // The latest upper address carries forward to each following data record;
                    // before any 04 record it is empty and the record address is used alone.
                    AddrStr = Main[RecordBuff].DataString;
                }//非行尾則寫入記憶體
                else if (Main[RecordBuff].Record_TypeString == "00")
                {
                    //取得正確位置
                    int LineAddress = (Convert.ToInt32(AddrStr + Main[RecordBuff].AddressString, 16) / 2);
                    //有效行
                    if ((LineAddress >= 0x2000) && (LineAddress < 0xa800))
                    {
                        // Byte addresses are halved into word indexes: upper '0000' and address
                        // '4000' give 0x4000 / 2 = word 0x2000. Records outside words
                        // 0x2000..0xA7FF are skipped.
                        Fill("0000", Convert.ToString(LineAddress, 16),
                            Main[RecordBuff].Byte_CountNum, Main[RecordBuff].DataNum);
                    }
                }
            }//for
        }
        /// <summary>
        /// 寫入記憶體
        /// </summary>
        /// <param name="AddrArea">00000~0ffff</param>
        private void Fill(string AddrArea, string Address, byte Byte_Count, byte[] Data)
        {
            int Addr = 0;
            // Only area '0000' is handled; each Mem entry gets two data bytes in file order, so
            // bytes 0x12 0x34 become '1234'.
            switch (AddrArea)
            {
                case "0000":
                    //地址轉換為10進位
                    Addr = Convert.ToInt32(Address, 16);
                    //填滿記憶體
                    for (int i = 0; i < Byte_Count; i += 2)
                        Mem[Addr + (i / 2)] = Convert.ToString(Data[i], 16).PadLeft(2, '0') +
                            Convert.ToString(Data[i + 1], 16).PadLeft(2, '0');
                    // MaxPoint becomes the word after the last one written: 16 bytes at word
                    // 0x2000 fill 0x2000..0x2007 and give 0x2008.
                    SavePoint(ref MaxPoint, (uint)(Addr + Byte_Count / 2));
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// 儲存已使用的存储单元最大數量
        /// </summary>
        /// <param name="OldPoint"></param>
        /// <param name="NewPoint"></param>
        private void SavePoint(ref uint OldPoint, uint NewPoint)
        {
            // MaxPoint only grows, so it ends as the highest end seen over all records.
            if (NewPoint > OldPoint)
                OldPoint = NewPoint;
        }
        #endregion
        #region ECY Encode
        /// <summary>
        /// 將HEX轉換成ECY
        /// </summary>
        /// <param name="AddrArea">00000~0ffff</param>
        private void TurnInto(string AddrArea)
        {
            uint Addr = 0;
            uint AllByte = 0x00;
            string Str = "";
            byte Checksum;
            switch (AddrArea)
            {
                case "0000":
                    Addr = 0x2000;
                    // Blocks run up to the one that holds the word before MaxPoint, but stop
                    // below 0xA7F0: with MaxPoint 0xA800 the last block is 0xA7E0, leaving 0xA7F0
                    // to AddCRC32.
                    AllByte = Math.Min(MaxPoint, 0xA7F0);
                    break;
                default:
                    break;
            }
            // Each pass sends 16 words (32 bytes) through EncodeArray one byte at a time and
            // appends '2080', the four-digit word address, 64 digits and a checksum.
            while (Addr < AllByte)
            {
                Checksum = 0;
                Str = "";
                //加密開始
                for (int i = 0; i < 0x10; i++)
                    Str = (Str + Convert.ToString(EncodeArray[Convert.ToInt32(Mem[Addr + i].Substring(0, 2), 16)], 16).PadLeft(2, '0') +
                        Convert.ToString(EncodeArray[Convert.ToInt32(Mem[Addr + i].Substring(2, 2), 16)], 16).PadLeft(2, '0'));
                //加密結束
                Str = "2080" + Convert.ToString(Addr, 16).PadLeft(4, '0') + Str;
                Checksum = CheckTool.Checksum(Str);
                Ecy = (Ecy + ":" + Str +
                    Convert.ToString(Checksum, 16).PadLeft(2, '0') + "\r\n");
                // Steps by 16 words, so blocks start at 0x2000, 0x2010 and so on.
                Addr = Addr + 0x00010;
            }
        }
        #endregion
        #region Add CRC
        /// <summary>
        /// 增加CRC patch
        /// </summary>
        private void AddCRC32()
        {
            uint Data = 0;

            //將4bytes組合
            uint[] CRCData = new uint[0x43FF];
            for (int i = 0; i < CRCData.Length; i++)
            {
                CRCData[i] = (Convert.ToUInt32(Mem[0x2000 + (i * 0x02) + 1].Substring(2, 2), 16) << 24)
                    + (Convert.ToUInt32(Mem[0x2000 + (i * 0x02) + 1].Substring(0, 2), 16) << 16)
                    + (Convert.ToUInt32(Mem[0x2000 + (i * 0x02)].Substring(2, 2), 16) << 8)
                    + Convert.ToUInt32(Mem[0x2000 + (i * 0x02)].Substring(0, 2), 16);
            }
            #region === 計算 CRC ===
            //計算CRC
            Data = CheckTool.CalCRC32(CRCData, CRCPoly);
            #region === 將CRC值寫入 ===
            //將CRC值寫入
            //調換次序 - 例:0x12345678 -> 0x78563412
            CRCString = Convert.ToString(Data, 16).PadLeft(8, '0').ToUpper();
            string sExtRec = CRCString.Substring(6, 2) + CRCString.Substring(4, 2) + CRCString.Substring(2, 2) + "00";
            // The CRC overwrites whatever the file held in the last two words: '78563400' gives
            // Mem[0xA7FE] '7856' and Mem[0xA7FF] '3400'.
            Mem[0xA7FE] = sExtRec.Substring(0, 4);
            Mem[0xA7FF] = sExtRec.Substring(4, 4);
            #region === 加密 ===
            //加密CRC值
            string sTmpStr = "";
            byte Checksum = 0;
            // Block 0xA7F0..0xA7FF, which TurnInto never writes, is encoded here, so the CRC words
            // go out in the last data record.
            int Addr = 0xA7F0;
            int sIndex = 0;
            //sIndex 的 for 表示在做加密
            sTmpStr = "";
            for (sIndex = 0; sIndex < 16; sIndex++)
                sTmpStr += Convert.ToString(EncodeArray[Convert.ToInt32(Mem[Addr + sIndex].Substring(0, 2), 16)], 16).PadLeft(2, '0')
                    + Convert.ToString(EncodeArray[Convert.ToInt32(Mem[Addr + sIndex].Substring(2, 2), 16)], 16).PadLeft(2, '0');
            // The header CRC keeps only the low 24 bits: '12345678' becomes '00345678'.
            CRCString = "00" + CRCString.Substring(2, 6);
            sTmpStr = "2080" + Convert.ToString(Addr, 16).PadLeft(4, '0') + sTmpStr;
            #endregion
            #endregion
            #endregion
            #region === 寫入 ===
            //重算Checksum
            Checksum = CheckTool.Checksum(sTmpStr);
            string CheckSubStr = Convert.ToString(Checksum, 16);
            if (CheckSubStr.Length == 1) { CheckSubStr = "0" + CheckSubStr; }
            Ecy = (Ecy + ":" + sTmpStr +
                CheckSubStr + "\r\n");
            // Upper-casing runs before the header is added, so Version keeps its own case.
            Ecy = Ecy.ToUpper();
            // Final layout: '~' with Version, '~0x' with the CRC, the data records, then
            // ':008100007F' with no line break after it.
            Ecy = "~" + Version + "\r\n~" + "0x" + CRCString + "\r\n" + Ecy + ":008100007F";
            #endregion
        }

        /// <summary>
        /// Filled by HexTurnIntoECY; InitTurnInto empties it.
        /// </summary>
        public string GetEcy
        {
            get
            { return Ecy; }
        }

        /// <summary>
        /// All 8 digits after CombineHex; the 24-bit header form after HexTurnIntoECY.
        /// </summary>
        public string GetCRCString
        {
            get
            { return CRCString; }
        }

        /// <summary>
        /// Write-only; both CRC routines read it only while they run, so a later set does not
        /// change text already built.
        /// </summary>
        public string SetCRCPoly
        {
            set
            {
                CRCPoly = value;
            }
        }
        #endregion
        #endregion
    }
}
