/*
 * Turns Intel Hex firmware files into either a merged Hex file or an encoded ECY file, each ending
 * with a 16-bit CRC over the 0x9000–0xFFFD program area, from a WinForms window that a password
 * unlocks. The STM8 converter parses each file into HexForm records. It copies the data records
 * into a 28670-byte buffer indexed from 0x9000 and builds the output as text, adding CRC and end
 * records. Form1 keeps one converter per chip, and MakeFile picks one by chip name. MakeFile then
 * runs init, polynomial setup, loading and conversion in that order and writes the result next to
 * the main file. Converter state persists between runs, so each run must begin with the matching
 * Init call.
 */
using System.Windows.Forms;
using System.IO;
using System;

namespace Burn{
    /// <summary>
    /// Holds the parsed records of up to three Hex files and the output text built from them. Every
    /// output string grows by concatenation, so InitCombine or InitTurnInto must run before each
    /// build, or earlier output stays at its front.
    /// </summary>
    internal class STM8S105C6T6{
        public STM8S105C6T6(){
        }
        /// <summary>
        /// Resets the merge path only: Version and the ECY fields are left alone. CRCPoly is
        /// emptied, so SetCRCPoly has to be called after this, not before.
        /// </summary>
        public void InitCombine(){//初始化合併Hex
            Array.Clear(CRC, 0, CRC.Length);
            Array.Clear(Bootloader, 0, Bootloader.Length);
            Array.Clear(LCD, 0, LCD.Length);
            Hex = "";
            CRCPoly = "";
        }
        /// <summary>
        /// Returns false for an empty file as well as for a parse failure. The text is uppercased
        /// first so the field strings later copied verbatim into the merged Hex are uppercase.
        /// </summary>
        public bool Load_CRC(string Path){//CRC.hex讀檔
            bool Real = false;
            string Value = FileTool.ReadFile(Path);
            Value = Value.ToUpper();//大寫
            if(Value.Length > 0){
                Real = Load(Value, ref CRC);
            }
            else{
                Real = false;
            }
            return Real;
        }
        public bool Load_Bootloader(string Path){//Bootloader讀檔
            bool Real = false;
            string Value = FileTool.ReadFile(Path);
            Value = Value.ToUpper();//大寫
            if(Value.Length > 0){
                Real = Load(Value, ref Bootloader);
            }
            else{
                Real = false;
            }
            return Real;
        }
        /// <summary>
        /// GetVersion runs even when loading fails, so Version always follows the last path given
        /// to this method.
        /// </summary>
        public bool Load_LCD(string Path){//LCD讀檔
            bool Real = false;
            string Value = FileTool.ReadFile(Path);
            Value = Value.ToUpper();//大寫
            if(Value.Length > 0){
                Real = Load(Value, ref LCD);
            }
            else{
                Real = false;
            }
            //取出ECY版本號
            GetVersion(Path);
            return Real;
        }
        /// <summary>
        /// Splits on '\n' only, so a trailing '\r' stays on each line, but it is never read because
        /// fields are taken at fixed offsets. Example line ":10900000" plus 32 data digits plus
        /// "XX": count 0x10=16, address 0x9000, type 00, data at 9..40, checksum at 9+16*2=41. The
        /// array is sized to the line count, then cut right after the first type-01 record, which
        /// also drops an empty line after a final newline. A line too short for its fields throws
        /// and makes the load return false.
        /// </summary>
        private bool Load(string Context, ref STM8S105C6T6.HexForm[] Type){//把字串分行存進結構，決定陣列大小，依結構大小有多個陣列所以是address present，先做data count
            try{
                int count = 0;
                string[] Array = Context.Split('\n');
                // Resize writes back through ref, so the caller's field already holds the new
                // array even if parsing fails later.
                System.Array.Resize<HexForm>(ref Type, Array.Length);
                for(int i = 0; i < Array.Length; i++){
                    count = 0;
                    if(Array[i].Substring(0, 1) != ":"){//是否有:
                        return false;
                    }
                    Type[i].Byte_CountString = Array[i].Substring(1, 2);//字串2byte data count
                    Type[i].Byte_CountNum = Convert.ToByte(Array[i].Substring(1, 2), 16);//數字data count
                    Type[i].AddressString = Array[i].Substring(3, 4);//字串4byte address
                    Type[i].AddressNum = Convert.ToUInt16(Array[i].Substring(3, 4), 16);//數字address
                    Type[i].Record_TypeString = Array[i].Substring(7, 2);//字串2byte record type
                    Type[i].Record_TypeNum = Convert.ToByte(Array[i].Substring(7, 2), 16);//數字record type
                    // Every record type other than 01, including extended address types, is parsed
                    // as data, reading Byte_CountNum*2 digits after the address.
                    if(Type[i].Record_TypeString != "01"){//不等於01,有data，不為end of file record
                        //有data
                        Type[i].DataString = Array[i].Substring(9, Type[i].Byte_CountNum * 2);//字串data
                        Type[i].DataNum = new byte[Type[i].Byte_CountNum];//數字data多重陣列
                        // count steps once per two hex digits, so DataNum[k] is the byte from
                        // DataString[2k..2k+1].
                        for(int j = 0; j < Type[i].DataString.Length; j += 2){
                            Type[i].DataNum[count] = Convert.ToByte(Type[i].DataString.Substring(j, 2), 16);
                            count++;
                        }
                        Type[i].ChecksumString = Array[i].Substring(9 + Type[i].Byte_CountNum * 2, 2);//checksum
                        Type[i].ChecksumNum = Convert.ToByte(Array[i].Substring(9 + Type[i].Byte_CountNum * 2, 2), 16);
                    }
                    else{//等於01,結束行
                        Type[i].ChecksumString = Array[i].Substring(9, 2);//checksum
                        Type[i].ChecksumNum = Convert.ToByte(Array[i].Substring(9, 2), 16);
                        // When the end record is already the last line, the array already has the
                        // right size.
                        if(i != Array.GetUpperBound(0)){
                            System.Array.Resize<HexForm>(ref Type, i + 1);//結束行後清掉陣列尾端多的
                            break;
                        }
                    }
                }
                return true;
            }
            catch{//讀error stop
                // On failure the entries become default structs with null strings and zero
                // numbers, so a later merge over them adds no data records.
                Array.Clear(Type, 0, Type.Length);
                return false;
            }
        }
        /// <summary>
        /// Version becomes the characters of the file name before the first occurrence of the
        /// extension text. If the extension is not found, Version stays empty.
        /// </summary>
        private void GetVersion(string Path){//取出版本號
            Version = "";
            string FileName = FileTool.GetFileName(Path);
            string Extension = FileTool.GetFileExtension(Path);
            int Index = FileName.IndexOf(Extension);
            if(Index != -1){
                for(int i = 0; i < Index; i++){
                    Version += FileName[i];
                }
            }
        }
        public void CombineHex(){//Hex檔用的合併
            // 28670 bytes covers 0x9000..0xFFFD inclusive (0xFFFD-0x9000+1 = 0x6FFE), with index =
            // address - 0x9000. Bytes that no record covers stay 0 and still enter the CRC. The
            // order is fixed: data records, then the CRC record, then the end record.
            byte[] Arr = new byte[28670];//9000~FFFD
            SeriesConnection(ref Arr);
            AddCRC16_Hex(Arr);
            // The end record reuses the address and checksum strings of the last LCD entry, which
            // after Load is the file's type-01 record whenever one was present.
            Hex += ":00" + LCD[LCD.GetUpperBound(0)].AddressString + "01" + LCD[LCD.GetUpperBound(0)].ChecksumString;
        }
        /// <summary>
        /// Files are copied in the order CRC, Bootloader, LCD, so where addresses overlap the later
        /// file's bytes win in the buffer. The Hex text still keeps every data record of all three
        /// files. Records outside 0x9000..0xFFFD appear in the text but not in the buffer.
        /// </summary>
        private void SeriesConnection(ref byte[] Arr){//把編譯檔先放在BUFFER做實際位址資料抄錄
            //CRC
            ushort Value = 0;
            for(int i = 0; i < CRC.Length; i++){
                if(CRC[i].Record_TypeString == "00"){
                    Hex += ":" + CRC[i].Byte_CountString + CRC[i].AddressString + CRC[i].Record_TypeString + CRC[i].DataString + CRC[i].ChecksumString + "\r\n";
                    if(CRC[i].AddressNum >= 0x9000 && CRC[i].AddressNum <= 0xFFFD){
                        Value = (ushort)(CRC[i].AddressNum - 0x9000);
                        // j < Arr.Length clips a record that runs past 0xFFFD. For example, 16
                        // bytes at 0xFFF8 start at index 28664 and copy only the 6 bytes up to
                        // 0xFFFD.
                        for(int j = Value; j < Value + CRC[i].Byte_CountNum && j < Arr.Length; j++){
                            Arr[j] = CRC[i].DataNum[j - Value];
                        }
                    }
                }
            }
            //Bootloader
            for(int i = 0; i < Bootloader.Length; i++){
                if(Bootloader[i].Record_TypeString == "00"){//只取Data Record
                    Hex += ":" + Bootloader[i].Byte_CountString + Bootloader[i].AddressString + Bootloader[i].Record_TypeString + Bootloader[i].DataString + Bootloader[i].ChecksumString + "\r\n";
                    if(Bootloader[i].AddressNum >= 0x9000 && Bootloader[i].AddressNum <= 0xFFFD){
                        Value = (ushort)(Bootloader[i].AddressNum - 0x9000);
                        for(int j = Value; j < Value + Bootloader[i].Byte_CountNum && j < Arr.Length; j++){
                            Arr[j] = Bootloader[i].DataNum[j - Value];
                        }
                    }
                }
            }
            //LCD_MAIN
            for(int i = 0; i < LCD.Length; i++){
                if(LCD[i].Record_TypeString == "00"){//只取Data Record
                    Hex += ":" + LCD[i].Byte_CountString + LCD[i].AddressString + LCD[i].Record_TypeString + LCD[i].DataString + LCD[i].ChecksumString + "\r\n";
                    if(LCD[i].AddressNum >= 0x9000 && LCD[i].AddressNum <= 0xFFFD){
                        Value = (ushort)(LCD[i].AddressNum - 0x9000);
                        for(int j = Value; j < Value + LCD[i].Byte_CountNum && j < Arr.Length; j++){
                            Arr[j] = LCD[i].DataNum[j - Value];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The CRC is written as a 2-byte data record at 0xFFFE, high byte first, because the
        /// 16-bit value is printed as four hex digits. For example, CRC 0x1A2B gives
        /// ":02FFFE001A2B" plus its checksum. The uppercasing covers the whole accumulated text,
        /// including the lowercase digits from Convert.ToString.
        /// </summary>
        private void AddCRC16_Hex(byte[] Arr){//把Buffer丟進function算CRC16，結果放進Hex string
            ushort CRC16 = 0;
            CRC16 = CheckTool.CalCRC16(Arr, CRCPoly);//算CRC16
            string CRCTemp = "";
            byte ChecksumTemp = 0;
            // On this path CRCString keeps lowercase digits; only the ECY path uppercases it.
            CRCString = Convert.ToString(CRC16, 16).PadLeft(4, '0');//現在CRC16
            CRCTemp = "02" + "FFFE" + "00" + CRCString;
            ChecksumTemp = CheckTool.Checksum(CRCTemp);//算checksum
            Hex += ":" + CRCTemp + Convert.ToString(ChecksumTemp, 16).PadLeft(2, '0') + "\r\n";
            Hex = Hex.ToUpper();
        }
        public string GetHex{
            get{
                return Hex;
            }
        }
        /// <summary>
        /// Resets the ECY path: CRC, Bootloader and Hex stay as they were. CRCPoly is emptied, so
        /// SetCRCPoly must follow this call.
        /// </summary>
        public void InitTurnInto(){//初始化ECY
            Array.Clear(LCD, 0, LCD.Length);
            Ecy = "";
            CRCString = "";
            CRCPoly = "";
        }
        /// <summary>
        /// Temp refers to the same array as LCD, so Sort reorders LCD itself, and AddCRC16_Ecy
        /// later reads the sorted records.
        /// </summary>
        public void HexTurnIntoECY(){//轉換格式成Ecy檔案
            HexForm[] Temp = LCD;
            Sort(ref Temp);
            TurnInto(Temp);
            AddCRC16_Ecy();
        }
        /// <summary>
        /// Exchange sort in O(n²), ascending by the 16-bit numeric address. Records with equal
        /// addresses may swap their relative order, and the type-01 record is sorted along with the
        /// data.
        /// </summary>
        private void Sort(ref HexForm[] Type){//LCD_MAIN依Address作先後排序
            HexForm Temp;
            Temp = new HexForm();
            for(int i = 0; i < Type.Length; i++){
                for(int j = i + 1; j < Type.Length; j++){
                    if(Type[i].AddressNum > Type[j].AddressNum){
                        Temp = Type[i];
                        Type[i] = Type[j];
                        Type[j] = Temp;
                    }
                }
            }
        }
        /// <summary>
        /// Each data record keeps its count and address, "80" takes the record-type slot, and every
        /// data byte b is written as EncodeArray[b]. For example, bytes 0x12 and 0x34 at 9000 give
        /// "02809000" plus two hex digits of EncodeArray[0x12] and two of EncodeArray[0x34]. The
        /// checksum is computed over this rewritten text, not copied from the source line. Non-data
        /// records produce no line.
        /// </summary>
        private void TurnInto(HexForm[] Type){//LCD_MAIN轉換格式替換掉位址，修改checksum
            string Loadlen_Addr_Data = "";
            byte Checksum = 0;
            for(int i = 0; i < Type.Length; i++){
                if(Type[i].Record_TypeString == "00"){//只有一個extended address default是0000開始
                    Loadlen_Addr_Data = Type[i].Byte_CountString + "80" + Type[i].AddressString;//Load_Len + FIXED_ADDR + Flash_Addr
                    for(int j = 0; j < Type[i].Byte_CountNum; j++){
                        Loadlen_Addr_Data += Convert.ToString(EncodeArray[Type[i].DataNum[j]], 16).PadLeft(2, '0');//字串data疊length and address
                    }
                    Checksum = CheckTool.Checksum(Loadlen_Addr_Data);
                    Ecy = Ecy + ":" + Loadlen_Addr_Data + Convert.ToString(Checksum, 16).PadLeft(2, '0') + "\r\n";
                }
            }
        }
        /// <summary>
        /// The CRC is computed over the plain, unencoded LCD bytes, in the same 0x9000..0xFFFD
        /// layout as the Hex merge. The CRC line itself carries encoded bytes: each of its two
        /// bytes goes through EncodeArray, high byte first, so 0x1A2B gives EncodeArray[0x1A] then
        /// EncodeArray[0x2B].
        /// </summary>
        private void AddCRC16_Ecy(){//抄錄存程式區9000~FFFD的Data放進buffer
            ushort Value = 0;
            byte[] Arr = new byte[28670];//9000~FFFD
            ushort CRC16 = 0;
            for(int i = 0; i < LCD.Length; i++){
                if(LCD[i].Record_TypeString == "00" && LCD[i].AddressNum >= 0x9000 && LCD[i].AddressNum <= 0xFFFD){//且Address在9000~FFFD
                    Value = (ushort)(LCD[i].AddressNum - 0x9000);//Buffer index位置
                    for(int j = Value; j < Value + LCD[i].Byte_CountNum && j < Arr.Length; j++){
                        Arr[j] = LCD[i].DataNum[j - Value];
                    }
                }
            }
            CRC16 = CheckTool.CalCRC16(Arr, CRCPoly);
            string CRCTemp = "";
            byte ChecksumTemp = 0;
            CRCString = Convert.ToString(CRC16, 16).PadLeft(4, '0').ToUpper();//現在CRC16
            CRCTemp = "0280FFFE";
            for(int i = 0; i < CRCString.Length; i += 2){
                CRCTemp += Convert.ToString(EncodeArray[Convert.ToByte(CRCString.Substring(i, 2), 16)], 16).PadLeft(2, '0');//有轉換的CRC16疊
            }
            ChecksumTemp = CheckTool.Checksum(CRCTemp);//算CRC16行的checksum
            Ecy = Ecy + ":" + CRCTemp + Convert.ToString(ChecksumTemp, 16).PadLeft(2, '0') + "\r\n";
            // This end line gets no trailing line break.
            CRCTemp = "0081" + "FFFF";//+Checksum
            ChecksumTemp = CheckTool.Checksum(CRCTemp);//算end of file record
            Ecy = Ecy + ":" + CRCTemp + Convert.ToString(ChecksumTemp, 16).PadLeft(2, '0');
            Ecy = Ecy.ToUpper();
            // The two header lines are added after uppercasing, so Version keeps the case of the
            // file name, while CRCString is already uppercase. The result starts with "~Version",
            // a line break, then "~0x" and the CRC.
            Ecy = "~" + Version + "\r\n~0x" + CRCString + "\r\n" + Ecy;
        }
        public string GetEcy{
            get{
                return Ecy;
            }
        }
        public string GetCRCString{
            get{
                return CRCString;
            }
        }
        /// <summary>
        /// Write-only; both output paths pass this string unchanged to CheckTool.CalCRC16.
        /// </summary>
        public string SetCRCPoly{
            set{
                CRCPoly = value;
            }
        }
        private HexForm[] CRC = new HexForm[0];
        private HexForm[] Bootloader = new HexForm[0];
        private HexForm[] LCD = new HexForm[0];
        private string Hex = "";
        /// <summary>
        /// Shares the static table of R5F51115ADFL. Because it is indexed by a byte, entries 0..255
        /// are the ones used.
        /// </summary>
        private byte[] EncodeArray = R5F51115ADFL.EncodeArray;//資料加密替換表(256 bytes)
        private string Ecy = "";
        private string Version = "";
        private string CRCString = "";
        private string CRCPoly = "";
        /// <summary>
        /// Each field is kept both as the original hex text and as the parsed number; the merge
        /// writes the text copies out unchanged.
        /// </summary>
        private struct HexForm{//Intel Hex一行的欄位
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
    }
    /// <summary>
    /// 主視窗：選機種開燒錄視窗，密碼解鎖後合併Hex及轉ECY。
    /// </summary>
    public partial class Form1 : Form{
        /// <summary>
        /// There is one converter per chip, created once and reused on every click, so their state
        /// carries over between runs. For that reason MakeFile calls an Init method at the start of
        /// each branch.
        /// </summary>
        private STM8S105C6T6 STM8 = new STM8S105C6T6();
        private PIC33F64GS606 PIC33F = new PIC33F64GS606();
        private PIC33EP64MC204 PIC33EP = new PIC33EP64MC204();
        private PIC32MX575F256H PIC32 = new PIC32MX575F256H();
        private PIC32MX575F256H_USB PIC32_USB = new PIC32MX575F256H_USB();
        private TMS320F28035 TMS28035 = new TMS320F28035();
        private TMS320F2808 TMS2808 = new TMS320F2808();
        private R5F51115ADFL R5F = new R5F51115ADFL();
        public Form1(){
            InitializeComponent();
            // Selecting the first entries means chip and model text are set from the start.
            ModelComboBox.SelectedIndex = 0;
            ChipComboBox.SelectedIndex = 0;
        }
        private void BurnButton_Click(object sender, EventArgs e){
            // The model name reaches Form2 through a static member, set before the modal dialog is
            // created.
            Form2.ModelName = ModelComboBox.Text;
            new Form2().ShowDialog(this);
        }
        private void PasswordButton_Click(object sender, EventArgs e){
            Unlock(PasswordTextBox.Text);
        }
        /// <summary>
        /// 密碼正確才開放HEX/ECY工具，錯誤則鎖住。
        /// </summary>
        public bool Unlock(string Password){
            // The flag is cleared first so that a true left from an earlier correct password
            // cannot survive a wrong one. The result is read from the static flag, not from a
            // return value.
            CheckTool.PasswordConfirm_Value = false;//清除
            CheckTool.CheckPassword(Password);
            ToolGroupBox.Enabled = CheckTool.PasswordConfirm_Value;
            StatusLabel.Text = ToolGroupBox.Enabled ? "HEX/ECY tools unlocked" : "Wrong password!";
            return ToolGroupBox.Enabled;
        }
        private void BrowseButton_Click(object sender, EventArgs e){
            // One handler serves all three browse buttons; any sender other than the CRC or
            // Bootloader button fills the main path box.
            TextBox Box = sender == CRCBrowseButton ? CRCPathTextBox : sender == BootloaderBrowseButton ? BootloaderPathTextBox : MainPathTextBox;
            OpenFileDialog Dialog = new OpenFileDialog();
            Dialog.Filter = "HEX (*.hex)|*.hex|All files (*.*)|*.*";
            if(Dialog.ShowDialog(this) == DialogResult.OK){
                Box.Text = Dialog.FileName;
            }
        }
        private void MakeButton_Click(object sender, EventArgs e){
            try{
                // The same handler serves both make buttons; only CombineButton selects the merge,
                // and any other sender makes the ECY.
                StatusLabel.Text = MakeFile(ChipComboBox.Text, PolyTextBox.Text, CRCPathTextBox.Text, BootloaderPathTextBox.Text, MainPathTextBox.Text, sender == CombineButton);
            }
            catch(Exception ee){//找不到檔案或內容無法轉換
                StatusLabel.Text = ee.Message;
            }
        }
        /// <summary>
        /// Combine寫合併的Hex，否則寫ECY，都放在Main檔旁邊並以它命名；回傳要顯示的訊息。
        /// 每顆晶片依自己的順序：初始化(會清掉多項式)、SetCRCPoly、讀檔、轉換。
        /// </summary>
        public string MakeFile(string Chip, string Poly, string CRCPath, string BootloaderPath, string MainPath, bool Combine){
            // Checked again here because MakeFile is public and can be called without going
            // through the enabled tool box.
            if(!CheckTool.PasswordConfirm_Value){
                return "Locked";
            }
            if(Poly == ""){
                return "CRC Poly is empty!";
            }
            bool Loaded = false;
            string Hex = null;
            string Ecy = null;
            string CRC = "";
            switch(Chip){
                case "STM8S105C6T6":
                    if(Combine){
                        STM8.InitCombine();
                        STM8.SetCRCPoly = Poly;
                        // The loads are chained with &&, so after the first failing file the rest
                        // are not read. For example, a bad CRC file leaves Bootloader, LCD and
                        // Version untouched.
                        Loaded = STM8.Load_CRC(CRCPath) && STM8.Load_Bootloader(BootloaderPath) && STM8.Load_LCD(MainPath);
                        if(Loaded){
                            STM8.CombineHex();
                            Hex = STM8.GetHex;
                        }
                    }
                    else{
                        STM8.InitTurnInto();
                        STM8.SetCRCPoly = Poly;
                        Loaded = STM8.Load_LCD(MainPath);
                        if(Loaded){
                            STM8.HexTurnIntoECY();
                            Ecy = STM8.GetEcy;
                            CRC = STM8.GetCRCString;
                        }
                    }
                    break;
                case "PIC33F64GS606":
                    //CombineHex讀HexTurnIntoECY填好的記憶體，所以合併也先轉ECY
                    if(Combine){
                        PIC33F.InitCombine();
                    }
                    PIC33F.InitTurnInto();
                    PIC33F.SetCRCPoly = Poly;
                    // && binds tighter than ||, so this reads (!Combine || (CRC && Bootloader)) &&
                    // Main. The ECY run loads only the main file; the merge loads all three, in
                    // that order.
                    Loaded = (!Combine || PIC33F.Load_CRC(CRCPath) && PIC33F.Load_Bootloader(BootloaderPath)) && PIC33F.Load_Main(MainPath);
                    if(Loaded){
                        PIC33F.HexTurnIntoECY();
                        if(Combine){
                            PIC33F.CombineHex();
                            Hex = PIC33F.GetHex;
                        }
                        else{
                            Ecy = PIC33F.GetEcy;
                            CRC = PIC33F.GetCRCString;
                        }
                    }
                    break;
                case "PIC33EP64MC204":
                    if(Combine){
                        PIC33EP.InitCombine();
                        PIC33EP.SetCRCPoly = Poly;
                        // For this chip the merge reads only the main file; the CRC and Bootloader
                        // paths are ignored.
                        Loaded = PIC33EP.Load_Main(MainPath);
                        if(Loaded){
                            PIC33EP.CombineHex();
                            Hex = PIC33EP.GetHex;
                        }
                    }
                    else{
                        PIC33EP.InitTurnInto();
                        PIC33EP.SetCRCPoly = Poly;
                        Loaded = PIC33EP.Load_Main(MainPath);
                        if(Loaded){
                            PIC33EP.HexTurnIntoECY();
                            Ecy = PIC33EP.GetEcy;
                            CRC = PIC33EP.GetCRCString;
                        }
                    }
                    break;
                case "PIC32MX575F256H":
                    if(Combine){
                        PIC32.InitCombine();
                        PIC32.SetCRCPoly = Poly;
                        Loaded = PIC32.Load_CRC(CRCPath) && PIC32.Load_Bootloader(BootloaderPath) && PIC32.Load_Main(MainPath);
                        if(Loaded){
                            PIC32.CombineHex();
                            Hex = PIC32.GetHex;
                        }
                    }
                    else{
                        PIC32.InitTurnInto();
                        PIC32.SetCRCPoly = Poly;
                        Loaded = PIC32.Load_Main(MainPath);
                        if(Loaded){
                            PIC32.HexTurnIntoECY();
                            Ecy = PIC32.GetEcy;
                            CRC = PIC32.GetCRCString;
                        }
                    }
                    break;
                case "PIC32MX575F256H_USB":
                    if(Combine){
                        PIC32_USB.InitCombine();
                        PIC32_USB.SetCRCPoly = Poly;
                        Loaded = PIC32_USB.Load_CRC(CRCPath) && PIC32_USB.Load_Bootloader(BootloaderPath) && PIC32_USB.Load_Main(MainPath);
                        if(Loaded){
                            PIC32_USB.CombineHex();
                            Hex = PIC32_USB.GetHex;
                        }
                    }
                    else{
                        PIC32_USB.InitTurnInto();
                        PIC32_USB.SetCRCPoly = Poly;
                        Loaded = PIC32_USB.Load_Main(MainPath);
                        if(Loaded){
                            PIC32_USB.HexTurnIntoECY();
                            Ecy = PIC32_USB.GetEcy;
                            CRC = PIC32_USB.GetCRCString;
                        }
                    }
                    break;
                case "TMS320F28035":
                    //Hex在HexTurnIntoECY裡一起做出來
                    TMS28035.InitTurnInto();
                    TMS28035.SetCRCPoly = Poly;
                    Loaded = TMS28035.Load_Main(MainPath);
                    if(Loaded){
                        TMS28035.HexTurnIntoECY();
                        if(Combine){
                            Hex = TMS28035.GetHex;
                        }
                        else{
                            Ecy = TMS28035.GetEcy;
                            CRC = TMS28035.GetCRCString;
                        }
                    }
                    break;
                case "TMS320F2808":
                case "R5F51115ADFL":
                    // Checked before any init or load, so a refused merge leaves these converters
                    // untouched.
                    if(Combine){
                        return Chip + " makes only the ECY";
                    }
                    if(Chip == "TMS320F2808"){
                        TMS2808.InitTurnInto();
                        TMS2808.SetCRCPoly = Poly;
                        Loaded = TMS2808.Load_Main(MainPath);
                        if(Loaded){
                            TMS2808.HexTurnIntoECY();
                            Ecy = TMS2808.GetEcy;
                            CRC = TMS2808.GetCRCString;
                        }
                    }
                    else{
                        R5F.InitTurnInto();
                        R5F.SetCRCPoly = Poly;
                        Loaded = R5F.Load_Main(MainPath);
                        if(Loaded){
                            R5F.HexTurnIntoECY();
                            Ecy = R5F.GetEcy;
                            CRC = R5F.GetCRCString;
                        }
                    }
                    break;
            }
            // A chip name that matches no case also ends here, since Loaded stays false.
            if(!Loaded){
                return "Load HEX file fail!";
            }
            // The output base is the main file's full path without its extension, resolved against
            // the current directory when relative. For example, "fw\main.hex" gives
            // "fw\main_Combine.hex" or "fw\main.ecy".
            string Name = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(MainPath)), Path.GetFileNameWithoutExtension(MainPath));
            if(Combine){
                FileTool.WriteFile(Name + "_Combine.hex", Hex);
                return "HEX: " + Name + "_Combine.hex";
            }
            FileTool.WriteFile(Name + ".ecy", Ecy);
            return "ECY: " + Name + ".ecy  CRC: 0x" + CRC;
        }
    }
    static class Program{
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(){
            // Both rendering settings must be applied before the first window is created, which is
            // why they come before Application.Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
