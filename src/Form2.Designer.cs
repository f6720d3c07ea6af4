namespace Burn{
    partial class Form2{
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
            this.components = new System.ComponentModel.Container();
            this.ConnectLabel = new System.Windows.Forms.Label();
            this.ConnectComboBox = new System.Windows.Forms.ComboBox();
            this.PortLabel = new System.Windows.Forms.Label();
            this.PortComboBox = new System.Windows.Forms.ComboBox();
            this.FileLabel = new System.Windows.Forms.Label();
            this.FileTextBox = new System.Windows.Forms.TextBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.StartButton = new System.Windows.Forms.Button();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.BurnTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            //
            // ConnectLabel
            //
            this.ConnectLabel.Location = new System.Drawing.Point(12, 15);
            this.ConnectLabel.Size = new System.Drawing.Size(80, 20);
            this.ConnectLabel.Text = "Connect";
            //
            // ConnectComboBox
            //
            this.ConnectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConnectComboBox.Items.AddRange(new object[] {
            "RS232",
            "USB"});
            this.ConnectComboBox.Location = new System.Drawing.Point(96, 12);
            this.ConnectComboBox.Size = new System.Drawing.Size(120, 21);
            //
            // PortLabel
            //
            this.PortLabel.Location = new System.Drawing.Point(232, 15);
            this.PortLabel.Size = new System.Drawing.Size(70, 20);
            this.PortLabel.Text = "COM Port";
            //
            // PortComboBox
            //
            this.PortComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PortComboBox.Location = new System.Drawing.Point(306, 12);
            this.PortComboBox.Size = new System.Drawing.Size(142, 21);
            //
            // FileLabel
            //
            this.FileLabel.Location = new System.Drawing.Point(12, 52);
            this.FileLabel.Size = new System.Drawing.Size(80, 20);
            this.FileLabel.Text = "ECY File";
            //
            // FileTextBox
            //
            this.FileTextBox.Location = new System.Drawing.Point(96, 50);
            this.FileTextBox.Size = new System.Drawing.Size(316, 20);
            //
            // BrowseButton
            //
            this.BrowseButton.Image = global::Burn.Properties.Resources.open_folder;
            this.BrowseButton.Location = new System.Drawing.Point(420, 47);
            this.BrowseButton.Size = new System.Drawing.Size(28, 26);
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            //
            // StartButton
            //
            this.StartButton.Location = new System.Drawing.Point(96, 88);
            this.StartButton.Size = new System.Drawing.Size(150, 30);
            this.StartButton.Text = "Start";
            this.StartButton.Click += new System.EventHandler(this.StartButton_Click);
            //
            // ProgressBar
            //
            this.ProgressBar.Location = new System.Drawing.Point(12, 132);
            this.ProgressBar.Size = new System.Drawing.Size(436, 23);
            //
            // StatusLabel
            //
            this.StatusLabel.Location = new System.Drawing.Point(12, 164);
            this.StatusLabel.Size = new System.Drawing.Size(436, 60);
            //
            // BurnTimer
            //
            this.BurnTimer.Interval = 200;
            this.BurnTimer.Tick += new System.EventHandler(this.BurnTimer_Tick);
            //
            // Form2
            //
            this.ClientSize = new System.Drawing.Size(460, 232);
            this.Controls.Add(this.ConnectLabel);
            this.Controls.Add(this.ConnectComboBox);
            this.Controls.Add(this.PortLabel);
            this.Controls.Add(this.PortComboBox);
            this.Controls.Add(this.FileLabel);
            this.Controls.Add(this.FileTextBox);
            this.Controls.Add(this.BrowseButton);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.ProgressBar);
            this.Controls.Add(this.StatusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label ConnectLabel;
        private System.Windows.Forms.ComboBox ConnectComboBox;
        private System.Windows.Forms.Label PortLabel;
        private System.Windows.Forms.ComboBox PortComboBox;
        private System.Windows.Forms.Label FileLabel;
        private System.Windows.Forms.TextBox FileTextBox;
        private System.Windows.Forms.Button BrowseButton;
        private System.Windows.Forms.Button StartButton;
        private System.Windows.Forms.ProgressBar ProgressBar;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.Timer BurnTimer;
    }
}
