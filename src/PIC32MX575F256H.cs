/*
 * Parses Intel HEX text into per-line records, filters and merges them into one combined HEX text,
 * and turns the main-program records into an encoded output text with a CRC32 trailer. Combining
 * runs InitCombine, then Load_CRC, Load_Bootloader and Load_Main, then CombineHex, which appends
 * every kept record to the shared Hex string that GetHex returns. Conversion runs InitTurnInto,
 * Load_Main, SetCRCPoly, then HexTurnIntoECY. FillMemory lays the Main records into four 64 KB
 * byte pages, and TurnInto writes each used page as 128-byte encoded records. AddCRC32 computes
 * the CRC over the pages and wraps the result in header lines.
 */
using System;

namespace Burn
{
    class PIC32MX575F256H
    {
        /// <summary>
        /// One parsed HEX line. Each field is kept both as the uppercase text cut from the line, so
        /// FilterArea can write the record back unchanged, and as its parsed number. DataString and
        /// DataNum stay null for an end-of-file (type 01) record.
        /// </summary>
        private struct HexForm
        {
            public string Byte_CountString;
            public string AddressString;
            public string Record_TypeString;
            public string DataString;
            public string ChecksumString;
            public byte Byte_CountNum;
            public UInt16 AddressNum;
            public byte Record_TypeNum;
            public byte[] DataNum;
            public byte ChecksumNum;
        }

        /// <summary>
        /// Records of each loaded file, one entry per line up to the end-of-file record; Load
        /// replaces these arrays through its ref parameter.
        /// </summary>
        private HexForm[] CRC = new HexForm[0];
        private HexForm[] Bootloader = new HexForm[0];
        private HexForm[] Main = new HexForm[0];
        
        /// <summary>
        /// Each range is "start~end" with two 8-digit hex addresses; FilterArea reads the start
        /// from characters 0 to 7 and the end from 9 to 16, and IsInRange treats both ends as
        /// inclusive.
        /// </summary>
        private string[] CRC_AddressRange = new string[3];
        private string[] Bootloader_AddressRange = new string[1];
        private string[] Main_AddressRange = new string[1];

        private string Hex="";

        /// <summary>
        /// Byte substitution table shared with R5F51115ADFL; every output data byte, the CRC bytes
        /// included, is written as EncodeArray[value] rather than the value itself.
        /// </summary>
        private byte[] EncodeArray = R5F51115ADFL.EncodeArray;


        /// <summary>
        /// Four 64 KB pages, one per extension 1D00 to 1D03 in that order; they stay null until
        /// InitTurnInto allocates them, so HexTurnIntoECY needs InitTurnInto first.
        /// </summary>
        private byte[][] Mem = new byte[4][];
        /// <summary>
        /// Per page, one past the highest offset written, e.g. 16 bytes written at 0x0100 give
        /// 0x0110; zero means the page got no data and HexTurnIntoECY leaves it out.
        /// </summary>
        private uint[] MaxPoint = new uint[4];

        private string Ecy="";
        private string Version="";
        /// <summary>
        /// Eight uppercase hex digits of the last computed CRC32, empty until AddCRC32 runs.
        /// </summary>
        private string CRCString = "";
        /// <summary>
        /// Polynomial text handed to CheckTool.CalCRC32; InitTurnInto empties it, so SetCRCPoly has
        /// to be called after InitTurnInto.
        /// </summary>
        private string CRCPoly = "";

        public PIC32MX575F256H()
        {
            // The CRC file contributes the pieces on both sides of the bootloader range plus the
            // start of the 1D00 area, and Main covers the rest of 1D00 to 1D03.
            CRC_AddressRange[0] = "1FC00000~1FC00490";
            CRC_AddressRange[1] = "1FC02000~1FC02FFF";
            CRC_AddressRange[2] = "1D000000~1D001000";
            Bootloader_AddressRange[0] = "1FC00490~1FC02000";
            Main_AddressRange[0] = "1D001000~1D03FFFF";
        }

        #region 讀檔及Hexform合成
        /// <summary>
        /// 在讀檔前先呼叫此函式做初始化
        /// </summary>
        public void InitCombine()
        {
            // Array.Clear resets the entries to default values but keeps the array lengths; Hex
            // must be emptied because CombineHex only appends to it.
            Array.Clear(CRC, 0, CRC.Length);
            Array.Clear(Bootloader, 0, Bootloader.Length);
            Array.Clear(Main, 0, Main.Length);
            Hex = "";
        }

        /// <summary>
        /// 讀入CRC hex檔
        /// </summary>
        /// <param name="Path">檔案路徑</param>
        /// <returns>回傳檔案轉格式是否成功</returns>
        public bool Load_CRC(string Path)
        {
            bool result=false;
            string temp = FileTool.ReadFile(Path);
            // Uppercasing lets the text match the uppercase literals such as "04", "1D00" and
            // "FFFC" that FilterArea and FillMemory compare against.
            temp = temp.ToUpper();
            if (temp.Length>0)
            {
                result = Load(temp, ref CRC);
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 讀入Bootloader hex檔
        /// </summary>
        /// <param name="Path">檔案路徑</param>
        /// <returns>回傳檔案轉格式是否成功</returns>
        public bool Load_Bootloader(string Path)
        {
            bool result = false;
            string temp = FileTool.ReadFile(Path);
            temp = temp.ToUpper();
            if (temp.Length > 0)
            {
                result = Load(temp, ref Bootloader);
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 讀入Main hex檔
        /// </summary>
        /// <param name="Path">檔案路徑</param>
        /// <returns>回傳檔案轉格式是否成功</returns>
        public bool Load_Main(string Path)
        {
            bool result = false;
            string temp = FileTool.ReadFile(Path);
            temp = temp.ToUpper();
            if (temp.Length > 0)
            {
                result = Load(temp, ref Main);
            }
            else
            {
                result = false;
            }
     
            // The version is taken from the file name even when parsing failed.
            GetVersion(Path);

            return result;
        }


        /// <summary>
        /// 將檔案轉換為此Code使用的格式
        /// </summary>
        /// <param name="Context">檔案內容</param>
        /// <param name="Type">參考的變數</param>
        private bool Load(string Context, ref HexForm[] Type)
        {
            try
            {
                int index = 0;

                // Splitting on '\n' leaves any '\r' at the end of a line; fields are cut at fixed
                // offsets, so that trailing character is never read.
                string[] container = Context.Split('\n');
                // One record per line to start with; the array is shortened again once the
                // end-of-file record is found.
                Array.Resize(ref Type, container.Length);

                for (int iCounter = 0; iCounter < container.Length; iCounter++)
                {
                    index = 0;

                    // A line that does not start with ':' fails the load at once; an empty line
                    // throws in Substring and fails through the catch instead.
                    if (container[iCounter].Substring(0, 1) != ":")
                    {
                        return false;
                    }

                    // Offsets follow the Intel HEX layout: count at 1 to 2, address at 3 to 6,
                    // type at 7 to 8, then data and checksum. Base-16 conversion throws on non-hex
                    // text, which the catch turns into false.
                    Type[iCounter].Byte_CountString = container[iCounter].Substring(1, 2);
                    Type[iCounter].Byte_CountNum = Convert.ToByte(container[iCounter].Substring(1, 2), 16);

                    Type[iCounter].AddressString = container[iCounter].Substring(3, 4);
                    Type[iCounter].AddressNum = Convert.ToUInt16(container[iCounter].Substring(3, 4), 16);

                    Type[iCounter].Record_TypeString = container[iCounter].Substring(7, 2);
                    Type[iCounter].Record_TypeNum = Convert.ToByte(container[iCounter].Substring(7, 2), 16);

                    if (Type[iCounter].Record_TypeString != "01")
                    {
                        // Data takes two characters per byte, e.g. count 0x10 reads 32 characters
                        // from offset 9, and the checksum then sits at 9 + 32 = 41.
                        Type[iCounter].DataString = container[iCounter].Substring(9, Type[iCounter].Byte_CountNum * 2);

                        Type[iCounter].DataNum = new byte[Type[iCounter].Byte_CountNum];

                        for (int i = 0; i < Type[iCounter].DataString.Length; i += 2)
                        {
                            Type[iCounter].DataNum[index] = Convert.ToByte(Type[iCounter].DataString.Substring(i, 2), 16);
                            index++;
                        }

                        Type[iCounter].ChecksumString = container[iCounter].Substring(9 + Type[iCounter].Byte_CountNum * 2, 2);
                        Type[iCounter].ChecksumNum = Convert.ToByte(container[iCounter].Substring(9 + Type[iCounter].Byte_CountNum * 2, 2), 16);
                    }
                    else
                    {
                        Type[iCounter].ChecksumString = container[iCounter].Substring(9, 2);
                        Type[iCounter].ChecksumNum = Convert.ToByte(container[iCounter].Substring(9, 2), 16);

                        //當是檔案最後一行時捨棄空白行
                        if (iCounter != container.GetUpperBound(0))
                        {
                            // When the end-of-file record is not the last element, the array is
                            // cut right after it, e.g. 10 elements with the end-of-file record at
                            // index 8 become 9 records, and later lines are never parsed.
                            Array.Resize(ref Type, iCounter + 1);
                            break;
                        }
                    }
                }

                return true;
            }
            catch
            {
                // On any exception the entries are reset to defaults while the array keeps its
                // length, so callers must rely on the false result rather than on the array
                // contents.
                Array.Clear(Type, 0, Type.Length);
                return false;

            }
        }

        /// <summary>
        /// 從檔案路徑取得版本
        /// </summary>
        /// <param name="Path">檔案路徑</param>
        private void GetVersion(string Path)
        {
            Version = "";
            string FileName = FileTool.GetFileName(Path);
            string Extension = FileTool.GetFileExtension(Path);
            // Version is every character before the first place the extension text appears in the
            // name, e.g. "ABC.hex" with extension ".hex" gives "ABC"; if the extension is not
            // found, Version stays empty.
            int index = FileName.IndexOf(Extension);

            if (index != -1)
            {
                for (int i = 0; i < index; i++)
                {
                    Version = Version + FileName[i];
                }
            }
        }

        /// <summary>
        /// 合併三個Hexform穿到Hex的變數去
        /// </summary>
        public void CombineHex()
        {
            // Output order follows the call order: the CRC file's 1FC0 pieces, the bootloader, the
            // CRC file's 1D00 piece, then the main program across 1D00 to 1D03.
            FilterArea(CRC, CRC_AddressRange, new string[] { "1FC0" });
            FilterArea(Bootloader, Bootloader_AddressRange, new string[] { "1FC0" });
            FilterArea(CRC, CRC_AddressRange, new string[] { "1D00" });
            FilterArea(Main, Main_AddressRange, new string[] { "1D00", "1D01", "1D02", "1D03" });
            // The closing end-of-file record copies the address and checksum text of Main's last
            // record. Main must hold at least one record, or GetUpperBound returns -1 and the
            // index fails.
            Hex = Hex + ":00" + Main[Main.GetUpperBound(0)].AddressString + "01" + Main[Main.GetUpperBound(0)].ChecksumString;
        }

        /// <summary>
        /// 過濾出是Range裡的位置
        /// </summary>
        /// <param name="Type">HexForm型態</param>
        /// <param name="Range">要範圍的binding</param>
        /// <param name="AddrAreaGroup">可接受的擴充位置群</param>
        private void FilterArea(HexForm[] Type, string[] Range,string[] AddrAreaGroup)
        {
            // IsExtend marks that a 0000 extension was seen since the last nonzero one;
            // RecordExtendNow holds the current wanted extension and is empty while the segment is
            // unwanted; IsSkip marks that the segment's extension record has already been written.
            bool IsExtend = false;
            bool IsSkip = false;
            string RecordExtendNow = "";

            for (int iCounter = 0; iCounter < Type.Length; iCounter++)
            {
                //找到擴充記錄
                if (Type[iCounter].AddressString == "0000" &&
                    Type[iCounter].Record_TypeString == "04")
                {
                    // Each extension record starts a new segment, so the state of the previous one
                    // is dropped.
                    IsSkip = false;
                    RecordExtendNow = "";

                    //新的擴充
                    if (Type[iCounter].DataString == "0000")
                    {
                        // A 0000 extension is not written here; it can only appear in the output
                        // as the record just before a wanted extension.
                        IsExtend = true;
                    }
                    //不是新的擴充，檢查是不是我們要的號碼並丟這行和下行
                    else
                    {
                        //判斷是不是我們要的號碼
                        for (int i = 0; i < AddrAreaGroup.Length; i++)
                        {
                            if (Type[iCounter].DataString == AddrAreaGroup[i])
                            {
                                // Only the first matching group entry is used, because of the
                                // break further down.
                                RecordExtendNow = AddrAreaGroup[i];

                                for (int a = 0; a < Range.Length; a++)
                                {
                                    // The segment's first address is the extension plus the next
                                    // record's 16-bit address, e.g. "1FC0" and "0480" give
                                    // "1FC00480", which lies inside "1FC00000~1FC00490". A
                                    // matching extension therefore must not be the last entry.
                                    string LineStartAddress=RecordExtendNow + Type[iCounter + 1].AddressString;

                                    if (IsInRange(LineStartAddress, Range[a].Substring(0, 8), Range[a].Substring(9, 8)))
                                    {
                                        IsSkip = true;

                                        // The record just before this extension is written ahead
                                        // of it when a 0000 extension was seen since the last
                                        // nonzero one.
                                        if (IsExtend == true)
                                        {
                                            Hex = Hex + ":" + Type[iCounter - 1].Byte_CountString
                                                            + Type[iCounter - 1].AddressString
                                                            + Type[iCounter - 1].Record_TypeString
                                                            + Type[iCounter - 1].DataString
                                                            + Type[iCounter - 1].ChecksumString + "\r\n";
                                        }

                                        // The extension record and the record after it are written
                                        // together; the loop then steps past that next record so
                                        // it is not handled twice.
                                        Hex = Hex + ":" + Type[iCounter].Byte_CountString
                                                        + Type[iCounter].AddressString
                                                        + Type[iCounter].Record_TypeString
                                                        + Type[iCounter].DataString
                                                        + Type[iCounter].ChecksumString + "\r\n";
                                        Hex = Hex + ":" + Type[iCounter + 1].Byte_CountString
                                                        + Type[iCounter + 1].AddressString
                                                        + Type[iCounter + 1].Record_TypeString
                                                        + Type[iCounter + 1].DataString
                                                        + Type[iCounter + 1].ChecksumString + "\r\n";

                                        break;

                                    }


                                }
                                
                                break;
                            }
                        }

                        // Whether or not a group matched, the record after a nonzero extension is
                        // consumed by the following iCounter++ and never goes through the
                        // data-record branch.
                        IsExtend = false;
                        //找Ex的下一行並顯示
                        iCounter++;
                    }
                    
                }
                else if (Type[iCounter].Record_TypeString == "00" )
                {
                    // Data records are written only inside a wanted segment. Other record types
                    // such as 01 are never copied here, because CombineHex adds the final
                    // end-of-file record itself.
                    if(IsSkip == true || RecordExtendNow != "")
                    {
                        for (int i = 0; i < Range.Length; i++)
                        {
                            string LineStartAddress=RecordExtendNow + Type[iCounter].AddressString;

                            // Only the record's start address is tested, so a record that starts
                            // inside a range is kept whole even if its data runs past the range
                            // end.
                            if (IsInRange(LineStartAddress, Range[i].Substring(0, 8), Range[i].Substring(9, 8)))
                            {
                                //擴充段的第一行不在範圍內時，在第一筆範圍內的資料前補上擴充記錄
                                if (IsSkip == false)
                                {
                                    // When the segment's first record was outside the ranges, its
                                    // extension record was not written, so one is built here. Its
                                    // checksum comes from CheckTool.Checksum over the record text
                                    // and is padded to two uppercase hex digits.
                                    Hex = Hex + ":02000004" + RecordExtendNow + Convert.ToString(CheckTool.Checksum("02000004" + RecordExtendNow), 16).PadLeft(2, '0').ToUpper() + "\r\n";
                                    IsSkip = true;
                                }
                                Hex = Hex + ":" + Type[iCounter].Byte_CountString
                                                + Type[iCounter].AddressString 
                                                + Type[iCounter].Record_TypeString
                                                + Type[iCounter].DataString
                                                + Type[iCounter].ChecksumString + "\r\n";
                                break;
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// 判斷位置是否再起始和結束範圍裡
        /// </summary>
        /// <param name="InAddress">位置</param>
        /// <param name="StartAddress">開始範圍</param>
        /// <param name="EndAddress">結束範圍</param>
        private bool IsInRange(string InAddress, string StartAddress, string EndAddress)
        {
            bool result=false;
            uint InAddr=0;
            uint StartAddr = 0;
            uint EndAddr = 0;

            // Base-16 conversion throws on non-hex text, so a malformed range or address string
            // aborts the caller.
            InAddr = Convert.ToUInt32(InAddress, 16);
            StartAddr = Convert.ToUInt32(StartAddress, 16);
            EndAddr = Convert.ToUInt32(EndAddress, 16);

            // Both ends are inclusive, e.g. "1D000FF0" lies in "1D000000~1D001000" while
            // "1D001010" does not.
            if (InAddr >= StartAddr && InAddr <= EndAddr)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
           

        }


        /// <summary>
        /// 外部可訪問的Hex變數用的取出
        /// </summary>
        public string GetHex
        {
            get { return Hex; }
        }
        #endregion

        
        #region Hex to Ecy

        /// <summary>
        /// 在做轉檔前先呼叫此函式作初始化
        /// </summary>
        public void InitTurnInto()
        {
            // Clearing Main blanks any records already loaded, because default entries match
            // neither "04" nor "00" in FillMemory, so Load_Main has to run after this call.
            Array.Clear(Main, 0, Main.Length);
            for (int i = 0; i < Mem.Length; i++)
            {
                // Pages start filled with 0xFF, so any byte no record writes is output, and
                // included in the CRC, as 0xFF.
                Mem[i] = new byte[65536];
                for (int j = 0; j < Mem[i].Length; j++)
                {
                    Mem[i][j] = 0xFF;
                }
                MaxPoint[i] = 0;
            }

            // Ecy is reset because HexTurnIntoECY and its helpers only append to it.
            Ecy = "";
            CRCString = "";
            CRCPoly = "";

        }

        /// <summary>
        /// Hex轉至ECY
        /// </summary>
        public void HexTurnIntoECY()
        {
            string TempString = "";
            byte temp=0;
            
            //把檔案內容填入Mem中
            FillMemory();

            //1D00
            if (MaxPoint[0] > 0)
            {
                // Before each used page a fixed header record for that page is written, followed
                // by the page's data records from TurnInto.
                TempString = "028400009D00";
                temp = CheckTool.Checksum(TempString);
                // Convert.ToString gives lowercase hex here; AddCRC32 uppercases the whole Ecy
                // text at the end.
                Ecy = Ecy + ":" + TempString  + Convert.ToString(temp,16).PadLeft(2,'0') + "\r\n";
                TurnInto("1D00");
            }

            //1D01
            if (MaxPoint[1] > 0)
            {
                TempString = "028400009D01";
                temp = CheckTool.Checksum(TempString);
                Ecy = Ecy + ":" + TempString  + Convert.ToString(temp,16).PadLeft(2,'0') + "\r\n";
                TurnInto("1D01");
            }

            //1D02
            if (MaxPoint[2] > 0)
            {
                TempString = "028400009D02";
                temp = CheckTool.Checksum(TempString);
                Ecy = Ecy + ":" + TempString +  Convert.ToString(temp,16).PadLeft(2,'0') + "\r\n";
                TurnInto("1D02");
            }

            //1D03
            if (MaxPoint[3] > 0)
            {
                TempString = "028400009D03";
                temp = CheckTool.Checksum(TempString);
                Ecy = Ecy + ":" + TempString + Convert.ToString(temp,16).PadLeft(2,'0') + "\r\n";
                TurnInto("1D03");
            }

            //加CRC32
            AddCRC32();
        }

        /// <summary>
        /// Fill到array裡
        /// </summary>
        private void FillMemory()
        {
            // Current extension. It starts empty, so data before the first nonzero extension
            // record matches no page in Fill.
            string AddrArea="";
            
            for (int i = 0; i < Main.Length; i++)
            {
                if (Main[i].Record_TypeString == "04")
                {
                    // A 0000 extension keeps the previous area instead of resetting it.
                    if (Main[i].DataString != "0000")
                    {
                        AddrArea = Main[i].DataString;
                    }
                }
                else if (Main[i].Record_TypeString == "00")
                {

                    bool IsAlign=false;

                    // The record at 1D03:FFFC is neither split nor stored, because Fill drops it;
                    // AddCRC32 later writes the CRC record at that offset.
                    if (AddrArea == "1D03" && Main[i].AddressString == "FFFC")
                    {
                        IsAlign = true;
                    }
                    else
                    {
                        IsAlign = false;
                    }
                    
                    //資料無法填滿但又不是所謂唯一一組資料時
                    if (Main[i].AddressNum + Main[i].Byte_CountNum > 65536 && !IsAlign)
                    {
                        // A record crossing the end of a 64 KB page is split: 65536 minus its
                        // address bytes stay in this page, and the rest go to offset 0000 of the
                        // next one. For example, address 0xFFF8 with 16 bytes puts 8 bytes here
                        // and 8 at the next page's start. This first part is smaller than the
                        // record's count, so it fits in a byte.
                        byte Byte_Count = Convert.ToByte(65535 - Main[i].AddressNum + 1);
                        Fill(AddrArea, Main[i].AddressString, Byte_Count, Main[i].DataNum);
                        byte[] OverData = new byte[Main[i].Byte_CountNum-Byte_Count];

                        for (int j = 0; j < OverData.Length; j++)
                        {
                            OverData[j] = Main[i].DataNum[Byte_Count + j];
                        }

                        //移下一個ram 
                        switch (AddrArea)
                        {
                            // Only 1D00 to 1D02 have a following page here; for 1D03 the area is
                            // left unchanged.
                            case "1D00":
                                AddrArea = "1D01";
                                break;

                            case "1D01":
                                AddrArea = "1D02";
                                break;
                            case "1D02":
                                AddrArea = "1D03";
                                break;
                        }

                        Byte_Count = Convert.ToByte(Main[i].Byte_CountNum - Byte_Count);

                        Fill(AddrArea, "0000", Byte_Count, OverData);

                    }
                    else
                    {
                        // A record that fits is stored at its own offset.
                        Fill(AddrArea, Main[i].AddressString, Main[i].Byte_CountNum, Main[i].DataNum);
                    }

                }
            }
        }

        /// <summary>
        /// 適當的填入檔案內容到記憶體模擬器中
        /// </summary>
        /// <param name="AddrArea">位置</param>
        /// <param name="Address">位址</param>
        /// <param name="Byte_Count">Data長度</param>
        /// <param name="Data">要填入的Data</param>
        private void Fill(string AddrArea, string Address, byte Byte_Count, byte[] Data) 
        {
            UInt16 StartAddress;
            // Any area other than 1D00 to 1D03, an empty one included, matches no case and stores
            // nothing.
            switch(AddrArea)
            {
                case "1D00":          
                    StartAddress = Convert.ToUInt16(Address, 16);
                    // Data is copied from index 0 onward; the end stays within the 65536-byte page
                    // because FillMemory splits crossing records first.
                    for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                    {
                        Mem[0][i] = Data[i - StartAddress];
                    }

                    // The page's end mark grows to the end of this record if that lies past the
                    // current mark.
                    SavePoint(ref MaxPoint[0],((uint)StartAddress + Byte_Count));
                    break;
                case "1D01":
                    StartAddress = Convert.ToUInt16(Address, 16);
                    for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                    {
                        Mem[1][i] = Data[i - StartAddress];
                    }

                    SavePoint(ref MaxPoint[1], ((uint)StartAddress + Byte_Count));
                    break;
                case"1D02":
                    StartAddress = Convert.ToUInt16(Address, 16);
                    for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                    {
                        Mem[2][i] = Data[i - StartAddress];
                    }

                    SavePoint(ref MaxPoint[2], ((uint)StartAddress + Byte_Count));
                    break;
                case "1D03":
                    // Offset FFFC of the last page is kept free; AddCRC32 writes its own record
                    // there and leaves those four bytes out of the CRC.
                    if (Address != "FFFC")
                    {
                        StartAddress = Convert.ToUInt16(Address, 16);
                        for (int i = StartAddress; i < StartAddress + Byte_Count; i++)
                        {
                            Mem[3][i] = Data[i - StartAddress];
                        }

                        SavePoint(ref MaxPoint[3], ((uint)StartAddress + Byte_Count));
                    }
                    break;
            }

        }

        /// <summary>
        /// 儲存最大mem空間
        /// </summary>
        /// <param name="OldPoint">原先的最大空間記錄</param>
        /// <param name="NewPoint">新的最大空間</param>
        private void SavePoint(ref uint OldPoint,uint NewPoint)
        {
            if (NewPoint > OldPoint)
            {
                OldPoint = NewPoint;
            }

        }

        /// <summary>
        /// 把檔案轉換到Ecy格式
        /// </summary>
        private void TurnInto(string AddrArea)
        {
            uint Count = 0;
            // These locals hide the fields of the same names, so the fields are reached through
            // this.
            uint MaxPoint=0;
            byte[] Mem=null;
            string ConvertString="";
            byte temp=0;

            switch(AddrArea)
            {
                case "1D00":
                    // Page 1D00 is output from offset 0x2000; its first 8 KB is neither written
                    // out here nor included in the CRC.
                    Count = 0x2000;
                    MaxPoint = this.MaxPoint[0];
                    Mem = this.Mem[0];
                    break;
                case "1D01":
                    Count = 0x0;
                    MaxPoint = this.MaxPoint[1];
                    Mem = this.Mem[1];
                    break;
                case "1D02":
                    Count = 0x0;
                    MaxPoint = this.MaxPoint[2];
                    Mem = this.Mem[2];
                    break;
                case "1D03":
                    Count = 0x0;
                    MaxPoint = this.MaxPoint[3];
                    Mem = this.Mem[3];
                    break;
            
            }

           
            // The page is cut into 128-byte records up to MaxPoint. With MaxPoint 0x2150 and a
            // start at 0x2000, records start at 0x2000 and 0x2080 with 128 bytes each, and at
            // 0x2100 with 0x50 bytes. If MaxPoint of page 1D00 is at most 0x2000, only its header
            // is written.
            while (Count < MaxPoint)
            {
                temp = 0;
                if (Count + 128 <= MaxPoint)
                {                          
                    // Record text is the byte count, the literal "80", the 4-digit offset, then
                    // the data; a count of 128 is written as "80".
                    ConvertString = Convert.ToString(128, 16).PadLeft(2, '0')
                                  + "80" + Convert.ToString(Count, 16).PadLeft(4, '0');
                    for (uint i = Count; i < Count + 128; i++)
                    {
                        // Each byte is replaced by its entry in EncodeArray before being written
                        // as two hex digits.
                        ConvertString = ConvertString + Convert.ToString(EncodeArray[Mem[i]], 16).PadLeft(2, '0');
                    }

                    
                }
                else
                {
                    

                    ConvertString = Convert.ToString(MaxPoint - Count, 16).PadLeft(2, '0')
                                    + "80" + Convert.ToString(Count, 16).PadLeft(4, '0');
                    for (uint i = Count; i < MaxPoint; i++)
                    {
                        ConvertString = ConvertString + Convert.ToString(EncodeArray[Mem[i]], 16).PadLeft(2, '0');
                    }

                }

                // The checksum covers the whole record text built so far.
                temp = CheckTool.Checksum(ConvertString);
                Ecy = Ecy + ":" + ConvertString + Convert.ToString(temp, 16).PadLeft(2, '0') + "\r\n";

                Count = Count + 128;
            }
        }


        /// <summary>
        /// 計算CRC32
        /// </summary>
        private void AddCRC32()
        {
            //把CRC並到ECY
            int index = 0;
            uint CRC32 = 0;
            // The word count of the CRC input is 14336 words from page 1D00, from 0x2000 on, plus
            // 16384 each from 1D01 and 1D02, plus 16383 from 1D03, for 63487 in total.
            uint[] CRCData = new uint[63487];

           
            for (int i = 0x2000; i < 65535; i += 4)
            {
                // Four bytes are packed little-endian, e.g. bytes 01 02 03 04 become 0x04030201.
                CRCData[index] = (uint)(Mem[0][i] + ((uint)(Mem[0][i + 1]) << 8) + ((uint)(Mem[0][i + 2]) << 16) + ((uint)(Mem[0][i + 3]) << 24));
                index++;
            }
            // Every page is read in full regardless of MaxPoint, so unused pages contribute 0xFF
            // words.
            for (int i = 0; i < 65535; i += 4)
            {
                CRCData[index] = (uint)(Mem[1][i] + ((uint)(Mem[1][i + 1]) << 8) + ((uint)(Mem[1][i + 2]) << 16) + ((uint)(Mem[1][i + 3]) << 24));
                index++;
            }
            for (int i = 0; i < 65535; i += 4)
            {
                CRCData[index] = (uint)(Mem[2][i] + ((uint)(Mem[2][i + 1]) << 8) + ((uint)(Mem[2][i + 2]) << 16) + ((uint)(Mem[2][i + 3]) << 24));
                index++;
            }
            // Stopping below 65531 makes the last word start at 0xFFF8, leaving out the four bytes
            // at 0xFFFC where the CRC itself goes.
            for (int i = 0; i < 65531; i += 4)
            {
                CRCData[index] = (uint)(Mem[3][i] + ((uint)(Mem[3][i + 1]) << 8) + ((uint)(Mem[3][i + 2]) << 16) + ((uint)(Mem[3][i + 3]) << 24));
                index++;
            }

            
            CRC32 = CheckTool.CalCRC32(CRCData,CRCPoly);
            string tempstring = "";
            byte tempbyte = 0;
            this.CRCString = Convert.ToString(CRC32, 16).PadLeft(8, '0').ToUpper();
            // The four bytes are reversed for output, e.g. "12345678" becomes "78563412", so the
            // lowest byte is written first.
            string ReversedCRC = this.CRCString.Substring(6, 2)
                                 + this.CRCString.Substring(4, 2)
                                 + this.CRCString.Substring(2, 2)
                                 + this.CRCString.Substring(0, 2);
            // The same header record used before page 1D03's data is written again ahead of the
            // CRC record.
            tempstring = "028400009D03";
            tempbyte = CheckTool.Checksum(tempstring);
            Ecy = Ecy + ":" + tempstring  +
                       Convert.ToString(tempbyte,16).PadLeft(2,'0')+
                        "\r\n";

            // The CRC record carries 4 bytes at offset FFFC, each passed through EncodeArray like
            // page data.
            tempstring = "0480FFFC";
            for (int i = 0; i < ReversedCRC.Length; i += 2)
            {
                tempstring = tempstring + Convert.ToString(EncodeArray[Convert.ToByte(ReversedCRC.Substring(i, 2), 16)], 16).PadLeft(2, '0');
            }

            tempbyte = CheckTool.Checksum(tempstring);
            Ecy = Ecy + ":" + tempstring+
                       Convert.ToString(tempbyte,16).PadLeft(2,'0')+
                        "\r\n";

            tempstring="00810000";
            tempbyte=CheckTool.Checksum(tempstring);

            // A fixed closing record ends the body; unlike the others, it has no line break after
            // it.
            Ecy=Ecy+":"+tempstring+Convert.ToString(tempbyte,16).PadLeft(2,'0');
            // Uppercasing here turns the lowercase hex from every Convert.ToString call above into
            // uppercase; the header lines are added afterwards, so Version keeps its own case.
            Ecy = Ecy.ToUpper();  
            // The result starts with two "~" lines: the version from the main file name, and the
            // CRC as "0x" plus eight hex digits.
            Ecy = "~" + Version + "\r\n" + "~0x" + this.CRCString + "\r\n" + Ecy;
        }

       
        /// <summary>
        /// 外部可訪問的Ecy變數用的取出
        /// </summary>
        public string GetEcy
        {
            // Empty until HexTurnIntoECY has run after InitTurnInto.
            get { return Ecy; }
        }
        #endregion
        
        #region CRCString
        public string GetCRCString
        {
            get {return  CRCString; }
        }
        #endregion
        #region CRCPoly
        public string SetCRCPoly
        {

            // Stored for AddCRC32; a value set before InitTurnInto is lost, because InitTurnInto
            // empties it.
            set { CRCPoly = value; }

        }
        #endregion
    }
}
