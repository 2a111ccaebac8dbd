/*
 * Builds a fixed modal question about polling through a busy port; the caller reads the dialog
 * result, and only the "Продолжить" button yields DialogResult.Ignore.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Rallatro.UI.Tabs
{
	/// <summary>
	/// Запрос на опрос через занятый порт: "Продолжить" (DialogResult.Ignore) или "Отмена" (DialogResult.Cancel).
	/// </summary>
	public class PollPortBusyForm : Form
	{
		public PollPortBusyForm()
		{
			Label messageLabel = new Label();
			Button ignoreButton = new Button();
			Button cancelButton = new Button();
			SuspendLayout();

			messageLabel.Location = new Point(12, 12);
			messageLabel.Size = new Size(356, 48);
			messageLabel.Text = "Выбранный порт опроса занят другим сеансом связи.\r\nВсё равно выполнить опрос через этот порт?";

			ignoreButton.DialogResult = DialogResult.Ignore;
			ignoreButton.Location = new Point(188, 70);
			ignoreButton.Name = "ignoreButton";
			ignoreButton.Size = new Size(86, 23);
			ignoreButton.Text = "Продолжить";

			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(282, 70);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(86, 23);
			cancelButton.Text = "Отмена";

			Controls.AddRange(new Control[] { messageLabel, ignoreButton, cancelButton });
			// Enter and Esc both map to the cancel button, so neither key continues polling; only
			// a click on "Продолжить" does.
			AcceptButton = cancelButton;
			CancelButton = cancelButton;
			ClientSize = new Size(380, 105);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Порт опроса занят";
			ResumeLayout(false);
		}
	}
}
