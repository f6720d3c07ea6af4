namespace Burn{
    partial class Form1{
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        protected override void Dispose(bool disposing){
            if(disposing && (components != null)){
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        private void InitializeComponent(){
            this.ModelGroupBox = new System.Windows.Forms.GroupBox();
            this.ModelComboBox = new System.Windows.Forms.ComboBox();
            this.BurnButton = new System.Windows.Forms.Button();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.PasswordButton = new System.Windows.Forms.Button();
            this.ToolGroupBox = new System.Windows.Forms.GroupBox();
            this.ChipComboBox = new System.Windows.Forms.ComboBox();
            this.PolyLabel = new System.Windows.Forms.Label();
            this.PolyTextBox = new System.Windows.Forms.TextBox();
            this.CRCLabel = new System.Windows.Forms.Label();
            this.CRCPathTextBox = new System.Windows.Forms.TextBox();
            this.CRCBrowseButton = new System.Windows.Forms.Button();
            this.BootloaderLabel = new System.Windows.Forms.Label();
            this.BootloaderPathTextBox = new System.Windows.Forms.TextBox();
            this.BootloaderBrowseButton = new System.Windows.Forms.Button();
            this.MainLabel = new System.Windows.Forms.Label();
            this.MainPathTextBox = new System.Windows.Forms.TextBox();
            this.MainBrowseButton = new System.Windows.Forms.Button();
            this.CombineButton = new System.Windows.Forms.Button();
            this.EcyButton = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.ModelGroupBox.SuspendLayout();
            this.ToolGroupBox.SuspendLayout();
            this.SuspendLayout();
            //
            // ModelGroupBox
            //
            this.ModelGroupBox.Controls.Add(this.ModelComboBox);
            this.ModelGroupBox.Controls.Add(this.BurnButton);
            this.ModelGroupBox.Location = new System.Drawing.Point(12, 12);
            this.ModelGroupBox.Size = new System.Drawing.Size(460, 64);
            this.ModelGroupBox.Text = "Model";
            //
            // ModelComboBox
            //
            this.ModelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ModelComboBox.Items.AddRange(new object[] {
            "Ares Series",
            "MSIII Series",
            "Dry Card",
            "JULIUS 1-3K",
            "GR 1-2K",
            "GRs",
            "CPSS",
            "ATS"});
            this.ModelComboBox.Location = new System.Drawing.Point(12, 26);
            this.ModelComboBox.Size = new System.Drawing.Size(300, 21);
            //
            // BurnButton
            //
            this.BurnButton.Image = global::Burn.Properties.Resources.Memoire;
            this.BurnButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BurnButton.Location = new System.Drawing.Point(330, 16);
            this.BurnButton.Size = new System.Drawing.Size(118, 40);
            this.BurnButton.Text = "Burn";
            this.BurnButton.Click += new System.EventHandler(this.BurnButton_Click);
            //
            // PasswordLabel
            //
            this.PasswordLabel.Location = new System.Drawing.Point(12, 90);
            this.PasswordLabel.Size = new System.Drawing.Size(80, 20);
            this.PasswordLabel.Text = "Password";
            //
            // PasswordTextBox
            //
            this.PasswordTextBox.Location = new System.Drawing.Point(96, 88);
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(228, 20);
            //
            // PasswordButton
            //
            this.PasswordButton.Location = new System.Drawing.Point(342, 86);
            this.PasswordButton.Size = new System.Drawing.Size(118, 24);
            this.PasswordButton.Text = "Unlock";
            this.PasswordButton.Click += new System.EventHandler(this.PasswordButton_Click);
            //
            // ToolGroupBox
            //
            this.ToolGroupBox.Controls.Add(this.ChipComboBox);
            this.ToolGroupBox.Controls.Add(this.PolyLabel);
            this.ToolGroupBox.Controls.Add(this.PolyTextBox);
            this.ToolGroupBox.Controls.Add(this.CRCLabel);
            this.ToolGroupBox.Controls.Add(this.CRCPathTextBox);
            this.ToolGroupBox.Controls.Add(this.CRCBrowseButton);
            this.ToolGroupBox.Controls.Add(this.BootloaderLabel);
            this.ToolGroupBox.Controls.Add(this.BootloaderPathTextBox);
            this.ToolGroupBox.Controls.Add(this.BootloaderBrowseButton);
            this.ToolGroupBox.Controls.Add(this.MainLabel);
            this.ToolGroupBox.Controls.Add(this.MainPathTextBox);
            this.ToolGroupBox.Controls.Add(this.MainBrowseButton);
            this.ToolGroupBox.Controls.Add(this.CombineButton);
            this.ToolGroupBox.Controls.Add(this.EcyButton);
            this.ToolGroupBox.Enabled = false;
            this.ToolGroupBox.Location = new System.Drawing.Point(12, 122);
            this.ToolGroupBox.Size = new System.Drawing.Size(460, 214);
            this.ToolGroupBox.Text = "HEX / ECY";
            //
            // ChipComboBox
            //
            this.ChipComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ChipComboBox.Items.AddRange(new object[] {
            "STM8S105C6T6",
            "PIC33F64GS606",
            "PIC33EP64MC204",
            "PIC32MX575F256H",
            "PIC32MX575F256H_USB",
            "TMS320F28035",
            "TMS320F2808",
            "R5F51115ADFL"});
            this.ChipComboBox.Location = new System.Drawing.Point(12, 22);
            this.ChipComboBox.Size = new System.Drawing.Size(200, 21);
            //
            // PolyLabel
            //
            this.PolyLabel.Location = new System.Drawing.Point(230, 25);
            this.PolyLabel.Size = new System.Drawing.Size(70, 20);
            this.PolyLabel.Text = "CRC Poly";
            //
            // PolyTextBox
            //
            this.PolyTextBox.Location = new System.Drawing.Point(306, 22);
            this.PolyTextBox.Size = new System.Drawing.Size(142, 20);
            //
            // CRCLabel
            //
            this.CRCLabel.Location = new System.Drawing.Point(12, 60);
            this.CRCLabel.Size = new System.Drawing.Size(80, 20);
            this.CRCLabel.Text = "CRC";
            //
            // CRCPathTextBox
            //
            this.CRCPathTextBox.Location = new System.Drawing.Point(96, 58);
            this.CRCPathTextBox.Size = new System.Drawing.Size(316, 20);
            //
            // CRCBrowseButton
            //
            this.CRCBrowseButton.Image = global::Burn.Properties.Resources.open_folder;
            this.CRCBrowseButton.Location = new System.Drawing.Point(420, 55);
            this.CRCBrowseButton.Size = new System.Drawing.Size(28, 26);
            this.CRCBrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            //
            // BootloaderLabel
            //
            this.BootloaderLabel.Location = new System.Drawing.Point(12, 94);
            this.BootloaderLabel.Size = new System.Drawing.Size(80, 20);
            this.BootloaderLabel.Text = "Bootloader";
            //
            // BootloaderPathTextBox
            //
            this.BootloaderPathTextBox.Location = new System.Drawing.Point(96, 92);
            this.BootloaderPathTextBox.Size = new System.Drawing.Size(316, 20);
            //
            // BootloaderBrowseButton
            //
            this.BootloaderBrowseButton.Image = global::Burn.Properties.Resources.open_folder;
            this.BootloaderBrowseButton.Location = new System.Drawing.Point(420, 89);
            this.BootloaderBrowseButton.Size = new System.Drawing.Size(28, 26);
            this.BootloaderBrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            //
            // MainLabel
            //
            this.MainLabel.Location = new System.Drawing.Point(12, 128);
            this.MainLabel.Size = new System.Drawing.Size(80, 20);
            this.MainLabel.Text = "Main";
            //
            // MainPathTextBox
            //
            this.MainPathTextBox.Location = new System.Drawing.Point(96, 126);
            this.MainPathTextBox.Size = new System.Drawing.Size(316, 20);
            //
            // MainBrowseButton
            //
            this.MainBrowseButton.Image = global::Burn.Properties.Resources.open_folder;
            this.MainBrowseButton.Location = new System.Drawing.Point(420, 123);
            this.MainBrowseButton.Size = new System.Drawing.Size(28, 26);
            this.MainBrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            //
            // CombineButton
            //
            this.CombineButton.Location = new System.Drawing.Point(96, 166);
            this.CombineButton.Size = new System.Drawing.Size(150, 30);
            this.CombineButton.Text = "Combine HEX";
            this.CombineButton.Click += new System.EventHandler(this.MakeButton_Click);
            //
            // EcyButton
            //
            this.EcyButton.Location = new System.Drawing.Point(262, 166);
            this.EcyButton.Size = new System.Drawing.Size(150, 30);
            this.EcyButton.Text = "Make ECY";
            this.EcyButton.Click += new System.EventHandler(this.MakeButton_Click);
            //
            // StatusLabel
            //
            this.StatusLabel.Location = new System.Drawing.Point(12, 346);
            this.StatusLabel.Size = new System.Drawing.Size(460, 40);
            //
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(484, 392);
            this.Controls.Add(this.ModelGroupBox);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.PasswordTextBox);
            this.Controls.Add(this.PasswordButton);
            this.Controls.Add(this.ToolGroupBox);
            this.Controls.Add(this.StatusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Text = "Burn";
            this.ModelGroupBox.ResumeLayout(false);
            this.ToolGroupBox.ResumeLayout(false);
            this.ToolGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox ModelGroupBox;
        private System.Windows.Forms.ComboBox ModelComboBox;
        private System.Windows.Forms.Button BurnButton;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.Button PasswordButton;
        private System.Windows.Forms.GroupBox ToolGroupBox;
        private System.Windows.Forms.ComboBox ChipComboBox;
        private System.Windows.Forms.Label PolyLabel;
        private System.Windows.Forms.TextBox PolyTextBox;
        private System.Windows.Forms.Label CRCLabel;
        private System.Windows.Forms.TextBox CRCPathTextBox;
        private System.Windows.Forms.Button CRCBrowseButton;
        private System.Windows.Forms.Label BootloaderLabel;
        private System.Windows.Forms.TextBox BootloaderPathTextBox;
        private System.Windows.Forms.Button BootloaderBrowseButton;
        private System.Windows.Forms.Label MainLabel;
        private System.Windows.Forms.TextBox MainPathTextBox;
        private System.Windows.Forms.Button MainBrowseButton;
        private System.Windows.Forms.Button CombineButton;
        private System.Windows.Forms.Button EcyButton;
        private System.Windows.Forms.Label StatusLabel;
    }
}
