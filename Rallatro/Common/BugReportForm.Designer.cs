namespace Rallatro.Common
{
    partial class BugReportForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Label lblSending;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ProgressBar progressBarControl;
        private System.Windows.Forms.TextBox contactInfoTextEdit;
        private System.Windows.Forms.Timer timerProgressBar;
        private System.Windows.Forms.TextBox attachmentTextBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.CheckBox screenshotCheckBox;
        private System.Windows.Forms.TextBox userMessageMemoEdit;
        private System.Windows.Forms.LinkLabel labelTechInformation;
        private System.Windows.Forms.LinkLabel labelStatement;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Label labelHeader2;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.Label labelLine;
        private System.Windows.Forms.LinkLabel mailLinkLabel;
        private System.Windows.Forms.Button btnDontSend;
        private System.Windows.Forms.ToolTip toolTip;
        private System.ComponentModel.BackgroundWorker backgroundWorker;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                backgroundWorker.DoWork -= new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
                if (bugReport != null)
                {
                    bugReport.Dispose();
                    bugReport.SendReportFinished -= new BugReport.SendReportFinishedHandler(this.bugReport_SendReportFinished);
                    bugReport = null;
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label lblInstruction;
            System.Windows.Forms.Label contactInfoLabel;
            System.Windows.Forms.Label textLabel;
            System.Windows.Forms.Label attachmentLabel;
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BugReportForm));
            this.btnSend = new System.Windows.Forms.Button();
            this.lblSending = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.progressBarControl = new System.Windows.Forms.ProgressBar();
            this.contactInfoTextEdit = new System.Windows.Forms.TextBox();
            this.timerProgressBar = new System.Windows.Forms.Timer(this.components);
            this.attachmentTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.screenshotCheckBox = new System.Windows.Forms.CheckBox();
            this.userMessageMemoEdit = new System.Windows.Forms.TextBox();
            this.labelTechInformation = new System.Windows.Forms.LinkLabel();
            this.labelStatement = new System.Windows.Forms.LinkLabel();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.labelHeader2 = new System.Windows.Forms.Label();
            this.labelHeader = new System.Windows.Forms.Label();
            this.labelLine = new System.Windows.Forms.Label();
            this.mailLinkLabel = new System.Windows.Forms.LinkLabel();
            this.btnDontSend = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            lblInstruction = new System.Windows.Forms.Label();
            contactInfoLabel = new System.Windows.Forms.Label();
            textLabel = new System.Windows.Forms.Label();
            attachmentLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblInstruction
            // 
            lblInstruction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            lblInstruction.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            lblInstruction.Location = new System.Drawing.Point(12, 74);
            lblInstruction.Name = "lblInstruction";
            lblInstruction.Size = new System.Drawing.Size(462, 31);
            lblInstruction.TabIndex = 1;
            lblInstruction.Text = "Укажите действия, которые привели к ошибке и нажмите кнопку \"Отправить\",\r\nчтобы" +
                " передать сведения разработчикам OBTEMEX УЧЕТ.";
            lblInstruction.UseCompatibleTextRendering = true;
            // 
            // contactInfoLabel
            // 
            contactInfoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            contactInfoLabel.AutoSize = true;
            contactInfoLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            contactInfoLabel.Location = new System.Drawing.Point(12, 227);
            contactInfoLabel.Name = "contactInfoLabel";
            contactInfoLabel.Size = new System.Drawing.Size(105, 18);
            contactInfoLabel.TabIndex = 9;
            contactInfoLabel.Text = "Контактный e-mail:";
            contactInfoLabel.UseCompatibleTextRendering = true;
            // 
            // textLabel
            // 
            textLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            textLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            textLabel.Location = new System.Drawing.Point(12, 191);
            textLabel.Name = "textLabel";
            textLabel.Size = new System.Drawing.Size(462, 30);
            textLabel.TabIndex = 10;
            textLabel.Text = "Возможно, службе поддержки понадобятся дополнительные сведения.\r\nУкажите свой ко" +
                "нтактный e-mail для связи.";
            textLabel.UseCompatibleTextRendering = true;
            // 
            // attachmentLabel
            // 
            attachmentLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            attachmentLabel.AutoSize = true;
            attachmentLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            attachmentLabel.Location = new System.Drawing.Point(12, 253);
            attachmentLabel.Name = "attachmentLabel";
            attachmentLabel.Size = new System.Drawing.Size(97, 18);
            attachmentLabel.TabIndex = 12;
            attachmentLabel.Text = "Приложить файл:";
            attachmentLabel.UseCompatibleTextRendering = true;
            // 
            // btnSend
            // 
            this.btnSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSend.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnSend.Location = new System.Drawing.Point(200, 374);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(83, 24);
            this.btnSend.TabIndex = 8;
            this.btnSend.Text = "Отправить";
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // lblSending
            // 
            this.lblSending.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblSending.AutoSize = true;
            this.lblSending.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblSending.Location = new System.Drawing.Point(12, 379);
            this.lblSending.Name = "lblSending";
            this.lblSending.Size = new System.Drawing.Size(102, 18);
            this.lblSending.TabIndex = 4;
            this.lblSending.Text = "Отправка отчета...";
            this.lblSending.UseCompatibleTextRendering = true;
            this.lblSending.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 9);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(289, 374);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(83, 24);
            this.btnSave.TabIndex = 9;
            this.btnSave.Text = "Сохранить";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.AddExtension = false;
            this.saveFileDialog.DefaultExt = "txt";
            this.saveFileDialog.Filter = "Текстовые файлы (*.txt)|*.txt";
            this.saveFileDialog.RestoreDirectory = true;
            // 
            // progressBarControl
            // 
            this.progressBarControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarControl.Location = new System.Drawing.Point(124, 378);
            this.progressBarControl.Name = "progressBarControl";
            this.progressBarControl.Size = new System.Drawing.Size(63, 16);
            this.progressBarControl.TabIndex = 7;
            this.progressBarControl.Visible = false;
            // 
            // contactInfoTextEdit
            // 
            this.contactInfoTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.contactInfoTextEdit.Location = new System.Drawing.Point(155, 224);
            this.contactInfoTextEdit.Name = "contactInfoTextEdit";
            this.contactInfoTextEdit.Size = new System.Drawing.Size(319, 20);
            this.contactInfoTextEdit.TabIndex = 1;
            // 
            // timerProgressBar
            // 
            this.timerProgressBar.Interval = 200;
            this.timerProgressBar.Tick += new System.EventHandler(this.timerProgressBar_Tick);
            // 
            // attachmentTextBox
            // 
            this.attachmentTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.attachmentTextBox.Location = new System.Drawing.Point(155, 250);
            this.attachmentTextBox.Name = "attachmentTextBox";
            this.attachmentTextBox.Size = new System.Drawing.Size(238, 20);
            this.attachmentTextBox.TabIndex = 2;
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.browseButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.browseButton.Location = new System.Drawing.Point(399, 249);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 3;
            this.browseButton.Text = "Обзор";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.AddExtension = false;
            this.openFileDialog.FileName = "*.*";
            this.openFileDialog.Filter = "Все файлы (*.*)|*.*";
            // 
            // screenshotCheckBox
            // 
            this.screenshotCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.screenshotCheckBox.AutoSize = true;
            this.screenshotCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.screenshotCheckBox.Checked = true;
            this.screenshotCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.screenshotCheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.screenshotCheckBox.Location = new System.Drawing.Point(14, 277);
            this.screenshotCheckBox.Name = "screenshotCheckBox";
            this.screenshotCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.screenshotCheckBox.Size = new System.Drawing.Size(157, 19);
            this.screenshotCheckBox.TabIndex = 4;
            this.screenshotCheckBox.Text = "Приложить копию экрана";
            this.screenshotCheckBox.UseCompatibleTextRendering = true;
            this.screenshotCheckBox.UseVisualStyleBackColor = true;
            // 
            // userMessageMemoEdit
            // 
            this.userMessageMemoEdit.AcceptsReturn = true;
            this.userMessageMemoEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userMessageMemoEdit.Location = new System.Drawing.Point(12, 108);
            this.userMessageMemoEdit.Multiline = true;
            this.userMessageMemoEdit.Name = "userMessageMemoEdit";
            this.userMessageMemoEdit.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.userMessageMemoEdit.Size = new System.Drawing.Size(462, 80);
            this.userMessageMemoEdit.TabIndex = 0;
            this.userMessageMemoEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.userMessageMemoEdit_KeyDown);
            // 
            // labelTechInformation
            // 
            this.labelTechInformation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTechInformation.AutoSize = true;
            this.labelTechInformation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelTechInformation.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelTechInformation.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelTechInformation.LinkColor = System.Drawing.SystemColors.Highlight;
            this.labelTechInformation.Location = new System.Drawing.Point(351, 279);
            this.labelTechInformation.Name = "labelTechInformation";
            this.labelTechInformation.Size = new System.Drawing.Size(123, 13);
            this.labelTechInformation.TabIndex = 5;
            this.labelTechInformation.TabStop = true;
            this.labelTechInformation.Text = "Технические сведения";
            this.labelTechInformation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.labelTechInformation_Click);
            // 
            // labelStatement
            // 
            this.labelStatement.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatement.AutoSize = true;
            this.labelStatement.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelStatement.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelStatement.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelStatement.LinkColor = System.Drawing.SystemColors.Highlight;
            this.labelStatement.Location = new System.Drawing.Point(299, 301);
            this.labelStatement.Name = "labelStatement";
            this.labelStatement.Size = new System.Drawing.Size(175, 13);
            this.labelStatement.TabIndex = 6;
            this.labelStatement.TabStop = true;
            this.labelStatement.Text = "Политика концфиденциальности";
            this.labelStatement.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.labelStatement_Click);
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.Color.White;
            this.panelHeader.Controls.Add(this.labelHeader2);
            this.panelHeader.Controls.Add(this.labelHeader);
            this.panelHeader.Controls.Add(this.pictureBox1);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(486, 65);
            this.panelHeader.TabIndex = 14;
            // 
            // labelHeader2
            // 
            this.labelHeader2.Location = new System.Drawing.Point(62, 32);
            this.labelHeader2.Name = "labelHeader2";
            this.labelHeader2.Size = new System.Drawing.Size(412, 30);
            this.labelHeader2.TabIndex = 7;
            this.labelHeader2.Text = "Передайте сведения об ошибке разработчикам OBTEMEX УЧЕТ, чтобы ускорить решение пробл" +
                "емы.";
            this.labelHeader2.UseCompatibleTextRendering = true;
            // 
            // labelHeader
            // 
            this.labelHeader.AutoSize = true;
            this.labelHeader.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelHeader.Location = new System.Drawing.Point(62, 9);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(268, 21);
            this.labelHeader.TabIndex = 6;
            this.labelHeader.Text = "Произошла непредвиденная ошибка.";
            this.labelHeader.UseCompatibleTextRendering = true;
            // 
            // labelLine
            // 
            this.labelLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelLine.Location = new System.Drawing.Point(15, 362);
            this.labelLine.Name = "labelLine";
            this.labelLine.Size = new System.Drawing.Size(459, 2);
            this.labelLine.TabIndex = 15;
            // 
            // mailLinkLabel
            // 
            this.mailLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mailLinkLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.mailLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(133, 15);
            this.mailLinkLabel.LinkColor = System.Drawing.SystemColors.Highlight;
            this.mailLinkLabel.Location = new System.Drawing.Point(15, 323);
            this.mailLinkLabel.Name = "mailLinkLabel";
            this.mailLinkLabel.Size = new System.Drawing.Size(459, 32);
            this.mailLinkLabel.TabIndex = 7;
            this.mailLinkLabel.TabStop = true;
            this.mailLinkLabel.Text = "Если по какой-либо причине в данный момент отправить отчет не удается, его можно " +
                "сохранить в файл и передать по электронной почте на mail@co.example.";
            this.mailLinkLabel.UseCompatibleTextRendering = true;
            this.mailLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mailLinkLabel_LinkClicked);
            // 
            // btnDontSend
            // 
            this.btnDontSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDontSend.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnDontSend.Location = new System.Drawing.Point(378, 374);
            this.btnDontSend.Name = "btnDontSend";
            this.btnDontSend.Size = new System.Drawing.Size(96, 24);
            this.btnDontSend.TabIndex = 10;
            this.btnDontSend.Text = "Не отправлять";
            this.btnDontSend.Click += new System.EventHandler(this.btnDontSend_Click);
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // BugReportForm
            // 
            this.AcceptButton = this.btnSend;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(486, 410);
            this.ControlBox = false;
            this.Controls.Add(lblInstruction);
            this.Controls.Add(this.mailLinkLabel);
            this.Controls.Add(this.labelLine);
            this.Controls.Add(this.labelTechInformation);
            this.Controls.Add(this.panelHeader);
            this.Controls.Add(this.labelStatement);
            this.Controls.Add(this.screenshotCheckBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(attachmentLabel);
            this.Controls.Add(this.attachmentTextBox);
            this.Controls.Add(textLabel);
            this.Controls.Add(contactInfoLabel);
            this.Controls.Add(this.contactInfoTextEdit);
            this.Controls.Add(this.progressBarControl);
            this.Controls.Add(this.userMessageMemoEdit);
            this.Controls.Add(this.lblSending);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnDontSend);
            this.Controls.Add(this.btnSend);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(502, 426);
            this.Name = "BugReportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "OBTEMEX УЧЕТ - отправка отчета об ошибке";
            this.Load += new System.EventHandler(this.BugReportForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelHeader.ResumeLayout(false);
            this.panelHeader.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
