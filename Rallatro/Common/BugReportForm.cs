/*
 * Shows a modal dialog that collects a description, a contact e-mail, an optional attached file
 * and a screenshot for an error report, then sends the report, saves it to disk or hands it to a
 * mail client. The static Show overloads create a form and call ShowForm, which takes the
 * screenshot, builds the BugReportUI kept in bugReport and blocks in ShowDialog. While one dialog
 * is open, a static field makes ShowForm return at once. Sending has two stages: an attached file
 * is first gzipped on backgroundWorker, whose completion calls Send; without a file, Send runs at
 * once. The SendReportFinished handler moves the outcome back to the UI thread, and the cancelled
 * flag and btnSend.Tag carry the cancel state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Rallatro.Utils;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO.Compression;

namespace Rallatro.Common
{
    /// <summary>
    /// Форма отправки отчета об ошибке.
    /// </summary>
    public partial class BugReportForm : Form
    {
        // адрес, на который отправляются сообщения.
        private const string REPORT_ADDRESS = "http://reports.example/bugreport.aspx";
        /// <summary>
        /// Used twice: as the tooltip text of labelStatement and as the target that
        /// labelStatement_Click opens through the shell.
        /// </summary>
        private const string PRIVACY_POLICY_LINK = "http://www.vendor.example/soft/policy.aspx";

        /// <summary>
        /// Максимальный размер прикладываемого файла (в байтах).
        /// </summary>
        public const long MaxAttachmentSize = 50 * 1024 * 1024;

        /// <summary>
        /// Thrown by backgroundWorker_DoWork when the file is over MaxAttachmentSize at compression
        /// time, even though it passed CheckAttachmentFile earlier. ProcessRunWorkerCompleted
        /// recognises it in e.Error, resets the controls and shows a warning instead of going
        /// through OnSendReportFinished.
        /// </summary>
        private class TooBigFileException : Exception { };
        /// <summary>
        /// DoWork throws this in place of any failure once cancelled is set, so the completion step
        /// only resets the controls and shows no error.
        /// </summary>
        private class UserCancelException : Exception { };

        // Признак отмены отправки.
        private bool cancelled = false;

        // Источник окна для диалога по умолчанию.
        public static IWin32Window DefaultOwner { get; set; }

        // Каталог, с которого открывается диалоговое окно для выбора файла.
        public static string InitialBrowseDirectory { get; set; }

        // Признак того, что диалоговое окно отображается.
        private static BugReportForm DisplayedForm;

        // Объект для отправки информации об ошибке.
        private BugReportUI bugReport;

        /// <summary>
        /// Runs before the type is first used, so InitialBrowseDirectory starts as the logs
        /// directory unless a caller assigns it later.
        /// </summary>
        static BugReportForm()
        {
            InitialBrowseDirectory = GetLogsDirectory();
        }

        /// <summary>
        /// bugReport is still null after construction and is only set in ShowForm. Load and every
        /// handler that reads bugReport therefore rely on the form being shown through ShowForm.
        /// </summary>
        public BugReportForm()
        {
            InitializeComponent();
            toolTip.SetToolTip(labelStatement, PRIVACY_POLICY_LINK);
        }

        /// <summary>
        /// Runs on the UI thread: through Invoke from bugReport_SendReportFinished, or directly
        /// from the catch in btnSend_Click and from ProcessRunWorkerCompleted. A null exception
        /// means success. Any other exception leaves the dialog open with the inputs re-enabled, so
        /// the user can retry, save or mail the report.
        /// </summary>
        private void OnSendReportFinished(Exception exception)
        {
            // Stops the progress animation before any message box appears.
            timerProgressBar.Stop();

            this.lblSending.Visible = false;
            this.progressBarControl.Visible = false;

            btnSend.Enabled = true;
            btnSave.Enabled = true;
            btnDontSend.Enabled = true;

            if (exception == null)
            {
                MessageBox.Show(this, "Отчет был успешно отправлен.",
                    "Отправка отчета", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Setting DialogResult on a modal form closes it, so ShowDialog in ShowForm
                // returns.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                if (exception is System.Net.WebException)
                {
                    // A WebException that arrives after the user pressed Cancel is not shown, so
                    // cancelling produces no warning.
                    if (!cancelled)
                    {
                        // The Status enum is printed as its integer value; for example,
                        // WebExceptionStatus.Timeout appears as 14.
                        MessageBox.Show(this, string.Format(
                            "Не удалось отправить отчет.\n{0} (ошибка {1}).\n\nПроверьте наличие подключения и настройки интернет.",
                            exception.Message, (int)((exception as System.Net.WebException).Status)),
                            "Отправка отчета", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    MessageBox.Show(this, string.Format("Не удалось отправить отчет.\n{0}\n\nПожалуйста, проинформируйте разработчиков о появлении данного сообщения.",
                        exception.Message), "Отправка отчета", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // Clearing the Tag makes the next click on btnSend start a new send instead of
                // cancelling.
                btnSend.Tag = null;
                btnSend.Text = "Отправить";
                userMessageMemoEdit.Enabled = true;
                contactInfoTextEdit.Enabled = true;
            }
        }

        /// <summary>
        /// Writes the report text and the screenshot as two files that share the chosen path
        /// without its extension. For example, choosing "D:\r\app_1.txt" or just "D:\r\app_1" gives
        /// the prefix "D:\r\app_1", and so the files app_1.txt and app_1.png. The method returns
        /// false after showing an error for the first write that fails. The text is written first,
        /// so it stays on disk even when the image write fails.
        /// </summary>
        private bool SaveReport(string userDescription, string fileName)
        {
            // Добавляем сообщение пользователя.
            bugReport.UserDescription = userDescription;
            // The dialog can be opened without an error message (ShowForm(owner) passes null). A
            // placeholder is filled in so the saved text still has a message. Send and the mail
            // link use the same text.
            if (bugReport.Message == null)
            {
                // Ошибка не выброшена, сообщения нет.
                bugReport.Message = "<Сообщение от пользователя>";
            }

            // Called only after UserDescription and Message are set, so both appear in the output.
            string message = bugReport.GetTextForSave();

            // Вычисляем формируемые имена файлов.
            string fileNamePrefix = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));

            // The StreamWriter overwrites any existing file (append is false) and encodes the text
            // with code page 1251.
            try
            {
                // Сохраняем в файл сообщение.
                using (StreamWriter writer = new StreamWriter(fileNamePrefix + ".txt", false, Encoding.GetEncoding(1251)))
                {
                    writer.Write(message);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, string.Format("Ошибка при сохранении файла '{0}.txt'. {1}", fileName, exc.Message),
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The screenshot is written whenever bugReport holds one; screenshotCheckBox is not
            // read here.
            try
            {
                // Сохраняем в файл изображение.
                if (bugReport.Screenshot != null)
                {
                    // File.Create truncates an existing file of the same name.
                    using (FileStream fileStream = File.Create(fileNamePrefix + ".png"))
                    {
                        fileStream.Write(bugReport.Screenshot, 0, bugReport.Screenshot.Length);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, string.Format("Ошибка при сохранении файла '{0}.png'. {1}", fileName, exc.Message),
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// btnSend has two modes, chosen by its Tag. In "Cancel" mode it sets cancelled before
        /// calling CancelSending, so any failure that arrives later is treated as a user cancel. If
        /// the cancel comes during compression, the worker is not stopped. It finishes, and
        /// ProcessRunWorkerCompleted sees cancelled and resets the controls instead of calling
        /// Send.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs e)
        {
            try
            {
                if ((btnSend.Tag as string) == "Cancel")
                {
                    // Прерывание отправки данных.
                    cancelled = true;
                    bugReport.CancelSending();
                    timerProgressBar.Stop();
                }
                else
                {
                    // Validation comes before any control changes, so a rejected file leaves the
                    // form untouched.
                    if (!CheckAttachmentFile())
                        return;

                    // Clears the flag left by an earlier cancelled attempt in the same dialog.
                    cancelled = false;

                    btnSend.Tag = "Cancel";
                    btnSend.Text = "Отмена";
                    btnSave.Enabled = false;
                    btnDontSend.Enabled = false;
                    userMessageMemoEdit.Enabled = false;
                    contactInfoTextEdit.Enabled = false;
                    lblSending.Visible = true;
                    progressBarControl.Visible = true;

                    timerProgressBar.Start();

                    // A path made only of whitespace counts as no attachment. The untrimmed text
                    // goes to the worker, which is the same text CheckAttachmentFile has just
                    // checked.
                    if (attachmentTextBox.Text.Trim().Length > 0)
                    {
                        lblSending.Text = "Сжатие файла...";
                        backgroundWorker.RunWorkerAsync(attachmentTextBox.Text);
                    }
                    else
                    {
                        // нет прикрепления, сразу отправляем письмо.
                        bugReport.SetAttachment(null, null);
                        // bugReport lives for the whole dialog. Clearing the attachment stops a
                        // file compressed in an earlier attempt from being sent again.
                        Send();
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures thrown synchronously here reuse the finish path, which shows the error
                // and restores the controls.
                OnSendReportFinished(exc);
            }
        }

        /// <summary>
        /// Returns true when the box is empty or whitespace, or when the file exists and is no
        /// larger than MaxAttachmentSize. Otherwise it shows a warning and returns false. The mail
        /// link also uses it to decide whether to attach the file.
        /// </summary>
        private bool CheckAttachmentFile()
        {    
            // Проверяем файл.
            if (attachmentTextBox.Text.Trim().Length > 0)
            {
                if (!File.Exists(attachmentTextBox.Text))
                {
                    MessageBox.Show(this, string.Format("Файл '{0}' не найден.", attachmentTextBox.Text), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                try
                {
                    FileInfo fileInfo = new FileInfo(attachmentTextBox.Text);

                    // The comparison is strict: the limit is 50*1024*1024 = 52,428,800 bytes, a
                    // file of exactly that size passes, and the warning shows 52,428,800/1024/1024
                    // = 50.
                    if (fileInfo.Length > MaxAttachmentSize)
                    {
                        MessageBox.Show(this, string.Format("Файл слишком большой. Нельзя прикладывать файлы размером более {0} Мб.", 
                            MaxAttachmentSize / 1024 / 1024), 
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(this, string.Format("Не удалось открыть файл '{0}'. {1}", attachmentTextBox.Text, exc.Message), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on a worker thread. It checks the size again, then gzips the whole file into memory
        /// and stores the bytes on bugReport under the original name plus ".gz"; for example,
        /// "app.log" becomes "app.log.gz". FileShare.ReadWrite lets it read a file that another
        /// process still has open for writing.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string fileName = e.Argument as string;
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    long fileSize = new FileInfo(fileName).Length;

                    if (fileSize > MaxAttachmentSize)
                    {
                        throw new TooBigFileException();
                    }

                    using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (MemoryStream compressedFileStream = new MemoryStream())
                        {
                            // leaveOpen is true, so disposing the GZipStream writes the gzip
                            // trailer but keeps the MemoryStream usable. ToArray after this block
                            // therefore returns complete gzip data.
                            using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress, true))
                            {
                                fileStream.CopyTo(compressionStream);
                            }

                            bugReport.SetAttachment(compressedFileStream.ToArray(), Path.GetFileName(fileName) + ".gz");
                        }
                    }
                }
                catch
                {
                    // Any failure clears the attachment, so a partial or earlier attachment is not
                    // sent.
                    bugReport.SetAttachment(null, null);

                    // cancelled is set on the UI thread by btnSend_Click and is read here on the
                    // worker thread.
                    if (cancelled)
                    {
                        throw new UserCancelException();
                    }

                    // Rethrowing the original exception lets BackgroundWorker deliver it as
                    // e.Error.
                    throw;
                }
            }

            backgroundWorker.ReportProgress(100);            
        }

        /// <summary>
        /// The completion event is checked for thread affinity; when it arrives off the UI thread,
        /// BeginInvoke queues the processing on the UI thread without waiting.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<System.ComponentModel.RunWorkerCompletedEventArgs>(ProcessRunWorkerCompleted), e);
            }
            else
                ProcessRunWorkerCompleted(e);
        }


        /// <summary>
        /// Errors are checked first: a size error resets the controls and warns, a cancel only
        /// resets, and anything else goes to OnSendReportFinished. Without an error, Send runs only
        /// if neither the worker nor the user cancelled.
        /// </summary>
        private void ProcessRunWorkerCompleted(System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (e.Error is TooBigFileException)
                {
                    ResetControls();
                    MessageBox.Show(this, "Размер приложенного файла после сжатия превысил 10 Мб. Невозможно отправить файл размером более 10 Мб.",
                        this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (e.Error is UserCancelException)
                {
                    ResetControls();
                }
                else
                {
                    OnSendReportFinished(e.Error);
                }
            }
            else if (!e.Cancelled && !cancelled)
            {
                // The second stage of sending starts only after compression has finished without
                // error.
                Send();
            }
            else
            {
                ResetControls();
            }
        }

        /// <summary>
        /// Copies the current inputs onto bugReport and starts the send. The inputs are disabled
        /// while a send is running, so they match what the user saw at the click.
        /// </summary>
        private void Send()
        {
            lblSending.Text = "Отправка отчета...";

            if (bugReport.Message == null)
            {
                // Ошибка не выброшена, сообщения нет.
                bugReport.Message = "<Сообщение от пользователя>";
            }

            // Here the description and the e-mail are trimmed and set separately. Save and the
            // mail link instead append the contact text to an untrimmed description.
            bugReport.UserDescription = userMessageMemoEdit.Text.Trim();
            bugReport.UserEmail = contactInfoTextEdit.Text.Trim();

            // Clearing Screenshot lasts for this bugReport: a later retry, save or mail link has
            // no screenshot even if the box is checked again.
            if (!screenshotCheckBox.Checked)
                bugReport.Screenshot = null;

            // Послать отчет об ошибке.
            bugReport.SendReport(false);
        }

        /// <summary>
        /// Puts the controls back into idle mode. Unlike OnSendReportFinished, it shows no message
        /// and leaves DialogResult alone.
        /// </summary>
        private void ResetControls()
        {
            btnSend.Tag = null;
            btnSend.Text = "Отправить";
            btnSave.Enabled = true;
            btnDontSend.Enabled = true;
            userMessageMemoEdit.Enabled = true;
            contactInfoTextEdit.Enabled = true;
            lblSending.Visible = false;
            progressBarControl.Visible = false;

            timerProgressBar.Stop();
        }

        /// <summary>
        /// Suggests a file name in the form "&lt;exe name&gt;_dd.MM.yyyy_HH.mm.ss.fff".
        /// AddExtension is off because SaveReport adds the .txt and .png extensions itself.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                saveFileDialog.FileName = string.Format("{0}_{1:dd.MM.yyyy_HH.mm.ss.fff}",
                    Path.GetFileNameWithoutExtension(Application.ExecutablePath), DateTime.Now);

                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    string userMessage = userMessageMemoEdit.Text;

                    // The contact e-mail is written into the description, so the saved text
                    // carries it.
                    if (contactInfoTextEdit.Text.Trim().Length != 0)
                        userMessage += string.Format("\r\n\r\nКонтактная информация: {0}", contactInfoTextEdit.Text);

                    // The dialog closes only when both files were written; after a failure it
                    // stays open.
                    if (SaveReport(userMessage, saveFileDialog.FileName))
                    {
                        this.DialogResult = DialogResult.OK;
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, string.Format("Не удалось сохранить отчет об ошибке.\r\n{0}\r\nПожалуйста, проинформируйте разработчиков о появлении данного сообщения.",
                    exc.Message), "Сохранение отчета", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds a mail with MapiMailMessage from the same text that Save produces. The recipient
        /// is cut out of the label's own text by LinkArea, so the text and LinkArea set in the
        /// designer must be changed together.
        /// </summary>
        private void mailLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string emailAddress = null;

            try
            {
                const string errorMessage = "<Сообщение от пользователя>";
                string message = bugReport.Message != null ? bugReport.Message : errorMessage;

                // Сообщение пользователю.
                string userMessage = this.userMessageMemoEdit.Text;

                if (contactInfoTextEdit.Text.Trim().Length != 0)
                    userMessage += string.Format("\r\n\r\nКонтактная информация: {0}", contactInfoTextEdit.Text);

                bool screenshotFileCreated = false;
                // The temporary screenshot name uses the executable name and a timestamp, so
                // repeated clicks usually produce different files.
                string pictureFile = string.Format("{0}\\{1}_{2:dd.MM.yyyy_HH.mm.ss.ff}.png",
                    Path.GetTempPath(), Path.GetFileNameWithoutExtension(Application.ExecutablePath), DateTime.Now);

                if (bugReport.Screenshot != null && this.screenshotCheckBox.Checked)
                {
                    try
                    {
                        // Сохранение скриншота во временный файл.
                        File.WriteAllBytes(pictureFile, bugReport.Screenshot);
                        screenshotFileCreated = true;
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(this, string.Format("Ошибка при сохранении файла '{0}.png'. {1}", pictureFile, exc.Message),
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                emailAddress = mailLinkLabel.Text.Substring(mailLinkLabel.LinkArea.Start, mailLinkLabel.LinkArea.Length);

                // The subject is "<application title>: <message>", and it uses the placeholder
                // when the dialog was opened without an error message.
                string subject = string.Format("{0}: {1}", BugReport.GetApplicationTitle(), message);
                // Добавляем сообщение пользователя, как при сохранении.
                bugReport.Message = message;
                bugReport.UserDescription = userMessage;
                string body = bugReport.GetTextForSave();

                MapiMailMessage msg = new MapiMailMessage(subject, body);

                // Добавляем получателя
                msg.Recipients.Add(emailAddress);

                // Добавляем файлы, если они есть.
                if (screenshotFileCreated)
                    msg.Files.Add(pictureFile);

                // An invalid file only triggers CheckAttachmentFile's warning and is left out; the
                // mail still opens. The original uncompressed file is attached, not the gzip data.
                if (attachmentTextBox.Text.Trim().Length > 0 && CheckAttachmentFile())
                    msg.Files.Add(attachmentTextBox.Text);

                msg.ShowDialog();
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, "Ошибка при отправке сообщения. " + exc.Message,
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// With neither a parent nor an owner, the form is centred on the primary screen and kept
        /// on top. For example, on a 1920×1080 screen with a 502×426 form, it is placed at
        /// (960−251, 540−213) = (709, 327).
        /// </summary>
        private void BugReportForm_Load(object sender, EventArgs e)
        {
            try
            {
                if (this.Parent == null && this.Owner == null)
                {
                    this.Location = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width / 2 - this.Size.Width / 2,
                        Screen.PrimaryScreen.Bounds.Height / 2 - this.Size.Height / 2);
                    this.TopMost = true;
                }
         
                // A null Message means the dialog was opened for plain contact rather than for an
                // error. The header changes, and the decline button is labelled as a cancel.
                if (bugReport.Message == null)
                {
                    labelHeader.Text = "Связь с разработчиками";
                    btnDontSend.Text = "Отмена";
                }

                // The e-mail is pre-filled from the value that OnClosed stores, so it carries over
                // to later dialogs.
                if (!string.IsNullOrEmpty(BugReport.ContactInfo))
                {
                    this.contactInfoTextEdit.Text = BugReport.ContactInfo;
                }           
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, "Ошибка при открытии формы отправки сообщения об ошибке. " + exc.Message,
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Stores the trimmed contact text on every close, including cancel. An empty value is
        /// stored as well, and Load then leaves the field empty.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Запоминаем контактную информацию для дальнейшего использования.
            BugReport.ContactInfo = this.contactInfoTextEdit.Text.Trim();
        }

        /// <summary>
        /// Escape closes with Cancel, because the form sets no CancelButton and has no control box.
        /// Ctrl+Enter sends, because AcceptsReturn makes a plain Enter insert a new line in the
        /// memo.
        /// </summary>
        private void userMessageMemoEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.DialogResult = DialogResult.Cancel;
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Return && e.Control)
            {
                // btnSend stays enabled while sending and acts as Cancel then, so Ctrl+Enter
                // during a send cancels it.
                if (btnSend.Enabled)
                    btnSend.PerformClick();

                e.Handled = true;
            }
        }

        /// <summary>
        /// The designer leaves the ProgressBar at its defaults (0 to 100, step 10), and the timer
        /// ticks every 200 ms. The bar fills in 10 ticks and returns to 0 on the 11th, so one cycle
        /// takes 2.2 s.
        /// </summary>
        private void timerProgressBar_Tick(object sender, EventArgs e)
        {
            if (progressBarControl.Value == progressBarControl.Maximum)
                progressBarControl.Value = 0;
            else
                progressBarControl.PerformStep();
        }

        /// <summary>
        /// InitialBrowseDirectory is applied on every open when it is not empty, so the dialog
        /// always starts there.
        /// </summary>
        private void browseButton_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(InitialBrowseDirectory))
                openFileDialog.InitialDirectory = InitialBrowseDirectory;

            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                attachmentTextBox.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Builds the technical text in the modal viewer: details and loaded assemblies always,
        /// open forms and processes only when bugReport has them, then registration info. The using
        /// block disposes the viewer after it closes.
        /// </summary>
        private void labelTechInformation_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (BugReportInfoForm infoForm = new BugReportInfoForm())
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(bugReport.GetDetailsInfo());
                
                sb.AppendLine("---------------------- Загруженные сборки ----------------------");
                sb.AppendLine(bugReport.AssembliesInfo);
                sb.AppendLine();

                if (bugReport.OpenedFormsInfo != null)
                {
                    sb.AppendLine("------------------------- Открытые формы -----------------------");
                    sb.AppendLine(bugReport.OpenedFormsInfo);
                    sb.AppendLine();
                }

                if (bugReport.ProcessesInfo != null)
                {
                    sb.AppendLine("------------------------ Список процессов ----------------------");
                    sb.AppendLine(bugReport.ProcessesInfo);
                    sb.AppendLine();
                }

                sb.AppendLine("-------------------- Информация о OBTEMEX УЧЕТ --------------------");
                sb.AppendLine(BugReport.RegistrationInfo);

                infoForm.Text = "Техническая информация об ошибке";
                infoForm.Information = sb.ToString();
                infoForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Opens the policy address through the shell and reports any failure in a message box.
        /// </summary>
        private void labelStatement_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(PRIVACY_POLICY_LINK);
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, "Не удалось открыть ссылку. " + exc.Message,
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Отображает диалоговое окно.
        /// </summary>
        /// <param name="message">Сообщение для пользователя.</param>
        /// <param name="exception">Выброшенное исключение.</param>
        public static void Show(string message, Exception exception)
        {
            // Each overload funnels into Show(owner, message, details); the Exception overloads
            // pass exception.Dump() as the details. A null owner makes ShowForm fall back to
            // DefaultOwner.
            Show(null, message, exception);
        }

        /// <summary>
        /// Отображает диалоговое окно.
        /// </summary>
        /// <param name="owner">Источник окна.</param>
        /// <param name="message">Сообщение для пользователя.</param>
        /// <param name="exception">Выброшенное исключение.</param>
        public static void Show(IWin32Window owner, string message, Exception exception)
        {
            Show(owner, message, exception.Dump());
        }

        /// <summary>
        /// Отображает диалоговое окно.
        /// </summary>
        /// <param name="message">Сообщение для пользователя.</param>
        /// <param name="details">Детали.</param>
        public static void Show(string message, string details)
        {
            Show(null, message, details);
        }

        /// <summary>
        /// Отображает диалоговое окно.
        /// </summary>
        /// <param name="owner">Источник окна.</param>
        /// <param name="message">Сообщение для пользователя.</param>
        /// <param name="details">Детали.</param>
        public static void Show(IWin32Window owner, string message, string details)
        {
            // The using block disposes the form once the dialog returns. Dispose then also
            // disposes bugReport and unsubscribes its event.
            using (BugReportForm form = new BugReportForm())
            {
                form.ShowForm(owner, message, details);
            }
        }

        /// <summary>
        /// Отображает диалоговое окно.
        /// </summary>
        /// <param name="owner">Источник окна.</param>
        public void ShowForm(IWin32Window owner)
        {
            // A null message and null details give the plain-contact mode that Load checks for.
            ShowForm(owner, null, null);
        }

        /// <summary>
        /// Отображает диалоговое окно с заданными параметрами.
        /// </summary>
        /// <param name="owner">Источник окна.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="details">Детали.</param>
        public void ShowForm(IWin32Window owner, string message, string details)
        {
            // If any BugReportForm is already open, this returns without showing anything, and
            // bugReport stays null for this instance.
            if (BugReportForm.DisplayedForm != null)
            {
                return;
            }

            if (owner == null)
            {
                owner = BugReportForm.DefaultOwner;
            }

            // Проверим, чтобы источник не удалялся.
            if (owner is Control)
            {
                // An owner that is being disposed, already disposed, or owned by another thread is
                // dropped. The dialog then opens without an owner, and Load centres it on the
                // primary screen.
                if ((owner as Control).Disposing || (owner as Control).IsDisposed || (owner as Control).InvokeRequired)
                {
                    owner = null;
                }
            }

            // Снимок экрана.
            byte[] screenshot = null;
            try
            {
                // The screenshot is taken before the dialog appears, so it shows the screen as it
                // was at the error. If capturing fails, the report simply has no screenshot.
                screenshot = Screenshot.Take("image/jpeg", 30);
            }
            catch
            {
                screenshot = null;
            }

            bugReport = new BugReportUI(message, details, screenshot);
            bugReport.SendReportFinished += new BugReport.SendReportFinishedHandler(bugReport_SendReportFinished);

            try
            {
                // The field is set just before the modal loop and cleared in finally, so the guard
                // is released even when ShowDialog throws.
                BugReportForm.DisplayedForm = this;
                
                ShowDialog(owner);                
            }
            finally
            {
                BugReportForm.DisplayedForm = null;
            }
        }

        private void btnDontSend_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// May be raised off the UI thread. Invoke runs OnSendReportFinished on the UI thread and
        /// waits for it. Any exception from Invoke, including one thrown inside
        /// OnSendReportFinished, is discarded, so a form that was closed in the meantime is skipped
        /// quietly.
        /// </summary>
        private void bugReport_SendReportFinished(Exception exc)
        {
            if (!this.Disposing && !this.IsDisposed)
            {
                try
                {
                    this.Invoke(new BugReport.SendReportFinishedHandler(OnSendReportFinished), exc);
                }
                catch { }
            }
        }

        /// <summary>
        /// Возвращает каталог журналов.
        /// </summary>
        /// <returns>Полное имя каталога.</returns>
        public static string GetLogsDirectory()
        {
            // Combines the all-users application data folder with "RALLATRO\Logs"; for example,
            // "C:\ProgramData" gives "C:\ProgramData\RALLATRO\Logs". The directory is not created
            // here.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            return Path.Combine(path, "RALLATRO\\Logs");
        }
    }
}
