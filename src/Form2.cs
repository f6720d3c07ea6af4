using System;
using System.Globalization;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Burn{
    /// <summary>
    /// 燒錄視窗：把.ecy檔經RS232或USB燒進通訊MCU。
    /// </summary>
    public partial class Form2 : Form{
        public static string ModelName = "";
        private Burn Job;
        public Form2(){
            InitializeComponent();
            Text = "Burn - " + ModelName;
            ConnectComboBox.SelectedIndex = 0;
            PortComboBox.Items.AddRange(SerialPort.GetPortNames());
            if(PortComboBox.Items.Count > 0){
                PortComboBox.SelectedIndex = 0;
            }
        }
        private void BrowseButton_Click(object sender, EventArgs e){
            OpenFileDialog Dialog = new OpenFileDialog();
            Dialog.Filter = "ECY (*.ecy)|*.ecy|All files (*.*)|*.*";
            if(Dialog.ShowDialog(this) == DialogResult.OK){
                FileTextBox.Text = Dialog.FileName;
            }
        }
        private void StartButton_Click(object sender, EventArgs e){
            string Connect = ConnectComboBox.Text;
            string Port = PortComboBox.Text;
            if(FileTextBox.Text.Trim() == "" || !FileTool.CheckFileExits(FileTextBox.Text)){
                MessageBox.Show("File not found!");
                return;
            }
            if(Connect == "RS232" && !CheckTool.CheckIsComPortStillExist(Port)){
                MessageBox.Show("COM port not found!");
                return;
            }
            string Data = FileTool.ReadFile(FileTextBox.Text);
            string Code = GetCode(Data);
            string FileType = GetFileType(Code);
            if(FileType == ""){
                MessageBox.Show("Unknown file: " + Code);
                return;
            }
            if(Connect == "USB" && FileType.StartsWith("ATS") && !FileTool.CheckATSUSBEcyLength(FileTextBox.Text)){
                MessageBox.Show("This ECY file is not for USB!");
                return;
            }
            if(!CheckTool.PreventWarning(ModelName, Code, Connect, Port)){
                return;
            }
            Job = NewBurn(FileType);
            Job.SetDevice(Connect);
            Job.Init(ModelName, FileType, Data, Port);
            StartButton.Enabled = false;
            //燒錄流程會等好幾秒，放在背景執行緒
            Thread Worker = new Thread(Job.Start);
            Worker.IsBackground = true;
            Worker.Start();
            BurnTimer.Start();
        }
        private void BurnTimer_Tick(object sender, EventArgs e){
            StatusLabel.Text = Job.GetProgressText;
            ProgressBar.Value = Job.GetProgressValue;
            if(!Job.GetStop){
                return;
            }
            BurnTimer.Stop();
            string Message = Job.GetComplete ? "Complete" : "Fail";
            if(Job.GetATSStatus){
                Message += Environment.NewLine + Job.GetATSMsg;
            }
            if(Job.GetFirstBurnCommunicationMCU){
                Message += Environment.NewLine + "The communication MCU has to be burned first.";
            }
            if(!Job.GetComplete && !Job.GetConnection){
                Message += Environment.NewLine + "The device did not answer.";
            }
            StatusLabel.Text = Message;
            MessageBox.Show(Message);
            Job.Disconnect();
            StartButton.Enabled = true;
        }
        /// <summary>
        /// 檔案的代碼：第一行"~"後面版本名稱的前四個字，不是ECY檔則為空字串。
        /// </summary>
        public static string GetCode(string Data){
            return (Data.StartsWith("~") && Data.Length >= 5) ? Data.Substring(1, 4) : "";
        }
        /// <summary>
        /// Burn.Init用的FileType：有這個標籤就用代碼本身，GR00~GRFF為GRab，GS00~GS50為GSab，
        /// 其餘看前三個字(AS0、AS1、AS2、ASN、MS6、MS9、LD1)；不認得則為空字串。
        /// </summary>
        public static string GetFileType(string Code){
            int Number;
            if(Code.Length != 4){
                return "";
            }
            bool IsHex = int.TryParse(Code.Substring(2), NumberStyles.AllowHexSpecifier, null, out Number);
            if(Code.StartsWith("GR") && IsHex){
                return "GRab";
            }
            if(Code.StartsWith("GS") && IsHex && Number <= 0x50){
                return "GSab";
            }
            if(NewBurn(Code) != null){
                return Code;
            }
            if(NewBurn(Code.Substring(0, 3)) != null){
                return Code.Substring(0, 3);
            }
            return "";
        }
        /// <summary>
        /// 每次燒錄都新建FileType對應的子類別，有自己Init()的先呼叫；不認得則為null。
        /// </summary>
        public static Burn NewBurn(string FileType){
            Burn Job = null;
            switch(FileType){
                case "AS00": case "MSA0": case "MSA1":
                    Job = new Burn_AS00_MSA0_MSA1();
                    break;
                case "ATS0": case "ATS4":
                    Job = new Burn_ATS0_ATS4();
                    break;
                case "ATS5": case "ATSK": case "ATSL": case "ATSM": case "ATSN": case "ATSO": case "ATSP": case "ATSQ": case "ATSR":
                case "ATSS": case "ATST": case "ATSU": case "ATSV": case "ATSW": case "ATSX": case "ATSY": case "ATSZ":
                    Job = new Burn_ATS5();
                    break;
                case "ATS1": case "ATS2": case "ATS6": case "ATS7": case "ATS8": case "ATS9": case "ATSA": case "ATSB":
                case "ATSC": case "ATSD": case "ATSE": case "ATSF": case "ATSG": case "ATSH": case "ATSI": case "ATSJ":
                    Job = new Burn_ATS1_ATS2_ATS6();
                    break;
                case "ASN9": case "ASNX":
                    Job = new Burn_ASN9_ASNX();
                    break;
                case "ASN":
                    Job = new Burn_ASN();
                    break;
                case "DC00":
                    Job = new Burn_DC00();
                    break;
                case "DC02":
                    Job = new Burn_DC02();
                    break;
                case "AS19": case "AS99":
                    Job = new Burn_AS19_AS99();
                    break;
                case "AS01": case "AS0": case "AS1":
                    Job = new Burn_AS01_AS0_AS1();
                    break;
                case "AS2":
                    Job = new Burn_AS2();
                    break;
                case "MS6":
                    Job = new Burn_MS6X();
                    break;
                case "MS9":
                    Job = new Burn_MS9();
                    break;
                case "JU01":
                    Job = new Burn_JU01();
                    break;
                case "GRab":
                    Job = new Burn_GR00_To_GRFF();
                    break;
                case "GSab":
                    Job = new Burn_GS00_To_GS50();
                    break;
                case "LD00":
                    Job = new Burn_LD00();
                    break;
                case "LD01":
                    Job = new Burn_LD01();
                    break;
                case "LD02":
                    Job = new Burn_LD02();
                    break;
                case "LD04":
                    Job = new Burn_LD04();
                    break;
                case "LD05":
                    Job = new Burn_LD05();
                    break;
                case "LD09":
                    Job = new Burn_LD09();
                    break;
                case "LD0N":
                    Job = new Burn_LD0N();
                    break;
                case "LD1":
                    Job = new Burn_LD1();
                    break;
            }
            MethodInfo Init = Job == null ? null : Job.GetType().GetMethod("Init", Type.EmptyTypes);
            if(Init != null){
                Init.Invoke(Job, null);
            }
            return Job;
        }
    }
}
