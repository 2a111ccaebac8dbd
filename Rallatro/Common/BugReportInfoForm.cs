/*
 * Builds a read-only dialog that shows a block of text in a multiline box, with both scroll bars
 * and no wrapping, plus one close button. The Information property reads and writes the box's text
 * directly, so it can be set before or after the form is shown.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Rallatro.Common
{
	/// <summary>
	/// Окно просмотра технической информации об ошибке (только чтение).
	/// </summary>
	public class BugReportInfoForm : Form
	{
		private TextBox informationTextBox;

		/// <summary>
		/// Отображаемая информация.
		/// </summary>
		public string Information
		{
			get { return informationTextBox.Text; }
			set { informationTextBox.Text = value; }
		}

		/// <summary>
		/// The text box is anchored on all sides and the button to the bottom-right, so resizing
		/// the window stretches the text area while the button stays in the corner.
		/// </summary>
		public BugReportInfoForm()
		{
			informationTextBox = new TextBox();
			Button closeButton = new Button();
			SuspendLayout();

			informationTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			informationTextBox.Location = new Point(8, 8);
			informationTextBox.Multiline = true;
			informationTextBox.Name = "informationTextBox";
			informationTextBox.ReadOnly = true;
			informationTextBox.ScrollBars = ScrollBars.Both;
			informationTextBox.Size = new Size(576, 390);
			informationTextBox.WordWrap = false;

			closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// Cancel is the button's dialog result, and the button is both accept and cancel
			// button, so Enter, Esc and a click all close a modal showing.
			closeButton.DialogResult = DialogResult.Cancel;
			closeButton.Location = new Point(494, 406);
			closeButton.Name = "closeButton";
			closeButton.Size = new Size(90, 24);
			closeButton.Text = "Закрыть";

			Controls.Add(informationTextBox);
			Controls.Add(closeButton);
			AcceptButton = closeButton;
			CancelButton = closeButton;
			ClientSize = new Size(592, 438);
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ResumeLayout(false);
		}
	}
}
