using System.Drawing;
using System.Windows.Forms;

namespace Rallatro.UI.Indicators
{
	/// <summary>
	/// Индикатор выполняемой операции: надпись с сообщением поверх элемента-владельца.
	/// </summary>
	public class BusyIndicatorControl : Label
	{
		private readonly Control owner;
		private Cursor ownerCursor;

		/// <summary>
		/// Признак смены курсора владельца на курсор ожидания на время показа индикатора.
		/// </summary>
		public bool ChangeCursor { get; set; }

		public BusyIndicatorControl(Control owner)
		{
			this.owner = owner;
			AutoSize = true;
			Padding = new Padding(12);
			BorderStyle = BorderStyle.FixedSingle;
			BackColor = SystemColors.Info;
			ForeColor = SystemColors.InfoText;
			Visible = false;
		}

		/// <summary>
		/// Показать индикатор с текстом сообщения по центру владельца.
		/// </summary>
		public void Show(string message)
		{
			Text = message;
			if (Parent != owner)
				owner.Controls.Add(this);
			Location = new Point(Width < owner.ClientSize.Width ? (owner.ClientSize.Width - Width) / 2 : 0,
				Height < owner.ClientSize.Height ? (owner.ClientSize.Height - Height) / 2 : 0);
			BringToFront();
			Visible = true;
			if (ChangeCursor)
			{
				if (ownerCursor == null)
					ownerCursor = owner.Cursor;
				owner.Cursor = Cursors.WaitCursor;
			}
			else
				RestoreCursor();
			Update();
		}

		/// <summary>
		/// Скрыть индикатор.
		/// </summary>
		public new void Hide()
		{
			Visible = false;
			RestoreCursor();
			if (Parent != null)
				Parent.Controls.Remove(this);
		}

		private void RestoreCursor()
		{
			if (ownerCursor != null)
				owner.Cursor = ownerCursor;
			ownerCursor = null;
		}
	}
}
